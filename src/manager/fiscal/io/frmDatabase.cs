/*
 * _Step decides which panel is shown and what "Avançar" does; there is no step 2, so "Voltar" goes
 * from 4 to 3 and from 3 to 1. Step 1 takes the engine from the checked radio button's Tag. SQLite
 * goes straight to the wizard's local switch, while a server engine gets a new step-3 form hosted
 * in pnStep03. Step 3 validates, saves the connection into Configuration and loads the task list.
 * Step 4 hands the task tags to the background worker, which migrates off the UI thread and
 * reports each row's image and message. After a migration with no error, the completion handler
 * switches the database, and the form refuses to close while the worker is busy.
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
    /// The database wizard: step 1 chooses the engine, step 3 (frmDatabaseStep03, hosted inside
    /// this form) the server connection, and step 4 migrates the local data to that server and
    /// switches the program to it. Choosing SQLite switches back to the local database.
    /// </summary>
    public class frmDatabase : Form
    {
        #region Atributos

        /// <summary>
        /// What the caller opens the wizard for. Both values show the same engine selection.
        /// </summary>
        public enum enDataType { DbaSelection, SqlServer }

        private enDataType _DataType;
        /// <summary>
        /// Only 1, 3 and 4 are used, always set through funcShowStep.
        /// </summary>
        private int _Step = 1;
        /// <summary>
        /// The Tag of the chosen radio button, read later by the migration and the switch.
        /// </summary>
        private string _DbaType = string.Empty;
        /// <summary>
        /// Empty until funcSaveConfigAsync copies the name from step 3.
        /// </summary>
        private string _DbaName = string.Empty;
        private frmDatabaseStep03 _frmStep03;
        /// <summary>
        /// Created after InitializeComponent, because it is handed the bwMigration created there.
        /// </summary>
        private clsDbaWizard _clsDbaWizard;

        private Panel pnStep01, pnStep03, pnStep04, pnButtons;
        private Label lbTitle01, lbTitle04, lbInstruction;
        private RadioButton rbSqlLite, rbMySql, rbPostgreSql;
        private ListView lvTasks;
        private ImageList imgTasks;
        private Button btVoltar, btAvancar, btCancelar;
        private BackgroundWorker bwMigration;

        #endregion Atributos

        #region Construtor

        public frmDatabase(enDataType pDataType)
        {
            InitializeComponent();

            this._DataType = pDataType;
            this._clsDbaWizard = new clsDbaWizard(this.bwMigration);

            // The engine in use is selected at start.
            string varDbaType = new clsDbaFactory().funcGetDbaType();
            // Equals is case-sensitive, and any other type, including empty, selects SQLite, so
            // exactly one button starts checked.
            this.rbMySql.Checked = varDbaType.Equals("MYSQL");
            this.rbPostgreSql.Checked = varDbaType.Equals("POSTGRESQL");
            this.rbSqlLite.Checked = !this.rbMySql.Checked && !this.rbPostgreSql.Checked;

            funcShowStep(1);
        }

        #endregion Construtor

        #region Designer

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.bwMigration = new BackgroundWorker { WorkerReportsProgress = true };
            this.bwMigration.DoWork += bwMigration_DoWork;
            this.bwMigration.ProgressChanged += bwMigration_ProgressChanged;
            this.bwMigration.RunWorkerCompleted += bwMigration_RunWorkerCompleted;

            var varTitleFont = new Font("Tahoma", 9F, FontStyle.Bold);

            // Step 1: the engine
            this.lbTitle01 = new Label { AutoSize = true, Font = varTitleFont, ForeColor = Color.Blue, Location = new Point(5, 8), Text = "Passo 01) Seleção do software de banco de dados" };
            this.lbInstruction = new Label { Location = new Point(20, 45), Size = new Size(600, 45), Text = "Escolha onde o programa guarda os seus dados. O banco local (SQLite) atende um único computador; um servidor de banco de dados permite que vários computadores usem os mesmos dados." };
            this.rbSqlLite = new RadioButton { AutoSize = true, Location = new Point(40, 100), Tag = "SQLLITE", Text = "SQLite - banco de dados local (um único computador)" };
            this.rbMySql = new RadioButton { AutoSize = true, Location = new Point(40, 130), Tag = "MYSQL", Text = clsDataGeral.funcGetDbaDescrpt("MYSQL") + " - servidor de banco de dados (vários computadores)" };
            this.rbPostgreSql = new RadioButton { AutoSize = true, Location = new Point(40, 160), Tag = "POSTGRESQL", Text = clsDataGeral.funcGetDbaDescrpt("POSTGRESQL") + " - servidor de banco de dados (vários computadores)" };
            this.pnStep01 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            this.pnStep01.Controls.AddRange(new Control[] { this.lbTitle01, this.lbInstruction, this.rbSqlLite, this.rbMySql, this.rbPostgreSql });

            // Step 3: frmDatabaseStep03 is placed here when the step opens
            this.pnStep03 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };

            // Step 4: the migration tasks; image 0 not started, 1 processing, 2 success, 3 error, 4 warning
            this.imgTasks = new ImageList { ImageSize = new Size(16, 16) };
            foreach (var varColor in new[] { Color.LightGray, Color.DodgerBlue, Color.Green, Color.Red, Color.Orange })
            {
                var varBitmap = new Bitmap(16, 16);
                using (var varGraphics = Graphics.FromImage(varBitmap))
                using (var varBrush = new SolidBrush(varColor))
                {
                    varGraphics.FillEllipse(varBrush, 2, 2, 12, 12);
                }
                this.imgTasks.Images.Add(varBitmap);
            }
            this.lbTitle04 = new Label { AutoSize = true, Font = varTitleFont, ForeColor = Color.Blue, Location = new Point(5, 8), Text = "Passo 04) Migração dos dados" };
            this.lvTasks = new ListView { Location = new Point(10, 40), Size = new Size(620, 380), View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable, SmallImageList = this.imgTasks };
            this.lvTasks.Columns.Add("Tarefa", 330);
            this.lvTasks.Columns.Add("Situação", 270);
            this.pnStep04 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            this.pnStep04.Controls.AddRange(new Control[] { this.lbTitle04, this.lvTasks });

            // Buttons
            this.btVoltar = new Button { Location = new Point(300, 10), Size = new Size(100, 28), Text = "&Voltar" };
            this.btAvancar = new Button { Location = new Point(410, 10), Size = new Size(100, 28), Text = "&Avançar" };
            this.btCancelar = new Button { Location = new Point(530, 10), Size = new Size(100, 28), Text = "&Cancelar" };
            this.btVoltar.Click += btVoltar_Click;
            this.btAvancar.Click += btAvancar_Click;
            this.btCancelar.Click += btCancelar_Click;
            this.pnButtons = new Panel { Dock = DockStyle.Bottom, Height = 48 };
            this.pnButtons.Controls.AddRange(new Control[] { this.btVoltar, this.btAvancar, this.btCancelar });

            // The same scale base as frmDatabaseStep03, so the hosted step grows with this form.
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(641, 478);
            this.Controls.Add(this.pnStep01);
            this.Controls.Add(this.pnStep03);
            this.Controls.Add(this.pnStep04);
            this.Controls.Add(this.pnButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Assistente de Banco de Dados";
            this.FormClosing += frmDatabase_FormClosing;
            this.ResumeLayout(false);
        }

        #endregion Designer

        #region Metodos Evento

        private void btVoltar_Click(object sender, EventArgs e)
        {
            // From step 4 this returns to the connection form; from step 3 it returns to the
            // engine choice.
            funcShowStep(this._Step == 4 ? 3 : 1);
        }

        private async void btAvancar_Click(object sender, EventArgs e)
        {
            if (this._Step == 1)
            {
                // The constructor always leaves one button checked, so First finds a match.
                this._DbaType = (string)new[] { rbSqlLite, rbMySql, rbPostgreSql }.First(r => r.Checked).Tag;

                if (this._DbaType.Equals("SQLLITE"))
                {
                    await funcSetLocalDbaAsync();
                    return;
                }

                // A new connection step for each engine, so a test passed for another engine does not count.
                this._frmStep03?.Dispose();
                this._frmStep03 = new frmDatabaseStep03 { TopLevel = false, FormBorderStyle = FormBorderStyle.None, Dock = DockStyle.Fill };
                this.pnStep03.Controls.Add(this._frmStep03);
                this._frmStep03.Show();
                // The step-3 form receives the chosen engine when it loads its data.
                this._frmStep03.funcLoadDataAsync(this._DbaType);

                funcShowStep(3);
            }
            else if (this._Step == 3)
            {
                // The step-3 form does its own checks; on failure the wizard stays on step 3.
                if (!this._frmStep03.funcValidate())
                {
                    return;
                }

                try
                {
                    // Saved before the tasks load, and this also sets _DbaName, which the
                    // migration and the switch use.
                    await funcSaveConfigAsync();

                    // Cleared so that going back from step 4 and forward again does not list the
                    // tasks twice.
                    this.lvTasks.Items.Clear();
                    await this._clsDbaWizard.funcLoadTasksAsync(this.lvTasks, false);
                }
                catch (Exception ex)
                {
                    // An exception from saving or loading is shown through frmMensagem with code
                    // 9999, and the wizard stays on step 3.
                    var varclsReturn = new clsReturn();
                    varclsReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
                    funcShowMessage(varclsReturn);
                    return;
                }
                // The second column fills the rest of the width less 20; a client width of 616
                // with the first column at 330 gives 266.
                this.lvTasks.Columns[1].Width = this.lvTasks.ClientSize.Width - this.lvTasks.Columns[0].Width - 20;
                this.lbTitle04.Text = "Passo 04) Migração dos dados para o banco [ " + clsDataGeral.funcGetDbaDescrpt(this._DbaType) + " ]";

                funcShowStep(4);
            }
            else if (this._Step == 4)
            {
                // All buttons stay disabled while the worker runs; the completion handler enables
                // them again.
                this.btVoltar.Enabled = this.btAvancar.Enabled = this.btCancelar.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;

                // The row tags, in list order, are the task names passed to the migration.
                var varTaskList = this.lvTasks.Items.Cast<ListViewItem>().Select(r => (string)r.Tag).ToList();
                this.bwMigration.RunWorkerAsync(varTaskList);
            }
        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmDatabase_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The migration cannot be stopped halfway.
            e.Cancel = this.bwMigration.IsBusy;
        }

        private void bwMigration_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. An exception here reaches RunWorkerCompleted as
            // e.Error.
            e.Result = this._clsDbaWizard.funcExecuteMigrationAsync(this._DbaType, this._DbaName, (List<string>)e.Argument).Result;
        }

        private void bwMigration_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var varclsObjWorker = e.UserState as clsDbaWizard.clsObjWorker;

            // A report without a clsObjWorker, or with an index past the last row, is ignored.
            if (varclsObjWorker == null || varclsObjWorker.ObjListIndex >= this.lvTasks.Items.Count)
            {
                return;
            }

            var varItem = this.lvTasks.Items[varclsObjWorker.ObjListIndex];

            // Status updates of a running copy carry no image, only a message.
            if (varclsObjWorker.ObjImgIndex > 0)
            {
                varItem.ImageIndex = varclsObjWorker.ObjImgIndex;
            }
            if (varclsObjWorker.OjbMessage != null)
            {
                // A null message keeps the row's earlier text.
                varItem.SubItems[1].Text = varclsObjWorker.OjbMessage;
            }
            // Scrolls so the row just updated is visible.
            varItem.EnsureVisible();
        }

        private async void bwMigration_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is read only when there is no error, because BackgroundWorker throws on
            // reading Result after a failed run.
            clsReturn varclsReturn = e.Error == null ? (clsReturn)e.Result : new clsReturn();

            if (e.Error != null)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", e.Error.Message, e.Error));
            }

            // The program moves to the server only when every step copied its data.
            if (!varclsReturn.HasError)
            {
                // The switch's result replaces the migration's, so its errors are the ones shown.
                varclsReturn = await this._clsDbaWizard.funcSwitchDatabaseAsync(this._DbaType, this._DbaName);
            }

            Cursor.Current = Cursors.Default;
            // "Cancelar" comes back in both cases, but "Voltar" and "Avançar" only after an error,
            // so a finished migration cannot be started again.
            this.btCancelar.Enabled = true;

            if (varclsReturn.HasError)
            {
                this.btVoltar.Enabled = this.btAvancar.Enabled = true;
                funcShowMessage(varclsReturn);
                return;
            }

            // After success the button reads "Fechar"; closing now works because the worker is no
            // longer busy.
            this.btCancelar.Text = "&Fechar";
            MessageBox.Show(this, "Migração concluída. O programa passa a usar o banco de dados [ " + clsDataGeral.funcGetDbaDescrpt(this._DbaType) + " ].", "Banco de Dados", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion Metodos Evento

        #region Metodos Privados

        /// <summary>
        /// Shows one step's panel and sets the buttons for it.
        /// </summary>
        private void funcShowStep(int pStep)
        {
            this._Step = pStep;

            this.pnStep01.Visible = pStep == 1;
            this.pnStep03.Visible = pStep == 3;
            this.pnStep04.Visible = pStep == 4;

            this.btVoltar.Enabled = pStep > 1;
            this.btAvancar.Enabled = true;
            // On step 4 "Avançar" reads "Iniciar" and starts the migration.
            this.btAvancar.Text = pStep == 4 ? "&Iniciar" : "&Avançar";
        }

        /// <summary>
        /// Saves the connection of step 3 into the Configuration row, where the migration and the
        /// switch read it. The password is kept encrypted.
        /// </summary>
        private async System.Threading.Tasks.Task funcSaveConfigAsync()
        {
            var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

            varclsConfig.DbaServer = this._frmStep03.funcGetDbaServer();
            varclsConfig.DbaService = this._frmStep03.funcGetDbaService();
            varclsConfig.DbaPort = this._frmStep03.funcGetDbaPort();
            varclsConfig.DbaUserId = this._frmStep03.funcGetDbaUserId();
            varclsConfig.DbaPassword = new clsSecurity().funcEncryptTextSymetric(this._frmStep03.funcGetDbaPassword());
            varclsConfig.DbaName = this._frmStep03.funcGetDbaName();
            varclsConfig.DbaCreate = clsFunction.funcConvBoolToStr(this._frmStep03.funcGetDbaCreate());
            varclsConfig.DbaConStr = this._frmStep03.funcGetDbaConStr();
            // The date is written month first, with a 24-hour clock and seconds.
            varclsConfig.DateModified = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");

            // Kept for the worker and for the switch after it.
            this._DbaName = varclsConfig.DbaName;

            // A new installation has no Configuration row yet.
            if (string.IsNullOrEmpty(varclsConfig.ID))
            {
                varclsConfig.ID = clsFingerPrint.Value();
                new clsDataConfig().funcInsert(varclsConfig);
            }
            else
            {
                await new clsDataConfig().funcUpdateAsync(varclsConfig);
            }
        }

        private async System.Threading.Tasks.Task funcSetLocalDbaAsync()
        {
            Cursor.Current = Cursors.WaitCursor;
            // The switch to the local database runs without any migration. The form closes only on
            // success; an error keeps it on step 1.
            clsReturn varclsReturn = await this._clsDbaWizard.funcSetLocalDbaAsync();
            Cursor.Current = Cursors.Default;

            if (varclsReturn.HasError)
            {
                funcShowMessage(varclsReturn);
                return;
            }

            MessageBox.Show(this, "O programa passa a usar o banco de dados local (SQLite).", "Banco de Dados", MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Close();
        }

        private void funcShowMessage(clsReturn pclsReturn)
        {
            // The message form is disposed once its modal display ends.
            using (var varfrmMensagem = new frmMensagem(pclsReturn))
            {
                varfrmMensagem.ShowDialog(this);
            }
        }

        #endregion Metodos Privados

        /// <summary>The wizard opened for the choice of the engine.</summary>
        public frmDatabase() : this(enDataType.DbaSelection)
        {
        }
    }
}
