using System;
using System.Linq;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor.PanelManager;
using util.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// Shows one notice at a time in the main form's panel above the tabs, chosen by the status's
    /// FormName (built from its ParameterList): the task status line, the invoice banners and the
    /// certificate banner. What the user chooses on it comes back through EventPanelManager.
    /// </summary>
    public class clsPanelManager
    {
        public event EventPanelManagerHandler EventPanelManager;

        private readonly Panel _Panel;
        private Form _Form;
        private clsTaskStatus _TaskStatus;

        public clsPanelManager(Panel pPanel)
        {
            _Panel = pPanel;
        }

        public bool IsVisible()
        {
            return _Panel.Visible && _Form != null && !_Form.IsDisposed;
        }

        /// <summary>
        /// Shows the status's panel (Show) or clears the panel. The task status line is updated in
        /// place; another panel already shown under the same name and parameters stays unless
        /// Reload is set.
        /// </summary>
        public void funcSet(clsTaskStatus pTaskStatus)
        {
            if (pTaskStatus == null || !pTaskStatus.Show)
            {
                funcClear();
                return;
            }

            if (IsVisible() && _TaskStatus != null && _TaskStatus.FormName == pTaskStatus.FormName
                && _TaskStatus.ParameterList.SequenceEqual(pTaskStatus.ParameterList))
            {
                if (_Form is frmPanelUserStatus varStatusForm)
                {
                    _TaskStatus = pTaskStatus;
                    varStatusForm.funcSet(pTaskStatus);
                    return;
                }
                if (!pTaskStatus.Reload) return;
            }

            Form varForm = funcCreate(pTaskStatus);
            funcClear();
            if (varForm == null) return;

            _TaskStatus = pTaskStatus;
            _Form = varForm;
            varForm.Tag = pTaskStatus;
            varForm.TopLevel = false;
            varForm.FormBorderStyle = FormBorderStyle.None;
            varForm.Dock = DockStyle.Fill;
            if (varForm is intOpenNewTab varOpenNewTab)
            {
                varOpenNewTab.EventOpenNewTab += (s, e) => funcRaise(((clsTaskStatus)varForm.Tag).FormAction, pTaskStatus.ObjectItem);
            }
            if (varForm is clsAbsPanel varAbsPanel)
            {
                varAbsPanel.EventPanelManager += (s, e) => EventPanelManager?.Invoke(s, e);
            }
            varForm.FormClosed += (s, e) =>
            {
                if (_Form == varForm) funcClear(false);
            };
            _Panel.Height = varForm.Height;
            _Panel.Controls.Add(varForm);
            varForm.Show();
            _Panel.Visible = true;
        }

        /// <summary>The panel of the status's FormName; null for a name with no panel here.</summary>
        private Form funcCreate(clsTaskStatus pTaskStatus)
        {
            object[] varParams = pTaskStatus.ParameterList.ToArray();
            switch (pTaskStatus.FormName)
            {
                case enPanelName.None:
                    return new frmPanelUserStatus(pTaskStatus);
                case enPanelName.TabInvoiceIssued:
                    return new frmPanelInvoiceIssued((int)varParams[0], (int)varParams[1], (Configuration)varParams[2]);
                case enPanelName.TabInvoiceOverdue:
                    return new frmPanelInvoiceOverdue((int)varParams[0], (int)varParams[1]);
                case enPanelName.TabCertBannerA5D5:
                    return new frmCertAlert((int)varParams[0], (int)varParams[1]);
                case enPanelName.frmTaskStatusMsg03:
                    return new frmTaskStatusMsg03();
                case enPanelName.TabStorageBannerALERT:
                case enPanelName.frmTaskStatusMsg05:
                    return new frmTaskStatusMsg05((srv.fiscal.io.clsBalanceService.BalanceModel)varParams[0]);
                case enPanelName.Storage:
                case enPanelName.TabStorageBannerFULL:
                case enPanelName.frmTaskStatusMsg06:
                    return new frmTaskStatusMsg06((srv.fiscal.io.clsBalanceService.BalanceModel)varParams[0]);
                case enPanelName.TabSqlLiteBanner:
                case enPanelName.frmTaskStatusMsg07:
                    return new frmTaskStatusMsg07();
                default:
                    return null;
            }
        }

        private void funcRaise(string pUserAction, object pObjectItem)
        {
            EventPanelManager?.Invoke(this, new EventPanelManagerEventArgs(pUserAction, pObjectItem));
        }

        private void funcClear(bool pDispose = true)
        {
            Form varForm = _Form;
            _Form = null;
            _TaskStatus = null;
            _Panel.Visible = false;
            if (varForm != null && !varForm.IsDisposed)
            {
                _Panel.Controls.Remove(varForm);
                // A panel that closed itself is disposed by its own Close.
                if (pDispose) varForm.Dispose();
            }
        }
    }
}
