/*
 * The constructor builds the controls and selects the starting tab. On load, this machine's
 * Configuration row is read once into varConfiguration and each page is filled from it: scan
 * interval, parallel threads, database fields, proxy and the installed plugins. Saving checks the
 * proxy port and the XML folder, copies the controls back into that same object, and inserts or
 * updates it depending on whether it already has an ID. Only a successful write closes the dialog
 * with OK. The database type and file storage are read-only here; only the XML folder can be
 * edited, and only when the files are kept in a folder.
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
    /// Settings dialog of this machine's Configuration row: scan interval and parallel work, the
    /// database and where the XML files are kept, and the proxy; the constructor argument selects
    /// the tab shown first.
    /// </summary>
    public class frmConfig : Form
    {
        /// <summary>
        /// The tab the dialog opens on.
        /// </summary>
        public enum enTabConfig
        {
            ProxyData,
            /// <summary>
            /// varTabConfig and RightNow have no page of their own; the constructor opens them on
            /// the Geral tab.
            /// </summary>
            varTabConfig,
            RightNow,
            Database,
            varTabPlugins
        }

        /// <summary>The scan intervals the main form's timer knows (Configuration.DocScanType).</summary>
        private List<srv.fiscal.io.clsSrvGeral.clsTimeItem> varScanTypeList = new List<srv.fiscal.io.clsSrvGeral.clsTimeItem>();

        /// <summary>
        /// Save writes into this same object, so any field this dialog does not show keeps the
        /// value that was read.
        /// </summary>
        private Configuration varConfiguration;

        private TabControl tcConfig;
        private TabPage tpProxy;
        private TabPage tpGeral;
        private TabPage tpDatabase;
        private ComboBox cbDocScanType;
        private CheckBox chkParallel;
        private NumericUpDown nuThreads;
        private TextBox txDbaType;
        private TextBox txDbaFileStore;
        private TextBox txDbaFileFolder;
        private TextBox txProxyAddress;
        private TextBox txProxyPort;
        private TextBox txUserID;
        private TextBox txSenha;
        private TextBox txDominio;
        private Button btSalvar;
        private Button btCancelar;

        //----------------------------------------------------
        public frmConfig(enTabConfig pTabConfig)
        {
            InitializeComponent();
            // Any value other than ProxyData, Database and varTabPlugins opens the Geral tab.
            if (pTabConfig == enTabConfig.ProxyData)
            {
                this.tcConfig.SelectedTab = this.tpProxy;
            }
            else if (pTabConfig == enTabConfig.Database)
            {
                this.tcConfig.SelectedTab = this.tpDatabase;
            }
            else if (pTabConfig == enTabConfig.varTabPlugins)
            {
                // tpPlugins is created in InitializeComponent, which runs above, so the page
                // already exists here.
                this.tcConfig.SelectedTab = this.tpPlugins;
            }
            else
            {
                this.tcConfig.SelectedTab = this.tpGeral;
            }
        }

        //----------------------------------------------------
        private async void frmConfig_Load(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private async Task funcLoadViewAsync()
        {
            this.varConfiguration = await new clsDataConfig().funcGetItemByKeyAsync();
            // The proxy fields are shown as stored, with no trimming or defaults.
            this.txProxyAddress.Text = this.varConfiguration.ProxyAddress;
            this.txProxyPort.Text    = this.varConfiguration.ProxyPort;
            this.txUserID.Text       = this.varConfiguration.UserID;
            this.txSenha.Text        = this.varConfiguration.Senha;
            this.txDominio.Text      = this.varConfiguration.Dominio;

            // The interval list is built from funcHasFiscalServerAsync's answer, so the choices
            // offered can differ from machine to machine.
            this.varScanTypeList = srv.fiscal.io.clsSrvGeral.funcGetTimeList(await new srv.fiscal.io.clsWorkProcService().funcHasFiscalServerAsync(), true);
            // Only the names go into the combo, so a combo index is also an index into
            // varScanTypeList, which save relies on.
            this.cbDocScanType.Items.AddRange(this.varScanTypeList.Select(r => (object)r.Name).ToArray());
            // An unknown or empty DocScanType makes FindIndex return -1, which Math.Max turns into
            // the first interval.
            this.cbDocScanType.SelectedIndex = Math.Max(0, this.varScanTypeList.FindIndex(r => clsFunction.IsEqual(r.Value, this.varConfiguration.DocScanType)));
            this.chkParallel.Checked = clsFunction.funcConvStrToBool(this.varConfiguration.ParallelProcess);
            // The stored count is clamped to the box's range of 1 to 16. For example, "40" shows
            // 16 and "0" shows 1.
            this.nuThreads.Value     = Math.Min(this.nuThreads.Maximum, Math.Max(this.nuThreads.Minimum, clsFunction.funcConvStrToInt(this.varConfiguration.ParallelThreads)));
            this.nuThreads.Enabled   = this.chkParallel.Checked;
            this.txDbaType.Text       = clsFunction.funcGetValue(this.varConfiguration.DbaType, "SQLLITE");
            this.txDbaFileStore.Text  = clsFunction.IsEqual(clsFunction.funcGetDbaFileStore(this.varConfiguration), "FOLDER") ? "Pasta" : "Banco de dados";
            this.txDbaFileFolder.Text = this.varConfiguration.DbaFileFolder;
            // The folder box's Enabled state is also the flag save uses to decide whether to check
            // and store the folder.
            this.txDbaFileFolder.Enabled = clsFunction.IsEqual(clsFunction.funcGetDbaFileStore(this.varConfiguration), "FOLDER");
            // The plugins load last and catch their own errors, so a plugin failure leaves the
            // settings above filled.
            funcLoadPlugins();
        }

        //----------------------------------------------------
        private async void btSalvar_Click(object sender, EventArgs e)
        {
            // Both values are trimmed. The port is checked only when an address is given, so with
            // no address any port text is saved.
            string varAddress = this.txProxyAddress.Text.Trim();
            string varPort    = this.txProxyPort.Text.Trim();

            // The proxy helpers turn a non-numeric port into 0, so it is refused here instead.
            if (!String.IsNullOrEmpty(varAddress) && !int.TryParse(varPort, out int varIntPort))
            {
                MessageBox.Show(this, "Confirme os dados antes de continuar" + Environment.NewLine + "--> A porta do proxy deve ser numérica !!!",
                                "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.txProxyPort.Focus();
                return;
            }

            // The XML folder is only kept when the files live in a folder, and it must exist.
            string varFileFolder = this.txDbaFileFolder.Text.Trim();
            if (this.txDbaFileFolder.Enabled && (String.IsNullOrEmpty(varFileFolder) || !System.IO.Directory.Exists(clsFunction.funcFixFilePath(varFileFolder))))
            {
                MessageBox.Show(this, "Confirme os dados antes de continuar" + Environment.NewLine + "--> A pasta dos arquivos XML não existe !!!",
                                "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The folder box is on the database tab, which is selected first so the focused
                // box is visible.
                this.tcConfig.SelectedTab = this.tpDatabase;
                this.txDbaFileFolder.Focus();
                return;
            }

            // A SelectedIndex of -1 (no choice) is mapped to the first interval, the same fallback
            // load uses.
            this.varConfiguration.DocScanType     = this.varScanTypeList[Math.Max(0, this.cbDocScanType.SelectedIndex)].Value;
            this.varConfiguration.ParallelProcess = clsFunction.funcConvBoolToStr(this.chkParallel.Checked);
            // With parallel processing off, the count is stored as empty and the old number is
            // dropped; checked with 4 threads, "4" is stored.
            this.varConfiguration.ParallelThreads = this.chkParallel.Checked ? ((int)this.nuThreads.Value).ToString() : string.Empty;
            // When the XML files are kept in the database, the stored folder is left as it was.
            if (this.txDbaFileFolder.Enabled)
            {
                this.varConfiguration.DbaFileFolder = varFileFolder;
            }

            // The password is stored as typed: clsWebProxy and the FTP/e-mail clients read it as plain text.
            this.varConfiguration.ProxyAddress = varAddress;
            this.varConfiguration.ProxyPort    = varPort;
            this.varConfiguration.UserID       = this.txUserID.Text.Trim();
            // Unlike the other proxy fields, the password is not trimmed, so spaces at its ends
            // are kept.
            this.varConfiguration.Senha        = this.txSenha.Text;
            this.varConfiguration.Dominio      = this.txDominio.Text.Trim();

            try
            {
                clsDataConfig varclsDataConfig = new clsDataConfig();
                // A new database has no Configuration row yet; the first save creates this machine's row.
                if (String.IsNullOrEmpty(this.varConfiguration.ID))
                {
                    // The ID is set on varConfiguration itself, so if this dialog saves again it
                    // takes the update branch.
                    this.varConfiguration.ID = clsFingerPrint.Value();
                    varclsDataConfig.funcInsert(this.varConfiguration);
                }
                else
                {
                    await varclsDataConfig.funcUpdateAsync(this.varConfiguration);
                }
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open. The entered values have already been copied
                // into varConfiguration, so a retry writes them again.
                MessageBox.Show(this, "Não foi possível salvar a configuração: " + ex.Message, "Erro",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        //----------------------------------------------------
        private void btCancelar_Click(object sender, EventArgs e)
        {
            // Nothing is written; varConfiguration is only changed by save.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        //----------------------------------------------------
        private TextBox funcAddField(string pLabel, int pTop, int pWidth)
        {
            // The overload without a page puts the field on the proxy tab.
            return funcAddField(this.tpProxy, pLabel, pTop, pWidth);
        }

        //----------------------------------------------------
        private TextBox funcAddField(TabPage pPage, string pLabel, int pTop, int pWidth)
        {
            // The label sits 3 pixels below the top of its box at x 16, and every box starts at x
            // 130.
            pPage.Controls.Add(new Label { Text = pLabel, Location = new Point(16, pTop + 3), AutoSize = true });
            TextBox varTextBox = new TextBox { Location = new Point(130, pTop), Width = pWidth };
            pPage.Controls.Add(varTextBox);
            return varTextBox;
        }

        //----------------------------------------------------
        private void chkParallel_CheckedChanged(object sender, EventArgs e)
        {
            // The same rule is applied on load, so the thread count can be edited only while
            // parallel processing is on.
            this.nuThreads.Enabled = this.chkParallel.Checked;
        }

        //----------------------------------------------------
        private void InitializeComponent()
        {
            this.tcConfig = new TabControl { Location = new Point(12, 12), Size = new Size(420, 230) };
            this.tpProxy  = new TabPage("Proxy") { Name = "tpProxy", Padding = new Padding(3) };
            this.tpGeral    = new TabPage("Geral") { Name = "tpGeral", Padding = new Padding(3) };
            this.tpDatabase = new TabPage("Banco de dados") { Name = "tpDatabase", Padding = new Padding(3) };
            this.tpPlugins  = new TabPage("Plugins") { Name = "tpPlugins", Padding = new Padding(3) };
            this.tcConfig.TabPages.Add(this.tpGeral);
            this.tcConfig.TabPages.Add(this.tpDatabase);
            this.tcConfig.TabPages.Add(this.tpProxy);
            this.tcConfig.TabPages.Add(this.tpPlugins);

            this.tpGeral.Controls.Add(new Label { Text = "Busca de documentos:", Location = new Point(16, 43), AutoSize = true });
            this.cbDocScanType = new ComboBox { Location = new Point(160, 40), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            this.tpGeral.Controls.Add(this.cbDocScanType);
            this.chkParallel = new CheckBox { Text = "Processamento paralelo", Location = new Point(16, 80), AutoSize = true };
            this.chkParallel.CheckedChanged += new EventHandler(this.chkParallel_CheckedChanged);
            this.tpGeral.Controls.Add(this.chkParallel);
            this.tpGeral.Controls.Add(new Label { Text = "Tarefas simultâneas:", Location = new Point(16, 113), AutoSize = true });
            this.nuThreads = new NumericUpDown { Location = new Point(160, 110), Width = 60, Minimum = 1, Maximum = 16, Value = 1 };
            this.tpGeral.Controls.Add(this.nuThreads);

            this.txDbaType       = funcAddField(this.tpDatabase, "Banco de dados:", 40, 180);
            this.txDbaFileStore  = funcAddField(this.tpDatabase, "Arquivos XML em:", 70, 180);
            this.txDbaFileFolder = funcAddField(this.tpDatabase, "Pasta dos XML:", 100, 270);
            this.txDbaType.ReadOnly = this.txDbaFileStore.ReadOnly = true;
            this.tpDatabase.Controls.Add(new Label { Text = "A troca de banco ou de armazenamento é feita no assistente de banco de dados.", Location = new Point(16, 140), Size = new Size(390, 30) });

            this.tpProxy.Controls.Add(new Label { Text = "Deixe o endereço em branco para usar o proxy do sistema.", Location = new Point(16, 12), AutoSize = true });
            this.txProxyAddress = funcAddField("Endereço:", 40, 260);
            this.txProxyPort    = funcAddField("Porta:", 70, 80);
            this.txUserID       = funcAddField("Usuário:", 100, 180);
            this.txSenha        = funcAddField("Senha:", 130, 180);
            this.txSenha.UseSystemPasswordChar = true;
            this.txDominio      = funcAddField("Domínio:", 160, 180);

            this.lbPluginFolder = new Label { Location = new Point(16, 12), Size = new Size(380, 30) };
            this.lvPlugins = new ListView { Name = "lvPlugins", Location = new Point(16, 45), Size = new Size(380, 145), View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            this.lvPlugins.Columns.Add("Plugin", 130);
            this.lvPlugins.Columns.Add("Botões", 245);
            this.tpPlugins.Controls.Add(this.lbPluginFolder);
            this.tpPlugins.Controls.Add(this.lvPlugins);

            this.btSalvar   = new Button { Text = "Salvar", Location = new Point(276, 252), Size = new Size(75, 25) };
            this.btCancelar = new Button { Text = "Cancelar", Location = new Point(357, 252), Size = new Size(75, 25) };
            this.btSalvar.Click   += new EventHandler(this.btSalvar_Click);
            this.btCancelar.Click += new EventHandler(this.btCancelar_Click);

            this.Controls.Add(this.tcConfig);
            this.Controls.Add(this.btSalvar);
            this.Controls.Add(this.btCancelar);
            this.AcceptButton    = this.btSalvar;
            this.CancelButton    = this.btCancelar;
            this.ClientSize      = new Size(444, 289);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox     = false;
            this.MinimizeBox     = false;
            this.ShowInTaskbar   = false;
            this.StartPosition   = FormStartPosition.CenterParent;
            this.Text            = "Configurações";
            this.Load           += new EventHandler(this.frmConfig_Load);
        }

        /// <summary>
        /// Fields of the plugins page; InitializeComponent creates them alongside the other
        /// controls.
        /// </summary>
        private TabPage tpPlugins;
        private Label lbPluginFolder;
        private ListView lvPlugins;

        //----------------------------------------------------
        /// <summary>
        /// The plugins page: the extensions found in the profile's "Plugins" folder
        /// (plugin.fiscal.io.clsPluginService), each with the buttons it adds to the plugins menu.
        /// </summary>
        private void funcLoadPlugins()
        {
            // The list is cleared first, so loading again never duplicates rows.
            this.lvPlugins.Items.Clear();
            try
            {
                // The label shows the path that clsFileManager returns for consPluginFolder,
                // passed through funcFixFilePath.
                this.lbPluginFolder.Text = "Plugins instalados na pasta: " + clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(plugin.fiscal.io.clsPluginService.consPluginFolder, true));
                foreach (plugin.fiscal.io.intPlugin varPlugin in new plugin.fiscal.io.clsPluginService().funcGetPluginList())
                {
                    // Tag keeps the plugin object on its row.
                    ListViewItem varItem = new ListViewItem(varPlugin.Name) { Tag = varPlugin };
                    // A plugin whose ButtonList is null shows an empty buttons column; otherwise
                    // the button names (ibName) are joined with ", ".
                    varItem.SubItems.Add(string.Join(", ", (varPlugin.ButtonList ?? new System.Collections.Generic.List<plugin.fiscal.io.intPluginButton>()).Select(r => r.ibName)));
                    this.lvPlugins.Items.Add(varItem);
                }
            }
            catch (Exception ex)
            {
                // Any failure replaces the folder text with the error message; rows added before
                // the failure stay in the list.
                this.lbPluginFolder.Text = "Não foi possível ler os plugins: " + ex.Message;
            }
        }
    }
}
