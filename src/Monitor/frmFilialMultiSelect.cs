/*
 * Lists companies with checkboxes and records the checked ones by CNPJ in a set kept apart from
 * the list view. Because of that set, rebuilding the view for a search neither loses nor invents
 * checks. The search box and the mark-all box act only on the rows currently shown, and the caller
 * gets the result in the original list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Picks companies from a list by checking them; funcGetFilialList gives the checked ones.
    /// pShowSearch shows a box that filters the list by name or CNPJ (the checks stay), and
    /// pShowMarkAll a box that checks or clears every company shown.
    /// </summary>
    public class frmFilialMultiSelect : Form
    {
        private List<FilialView> _FilialList;
        /// <summary>
        /// Holds CNPJs, so companies that share a CNPJ are checked and unchecked together.
        /// </summary>
        private HashSet<string> _Checked = new HashSet<string>();
        /// <summary>
        /// True while funcFillList rebuilds the rows, so the ItemChecked handler ignores the checks
        /// that are restored from _Checked.
        /// </summary>
        private bool _Filling;

        private TextBox txtSearch;
        private CheckBox ckMarkAll;
        private ListView lstFiliais;
        private Button btSalvar;
        private Button btCancelar;

        public frmFilialMultiSelect(List<FilialView> pFilialList, bool pShowSearch, bool pShowMarkAll)
        {
            _FilialList = pFilialList ?? new List<FilialView>();
            InitializeComponent();
            txtSearch.Visible = pShowSearch;
            ckMarkAll.Visible = pShowMarkAll;
            // The form is not shown yet, so txtSearch.Visible reads false here and the first fill
            // lists every company.
            funcFillList();
        }

        private void InitializeComponent()
        {
            this.txtSearch = new TextBox { Location = new Point(10, 10), Size = new Size(330, 21), Name = "txtSearch" };
            this.ckMarkAll = new CheckBox { Location = new Point(350, 12), AutoSize = true, Text = "Marcar todas", Name = "ckMarkAll" };
            this.lstFiliais = new ListView { Location = new Point(10, 40), Size = new Size(470, 280), View = View.Details, CheckBoxes = true, FullRowSelect = true, HideSelection = false, Name = "lstFiliais" };
            this.lstFiliais.Columns.Add("CNPJ", 150);
            this.lstFiliais.Columns.Add("Nome", 300);
            this.btSalvar = new Button { Location = new Point(370, 330), Size = new Size(110, 35), Text = "&Confirmar", Name = "btSalvar", DialogResult = DialogResult.OK, Font = new Font("Verdana", 8.25F, FontStyle.Bold) };
            this.btCancelar = new Button { Location = new Point(10, 330), Size = new Size(110, 35), Text = "&Cancelar", Name = "btCancelar", DialogResult = DialogResult.Cancel };
            this.txtSearch.TextChanged += (s, e) => funcFillList();
            this.ckMarkAll.CheckedChanged += (s, e) => { foreach (ListViewItem varItem in lstFiliais.Items) { varItem.Checked = ckMarkAll.Checked; } };
            this.lstFiliais.ItemChecked += new ItemCheckedEventHandler(this.lstFiliais_ItemChecked);

            this.Controls.AddRange(new Control[] { this.txtSearch, this.ckMarkAll, this.lstFiliais, this.btCancelar, this.btSalvar });
            this.AcceptButton = this.btSalvar;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new Size(490, 375);
            this.Font = new Font("Verdana", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFilialMultiSelect";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Seleção de Empresas";
        }

        /// <summary>Shows the companies that hold the search text in their name or CNPJ, keeping their checks.</summary>
        private void funcFillList()
        {
            string varSearch = txtSearch.Visible ? txtSearch.Text.Trim() : "";
            _Filling = true;
            lstFiliais.BeginUpdate();
            lstFiliais.Items.Clear();
            foreach (FilialView varFilial in _FilialList.Where(r => varSearch == "" || clsFunction.Contains(r.Nome, varSearch, true) || clsFunction.Contains(r.CNPJ, varSearch)))
            {
                // The CNPJ is formatted only when it is all digits; any other value is shown as
                // stored.
                ListViewItem varItem = new ListViewItem(new[] { clsFunction.funcGetValue(varFilial.CNPJ).All(char.IsDigit) ? clsFunction.funcFormatDoc(varFilial.CNPJ) : varFilial.CNPJ, varFilial.Nome }) { Tag = varFilial };
                varItem.Checked = _Checked.Contains(varFilial.CNPJ);
                lstFiliais.Items.Add(varItem);
            }
            lstFiliais.EndUpdate();
            _Filling = false;
        }

        private void lstFiliais_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_Filling) { return; }
            string varCnpj = ((FilialView)e.Item.Tag).CNPJ;
            if (e.Item.Checked) { _Checked.Add(varCnpj); } else { _Checked.Remove(varCnpj); }
        }

        /// <summary>The checked companies, in the list's order.</summary>
        public List<FilialView> funcGetFilialList()
        {
            // A checked company stays in the result even when the current search hides it.
            return _FilialList.Where(r => _Checked.Contains(r.CNPJ)).ToList();
        }
    }
}
