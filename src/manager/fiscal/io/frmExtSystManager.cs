/*
 * Maintains the list of external systems and the companies each one serves. funcLoadAsync refills
 * the company checklist and the system list, then selects a row, and the list's selection event
 * hands that system to funcShowAsync. funcShowAsync copies the system into the fields, checks its
 * linked companies and keeps it in _clsExtSyst. Saving validates the fields with funcCheck, writes
 * them back into that same object, stores the system and then its company links, and reloads with
 * the saved system selected. New and delete also pass through funcShowAsync or funcLoadAsync, so
 * _clsExtSyst is the system whose fields are on screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor;
using srv.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// The external (fiscal bookkeeping) systems: lists them, adds, edits and deletes them. A
    /// system has a name, its connection (the web API's address and login) and the companies it
    /// serves (all, or those checked).
    /// </summary>
    public class frmExtSystManager : Form
    {
        private ListBox lbxSystems;
        private Label lbName, lbUrl, lbUser, lbPassword, lbFilial, lbStatus;
        private TextBox txtName, txtUrl, txtUser, txtPassword;
        private CheckBox chkAllCompanies;
        private CheckedListBox clbFilial;
        private Button btNew, btSave, btDelete, btClose;

        /// <summary>
        /// Set only by funcShowAsync, and btSave_Click writes the fields into it. An existing
        /// system is therefore changed in place, while a new one is the blank object shown by New
        /// or by an empty list.
        /// </summary>
        private ExtSyst _clsExtSyst;

        public frmExtSystManager()
        {
            InitializeComponent();
            // Loads with no preferred id, so the first system in the list gets selected.
            this.Load += async (s, e) => await funcLoadAsync(null);
        }

        private async Task funcLoadAsync(string pSelectId)
        {
            clbFilial.Items.Clear();
            // The company checklist is filled before the systems, so its items exist when the
            // selection below makes funcShowAsync check them.
            foreach (FilialView varFilial in await new clsDataFilial().funcGetListAsync(false, true))
            {
                clbFilial.Items.Add(new clsListItem(varFilial.CNPJ, varFilial.CNPJ + " - " + varFilial.Nome));
            }

            List<ExtSyst> varList = await new clsDataExtSyst().funcGetListAsync();
            lbxSystems.Items.Clear();
            foreach (ExtSyst varItem in varList)
            {
                // Each row carries the system object itself, which the selection handler passes to
                // funcShowAsync.
                lbxSystems.Items.Add(new clsListItem(varItem.ID, varItem.Name) { Object = varItem });
            }

            // Prefers the row whose key equals pSelectId and otherwise takes the first row. After
            // saving system "7", that row is selected again; after a delete (null id), the first
            // row is. Setting SelectedItem raises the selection event, which shows the system.
            clsListItem varSelect = lbxSystems.Items.Cast<clsListItem>().FirstOrDefault(r => r.Key == pSelectId) ?? lbxSystems.Items.Cast<clsListItem>().FirstOrDefault();
            // With no systems at all, a blank API-type system is shown instead, so the form can
            // add the first one.
            if (varSelect != null)
                lbxSystems.SelectedItem = varSelect;
            else
                await funcShowAsync(new ExtSyst { ConnType = clsConnectFactory.consConnTypeApi });
        }

        private async Task funcShowAsync(ExtSyst pclsExtSyst)
        {
            _clsExtSyst = pclsExtSyst;
            txtName.Text = pclsExtSyst.Name;
            txtUrl.Text = pclsExtSyst.ApiUrl;
            txtUser.Text = pclsExtSyst.ApiUser;
            txtPassword.Text = pclsExtSyst.ApiPassword;
            // ForAllCompanies holds "X" or empty, as btSave_Click writes it, and any non-empty
            // value counts as checked.
            chkAllCompanies.Checked = !clsFunction.IsEmpty(pclsExtSyst.ForAllCompanies);

            // A system without an ID has no links. Otherwise its linked company IDs are read and
            // matched against each checklist key, which also unchecks every company that is not
            // linked.
            List<string> varLinked = clsFunction.IsEmpty(pclsExtSyst.ID) ? new List<string>() : (await new clsDataExtSystFilial().funcGetListByExtSystAsync(pclsExtSyst.ID)).Select(r => r.FilialId).ToList();
            for (int i = 0; i < clbFilial.Items.Count; i++)
            {
                clbFilial.SetItemChecked(i, varLinked.Contains(((clsListItem)clbFilial.Items[i]).Key));
            }
            clbFilial.Enabled = !chkAllCompanies.Checked;
            // Delete is offered only for a system that already has an ID.
            btDelete.Enabled = !clsFunction.IsEmpty(pclsExtSyst.ID);
            lbStatus.Text = string.Empty;
        }

        /// <summary>The message of what is missing or wrong in the form; null when it can be saved.</summary>
        private string funcCheck()
        {
            if (clsFunction.IsEmpty(txtName.Text.Trim()))
                return "Informe o nome do sistema externo.";
            if (!Uri.TryCreate(txtUrl.Text.Trim(), UriKind.Absolute, out Uri varUri) || (varUri.Scheme != Uri.UriSchemeHttp && varUri.Scheme != Uri.UriSchemeHttps))
                return "Informe o endereço (http/https) da API do sistema externo.";
            if (!chkAllCompanies.Checked && clbFilial.CheckedItems.Count == 0)
                return "Marque as empresas atendidas pelo sistema externo, ou todas as empresas.";
            return null;
        }

        private async void btSave_Click(object sender, EventArgs e)
        {
            string varError = funcCheck();
            if (varError != null)
            {
                lbStatus.ForeColor = Color.Firebrick;
                lbStatus.Text = varError;
                return;
            }

            _clsExtSyst.Name = txtName.Text.Trim();
            // The connection type is always forced to the API type, whatever the object held.
            _clsExtSyst.ConnType = clsConnectFactory.consConnTypeApi;
            _clsExtSyst.ApiUrl = txtUrl.Text.Trim();
            _clsExtSyst.ApiUser = txtUser.Text;
            _clsExtSyst.ApiPassword = txtPassword.Text;
            _clsExtSyst.ForAllCompanies = chkAllCompanies.Checked ? "X" : string.Empty;

            await new clsDataExtSyst().funcSaveAsync(_clsExtSyst);
            // The links are written after the system, by its ID. Serving all companies stores an
            // empty link list rather than one entry per company.
            await new clsDataExtSystFilial().funcSetListAsync(_clsExtSyst.ID, chkAllCompanies.Checked ? new List<string>() : clbFilial.CheckedItems.Cast<clsListItem>().Select(r => r.Key).ToList());

            // The reload reselects the saved system, and funcShowAsync clears the status, so the
            // success text has to be set after it.
            await funcLoadAsync(_clsExtSyst.ID);
            lbStatus.ForeColor = Color.DarkGreen;
            lbStatus.Text = "Sistema externo gravado.";
        }

        private async void btNew_Click(object sender, EventArgs e)
        {
            // The clear-selection event is ignored by the handler, so only the blank system below
            // reaches the fields.
            lbxSystems.ClearSelected();
            await funcShowAsync(new ExtSyst { ConnType = clsConnectFactory.consConnTypeApi });
            txtName.Focus();
        }

        private async void btDelete_Click(object sender, EventArgs e)
        {
            // There is nothing to delete for an unsaved or missing system.
            if (clsFunction.IsEmpty(_clsExtSyst?.ID))
                return;
            if (MessageBox.Show(this, $"Excluir o sistema externo {_clsExtSyst.Name}?", "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            await new clsDataExtSyst().funcDeleteAsync(_clsExtSyst);
            // With no preferred id, the first remaining system is selected, or a blank one if none
            // is left.
            await funcLoadAsync(null);
        }

        private async void lbxSystems_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a real row is shown; the event fired with nothing selected, as after
            // ClearSelected, is ignored.
            if (lbxSystems.SelectedItem is clsListItem varItem)
                await funcShowAsync((ExtSyst)varItem.Object);
        }

        private void InitializeComponent()
        {
            this.lbxSystems = new ListBox { Name = "lbxSystems", Location = new Point(12, 12), Size = new Size(200, 342), IntegralHeight = false };
            this.lbName = new Label { Text = "Nome", Location = new Point(224, 12), Size = new Size(110, 20) };
            this.txtName = new TextBox { Name = "txtName", Location = new Point(340, 10), Size = new Size(300, 22) };
            this.lbUrl = new Label { Text = "Endereço da API", Location = new Point(224, 40), Size = new Size(110, 20) };
            this.txtUrl = new TextBox { Name = "txtUrl", Location = new Point(340, 38), Size = new Size(300, 22) };
            this.lbUser = new Label { Text = "Usuário", Location = new Point(224, 68), Size = new Size(110, 20) };
            this.txtUser = new TextBox { Name = "txtUser", Location = new Point(340, 66), Size = new Size(300, 22) };
            this.lbPassword = new Label { Text = "Senha", Location = new Point(224, 96), Size = new Size(110, 20) };
            this.txtPassword = new TextBox { Name = "txtPassword", Location = new Point(340, 94), Size = new Size(300, 22), UseSystemPasswordChar = true };
            this.chkAllCompanies = new CheckBox { Name = "chkAllCompanies", Text = "Atende todas as empresas", Location = new Point(340, 122), Size = new Size(300, 22) };
            this.lbFilial = new Label { Text = "Empresas", Location = new Point(224, 150), Size = new Size(110, 20) };
            this.clbFilial = new CheckedListBox { Name = "clbFilial", Location = new Point(340, 150), Size = new Size(300, 164), CheckOnClick = true, IntegralHeight = false };
            this.lbStatus = new Label { Name = "lbStatus", Location = new Point(224, 324), Size = new Size(416, 30) };
            this.btNew = new Button { Name = "btNew", Text = "Novo", Location = new Point(12, 366), Size = new Size(90, 27) };
            this.btDelete = new Button { Name = "btDelete", Text = "Excluir", Location = new Point(122, 366), Size = new Size(90, 27) };
            this.btSave = new Button { Name = "btSave", Text = "Salvar", Location = new Point(450, 366), Size = new Size(90, 27) };
            this.btClose = new Button { Name = "btClose", Text = "Fechar", Location = new Point(550, 366), Size = new Size(90, 27), DialogResult = DialogResult.Cancel };
            this.lbxSystems.SelectedIndexChanged += lbxSystems_SelectedIndexChanged;
            this.chkAllCompanies.CheckedChanged += (s, e) => clbFilial.Enabled = !chkAllCompanies.Checked;
            this.btNew.Click += btNew_Click;
            this.btSave.Click += btSave_Click;
            this.btDelete.Click += btDelete_Click;
            this.Controls.AddRange(new Control[] { lbxSystems, lbName, txtName, lbUrl, txtUrl, lbUser, txtUser, lbPassword, txtPassword, chkAllCompanies, lbFilial, clbFilial, lbStatus, btNew, btDelete, btSave, btClose });
            this.CancelButton = btClose;
            this.ClientSize = new Size(652, 405);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sistemas Externos (Escrituração Fiscal)";
        }

        /// <summary>A row of the lists: the key, the text shown and the object it stands for.</summary>
        private class clsListItem
        {
            public string Key { get; }
            public string Text { get; }
            public object Object { get; set; }
            public clsListItem(string pKey, string pText) { Key = pKey; Text = pText; }
            /// <summary>
            /// ToString is what the ListBox and CheckedListBox display, so rows show Text while Key
            /// stays available for matching.
            /// </summary>
            public override string ToString() => Text;
        }
    }
}
