/*
 * Shows which computer is the fiscal server, and lets the user make this machine the server or
 * clear the setting. On load, the plan's feature type decides whether making a server is allowed.
 * Every change goes through the shared service and is then read back, which refreshes the label
 * and the Remove button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// Chooses the fiscal server: this computer becomes it, or the one set is removed. Making a
    /// server needs the fiscal-server feature of the plan.
    /// </summary>
    public class frmServerManager : Form
    {
        private readonly clsWorkProcService _clsWorkProcService = new clsWorkProcService();
        private Label lbServer;
        private Label lbLocked;
        private Button btSetServer;
        private Button btRemove;
        private Button btClose;

        public frmServerManager()
        {
            InitializeComponent();
        }

        private async void frmServerManager_Load(object sender, EventArgs e)
        {
            string varFeatType = await new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consFeatFiscalServer);
            // Any feature type containing LOCK shows the notice and, through the next line,
            // disables the set button. Removing an existing server stays possible.
            lbLocked.Visible = varFeatType.Contains("LOCK");
            btSetServer.Enabled = !lbLocked.Visible;
            await funcShowServerAsync();
        }

        private async System.Threading.Tasks.Task funcShowServerAsync()
        {
            string varServer = await _clsWorkProcService.funcGetFiscalServerAsync();
            // Remove is enabled only when a server name is present, so clearing an already empty
            // setting is never offered.
            lbServer.Text = clsFunction.IsEmpty(varServer) ? "Nenhum servidor fiscal definido." : "Servidor fiscal: " + varServer;
            btRemove.Enabled = !clsFunction.IsEmpty(varServer);
        }

        private async void btSetServer_Click(object sender, EventArgs e)
        {
            // The label is refreshed from what the service returns afterwards, not from this
            // machine name.
            await _clsWorkProcService.funcSetFiscalServerAsync(Environment.MachineName);
            await funcShowServerAsync();
        }

        private async void btRemove_Click(object sender, EventArgs e)
        {
            // Clearing writes an empty name through the same setter that is used for setting a
            // server.
            await _clsWorkProcService.funcSetFiscalServerAsync(string.Empty);
            await funcShowServerAsync();
        }

        private void InitializeComponent()
        {
            this.lbServer = new Label { Location = new Point(12, 15), Size = new Size(420, 20) };
            this.lbLocked = new Label { Location = new Point(12, 40), Size = new Size(420, 20), ForeColor = Color.Gray, Text = "Recurso disponível somente nos planos pagos.", Visible = false };
            this.btSetServer = new Button { Location = new Point(12, 70), Size = new Size(200, 25), Text = "Usar este computador" };
            this.btRemove = new Button { Location = new Point(222, 70), Size = new Size(100, 25), Text = "Remover" };
            this.btClose = new Button { Location = new Point(332, 70), Size = new Size(100, 25), Text = "Fechar", DialogResult = DialogResult.Cancel };
            this.btSetServer.Click += btSetServer_Click;
            this.btRemove.Click += btRemove_Click;
            this.Controls.AddRange(new Control[] { lbServer, lbLocked, btSetServer, btRemove, btClose });
            this.CancelButton = btClose;
            this.ClientSize = new Size(444, 108);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Servidor fiscal";
            this.Load += frmServerManager_Load;
        }
    }
}
