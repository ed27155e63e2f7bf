/*
 * Shows which database the program runs on and offers three actions on it, each followed by a
 * reload of the view. funcLoadDataAsync asks the feature service whether the multi-user database
 * feature is locked. It then opens the database class from the factory to fill the labels and set
 * which buttons are enabled, and the constructor's read-only flag disables all three. The local
 * switch and the shrink both go through funcRunAsync, which shows a wait state, runs the action,
 * reports its first error or the done text and reloads. The wizard opens its own dialog and
 * reloads once that dialog closes.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// The database in use (engine, name, size, creation) and what can be done with it: the
    /// wizard moves it to a database server (a feature of the paid plans), "Banco local" brings
    /// the program back to the local SQLite file, and the shrink compacts it and rebuilds the
    /// indexes. Opened read-only, it only shows.
    /// </summary>
    public class frmDbaManager : Form
    {
        /// <summary>
        /// Fixed at construction; when true, funcLoadDataAsync keeps every action button disabled
        /// whatever the database or plan.
        /// </summary>
        private readonly bool _IsReadOnly;
        private Label lbDbaType, lbDbaName, lbDbaSize, lbDbaCreated, lbLocked, lbStatus;
        private Button btWizard, btLocal, btShrink, btClose;

        public frmDbaManager(bool pIsReadOnly)
        {
            _IsReadOnly = pIsReadOnly;
            InitializeComponent();
        }

        /// <summary>
        /// The controls already exist here because the constructor ran InitializeComponent before
        /// Load could fire.
        /// </summary>
        private async void frmDbaManager_Load(object sender, EventArgs e)
        {
            await funcLoadDataAsync();
        }

        /// <summary>Shows the database in use; the wizard stays locked when the plan does not hold it.</summary>
        public async Task funcLoadDataAsync()
        {
            // A database server out of reach keeps the wizard locked; "Banco local" still brings the program back.
            string varFeatType;
            // Any failure of the feature query becomes the "LOCKED" type, so the locked note shows
            // and the wizard stays disabled while the rest of the form still loads.
            try
            {
                varFeatType = await new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consFeatMultiUserDatabase);
            }
            catch (Exception ex)
            {
                varFeatType = "LOCKED";
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own.
                lbStatus.Text = "Banco de dados inacessível: " + (ex.InnerException ?? ex).Message;
            }
            // Any type containing "LOCK" counts as locked, and the label's visibility then serves
            // as the locked flag read when the wizard button is enabled.
            lbLocked.Visible = varFeatType.Contains("LOCK");

            // The database class is disposed at the end of the block, after the labels and buttons
            // have been set.
            using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
            {
                bool varIsLocal = varclsDatabase.funcIsLocalDba();
                lbDbaType.Text = "Banco de dados: " + clsDataGeral.funcGetDbaDescrpt(varclsDatabase.funcGetDbaType()) + (varIsLocal ? " (local, um único computador)" : " (servidor, vários computadores)");
                lbDbaName.Text = "Nome: " + varclsDatabase.funcGetDbaName();
                // Size and creation are those of the local file.
                lbDbaSize.Text = varIsLocal ? "Tamanho: " + varclsDatabase.funcGetFileSizeInMegaBytes().ToString("N0") + " MB" : string.Empty;
                lbDbaCreated.Text = varIsLocal ? "Criado em: " + varclsDatabase.funcGetCreationDate() : string.Empty;

                // The wizard needs a writable form and an unlocked feature; "Banco local" is
                // offered only while on a server, and the shrink whenever the form is writable.
                btWizard.Enabled = !_IsReadOnly && !lbLocked.Visible;
                btLocal.Enabled = !_IsReadOnly && !varIsLocal;
                btShrink.Enabled = !_IsReadOnly;
            }
        }

        /// <summary>Brings the program back to the local SQLite database.</summary>
        public async Task<clsReturn> funcSetLocalDbaAsync()
        {
            // When already local, an error message is returned in the clsReturn instead of running
            // the wizard, so funcRunAsync shows that text as the status.
            if (new clsDbaFactory().funcIsLocalDba())
            {
                clsReturn varclsReturn = new clsReturn();
                varclsReturn.AddMessage(new clsMessage("E", "9999", "O programa já usa o banco de dados local (SQLite)."));
                return varclsReturn;
            }
            // The wizard is built with null and used only for its switch back to the local
            // database.
            return await new clsDbaWizard(null).funcSetLocalDbaAsync();
        }

        /// <summary>Compacts the database and rebuilds its indexes.</summary>
        public async Task<clsReturn> funcShrinkAsync()
        {
            using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
            {
                return await varclsDatabase.funcDatabaseShrinkAsync(true);
            }
        }

        /// <summary>
        /// The form reloads after the migration dialog closes, since the database in use may have
        /// changed.
        /// </summary>
        private async void btWizard_Click(object sender, EventArgs e)
        {
            using (frmDatabase varfrmDatabase = new frmDatabase(frmDatabase.enDataType.DbaSelection))
            {
                varfrmDatabase.ShowDialog(this);
            }
            await funcLoadDataAsync();
        }

        private async void btLocal_Click(object sender, EventArgs e)
        {
            // Any answer but Yes leaves everything as it was.
            if (MessageBox.Show(this, "O programa passa a usar o banco de dados local (SQLite) deste computador. Continuar?", "Banco de Dados", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            await funcRunAsync(funcSetLocalDbaAsync, "O programa passa a usar o banco de dados local (SQLite).");
        }

        private async void btShrink_Click(object sender, EventArgs e)
        {
            await funcRunAsync(funcShrinkAsync, "Banco de dados compactado e reindexado.");
        }

        private async Task funcRunAsync(Func<Task<clsReturn>> pAction, string pDoneMessage)
        {
            Cursor.Current = Cursors.WaitCursor;
            lbStatus.Text = "Aguarde...";
            clsReturn varclsReturn = await pAction();
            Cursor.Current = Cursors.Default;
            // A result with errors shows only its first error message; otherwise the caller's done
            // text is shown.
            lbStatus.Text = varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : pDoneMessage;
            // Reloads so the labels and buttons match the database after the action; after a
            // successful switch to local, for example, "Banco local" becomes disabled.
            await funcLoadDataAsync();
        }

        private void InitializeComponent()
        {
            this.lbDbaType = new Label { Location = new Point(12, 15), Size = new Size(500, 20) };
            this.lbDbaName = new Label { Location = new Point(12, 40), Size = new Size(500, 20) };
            this.lbDbaSize = new Label { Location = new Point(12, 65), Size = new Size(500, 20) };
            this.lbDbaCreated = new Label { Location = new Point(12, 90), Size = new Size(500, 20) };
            this.lbLocked = new Label { Location = new Point(12, 115), Size = new Size(500, 20), ForeColor = Color.Gray, Text = "Servidor de banco de dados: recurso disponível somente nos planos pagos.", Visible = false };
            this.btWizard = new Button { Location = new Point(12, 145), Size = new Size(160, 25), Text = "Assistente de migração" };
            this.btLocal = new Button { Location = new Point(182, 145), Size = new Size(110, 25), Text = "Banco local" };
            this.btShrink = new Button { Location = new Point(302, 145), Size = new Size(110, 25), Text = "Compactar" };
            this.btClose = new Button { Location = new Point(422, 145), Size = new Size(90, 25), Text = "Fechar", DialogResult = DialogResult.Cancel };
            this.lbStatus = new Label { Location = new Point(12, 180), Size = new Size(500, 35) };
            this.btWizard.Click += btWizard_Click;
            this.btLocal.Click += btLocal_Click;
            this.btShrink.Click += btShrink_Click;
            this.Controls.AddRange(new Control[] { lbDbaType, lbDbaName, lbDbaSize, lbDbaCreated, lbLocked, btWizard, btLocal, btShrink, btClose, lbStatus });
            this.CancelButton = btClose;
            this.ClientSize = new Size(524, 222);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DBA : Gerenciador do Banco de Dados";
            this.Load += frmDbaManager_Load;
        }
    }
}
