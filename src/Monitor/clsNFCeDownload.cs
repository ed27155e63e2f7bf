/*
 * Downloads an NFC-e by handing the Filial and Event to clsNFeDownload and returning its task
 * unchanged.
 */
namespace Monitor
{
    public class clsNFCeDownload : Monitor.clsAbsWebService, intDocEvent
    {
        private Event _Event { get; set; }
        public clsNFCeDownload(Monitor.Filial pFilial, Monitor.Event pEvent)
        {
            this._Filial = pFilial;
            this._Event = pEvent;
        }

        /// <summary>The NF-e distribution also serves NFC-e keys.</summary>
        public System.Threading.Tasks.Task<clsReturn> funcExecuteAsync() => new clsNFeDownload(this._Filial, this._Event).funcExecuteAsync();
    }
}
