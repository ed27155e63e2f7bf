/*
 * Runs the SQL in the editor against the connection the factory gives, or only the selected part
 * of it. The button and F5 share one path, and the outcome goes both to the status label and to
 * the returned clsReturn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Runs the SQL typed in against the database in use: a query (SELECT, WITH, PRAGMA, SHOW,
    /// EXPLAIN) shows its rows in the grid, any other statement the number of rows it changed.
    /// F5 runs it, as the button does.
    /// </summary>
    public class frmSqlEditor : Form
    {
        /// <summary>
        /// The statement's first word, upper-cased, is compared with these words. For example,
        /// "with x as (...) select" counts as a query, and "UPDATE t set" runs as a non-query.
        /// </summary>
        private static readonly string[] _QueryWords = { "SELECT", "WITH", "PRAGMA", "SHOW", "EXPLAIN" };

        private TextBox txtSql;
        private Button btExecute;
        private DataGridView dgvResult;
        private Label lbStatus;
        private SplitContainer spcEditor;

        public frmSqlEditor()
        {
            InitializeComponent();
        }

        /// <summary>Runs the statement; the result is in the grid and the status line.</summary>
        public async Task<clsReturn> funcExecuteSqlAsync(string pStringSql)
        {
            clsReturn varclsReturn = new clsReturn();
            // A null or blank statement takes the early return with an error message, and
            // ActionDone is not set.
            string varSql = (pStringSql ?? string.Empty).Trim();
            if (varSql.Length == 0)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Digite o comando SQL a executar."));
                lbStatus.Text = varclsReturn.FirstErrorMessage();
                return varclsReturn;
            }

            try
            {
                // The using block disposes the connection whether the statement succeeds or
                // throws. Any exception is then reported by the catch below.
                using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
                {
                    // Splitting on whitespace and '(' makes both "SELECT(1)" and "select\n*" give
                    // SELECT.
                    string varFirstWord = varSql.Split(new[] { ' ', '\t', '\r', '\n', '(' }, StringSplitOptions.RemoveEmptyEntries).First().ToUpper();
                    if (_QueryWords.Contains(varFirstWord))
                    {
                        // Rows come back as dynamic and are cast to dictionaries so that their
                        // column names and values can be read.
                        DataTable varTable = funcGetTable((await varclsDatabase.funcQueryAsync<dynamic>(varSql)).Cast<IDictionary<string, object>>().ToList());
                        dgvResult.DataSource = varTable;
                        lbStatus.Text = varTable.Rows.Count + " linha(s).";
                    }
                    else
                    {
                        int varRows = await varclsDatabase.funcExecuteAsync(varSql, null);
                        // Clearing the grid stops an earlier query's rows from staying on screen
                        // beside a non-query's count.
                        dgvResult.DataSource = null;
                        lbStatus.Text = "Comando executado: " + varRows + " linha(s) afetada(s).";
                    }
                }
                varclsReturn.ActionDone = true;
            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
                lbStatus.Text = "Erro: " + ex.Message;
            }
            return varclsReturn;
        }

        /// <summary>
        /// Columns come only from the first row's keys, and all are typed as string. Null and
        /// DBNull become empty cells. An empty list gives a table with no columns. Rows.Add matches
        /// values by position, so every row must list its values in the first row's key order.
        /// </summary>
        private static DataTable funcGetTable(List<IDictionary<string, object>> pRowList)
        {
            DataTable varTable = new DataTable();
            if (pRowList.Count == 0) { return varTable; }
            foreach (string varColumn in pRowList[0].Keys)
            {
                varTable.Columns.Add(varColumn, typeof(string));
            }
            foreach (IDictionary<string, object> varRow in pRowList)
            {
                varTable.Rows.Add(varRow.Values.Select(r => r == null || r is DBNull ? null : Convert.ToString(r)).ToArray<object>());
            }
            return varTable;
        }

        private async void btExecute_Click(object sender, EventArgs e)
        {
            btExecute.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            // A selection, when there is one, runs instead of the whole text, so one statement can
            // be picked out of several.
            await funcExecuteSqlAsync(txtSql.SelectionLength > 0 ? txtSql.SelectedText : txtSql.Text);
            Cursor.Current = Cursors.Default;
            btExecute.Enabled = true;
        }

        /// <summary>
        /// KeyPreview lets the form see F5 before the text box does, and Handled stops it there.
        /// PerformClick reuses the button's handler, which does not fire while the button is
        /// disabled during a run.
        /// </summary>
        private void frmSqlEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                btExecute.PerformClick();
            }
        }

        private void InitializeComponent()
        {
            this.txtSql = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10F), AcceptsTab = true, WordWrap = false };
            this.dgvResult = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
            this.spcEditor = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            this.spcEditor.Panel1.Controls.Add(this.txtSql);
            this.spcEditor.Panel2.Controls.Add(this.dgvResult);
            this.btExecute = new Button { Location = new Point(8, 6), Size = new Size(110, 25), Text = "Executar (F5)" };
            this.lbStatus = new Label { Location = new Point(128, 10), Size = new Size(640, 20), Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
            Panel varTop = new Panel { Dock = DockStyle.Top, Height = 36 };
            varTop.Controls.AddRange(new Control[] { this.btExecute, this.lbStatus });
            this.btExecute.Click += btExecute_Click;
            this.Controls.Add(this.spcEditor);
            this.Controls.Add(varTop);
            this.ClientSize = new Size(780, 520);
            this.KeyPreview = true;
            this.KeyDown += frmSqlEditor_KeyDown;
            // The editor takes the top third once the form has its size.
            this.Load += (sender, e) => this.spcEditor.SplitterDistance = this.spcEditor.Height / 3;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DBA : Editor SQL";
        }
    }
}
