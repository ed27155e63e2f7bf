/*
 * Gives the user one button that asks the database in use to shrink itself and shows the outcome.
 * While it runs both buttons are disabled, so the work cannot be started twice or the form closed
 * by them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// Releases storage: the database is compacted and its indexes rebuilt (SQLite and PostgreSQL
    /// VACUUM and REINDEX, MySQL OPTIMIZE and ANALYZE), so the space of deleted data is given
    /// back. No data is removed.
    /// </summary>
    public class frmStorageRelease : Form
    {
        private Label lbInfo;
        private Label lbStatus;
        private Button btRelease;
        private Button btClose;

        public frmStorageRelease()
        {
            InitializeComponent();
        }

        private async void btRelease_Click(object sender, EventArgs e)
        {
            btRelease.Enabled = btClose.Enabled = false;
            lbStatus.Text = "Compactando o banco de dados...";
            clsReturn varclsReturn;
            // The factory chooses the database in use, and the class is disposed once the shrink
            // returns.
            using (intDatabase varclsDataBase = await new clsDbaFactory().funcGetClassAsync())
            {
                varclsReturn = await varclsDataBase.funcDatabaseShrinkAsync(true);
            }
            lbStatus.Text = varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : "Espaço liberado.";
            // After a success Release stays disabled; it is enabled again only so an error can be
            // retried.
            btRelease.Enabled = varclsReturn.HasError;
            btClose.Enabled = true;
        }

        private void InitializeComponent()
        {
            this.lbInfo = new Label { Name = "lbInfo", Location = new Point(12, 12), Size = new Size(420, 48), Text = "O banco de dados será compactado, devolvendo o espaço dos dados já apagados. Nenhum documento é removido." };
            this.lbStatus = new Label { Name = "lbStatus", Location = new Point(12, 64), Size = new Size(420, 20) };
            this.btRelease = new Button { Name = "btRelease", Location = new Point(222, 92), Size = new Size(100, 25), Text = "Liberar espaço" };
            this.btClose = new Button { Name = "btClose", Location = new Point(332, 92), Size = new Size(100, 25), Text = "Fechar", DialogResult = DialogResult.Cancel };
            this.btRelease.Click += btRelease_Click;
            this.Controls.AddRange(new Control[] { lbInfo, lbStatus, btRelease, btClose });
            this.CancelButton = btClose;
            this.ClientSize = new Size(444, 129);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Liberar espaço";
        }
    }
}
