/*
 * Shows the messages of an earlier run passed in by the caller, then lists the tables read through
 * the database class the factory returns. "Aplicar alterações" calls funcInitializeAsync(true,
 * true) on a new database instance and shows that run's messages in place of the earlier ones. It
 * then reloads the table list; the status label gets a success prefix only when the run had no
 * error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// The changes of the database's structure: the tables of the database in use and the
    /// program's script (SqlScript) applied to it again, each failing change reported while the
    /// others still run. Opened with the result of an earlier run, it shows its messages first.
    /// </summary>
    public class frmChangeManager : Form
    {
        /// <summary>
        /// May be null; funcShowMessages then leaves the message list empty.
        /// </summary>
        private readonly clsReturn _clsReturn;
        private ListView lvTables, lvMessages;
        private Button btApply, btClose;
        private Label lbStatus;

        public frmChangeManager(clsReturn pclsReturn)
        {
            _clsReturn = pclsReturn;
            InitializeComponent();
        }

        private async void frmChangeManager_Load(object sender, EventArgs e)
        {
            // The messages appear before the awaited table load, so the earlier result is visible
            // while the tables are read.
            funcShowMessages(_clsReturn);
            await funcLoadTablesAsync();
        }

        /// <summary>Lists the tables of the database in use.</summary>
        public async Task<List<string>> funcLoadTablesAsync()
        {
            using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
            {
                clsReturn varclsReturn = await varclsDatabase.funcGetTablesAsync();
                // If "Object" is missing or not a string list, an empty list is used, so the view
                // still clears and the count reads 0.
                List<string> varTableList = (varclsReturn.GetObject("Object") as List<string>) ?? new List<string>();
                lvTables.Items.Clear();
                lvTables.Items.AddRange(varTableList.OrderBy(r => r).Select(r => new ListViewItem(r)).ToArray());
                // On error the status shows the first error message instead of the count. For
                // example, 12 tables give "12 tabela(s) em " followed by the engine's description.
                lbStatus.Text = varclsReturn.HasError ? varclsReturn.FirstErrorMessage() : varTableList.Count + " tabela(s) em " + clsDataGeral.funcGetDbaDescrpt(varclsDatabase.funcGetDbaType()) + ".";
                return varTableList;
            }
        }

        /// <summary>Applies the program's structure to the database in use, going on past a failing change.</summary>
        public async Task<clsReturn> funcApplyChangesAsync()
        {
            clsReturn varclsReturn;
            // This instance is disposed before the reload below, which opens an instance of its
            // own.
            using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
            {
                varclsReturn = await varclsDatabase.funcInitializeAsync(true, true);
            }
            funcShowMessages(varclsReturn);
            await funcLoadTablesAsync();
            // The prefix is added after funcLoadTablesAsync has rewritten the label, so the table
            // count stays after it.
            if (!varclsReturn.HasError) { lbStatus.Text = "Estrutura do banco de dados atualizada. " + lbStatus.Text; }
            return varclsReturn;
        }

        private void funcShowMessages(clsReturn pclsReturn)
        {
            lvMessages.Items.Clear();
            // The list is cleared before the null check, so a null result leaves it empty rather
            // than stale.
            if (pclsReturn == null) { return; }
            foreach (clsMessage varMessage in pclsReturn.Messages)
            {
                lvMessages.Items.Add(new ListViewItem(new[] { varMessage.Type, varMessage.Message }));
            }
        }

        private async void btApply_Click(object sender, EventArgs e)
        {
            btApply.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            await funcApplyChangesAsync();
            Cursor.Current = Cursors.Default;
            btApply.Enabled = true;
        }

        private void InitializeComponent()
        {
            this.lvTables = new ListView { Location = new Point(12, 12), Size = new Size(200, 330), View = View.Details, HeaderStyle = ColumnHeaderStyle.Nonclickable, FullRowSelect = true };
            this.lvTables.Columns.Add("Tabela", 175);
            this.lvMessages = new ListView { Location = new Point(222, 12), Size = new Size(450, 330), View = View.Details, HeaderStyle = ColumnHeaderStyle.Nonclickable, FullRowSelect = true };
            this.lvMessages.Columns.Add("Tipo", 45);
            this.lvMessages.Columns.Add("Mensagem", 380);
            this.lbStatus = new Label { Location = new Point(12, 352), Size = new Size(400, 35) };
            this.btApply = new Button { Location = new Point(422, 352), Size = new Size(150, 25), Text = "Aplicar alterações" };
            this.btClose = new Button { Location = new Point(582, 352), Size = new Size(90, 25), Text = "Fechar", DialogResult = DialogResult.Cancel };
            this.btApply.Click += btApply_Click;
            this.Controls.AddRange(new Control[] { lvTables, lvMessages, lbStatus, btApply, btClose });
            this.CancelButton = btClose;
            this.ClientSize = new Size(684, 392);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DBA : Alterações da Estrutura";
            this.Load += frmChangeManager_Load;
        }
    }
}
