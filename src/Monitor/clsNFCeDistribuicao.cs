/*
 * Runs the NFC-e distribution scan by handing the Filial to clsNFeDistribuicao and re-raising that
 * object's status events as this object's own.
 */
using System.Net.Http;

namespace Monitor
{
    public class clsNFCeDistribuicao : Monitor.clsAbsWebService, intDocScan
    {
        public clsNFCeDistribuicao(Filial pFilial)
        {
            this._Filial = pFilial;
        }

        /// <summary>
        /// The NF-e distribution serves NFC-e documents too; its progress is raised as this
        /// class's own.
        /// </summary>
        public System.Threading.Tasks.Task<clsReturn> funcExecuteAsync()
        {
            clsNFeDistribuicao varclsDistribuicao = new clsNFeDistribuicao(this._Filial);
            // The handler is attached before execution starts, so early progress reaches listeners
            // with this object as sender.
            varclsDistribuicao.EventStatusProcess += (sender, e) => this.OnEventStatusProcess(e);
            return varclsDistribuicao.funcExecuteAsync();
        }
        protected virtual void OnEventStatusProcess(EventStatusProcessEventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            var raiseEvent = EventStatusProcess;
            if (raiseEvent != null)
            {
                raiseEvent(this, e);
            }
        }
        public event EventStatusProcessHandler EventStatusProcess;
    }
}
