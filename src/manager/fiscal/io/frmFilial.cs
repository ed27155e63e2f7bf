/*
 * Edits one company record in a dialog. On Load the state, environment, tag and certificate lists
 * are bound. The fields are then filled from the given company, or from a blank one with
 * environment "1". Leaving the CNPJ box may pick a matching certificate, and the reload button
 * rereads the certificate stores while keeping the current choice. Saving runs funcSaveAsync,
 * which validates, checks duplicates and the plan limit for a new company, writes the fields,
 * inserts or updates and resets the data buffer. Only a successful save closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// Adds or edits a company: CNPJ/CPF (its check digits are checked), name, state, the
    /// certificate from the stores, the environment and the scan settings. A new company (also a
    /// copy) is refused once the plan's number of companies is used up (MET-FILIAL-OPEN).
    /// </summary>
    public class frmFilial : Form
    {
        /// <summary>
        /// When not null, this is also the object written to on save, even for a copy.
        /// </summary>
        private readonly FilialView _clsFilial;
        private readonly Certificate _clsCertificate;
        /// <summary>
        /// True only when a company was given and pIsEdit was true. It decides whether the CNPJ is
        /// read-only, the title, update versus insert, and whether duplicates and the limit are
        /// checked.
        /// </summary>
        private readonly bool _IsEdit;
        private bool varLoaded;

        private TextBox txCNPJ;
        private TextBox txNome;
        private ComboBox cbEstado;
        private ComboBox cbCertificado;
        private Button btCertReload;
        private ComboBox cbEnvironment;
        private CheckBox ckDisableAutoScan;
        private CheckBox ckNFeDownAuto;
        private ComboBox cbNFeDownTag;
        private Button btSalvar;
        private Button btCancelar;

        /// <summary>
        /// pclsFilial null: a new company; otherwise it is edited, or with pIsEdit false saved as a
        /// new one (a copy). pCertificate is the certificate proposed instead of the stores' one of
        /// the CNPJ/CPF.
        /// </summary>
        public frmFilial(FilialView pclsFilial, Certificate pCertificate = null, bool pIsEdit = true)
        {
            _clsFilial = pclsFilial;
            _clsCertificate = pCertificate;
            _IsEdit = pclsFilial != null && pIsEdit;
            InitializeComponent();
        }

        private async void frmFilial_Load(object sender, EventArgs e)
        {
            // Value and Name are set before DataSource, so the bound lists show Name and return
            // Value from SelectedValue.
            cbEstado.ValueMember = cbEnvironment.ValueMember = cbNFeDownTag.ValueMember = "Value";
            cbEstado.DisplayMember = cbEnvironment.DisplayMember = cbNFeDownTag.DisplayMember = "Name";
            List<Estado> varStates = await new clsDataEstado().funcGetListAsync();
            // States are sorted by abbreviation and keyed by their code, which is what the company
            // stores in Estado.
            cbEstado.DataSource = varStates.OrderBy(r => r.Sigla).Select(r => new clsObjectType { Name = r.Sigla + " - " + r.Nome, Value = r.Code }).ToList();
            cbEnvironment.DataSource = new List<clsObjectType> { new clsObjectType { Name = "Produção", Value = "1" }, new clsObjectType { Name = "Homologação", Value = "2" } };
            List<Tag> varTags = await new clsDataTag().funcGetListAsync();
            // A leading "(nenhuma)" row with an empty value lets the tag be left blank.
            cbNFeDownTag.DataSource = new[] { new clsObjectType { Name = "(nenhuma)", Value = string.Empty } }
                .Concat(varTags.Select(r => new clsObjectType { Name = r.Nome, Value = r.Code })).ToList();
            // Certificates are loaded before the fields are filled, so the company's certificate
            // can be selected by serial number below.
            await funcLoadCertificatesAsync(false);

            FilialView varFilial = _clsFilial ?? new FilialView { Environment = "1" };
            txCNPJ.Text = varFilial.CNPJ;
            // The CNPJ can be typed only for a new company or a copy.
            txCNPJ.ReadOnly = _IsEdit;
            txNome.Text = varFilial.Nome;
            cbEstado.SelectedValue = clsFunction.funcGetValue(varFilial.Estado);
            cbEnvironment.SelectedValue = clsFunction.funcGetValue(varFilial.Environment, "1");
            cbNFeDownTag.SelectedValue = clsFunction.funcGetValue(varFilial.NFeDownTag);
            ckDisableAutoScan.Checked = !clsFunction.IsEmpty(varFilial.DisableAutoScan);
            ckNFeDownAuto.Checked = !clsFunction.IsEmpty(varFilial.NFeDownAuto);
            // A certificate passed to the constructor takes precedence over the one recorded for
            // the company.
            funcSelectCertificate(_clsCertificate?.SerialNumber ?? varFilial.Certificado);
            Text = _IsEdit ? "Empresa " + clsFunction.funcFormatDoc(varFilial.CNPJ) : "Nova empresa";
            varLoaded = true;
        }

        /// <summary>The certificates of the stores, the expired ones too (they show as such).</summary>
        private async Task funcLoadCertificatesAsync(bool pReload)
        {
            // The current choice is read before the list is rebuilt and reselected afterwards, so
            // a reload keeps it when that certificate is still listed.
            string varSerial = clsFunction.funcGetValue(cbCertificado.SelectedValue);
            // The stores are read on a thread-pool thread, and the await resumes on the UI thread
            // before the combo is rebound.
            List<Certificate> varList = await Task.Run(() => clsSingleCertificates.Instance.funcGetList(pReload, true, false));
            cbCertificado.ValueMember = "Value";
            cbCertificado.DisplayMember = "Name";
            // Index 0 is always "(nenhum)" with an empty value. The rows that follow are ordered
            // by holder, show "(vencido)" when expired and otherwise the end date, and keep their
            // Certificate object for the save.
            cbCertificado.DataSource = new[] { new clsObjectType { Name = "(nenhum)", Value = string.Empty } }
                .Concat(varList.OrderBy(r => r.Titular).Select(r => new clsObjectType
                {
                    Name = r.Titular + " - " + clsFunction.funcGetValue(r.CNPJ, r.CPF) + (r.Expirado ? " (vencido)" : " até " + r.CertificadoInfo.NotAfter.ToString("dd/MM/yyyy")),
                    Value = r.SerialNumber,
                    Object = r,
                })).ToList();
            funcSelectCertificate(varSerial);
        }

        private void funcSelectCertificate(string pSerial)
        {
            cbCertificado.SelectedValue = clsFunction.funcGetValue(pSerial);
            // A serial that is not in the list, such as one removed from the store, leaves the
            // index at -1, so "(nenhum)" is chosen instead.
            if (cbCertificado.SelectedIndex < 0)
                cbCertificado.SelectedIndex = 0;
        }

        private static string funcGetDigits(string pValue)
        {
            // Keeps only the digits, so "123.456.789-01" becomes the 11 digits checked on save and
            // matched against certificates.
            return new string(clsFunction.funcGetValue(pValue).Where(char.IsDigit).ToArray());
        }

        /// <summary>With no certificate chosen and a CNPJ/CPF typed, the one of the stores with that CNPJ/CPF that lasts longest.</summary>
        private void txCNPJ_Leave(object sender, EventArgs e)
        {
            string varDoc = funcGetDigits(txCNPJ.Text);
            // Does nothing when a real certificate (index above 0) is already chosen or when no
            // digits were typed.
            if (cbCertificado.SelectedIndex > 0 || varDoc.Length == 0)
                return;
            // Non-expired certificates whose CNPJ or CPF equals the digits are ordered by NotAfter
            // descending, so of two matches the one valid longer wins. Expired ones are never
            // picked.
            Certificate varCert = cbCertificado.Items.Cast<clsObjectType>().Select(r => r.Object as Certificate)
                .Where(r => r != null && !r.Expirado && (r.CNPJ == varDoc || r.CPF == varDoc))
                .OrderByDescending(r => r.CertificadoInfo.NotAfter).FirstOrDefault();
            if (varCert != null)
                funcSelectCertificate(varCert.SerialNumber);
        }

        private async void btCertReload_Click(object sender, EventArgs e)
        {
            await funcLoadCertificatesAsync(true);
        }

        private async void btSalvar_Click(object sender, EventArgs e)
        {
            // Disabled during the save so a second click cannot start another one; the finally
            // re-enables it whether the save succeeded, was refused or threw.
            btSalvar.Enabled = false;
            try
            {
                if (await funcSaveAsync())
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            finally
            {
                btSalvar.Enabled = true;
            }
        }

        /// <summary>Checks what was typed and writes the company; false, with the reason shown, when refused.</summary>
        private async Task<bool> funcSaveAsync()
        {
            clsDataFilial varclsDataFilial = new clsDataFilial();
            string varDoc = funcGetDigits(txCNPJ.Text);
            // Only 11 digits (CPF) or 14 (CNPJ) go on to check-digit validation; 13 digits, for
            // example, are refused without calling it.
            if ((varDoc.Length != 11 && varDoc.Length != 14) || !new clsDocValidation().funcValidate(varDoc))
            {
                return funcRefuse("CNPJ/CPF inválido: confira os números e os dígitos verificadores.", txCNPJ);
            }
            if (clsFunction.IsEmpty(txNome.Text.Trim()))
            {
                return funcRefuse("Informe o nome da empresa.", txNome);
            }
            if (clsFunction.IsEmpty(clsFunction.funcGetValue(cbEstado.SelectedValue)))
            {
                return funcRefuse("Informe o estado da empresa.", cbEstado);
            }

            // Applies only to a new company or a copy. The duplicate check comes first, so an
            // existing CNPJ gets its own message rather than the limit screen.
            if (!_IsEdit)
            {
                if (varclsDataFilial.funcGetItemByKey(varDoc) != null)
                {
                    return funcRefuse("A empresa " + clsFunction.funcFormatDoc(varDoc) + " já está cadastrada.", txCNPJ);
                }
                if (await funcLimitReachedAsync(varclsDataFilial))
                {
                    // The limit screen stands in for a message box, and returning false keeps the
                    // dialog open.
                    using (var varScreen = new screen.fiscal.io.frmLimitReached())
                    {
                        varScreen.ShowDialog(this);
                    }
                    return false;
                }
            }

            // The company given to the constructor is changed in place, also for a copy, which is
            // then inserted under the typed CNPJ.
            Filial varFilial = _clsFilial ?? new FilialView();
            varFilial.CNPJ = varDoc;
            varFilial.Nome = txNome.Text.Trim();
            varFilial.Estado = clsFunction.funcGetValue(cbEstado.SelectedValue);
            varFilial.Environment = clsFunction.funcGetValue(cbEnvironment.SelectedValue);
            varFilial.DisableAutoScan = ckDisableAutoScan.Checked ? "X" : string.Empty;
            varFilial.NFeDownAuto = ckNFeDownAuto.Checked ? "X" : string.Empty;
            varFilial.NFeDownTag = clsFunction.funcGetValue(cbNFeDownTag.SelectedValue);
            // With "(nenhum)" chosen the row has no Certificate object, so the serial, store name,
            // location and type are all saved empty.
            Certificate varCert = (cbCertificado.SelectedItem as clsObjectType)?.Object as Certificate;
            varFilial.Certificado = varCert?.SerialNumber ?? string.Empty;
            varFilial.StoreName = varCert?.StoreName ?? string.Empty;
            varFilial.StoreLocation = varCert?.StoreLocation ?? string.Empty;
            varFilial.CertifType = varCert == null ? string.Empty : varCert.Tipo.ToString();

            if (_IsEdit)
                varclsDataFilial.funcUpdate(varFilial);
            else
                varclsDataFilial.funcInsert(varFilial);
            await varclsDataFilial.funcResetBufferAsync();
            return true;
        }

        /// <summary>
        /// The plan holds a number of companies (the vendor's balance of MET-FILIAL-OPEN) and it is
        /// used up: no balance left, or as many companies recorded here. No figure: no limit known.
        /// </summary>
        private async Task<bool> funcLimitReachedAsync(clsDataFilial pclsDataFilial)
        {
            clsBalanceService.BalanceModel varBalance = await new clsBalanceService().funcGetBalanceAsync(clsBalanceService.consMetFilialOpen, true);
            // No balance, or a plan total of zero or less, means no known limit, so a new company
            // is allowed.
            if (varBalance == null || varBalance.TotalPlan <= 0)
                return false;
            // Otherwise the limit is reached when no balance is left or the recorded companies
            // already reach the plan total. With TotalPlan 3 and TotalBalc 1, a fourth company is
            // refused once 3 are recorded.
            return varBalance.TotalBalc <= 0 || await pclsDataFilial.funcGetTotalAsync() >= varBalance.TotalPlan;
        }

        private bool funcRefuse(string pMessage, Control pControl)
        {
            // Every refusal shows its message, focuses the control to correct and returns false,
            // which funcSaveAsync passes straight back.
            MessageBox.Show(this, pMessage, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            pControl.Focus();
            return false;
        }

        private void InitializeComponent()
        {
            Label funcLabel(string pText, int pTop) => new Label { Text = pText, Location = new Point(12, pTop + 3), Size = new Size(110, 20) };
            this.txCNPJ = new TextBox { Location = new Point(125, 12), Size = new Size(160, 22), MaxLength = 18 };
            this.txNome = new TextBox { Location = new Point(125, 42), Size = new Size(385, 22), MaxLength = 100 };
            this.cbEstado = new ComboBox { Location = new Point(125, 72), Size = new Size(220, 22), DropDownStyle = ComboBoxStyle.DropDownList };
            this.cbCertificado = new ComboBox { Location = new Point(125, 102), Size = new Size(300, 22), DropDownWidth = 420, DropDownStyle = ComboBoxStyle.DropDownList };
            this.btCertReload = new Button { Location = new Point(430, 101), Size = new Size(80, 24), Text = "Atualizar" };
            this.cbEnvironment = new ComboBox { Location = new Point(125, 132), Size = new Size(160, 22), DropDownStyle = ComboBoxStyle.DropDownList };
            var varScan = new GroupBox { Text = "Busca de documentos", Location = new Point(12, 165), Size = new Size(498, 105) };
            this.ckDisableAutoScan = new CheckBox { Text = "Não buscar os documentos automaticamente", Location = new Point(12, 22), Size = new Size(470, 20) };
            this.ckNFeDownAuto = new CheckBox { Text = "Dar ciência e baixar o XML completo das NF-e automaticamente", Location = new Point(12, 46), Size = new Size(470, 20) };
            this.cbNFeDownTag = new ComboBox { Location = new Point(230, 72), Size = new Size(200, 22), DropDownStyle = ComboBoxStyle.DropDownList };
            varScan.Controls.AddRange(new Control[] { ckDisableAutoScan, ckNFeDownAuto, new Label { Text = "Etiqueta das NF-e baixadas:", Location = new Point(12, 75), Size = new Size(215, 20) }, cbNFeDownTag });
            this.btSalvar = new Button { Location = new Point(330, 282), Size = new Size(85, 28), Text = "Salvar" };
            this.btCancelar = new Button { Location = new Point(425, 282), Size = new Size(85, 28), Text = "Cancelar", DialogResult = DialogResult.Cancel };
            this.txCNPJ.Leave += txCNPJ_Leave;
            this.btCertReload.Click += btCertReload_Click;
            this.btSalvar.Click += btSalvar_Click;
            this.Controls.AddRange(new Control[] { funcLabel("CNPJ/CPF", 12), txCNPJ, funcLabel("Nome", 42), txNome, funcLabel("Estado", 72), cbEstado,
                funcLabel("Certificado", 102), cbCertificado, btCertReload, funcLabel("Ambiente", 132), cbEnvironment, varScan, btSalvar, btCancelar });
            this.AcceptButton = btSalvar;
            this.CancelButton = btCancelar;
            this.ClientSize = new Size(522, 322);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Empresa";
            this.Load += frmFilial_Load;
        }
    }
}
