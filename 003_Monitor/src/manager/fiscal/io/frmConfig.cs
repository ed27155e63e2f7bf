using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;

namespace manager.fiscal.io
{
    /// <summary>
    /// Settings dialog of this machine's Configuration row. Only the proxy tab exists so far; the
    /// constructor argument selects the tab shown first.
    /// </summary>
    public class frmConfig : Form
    {
        /// <summary>
        /// The tab the dialog opens on.
        /// </summary>
        public enum enTabConfig
        {
            ProxyData
        }

        private Configuration varConfiguration;

        private TabControl tcConfig;
        private TabPage tpProxy;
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
            if (pTabConfig == enTabConfig.ProxyData)
            {
                this.tcConfig.SelectedTab = this.tpProxy;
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
            this.txProxyAddress.Text = this.varConfiguration.ProxyAddress;
            this.txProxyPort.Text    = this.varConfiguration.ProxyPort;
            this.txUserID.Text       = this.varConfiguration.UserID;
            this.txSenha.Text        = this.varConfiguration.Senha;
            this.txDominio.Text      = this.varConfiguration.Dominio;
        }

        //----------------------------------------------------
        private async void btSalvar_Click(object sender, EventArgs e)
        {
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

            // The password is stored as typed: clsWebProxy and the FTP/e-mail clients read it as plain text.
            this.varConfiguration.ProxyAddress = varAddress;
            this.varConfiguration.ProxyPort    = varPort;
            this.varConfiguration.UserID       = this.txUserID.Text.Trim();
            this.varConfiguration.Senha        = this.txSenha.Text;
            this.varConfiguration.Dominio      = this.txDominio.Text.Trim();

            try
            {
                clsDataConfig varclsDataConfig = new clsDataConfig();
                // A new database has no Configuration row yet; the first save creates this machine's row.
                if (String.IsNullOrEmpty(this.varConfiguration.ID))
                {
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
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        //----------------------------------------------------
        private TextBox funcAddField(string pLabel, int pTop, int pWidth)
        {
            this.tpProxy.Controls.Add(new Label { Text = pLabel, Location = new Point(16, pTop + 3), AutoSize = true });
            TextBox varTextBox = new TextBox { Location = new Point(130, pTop), Width = pWidth };
            this.tpProxy.Controls.Add(varTextBox);
            return varTextBox;
        }

        //----------------------------------------------------
        private void InitializeComponent()
        {
            this.tcConfig = new TabControl { Location = new Point(12, 12), Size = new Size(420, 230) };
            this.tpProxy  = new TabPage("Proxy") { Name = "tpProxy", Padding = new Padding(3) };
            this.tcConfig.TabPages.Add(this.tpProxy);

            this.tpProxy.Controls.Add(new Label { Text = "Deixe o endereço em branco para usar o proxy do sistema.", Location = new Point(16, 12), AutoSize = true });
            this.txProxyAddress = funcAddField("Endereço:", 40, 260);
            this.txProxyPort    = funcAddField("Porta:", 70, 80);
            this.txUserID       = funcAddField("Usuário:", 100, 180);
            this.txSenha        = funcAddField("Senha:", 130, 180);
            this.txSenha.UseSystemPasswordChar = true;
            this.txDominio      = funcAddField("Domínio:", 160, 180);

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
    }
}
