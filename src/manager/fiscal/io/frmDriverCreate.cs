/*
 * Provides a Windows Forms dialog for creating, editing or viewing one driver record, including up
 * to four attached documents. The constructor's operation string picks the mode: empty means
 * create, "PUT" means edit and "READ" means view only. On load the fields are filled from the
 * passed Driver. Confirm runs funcValidate, then funcSaveDataAsync, which uploads the newly chosen
 * files through clsDataDocBinary before inserting or updating the driver through clsDataDriver.
 * Replacing attachments while editing is two-step: btnAnexo_Click marks the old document names in
 * _varPendingDeleteDocs, and they are removed from the document store only after the update
 * succeeds.
 */
using Monitor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using util.fiscal.io;

namespace manager.fiscal.io
{
    /// <summary>
    /// Holds the driver being shown plus the session's pending file paths and pending deletions, so
    /// each dialog instance handles exactly one record.
    /// </summary>
    public class frmDriverCreate : Form
    {
        /// <summary>
        /// Driver passed in for edit or view, or null when creating; funcLoadViewAsync and
        /// funcSaveDataAsync both read its Anexo list.
        /// </summary>
        private Driver _clsObjItem;
        private clsDataDriver _clsDataHandler = new clsDataDriver();
        private clsDataDocBinary _clsDataDocBinary = new clsDataDocBinary();
        private string _Operation = string.Empty;
        private bool _ColumnsLoaded = false;
        /// <summary>
        /// Full local paths chosen in this session; they are uploaded in order on save, and their
        /// count caps further attachments.
        /// </summary>
        private List<string> _varPaths = new List<string>();
        /// <summary>
        /// Semicolon-joined document names of the previous attachments, filled once the user agrees
        /// to replace them, and used after a successful update to delete what the new list no
        /// longer references.
        /// </summary>
        private string _varPendingDeleteDocs = string.Empty;

        private System.ComponentModel.IContainer components;
        private Button btConfirmar;
        private Button btCancelar;
        private Label label3;
        private ImageList imageList01;
        private Panel panel1;
        private TextBox txNome;
        private Label lbNome;
        private Label lbAnexo;
        private Label lbCPF;
        private Label lbAutorizado;
        private Button btnAnexo;
        private CheckBox ckNao;
        private CheckBox ckSim;
        private Label lbDocs;
        private MaskedTextBox txCPF;
        private Button btnShowDocs;
        private Label lbDtCnhExpire;
        private MaskedTextBox txDtCnhExpire;

        //----------------------------------------------------
        public frmDriverCreate()
        {
            InitializeComponent();
        }

        //----------------------------------------------------
        public frmDriverCreate(Driver pDriver, string pOperation = "")
        {
            InitializeComponent();
            _clsObjItem = pDriver;
            _Operation = pOperation;
            // The CPF can't be changed when an existing driver is passed in; only the
            // parameterless constructor leaves it editable.
            txCPF.ReadOnly = true;
        }

        //----------------------------------------------------
        private async void frmDriverCreate_Load(object sender, EventArgs e)
        {
            await funcLoadViewAsync();
        }

        //----------------------------------------------------
        private async Task funcLoadViewAsync()
        {
            // With no driver (create mode) the form keeps its blank defaults and the designer
            // title.
            if (_clsObjItem == null) return;
            txCPF.Text = _clsObjItem.CPF;
            txNome.Text = _clsObjItem.Nome;
            txDtCnhExpire.Text = _clsObjItem.DtCnhExpire;

            // Only "N" maps to not authorized; any other stored value, including null, checks Sim.
            if (clsFunction.IsEqual(_clsObjItem.IsAuthorized, "N"))
                ckNao.Checked = true;
            else
                ckSim.Checked = true;

            // View mode locks every editing control; the view button appears only when the driver
            // has stored attachments.
            if (clsFunction.IsEqual(_Operation, "READ"))
            {
                this.Text = "Motorista - Controle de Processos";
                txNome.ReadOnly = true;
                btConfirmar.Enabled = false;
                btnAnexo.Enabled = false;
                ckSim.Enabled = false;
                ckNao.Enabled = false;
                if (!clsFunction.IsEmpty(_clsObjItem.Anexo))
                    btnShowDocs.Visible = true;
            }
            if (clsFunction.IsEqual(_Operation, "PUT"))
            {
                this.Text = "Edição de Motorista - Controle de Processos";
                // Edit mode lists the existing document names in lbDocs, which btnAnexo_Click
                // later checks to decide whether to ask about replacement.
                funcReadAnexo();
            }
        }

