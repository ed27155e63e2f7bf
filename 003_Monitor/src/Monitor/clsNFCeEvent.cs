namespace Monitor
{
    /// <summary>
    /// Sends NFCe events for one Filial and Event.
    /// </summary>
    public class clsNFCeEvent : Monitor.clsAbsWebService, intDocEvent
    {
        private Event _Event { get; set; }
        public clsNFCeEvent(Monitor.Filial pFilial, Monitor.Event pEvent)
        {
            this._Filial = pFilial;
            this._Event = pEvent;
        }
    }
}
