/*
 * Sends an NFC-e event by handing the Filial and Event to clsNFeEvent and returning its task
 * unchanged.
 */
namespace Monitor
{
    public class clsNFCeEvent : Monitor.clsAbsWebService, intDocEvent
    {
        private Event _Event { get; set; }
        public clsNFCeEvent(Monitor.Filial pFilial, Monitor.Event pEvent)
        {
            this._Filial = pFilial;
            this._Event = pEvent;
        }

        /// <summary>NFC-e events take the NF-e event layout and service.</summary>
        public System.Threading.Tasks.Task<clsReturn> funcExecuteAsync() => new clsNFeEvent(this._Filial, this._Event).funcExecuteAsync();
    }
}