        //----------------------------------------------------
        private void funcReadAnexo()
        {
            string varDocNames = string.Empty;
            // Anexo is a semicolon-separated list of document names; each entry is resolved to a
            // display name and shown on its own line.
            if (_clsObjItem.Anexo == null) return;
            string[] varDocs = _clsObjItem.Anexo.Split(';');
            foreach (var doc in varDocs)
            {
                varDocNames += _clsDataDocBinary.funcGetDocName(doc) + "\n";
            }
            lbDocs.Text = varDocNames;
        }

        //----------------------------------------------------
        private void btCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //----------------------------------------------------
        private async void btConfirmar_Click(object sender, EventArgs e)
        {
            // Validation must pass before anything is written; an empty message from the save
            // means success, so the dialog closes only then.
            if (!funcValidate()) return;
            string varMessage = await funcSaveDataAsync();
            if (!clsFunction.IsEmpty(varMessage))
            {
                MessageBox.Show(varMessage, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (clsFunction.IsEqual(_Operation, "PUT"))
                varMessage = "Motorista atualizado com sucesso!";
            else
                varMessage = "Motorista cadastrado com sucesso!";

            MessageBox.Show(varMessage, "Operação Concluída", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            this.Close();
        }

        //----------------------------------------------------
        private async Task<string> funcSaveDataAsync()
        {
            string varMessage = string.Empty;

            try
            {
                string varCPF = clsFunction.funcClear(this.txCPF.Text);

                // The duplicate CPF check runs only in create mode, comparing the cleared CPF
                // against every stored driver.
                if (clsFunction.IsEmpty(_Operation))
                {
                    var varDrivers = await _clsDataHandler.funcGetListAsync();
                    var varResult = varDrivers.Where(r => clsFunction.IsEqual(varCPF, r.CPF)).ToList();

                    if (varResult.Count > 0)
                        return "Este CPF já está vinculado a outro motorista no sistema.";
                }

                var varClsDataConfig = new clsDataConfig();
                var varConfigItem = await varClsDataConfig.funcGetItemByKeyAsync("");
                // Stored as "S" or "N", the same pair funcLoadViewAsync reads back.
                var varIsAuthorized = ckSim.Checked ? "S" : "N";
                var varDriverItem = new Driver()
                {
                    CPF = varCPF,
                    Nome = this.txNome.Text,
                    DtCnhExpire = txDtCnhExpire.Text,
                    IsAuthorized = varIsAuthorized,
                    UserEmail = varConfigItem.UserEmail
                };

                // Each new file is stored first and its name appended, so with two files Anexo
                // becomes "a.pdf;b.png;" (a null Anexo plus "a.pdf;" gives "a.pdf;"). The first
                // failed upload returns at once, without saving the driver.
                foreach (var path in _varPaths)
                {
                    var varDocName = _clsDataDocBinary.funcGetDocName(path);
                    // A replaced document sent again under the same name is removed first, so the
                    // new content is kept.
                    if ((_varPendingDeleteDocs ?? string.Empty).Split(';').Contains(varDocName))
                        await _clsDataDocBinary.funcDeleteAsync(varDocName);

                    if (await _clsDataDocBinary.funcPutAsync(path) <= 0)
                    {
                        varMessage += "Erro ao gravar documento no banco de dados.\n";
                        return varMessage;
                    }

                    varDriverItem.Anexo += varDocName + ";";
                }

                // When the loaded driver still carries a non-empty attachment list, that list is
                // saved instead of the one built above; after a confirmed replacement it was set
                // to empty, so the new list is kept.
                if (!clsFunction.IsEmpty(_clsObjItem?.Anexo))
                    varDriverItem.Anexo = _clsObjItem.Anexo;

                if (clsFunction.IsEqual(_Operation, "PUT"))
                {
                    if (await _clsDataHandler.funcUpdateAsync(varDriverItem) <= 0)
                        varMessage += "Erro ao atualizar motorista no banco de dados.\n";
                    else
                        await funcDeleteFromDocBinaryAsync(string.Join(";", (_varPendingDeleteDocs ?? string.Empty).Split(';').Where(d => !(varDriverItem.Anexo ?? string.Empty).Split(';').Contains(d))));
                }
                else
                {
                    if (await _clsDataHandler.funcInsertAsync(varDriverItem) <= 0)
                        varMessage += "Erro ao inserir motorista no banco de dados.\n";
                }
            }
            catch
            {
                varMessage += "Erro ao gravar no banco de dados.\n";
            }

            return varMessage;
        }

        //----------------------------------------------------
        public bool funcValidate()
        {
            string varMessage = string.Empty;

            if (clsFunction.IsEmpty(txNome.Text))
                varMessage += Environment.NewLine + "O Nome não foi preenchido!";

            // The cleared CPF text must be exactly 11 characters, matching the 000.000.000-00
            // mask.
            if (clsFunction.funcClear(txCPF.Text).Length != 11)
                varMessage += Environment.NewLine + "O CPF não está no formato ###.###.###-##!";

            var varValidUntil = clsFunction.funcClear(txDtCnhExpire.Text);
            // The cleared date must be 8 characters, as in DDMMYYYY from the 00/00/0000 mask.
            if (varValidUntil.Length != 8)
                varMessage += Environment.NewLine + "A Data de Validade da CNH não está no formato DD/MM/AAAA!";

            DateTime varDtValidUntil = clsFunction.funcGetBrlDate(varValidUntil);
            // A licence that expired up to 30 days ago still passes; on 31 March a date of 1 March
            // passes, while 28 February fails.
            if (varDtValidUntil < DateTime.Now.AddDays(-30))
                varMessage += Environment.NewLine + "A Data de Validade da CNH Vencida ou Inválida.";

            // All failures are gathered into one message so the user sees every problem at once.
            if (!ckSim.Checked && !ckNao.Checked)
                varMessage += Environment.NewLine + "O Status de Autorização não foi preenchido!";

            if (!clsFunction.IsEmpty(varMessage))
            {
                MessageBox.Show("Confirme os dados antes de continuar." + varMessage, "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        //----------------------------------------------------
        private void frmDriverCreate_Leave(object sender, EventArgs e)
        {
            _clsObjItem = null;
        }

        //----------------------------------------------------
        private void ckSim_Click(object sender, EventArgs e)
        {
            // The two boxes act like a radio pair: clicking one always leaves it checked and the
            // other cleared.
            ckNao.Checked = false;
            ckSim.Checked = true;
        }

        //----------------------------------------------------
        private void ckNao_Click(object sender, EventArgs e)
        {
            ckSim.Checked = false;
            ckNao.Checked = true;
        }

        //----------------------------------------------------
        private async void btnAnexo_Click(object sender, EventArgs e)
        {
            // The replacement prompt appears only in edit mode, when existing documents are listed
            // and no new file has been picked yet, so it is asked at most once per session.
            if (!clsFunction.IsEmpty(lbDocs.Text) &&
                clsFunction.IsEqual(_Operation, "PUT") &&
                _varPaths.Count <= 0)
            {
                var varResult = MessageBox.Show("O upload de novos arquivos substituirá os arquivos existentes.\nDeseja continuar?", this.Text, 
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (varResult == DialogResult.No)
                    return;

                // Once the user answers Yes, the existing documents are marked for removal and are
                // deleted from the store only after the driver is saved successfully.
                _varPendingDeleteDocs = _clsObjItem?.Anexo;
                lbDocs.Text = string.Empty;
                // Clearing Anexo here stops funcSaveDataAsync from keeping the old list over the
                // new uploads.
                _clsObjItem.Anexo = string.Empty;
            }

            await funcSaveNewDocAsync();
        }

        //----------------------------------------------------
        private async Task<bool> funcSaveNewDocAsync()
        {
            // The limit counts only files picked in this session, so a fifth pick is refused.
            if (_varPaths.Count >= 4)
            {
                MessageBox.Show("Não é possível anexar mais de 4 documentos para o mesmo motorista.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            var varclsDataParam = new clsDataParameter();
            // Starts in the last folder saved under the "DirUserDriver" parameter, falling back to
            // My Documents when that folder doesn't exist.
            var varInitialDirectory = await varclsDataParam.funcGetAsync("DirUserDriver", true, false, false);

            if (!Directory.Exists(varInitialDirectory))
                varInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            OpenFileDialog varDialog = new OpenFileDialog();
            varDialog.InitialDirectory = varInitialDirectory;
            varDialog.Multiselect = false;
            varDialog.Filter = "Arquivos Permitidos|*.pdf;*.jpg;*.jpeg;*.png";
            varDialog.Title = "Selecione o arquivo que deseja importar";
            if (varDialog.ShowDialog() != DialogResult.OK) return false;

            FileInfo fileInfo = new FileInfo(varDialog.FileName);
            // 10 * 1024 * 1024 = 10,485,760 bytes; larger files are refused.
            int oneMB = 10 * 1024 * 1024;
            if (fileInfo.Length > oneMB)
            {
                MessageBox.Show("O tamanho do arquivo não pode exceder 10 MB.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            // The short file name is limited to 50 characters.
            if (varDialog.SafeFileName.Length > 50)
            {
                MessageBox.Show($"O arquivo que você está tentando anexar possui um nome com mais de 50 caracteres, o que excede o limite permitido pelo sistema.\nPor favor, renomeie o arquivo e tente novamente.", "Operação Cancelada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            // The label shows only the short name, while the full path is kept for the upload.
            this.lbDocs.Text += varDialog.SafeFileName + "\n";
            _varPaths.Add(varDialog.FileName);

            // Saving the chosen folder makes the next dialog open there.
            await varclsDataParam.funcSetAsync("DirUserDriver", fileInfo.DirectoryName, false, false);

            return true;
        }

        //----------------------------------------------------
        public async Task funcOpenDocsAsync(string pPath)
        {
            try
            {
                // Opens the file with its default shell application; a missing file is skipped and
                // any launch error is ignored.
                if (File.Exists(pPath))
                    Process.Start(new ProcessStartInfo(pPath) { UseShellExecute = true });
            }
            catch { }
        }

        //----------------------------------------------------
        private async void btnShowDocs_Click(object sender, EventArgs e)
        {
            // Works only in view mode, the only mode where this button is shown.
            if (_clsObjItem == null || !clsFunction.IsEqual(_Operation, "READ"))
                return;

            var varFiles = _clsObjItem.Anexo.Split(';');
            int varCounter = 1;
            foreach (var varDocName in varFiles)
            {
                if (!clsFunction.IsEmpty(varDocName))
                {
                    var varPath = new clsFileManager().funcGetFolderPath("Temp\\\\Motorista");
                    var varNome = clsFunction.funcClearAllSpaces(_clsObjItem.Nome);
                    // Each document is fetched into a temporary file named CPF, name without
                    // spaces, a running counter and the document name, e.g.
                    // "…_JoaoSilva_1_cnh.pdf", so files with the same document name don't collide.
                    varPath = $"{varPath}\\{_clsObjItem.CPF}_{varNome}_{varCounter}_{varDocName}";
                    varPath = clsFunction.funcFixFilePath(varPath);
                    var varNamePath = await _clsDataDocBinary.funcGetInLocalAsync(varDocName, varPath);
                    await funcOpenDocsAsync(varNamePath);
                    varCounter++;
                }
            }
        }

        //----------------------------------------------------
        public async Task<bool> funcDeleteFromDocBinaryAsync(string pDocs)
        {
            // An empty list counts as success; otherwise the first failed deletion stops the loop
            // and returns false, leaving later names in place.
            if (clsFunction.IsEmpty(pDocs))
                return true;

            try
            {
                string[] varFileNames = pDocs.Split(';');
                foreach (var varDocName in varFileNames)
                {
                    await _clsDataDocBinary.funcDeleteAsync(varDocName);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void frmDriverCreate_Shown(object sender, EventArgs e)
        {
            // Puts the cursor in the name field once the form is visible.
            if (this.txNome.Enabled)
                this.txNome.Focus();
        }
        //----------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            // Releases designer components such as the image list, then the base form resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //----------------------------------------------------
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDriverCreate));
            this.btConfirmar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.imageList01 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.txDtCnhExpire = new System.Windows.Forms.MaskedTextBox();
            this.lbDtCnhExpire = new System.Windows.Forms.Label();
            this.btnShowDocs = new System.Windows.Forms.Button();
            this.txCPF = new System.Windows.Forms.MaskedTextBox();
            this.lbDocs = new System.Windows.Forms.Label();
            this.ckNao = new System.Windows.Forms.CheckBox();
            this.ckSim = new System.Windows.Forms.CheckBox();
            this.btnAnexo = new System.Windows.Forms.Button();
            this.lbAutorizado = new System.Windows.Forms.Label();
            this.lbAnexo = new System.Windows.Forms.Label();
            this.lbCPF = new System.Windows.Forms.Label();
            this.txNome = new System.Windows.Forms.TextBox();
            this.lbNome = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btConfirmar
            // 
            this.btConfirmar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btConfirmar.Location = new System.Drawing.Point(575, 235);
            this.btConfirmar.Name = "btConfirmar";
            this.btConfirmar.Size = new System.Drawing.Size(90, 34);
            this.btConfirmar.TabIndex = 7;
            this.btConfirmar.Text = "&Salvar";
            this.btConfirmar.UseVisualStyleBackColor = true;
            this.btConfirmar.Click += new System.EventHandler(this.btConfirmar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Location = new System.Drawing.Point(5, 235);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(90, 34);
            this.btCancelar.TabIndex = 8;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label3.Location = new System.Drawing.Point(5, 225);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(661, 3);
            this.label3.TabIndex = 136;
            // 
            // imageList01
            // 
            this.imageList01.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList01.ImageStream")));
            this.imageList01.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList01.Images.SetKeyName(0, "image_default.jpg");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.txDtCnhExpire);
            this.panel1.Controls.Add(this.lbDtCnhExpire);
            this.panel1.Controls.Add(this.btnShowDocs);
            this.panel1.Controls.Add(this.txCPF);
            this.panel1.Controls.Add(this.lbDocs);
            this.panel1.Controls.Add(this.ckNao);
            this.panel1.Controls.Add(this.ckSim);
            this.panel1.Controls.Add(this.btnAnexo);
            this.panel1.Controls.Add(this.lbAutorizado);
            this.panel1.Controls.Add(this.lbAnexo);
            this.panel1.Controls.Add(this.lbCPF);
            this.panel1.Controls.Add(this.txNome);
            this.panel1.Controls.Add(this.lbNome);
            this.panel1.Location = new System.Drawing.Point(5, 6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(661, 212);
            this.panel1.TabIndex = 138;
            // 
            // txDtCnhExpire
            // 
            this.txDtCnhExpire.Location = new System.Drawing.Point(122, 91);
            this.txDtCnhExpire.Mask = "00/00/0000";
            this.txDtCnhExpire.Name = "txDtCnhExpire";
            this.txDtCnhExpire.Size = new System.Drawing.Size(102, 21);
            this.txDtCnhExpire.TabIndex = 2;
            this.txDtCnhExpire.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txDtCnhExpire.ValidatingType = typeof(System.DateTime);
            // 
            // lbDtCnhExpire
            // 
            this.lbDtCnhExpire.AutoSize = true;
            this.lbDtCnhExpire.Location = new System.Drawing.Point(17, 95);
            this.lbDtCnhExpire.Name = "lbDtCnhExpire";
            this.lbDtCnhExpire.Size = new System.Drawing.Size(93, 13);
            this.lbDtCnhExpire.TabIndex = 297;
            this.lbDtCnhExpire.Text = "Validade CNH :";
            this.lbDtCnhExpire.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnShowDocs
            // 
            this.btnShowDocs.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnShowDocs.Location = new System.Drawing.Point(163, 153);
            this.btnShowDocs.Name = "btnShowDocs";
            this.btnShowDocs.Size = new System.Drawing.Size(100, 40);
            this.btnShowDocs.TabIndex = 6;
            this.btnShowDocs.Text = "Visualizar documentos";
            this.btnShowDocs.UseVisualStyleBackColor = true;
            this.btnShowDocs.Visible = false;
            this.btnShowDocs.Click += new System.EventHandler(this.btnShowDocs_Click);
            // 
            // txCPF
            // 
            this.txCPF.Location = new System.Drawing.Point(122, 56);
            this.txCPF.Mask = "000\\.000\\.000-00";
            this.txCPF.Name = "txCPF";
            this.txCPF.Size = new System.Drawing.Size(225, 21);
            this.txCPF.TabIndex = 1;
            this.txCPF.ValidatingType = typeof(System.DateTime);
            // 
            // lbDocs
            // 
            this.lbDocs.AutoSize = true;
            this.lbDocs.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lbDocs.Location = new System.Drawing.Point(163, 153);
            this.lbDocs.Name = "lbDocs";
            this.lbDocs.Size = new System.Drawing.Size(0, 13);
            this.lbDocs.TabIndex = 295;
            // 
            // ckNao
            // 
            this.ckNao.AutoSize = true;
            this.ckNao.Location = new System.Drawing.Point(176, 124);
            this.ckNao.Name = "ckNao";
            this.ckNao.Size = new System.Drawing.Size(48, 17);
            this.ckNao.TabIndex = 4;
            this.ckNao.Text = "Não";
            this.ckNao.UseVisualStyleBackColor = true;
            this.ckNao.Click += new System.EventHandler(this.ckNao_Click);
            // 
            // ckSim
            // 
            this.ckSim.AutoSize = true;
            this.ckSim.Location = new System.Drawing.Point(122, 124);
            this.ckSim.Name = "ckSim";
            this.ckSim.Size = new System.Drawing.Size(48, 17);
            this.ckSim.TabIndex = 3;
            this.ckSim.Text = "Sim";
            this.ckSim.UseVisualStyleBackColor = true;
            this.ckSim.Click += new System.EventHandler(this.ckSim_Click);
            // 
            // btnAnexo
            // 
            this.btnAnexo.Image = global::Monitor.Resources.attach_file;
            this.btnAnexo.Location = new System.Drawing.Point(122, 153);
            this.btnAnexo.Name = "btnAnexo";
            this.btnAnexo.Size = new System.Drawing.Size(35, 40);
            this.btnAnexo.TabIndex = 5;
            this.btnAnexo.Tag = "";
            this.btnAnexo.UseVisualStyleBackColor = true;
            this.btnAnexo.Click += new System.EventHandler(this.btnAnexo_Click);
            // 
            // lbAutorizado
            // 
            this.lbAutorizado.AutoSize = true;
            this.lbAutorizado.Location = new System.Drawing.Point(33, 126);
            this.lbAutorizado.Name = "lbAutorizado";
            this.lbAutorizado.Size = new System.Drawing.Size(77, 13);
            this.lbAutorizado.TabIndex = 6;
            this.lbAutorizado.Text = "Autorizado :";
            this.lbAutorizado.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbAnexo
            // 
            this.lbAnexo.AutoSize = true;
            this.lbAnexo.Location = new System.Drawing.Point(58, 167);
            this.lbAnexo.Name = "lbAnexo";
            this.lbAnexo.Size = new System.Drawing.Size(52, 13);
            this.lbAnexo.TabIndex = 5;
            this.lbAnexo.Text = "Anexo :";
            this.lbAnexo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbCPF
            // 
            this.lbCPF.AutoSize = true;
            this.lbCPF.Location = new System.Drawing.Point(72, 60);
            this.lbCPF.Name = "lbCPF";
            this.lbCPF.Size = new System.Drawing.Size(38, 13);
            this.lbCPF.TabIndex = 2;
            this.lbCPF.Text = "CPF :";
            this.lbCPF.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txNome
            // 
            this.txNome.Location = new System.Drawing.Point(122, 21);
            this.txNome.MaxLength = 150;
            this.txNome.Name = "txNome";
            this.txNome.Size = new System.Drawing.Size(484, 21);
            this.txNome.TabIndex = 0;
            // 
            // lbNome
            // 
            this.lbNome.AutoSize = true;
            this.lbNome.Location = new System.Drawing.Point(61, 25);
            this.lbNome.Name = "lbNome";
            this.lbNome.Size = new System.Drawing.Size(49, 13);
            this.lbNome.TabIndex = 0;
            this.lbNome.Text = "Nome :";
            this.lbNome.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // frmDriverCreate
            // 
            this.AcceptButton = this.btConfirmar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(674, 275);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConfirmar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDriverCreate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Motorista - Controle de Processos";
            this.Load += new System.EventHandler(this.frmDriverCreate_Load);
            this.Shown += new System.EventHandler(this.frmDriverCreate_Shown);
            this.Leave += new System.EventHandler(this.frmDriverCreate_Leave);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
