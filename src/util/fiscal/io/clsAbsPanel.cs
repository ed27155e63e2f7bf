using System.Windows.Forms;
using Monitor;

namespace util.fiscal.io
{
    /// <summary>
    /// A notice of the main form (a panel above its tabs or a dialog) that hands what the user
    /// chose to the main form through EventPanelManager (e.g. "OPEN_CERTMANAGER").
    /// </summary>
    public abstract class clsAbsPanel : Form
    {
        public event EventPanelManagerHandler EventPanelManager;

        protected void funcRaisePanelManager(string pUserAction, object pObjectItem = null)
        {
            EventPanelManager?.Invoke(this, new EventPanelManagerEventArgs(pUserAction, pObjectItem));
        }
    }
}
