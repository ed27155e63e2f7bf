/*
 * Loads this machine's Configuration row, the backup service's folder and the scheduled backup
 * task into the controls. If the database in use is not the local one, a notice replaces the
 * last-run text and the controls that change anything are disabled. Every change goes through
 * funcSaveAsync, which checks the folder and writes BackupActive into the Configuration row,
 * inserting the row when it has no ID. It then stores the folder through the backup service and
 * adds or deletes the scheduled task. "Fazer backup agora" calls the same save first and runs a
 * backup only if the save succeeded, so a backup never runs with settings that were not kept.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// The daily backup of the local database and the XML folder: turned on or off
    /// (Configuration.BackupActive and the USER-DATA backup task), the folder it goes to, a backup
    /// made now, and the date of the last one.
    /// </summary>
    public class frmBackup : Form
    {
        /// <summary>
        /// One instance serves all three uses: reading the folder on load, storing it on save, and
        /// running the immediate backup.
        /// </summary>
        private readonly clsBackupService _clsBackupService = new clsBackupService();
        /// <summary>
        /// Filled on load. funcSaveAsync reads a fresh row of its own instead of writing this one.
        /// </summary>
        private Configuration varConfiguration;

        private CheckBox chkBackupActive;
        private TextBox txBackupFolder;
        private Button btFolder;
        private Label lbLastRun;
        private Button btBackupNow;
        private Button btSalvar;
        private Button btCancelar;

        //----------------------------------------------------
        public frmBackup()
        {
            InitializeComponent();
        }

        //----------------------------------------------------
        private async void frmBackup_Load(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private async Task funcLoadViewAsync()
        {
            this.varConfiguration = await new clsDataConfig().funcGetItemByKeyAsync();
            // The box is checked whenever BackupActive is not empty by clsFunction.IsEmpty; the
            // stored text itself is not parsed here.
            this.chkBackupActive.Checked = !clsFunction.IsEmpty(this.varConfiguration.BackupActive);
            this.txBackupFolder.Text = _clsBackupService.funcGetBackupFolder();
            await funcShowLastRunAsync();

            // This runs after the label is filled, so for a non-local database the notice
            // overwrites the last-run text.
            if (!new clsDbaFactory().funcGetClass().funcIsLocalDba())
            {
                this.lbLastRun.Text = "O backup é feito apenas do banco de dados local.";
                // btFolder and btCancelar stay enabled, so the dialog can still be browsed and
                // closed.
                this.chkBackupActive.Enabled = this.btBackupNow.Enabled = this.btSalvar.Enabled = false;
            }
        }

        //----------------------------------------------------
        private async Task funcShowLastRunAsync()
        {
            // The label falls back in order: the last run, then the next run, then a "not done"
            // text.
            TaskAction varTask = await new clsTaskScheduler().funcGetTaskToBackupSlfProfileUserDataAsync(true);
            if (!clsFunction.IsEmpty(varTask.LastRun))
            {
                // The time is shown day first, with a 24-hour clock and seconds.
                this.lbLastRun.Text = "Último backup: " + clsFunction.funcGetDateTime(varTask.LastRun).ToString("dd/MM/yyyy HH:mm:ss");
            }
            else if (!clsFunction.IsEmpty(varTask.NextRun))
            {
                this.lbLastRun.Text = "Próximo backup: " + clsFunction.funcGetDateTime(varTask.NextRun).ToString("dd/MM/yyyy HH:mm:ss");
            }
            else
            {
                this.lbLastRun.Text = "Backup não realizado";
            }
        }

        /// <summary>
        /// Keeps the folder and the on/off choice; turned on, the daily task is scheduled, turned
        /// off it is removed. An active backup needs a folder that exists.
        /// </summary>
        public async Task<clsReturn> funcSaveAsync(bool pActive, string pFolder)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            // The folder is trimmed before it is checked and before it is stored, so spaces typed
            // around it never reach the setting.
            string varFolder = clsFunction.funcGetValue(pFolder).Trim();
            // Only an active backup needs a folder, so turning the backup off saves even an empty
            // or missing folder. Existence is checked on funcFixFilePath's form of the path, but
            // the trimmed text is what gets stored.
            if (pActive && (clsFunction.IsEmpty(varFolder) || !System.IO.Directory.Exists(clsFunction.funcFixFilePath(varFolder))))
            {
                // This returns before anything is written, so a rejected save leaves the row, the
                // folder and the task unchanged.
                varclsReturnFunc.AddMessage(new clsMessage("E", "0001", "Informe uma pasta de backup existente."));
                return varclsReturnFunc;
            }
            try
            {
                clsDataConfig varclsDataConfig = new clsDataConfig();
                Configuration varConfig = await varclsDataConfig.funcGetItemByKeyAsync();
                varConfig.BackupActive = clsFunction.funcConvBoolToStr(pActive);
                // A new database has no Configuration row yet; the first save creates this machine's row.
                if (String.IsNullOrEmpty(varConfig.ID))
                {
                    varConfig.ID = clsFingerPrint.Value();
                    varclsDataConfig.funcInsert(varConfig);
                }
                else
                {
                    await varclsDataConfig.funcUpdateAsync(varConfig);
                }
                // The folder is stored only after the Configuration write, so if that write
                // throws, the folder and the task keep their old state.
                _clsBackupService.funcSetBackupFolder(varFolder);

                clsTaskScheduler varclsTaskScheduler = new clsTaskScheduler();
                // The scheduler's result replaces the local clsReturn, so its messages and errors
                // are what the callers show.
                varclsReturnFunc = pActive ? await varclsTaskScheduler.funcAddTaskToBackupUserDataAsync()
                                           : await varclsTaskScheduler.funcDeleteTaskToBackupUserDataAsync();
                // ActionDone is true only when the task step reported no error.
                varclsReturnFunc.ActionDone = !varclsReturnFunc.HasError;
            }
            catch (Exception ex)
            {
                // Exceptions from the database, the folder or the scheduler come back as messages
                // in the result, so both callers test HasError instead of catching.
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        //----------------------------------------------------
        private void btFolder_Click(object sender, EventArgs e)
        {
            // The dialog starts at the folder in the box. Choosing a folder only fills the box;
            // nothing is saved until Salvar or "backup now".
            using (FolderBrowserDialog varDialog = new FolderBrowserDialog { SelectedPath = this.txBackupFolder.Text })
            {
                if (varDialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.txBackupFolder.Text = varDialog.SelectedPath;
                }
            }
        }

        //----------------------------------------------------
        private async void btBackupNow_Click(object sender, EventArgs e)
        {
            // The current box and folder are saved first. With the box unchecked, a "backup now"
            // click therefore also removes the daily task.
            clsReturn varclsReturn = await funcSaveAsync(this.chkBackupActive.Checked, this.txBackupFolder.Text);
            if (!varclsReturn.HasError)
            {
                // The button stays disabled while the run is awaited, so a second click cannot
                // start another run.
                this.btBackupNow.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                // The run's result replaces the save result, so the error check below covers
                // whichever step failed.
                varclsReturn = await _clsBackupService.funcRunBackupAsync(clsBackupService.consBackupUserData);
                this.Cursor = Cursors.Default;
                this.btBackupNow.Enabled = true;
            }
            if (varclsReturn.HasError)
            {
                MessageBox.Show(this, varclsReturn.FirstErrorMessage(), "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Shows the local time of this click and, on a second line, the "BackupFolder" value
            // from the run's result.
            this.lbLastRun.Text = "Último backup: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine + varclsReturn.GetValue("BackupFolder");
        }

        //----------------------------------------------------
        private async void btSalvar_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only after a successful save; on error it stays open with
            // the values entered.
            clsReturn varclsReturn = await funcSaveAsync(this.chkBackupActive.Checked, this.txBackupFolder.Text);
            if (varclsReturn.HasError)
            {
                MessageBox.Show(this, varclsReturn.FirstErrorMessage(), "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        //----------------------------------------------------
        private void InitializeComponent()
        {
            this.chkBackupActive = new CheckBox { Text = "Fazer backup diário do banco de dados e dos arquivos XML", Location = new Point(16, 16), AutoSize = true };
            Label varLabel = new Label { Text = "Pasta do backup:", Location = new Point(16, 52), AutoSize = true };
            this.txBackupFolder = new TextBox { Location = new Point(120, 49), Width = 270 };
            this.btFolder = new Button { Text = "...", Location = new Point(396, 48), Size = new Size(30, 23) };
            this.lbLastRun = new Label { Location = new Point(16, 88), Size = new Size(410, 36), ForeColor = Color.Teal };
            this.btBackupNow = new Button { Text = "Fazer backup agora", Location = new Point(16, 136), Size = new Size(130, 25) };
            this.btSalvar   = new Button { Text = "Salvar", Location = new Point(270, 136), Size = new Size(75, 25) };
            this.btCancelar = new Button { Text = "Cancelar", Location = new Point(351, 136), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            this.btFolder.Click    += new EventHandler(this.btFolder_Click);
            this.btBackupNow.Click += new EventHandler(this.btBackupNow_Click);
            this.btSalvar.Click    += new EventHandler(this.btSalvar_Click);

            this.Controls.AddRange(new Control[] { this.chkBackupActive, varLabel, this.txBackupFolder, this.btFolder, this.lbLastRun, this.btBackupNow, this.btSalvar, this.btCancelar });
            this.CancelButton    = this.btCancelar;
            this.ClientSize      = new Size(440, 175);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox     = false;
            this.MinimizeBox     = false;
            this.ShowInTaskbar   = false;
            this.StartPosition   = FormStartPosition.CenterParent;
            this.Text            = "Backup";
            this.Load           += new EventHandler(this.frmBackup_Load);
        }
    }
}
