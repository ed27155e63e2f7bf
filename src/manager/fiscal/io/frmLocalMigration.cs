/*
 * Runs the move of the local database to the engine named by consDbaType once the form is first
 * shown, and reports the outcome through IsDbaMigrated and IsDbaHasError. The Shown handler first
 * asks the factory for a database class of that engine and stops if the class reports another
 * type. Otherwise the wizard fills lvTasks with one row per step, and the rows' Tags become the
 * step list handed to the background worker. The worker copies off the UI thread while its
 * progress reports update the row they name, and on completion the switch is tried only when no
 * step failed. Every path ends in funcDone, which sets both flags and enables the close button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// Moves the local SQLite database to SQL Server LocalDB on this computer, with the wizard's
    /// steps (clsDbaWizard: create the database, the tables, each table's and folder's data) and
    /// its switch. It starts by itself when shown; the caller polls IsDbaMigrated/IsDbaHasError.
    /// Where the program has no database class of that engine, it stops with the error.
    /// </summary>
    public class frmLocalMigration : Form
    {
        /// <summary>
        /// Compared with funcGetDbaType in the Shown handler, and passed to the wizard for both the
        /// copy and the switch.
        /// </summary>
        public const string consDbaType = "SQLSRVLOC";
        public const string consDbaName = "ZalsariaMonitor";

        /// <summary>
        /// Set only in funcDone: both stay false while the work runs, and afterwards exactly one of
        /// them is true.
        /// </summary>
        private bool _IsDbaMigrated;
        private bool _IsDbaHasError;
        private clsDbaWizard _clsDbaWizard;
        private Label lbTitle, lbStatus;
        private ListView lvTasks;
        private Button btClose;
        private BackgroundWorker bwMigration;

        public frmLocalMigration()
        {
            InitializeComponent();
            // InitializeComponent must run first, or bwMigration would still be null here; the
            // wizard reports its progress through this worker.
            _clsDbaWizard = new clsDbaWizard(bwMigration);
        }

        public bool IsDbaMigrated() => _IsDbaMigrated;

        public bool IsDbaHasError() => _IsDbaHasError;

        private async void frmLocalMigration_Shown(object sender, EventArgs e)
        {
            clsReturn varclsReturn = new clsReturn();
            string varDbaType;
            // The class is disposed at once because only its type is needed; a type other than
            // consDbaType means the factory could not provide that engine here.
            using (intDatabase varclsDatabase = new clsDbaFactory().funcGetClass(consDbaType, string.Empty, consDbaName))
            {
                varDbaType = varclsDatabase.funcGetDbaType();
            }
            if (!varDbaType.Equals(consDbaType))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "O banco de dados [ " + clsDataGeral.funcGetDbaDescrpt(consDbaType) + " ] não está disponível neste computador; o programa continua no banco de dados local (SQLite)."));
                funcDone(varclsReturn);
                return;
            }

            if (!await _clsDbaWizard.funcLoadTasksAsync(lvTasks, true))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "As tabelas do banco de dados local não puderam ser lidas."));
                funcDone(varclsReturn);
                return;
            }
            lbStatus.Text = "Migrando os dados...";
            // Each row's Tag holds a step as a string; the list is built here on the UI thread so
            // the worker never reads lvTasks.
            bwMigration.RunWorkerAsync(lvTasks.Items.Cast<ListViewItem>().Select(r => (string)r.Tag).ToList());
        }

        private void bwMigration_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker thread blocks until the async copy ends, and its clsReturn becomes
            // e.Result for RunWorkerCompleted.
            e.Result = _clsDbaWizard.funcExecuteMigrationAsync(consDbaType, consDbaName, (List<string>)e.Argument).Result;
        }

        private void bwMigration_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A report without a clsObjWorker, or with an index past the last row, is ignored; a
            // null message leaves the row's status column unchanged.
            var varclsObjWorker = e.UserState as clsDbaWizard.clsObjWorker;
            if (varclsObjWorker == null || varclsObjWorker.ObjListIndex >= lvTasks.Items.Count) { return; }
            var varItem = lvTasks.Items[varclsObjWorker.ObjListIndex];
            if (varclsObjWorker.OjbMessage != null) { varItem.SubItems[1].Text = varclsObjWorker.OjbMessage; }
        }

        private async void bwMigration_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When DoWork threw, e.Result cannot be read, so a fresh clsReturn carries the
            // exception's message instead.
            clsReturn varclsReturn = e.Error == null ? (clsReturn)e.Result : new clsReturn();
            if (e.Error != null) { varclsReturn.AddMessage(new clsMessage("E", "9999", e.Error.Message, e.Error)); }

            // The program moves to LocalDB only when every step copied its data.
            if (!varclsReturn.HasError)
            {
                // The switch's own result replaces the copy's, so a failed switch still ends with
                // HasError set.
                varclsReturn = await _clsDbaWizard.funcSwitchDatabaseAsync(consDbaType, consDbaName);
            }
            funcDone(varclsReturn);
        }

        private void funcDone(clsReturn pclsReturn)
        {
            _IsDbaHasError = pclsReturn.HasError;
            _IsDbaMigrated = !pclsReturn.HasError;
            lbStatus.Text = pclsReturn.HasError ? pclsReturn.FirstErrorMessage() : "Migração concluída.";
            btClose.Enabled = true;
        }

        private void frmLocalMigration_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The migration cannot be stopped halfway.
            e.Cancel = bwMigration.IsBusy;
        }

        /// <summary>
        /// WorkerReportsProgress must be true or ProgressChanged never fires; the work starts from
        /// Shown, after the window is first displayed.
        /// </summary>
        private void InitializeComponent()
        {
            this.bwMigration = new BackgroundWorker { WorkerReportsProgress = true };
            this.bwMigration.DoWork += bwMigration_DoWork;
            this.bwMigration.ProgressChanged += bwMigration_ProgressChanged;
            this.bwMigration.RunWorkerCompleted += bwMigration_RunWorkerCompleted;
            this.lbTitle = new Label { Location = new Point(12, 10), Size = new Size(600, 20), Font = new Font("Tahoma", 9F, FontStyle.Bold), ForeColor = Color.Blue, Text = "Otimização: migração para o " + clsDataGeral.funcGetDbaDescrpt(consDbaType) };
            this.lvTasks = new ListView { Location = new Point(12, 35), Size = new Size(600, 300), View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            this.lvTasks.Columns.Add("Tarefa", 330);
            this.lvTasks.Columns.Add("Situação", 250);
            this.lbStatus = new Label { Location = new Point(12, 345), Size = new Size(490, 40), Text = "Preparando..." };
            this.btClose = new Button { Location = new Point(512, 345), Size = new Size(100, 25), Text = "Fechar", Enabled = false, DialogResult = DialogResult.OK };
            this.Controls.AddRange(new Control[] { lbTitle, lvTasks, lbStatus, btClose });
            this.ClientSize = new Size(624, 392);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DBA : Otimização do Banco de Dados";
            this.Shown += frmLocalMigration_Shown;
            this.FormClosing += frmLocalMigration_FormClosing;
        }
    }
}
