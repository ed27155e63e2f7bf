using System;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    public partial class frmChannelItem : Form
    {
        /// <summary>
        /// Places pControl with its text on pParent; without a width it sizes itself to its text.
        /// </summary>
        private static T funcAdd<T>(Control pParent, T pControl, string pText, int pX, int pY, int pWidth = 0) where T : Control
        {
            pControl.Text = pText;
            pControl.Location = new Point(pX, pY);
            if (pWidth > 0) { pControl.Width = pWidth; } else { pControl.AutoSize = true; }
            pParent.Controls.Add(pControl);
            return pControl;
        }

        /// <summary>
        /// The padlock of a paid feature, hidden until funcDefineEnabledFields shows it.
        /// </summary>
        private static PictureBox funcAddLocker(Control pParent, int pX, int pY, EventHandler pClick)
        {
            PictureBox varPicture = funcAdd(pParent, new PictureBox { Image = Resources.image_locker_16_16, Height = 16, Cursor = Cursors.Hand, Visible = false }, "", pX, pY, 16);
            varPicture.Click += pClick;
            return varPicture;
        }

        private static ComboBox funcNewList()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // Channel: purpose, type, frequency, server, log.
            funcAdd(this, new Label(), "Finalidade", 12, 15);
            this.cbProposal = funcAdd(this, funcNewList(), "", 90, 12, 220);
            funcAdd(this, new Label(), "Tipo", 330, 15);
            this.cbTypeInt = funcAdd(this, funcNewList(), "", 370, 12, 150);
            funcAdd(this, new Label(), "A cada", 540, 15);
            this.txFrequency = funcAdd(this, new NumericUpDown { Minimum = 1, Maximum = 1440 }, "", 590, 12, 60);
            funcAdd(this, new Label(), "minutos", 655, 15);
            this.btProxy = funcAdd(this, new Button(), "Proxy...", 858, 10, 90);
            this.ckRunOnServer = funcAdd(this, new CheckBox(), "Executar no servidor fiscal", 12, 42);
            this.ckTrace_Active = funcAdd(this, new CheckBox(), "Gravar log", 240, 42);
            this.lkbTrace_Active = funcAdd(this, new LinkLabel(), "Abrir o log", 340, 45);
            this.lkbHelpIntegration01 = funcAdd(this, new LinkLabel(), "Ajuda sobre integrações", 780, 45);

            // One page per type; funcDefineEnabledFields keeps only the channel's.
            this.tabChannel = funcAdd(this, new TabControl { Height = 255 }, "", 12, 72, 565);
            this.tabFolder = new TabPage("Pasta");
            this.tabFtp = new TabPage("FTP / SFTP");
            this.tabEmail = new TabPage("E-mail");
            this.tabApiSocket = new TabPage("Socket");
            this.tabApiWeb = new TabPage("API Web");
            this.tabChannel.TabPages.AddRange(new[] { tabFolder, tabFtp, tabEmail, tabApiSocket, tabApiWeb });

            funcAdd(tabFolder, new Label(), "Pasta de entrada", 10, 15);
            this.txFolder_FolderIn = funcAdd(tabFolder, new TextBox(), "", 130, 12, 360);
            this.btFolder_FolderIn = funcAdd(tabFolder, new Button(), "...", 495, 11, 30);
            funcAdd(tabFolder, new Label(), "Após processar", 10, 43);
            this.cbFolder_ActionIn = funcAdd(tabFolder, funcNewList(), "", 130, 40, 240);
            this.ckFolder_SubDirIn = funcAdd(tabFolder, new CheckBox(), "Ler também as subpastas", 130, 68);
            this.picFolder_SubDirInLocker = funcAddLocker(tabFolder, 330, 70, picFolder_SubDirInLocker_Click);
            this.ckFolder_RCopyFull = funcAdd(tabFolder, new CheckBox(), "Copiar os arquivos com a estrutura de pastas", 130, 92);
            funcAdd(tabFolder, new Label(), "Pasta de saída", 10, 127);
            this.txFolder_FolderOut = funcAdd(tabFolder, new TextBox(), "", 130, 124, 360);
            this.btFolder_FolderOut = funcAdd(tabFolder, new Button(), "...", 495, 123, 30);
            this.lkbFolder_DynOut = funcAdd(tabFolder, new LinkLabel(), "Pasta dinâmica...", 130, 154);
            this.picFolder_DynOut = funcAddLocker(tabFolder, 250, 153, null);
            this.lbFolder_UserId = funcAdd(tabFolder, new Label(), "Usuário da rede", 10, 187);
            this.txFolder_UserId = funcAdd(tabFolder, new TextBox(), "", 130, 184, 150);
            this.lbFolder_Password = funcAdd(tabFolder, new Label(), "Senha", 290, 187);
            this.txFolder_Password = funcAdd(tabFolder, new TextBox { UseSystemPasswordChar = true }, "", 340, 184, 150);

            funcAdd(tabFtp, new Label(), "Protocolo", 10, 15);
            this.cbFtp_Protocol = funcAdd(tabFtp, funcNewList(), "", 120, 12, 120);
            this.ckFtp_Ssl = funcAdd(tabFtp, new CheckBox(), "SSL", 260, 13);
            this.ckFtp_Tls = funcAdd(tabFtp, new CheckBox(), "TLS", 330, 13);
            funcAdd(tabFtp, new Label(), "Servidor / porta", 10, 43);
            this.txFtp_Server = funcAdd(tabFtp, new TextBox(), "", 120, 40, 300);
            this.txFtp_Port = funcAdd(tabFtp, new TextBox(), "", 425, 40, 60);
            funcAdd(tabFtp, new Label(), "Usuário", 10, 71);
            this.txFtp_UserId = funcAdd(tabFtp, new TextBox(), "", 120, 68, 150);
            funcAdd(tabFtp, new Label(), "Senha", 280, 71);
            this.txFtp_Password = funcAdd(tabFtp, new TextBox { UseSystemPasswordChar = true }, "", 330, 68, 155);
            funcAdd(tabFtp, new Label(), "Pasta de entrada", 10, 103);
            this.txFtp_FolderIn = funcAdd(tabFtp, new TextBox(), "", 120, 100, 365);
            funcAdd(tabFtp, new Label(), "Após processar", 10, 131);
            this.cbFtp_ActionIn = funcAdd(tabFtp, funcNewList(), "", 120, 128, 240);
            funcAdd(tabFtp, new Label(), "Pasta de saída", 10, 163);
            this.txFtp_FolderOut = funcAdd(tabFtp, new TextBox(), "", 120, 160, 365);
            this.lkbFtp_DynOut = funcAdd(tabFtp, new LinkLabel(), "Pasta dinâmica...", 120, 192);
            this.picFtp_DynOut = funcAddLocker(tabFtp, 240, 191, null);
            this.btFtp_Test = funcAdd(tabFtp, new Button(), "Testar conexão", 365, 188, 120);

            funcAdd(tabEmail, new Label(), "Protocolo", 10, 15);
            this.cbEmail_Protocol = funcAdd(tabEmail, funcNewList(), "", 130, 12, 100);
            funcAdd(tabEmail, new Label(), "Servidor de entrada", 10, 43);
            this.txEmail_ServerIn = funcAdd(tabEmail, new TextBox(), "", 130, 40, 210);
            this.txEmail_PortIn = funcAdd(tabEmail, new TextBox(), "", 345, 40, 50);
            this.ckEmail_SslIn = funcAdd(tabEmail, new CheckBox(), "SSL", 405, 41);
            this.ckEmail_TlsIn = funcAdd(tabEmail, new CheckBox(), "TLS", 465, 41);
            funcAdd(tabEmail, new Label(), "Servidor de saída", 10, 71);
            this.txEmail_ServerOut = funcAdd(tabEmail, new TextBox(), "", 130, 68, 210);
            this.txEmail_PortOut = funcAdd(tabEmail, new TextBox(), "", 345, 68, 50);
            this.ckEmail_SslOut = funcAdd(tabEmail, new CheckBox(), "SSL", 405, 69);
            this.ckEmail_TlsOut = funcAdd(tabEmail, new CheckBox(), "TLS", 465, 69);
            funcAdd(tabEmail, new Label(), "Usuário", 10, 99);
            this.txEmail_UserId = funcAdd(tabEmail, new TextBox(), "", 130, 96, 150);
            funcAdd(tabEmail, new Label(), "Senha", 290, 99);
            this.txEmail_Password = funcAdd(tabEmail, new TextBox { UseSystemPasswordChar = true }, "", 340, 96, 155);
            funcAdd(tabEmail, new Label(), "Caixa / e-mail", 10, 127);
            this.txEmail_MailBox = funcAdd(tabEmail, new TextBox(), "", 130, 124, 210);
            funcAdd(tabEmail, new Label(), "Após processar", 10, 155);
            this.cbEmail_ActionIn = funcAdd(tabEmail, funcNewList(), "", 130, 152, 240);
            this.btEmail_Test = funcAdd(tabEmail, new Button(), "Testar conexão", 375, 188, 120);

            funcAdd(tabApiSocket, new Label(), "Endereço de escuta", 10, 15);
            this.cbSockSrvIn_IPAddress = funcAdd(tabApiSocket, new ComboBox(), "", 150, 12, 150);
            funcAdd(tabApiSocket, new Label(), "Porta", 310, 15);
            this.txSockSrvIn_Port = funcAdd(tabApiSocket, new TextBox(), "", 350, 12, 60);
            funcAdd(tabApiSocket, new Label(), "Endereço de destino", 10, 43);
            this.txSockSrvOut_IPAddress = funcAdd(tabApiSocket, new TextBox(), "", 150, 40, 150);
            funcAdd(tabApiSocket, new Label(), "Porta", 310, 43);
            this.txSockSrvOut_Port = funcAdd(tabApiSocket, new TextBox(), "", 350, 40, 60);
            this.lbkSockSrvDbaServer = funcAdd(tabApiSocket, new LinkLabel(), "Configurar o banco de dados...", 150, 74);
            this.lbkSockSrvFiscalServer = funcAdd(tabApiSocket, new LinkLabel(), "Configurar o servidor fiscal...", 150, 96);

            funcAdd(tabApiWeb, new Label(), "Endereço de escuta", 10, 15);
            this.cbHttpSrvIn_IPAddress = funcAdd(tabApiWeb, new ComboBox(), "", 150, 12, 150);
            funcAdd(tabApiWeb, new Label(), "Porta", 310, 15);
            this.txHttpSrvIn_Port = funcAdd(tabApiWeb, new TextBox(), "", 350, 12, 60);
            funcAdd(tabApiWeb, new Label(), "Endereço de destino", 10, 43);
            this.txHttpSrvOut_Address = funcAdd(tabApiWeb, new TextBox(), "", 150, 40, 330);
            this.lbkHttpSrvDbaServer = funcAdd(tabApiWeb, new LinkLabel(), "Configurar o banco de dados...", 150, 74);
            this.lbkHttpSrvFiscalServer = funcAdd(tabApiWeb, new LinkLabel(), "Configurar o servidor fiscal...", 150, 96);

            // Documents the channel carries.
            funcAdd(this, new Label { Font = new Font(Font, FontStyle.Bold) }, "Documentos", 590, 76);
            this.ckNFeDocTom = funcAdd(this, new CheckBox(), "NF-e (destinatário)", 590, 96);
            this.ckNFeDocTer = funcAdd(this, new CheckBox(), "NF-e (terceiros)", 770, 96);
            this.ckNFeDocDist = funcAdd(this, new CheckBox(), "NF-e (distribuição)", 590, 118);
            this.ckNFeEvt = funcAdd(this, new CheckBox(), "Eventos de NF-e", 770, 118);
            this.ckCTeDocTom = funcAdd(this, new CheckBox(), "CT-e (tomador)", 590, 140);
            this.ckCTeDocTer = funcAdd(this, new CheckBox(), "CT-e (terceiros)", 770, 140);
            this.ckCTeEvt = funcAdd(this, new CheckBox(), "Eventos de CT-e", 590, 162);
            this.ckMDFeDoc = funcAdd(this, new CheckBox(), "MDF-e", 770, 162);
            this.ckMDFeEvt = funcAdd(this, new CheckBox(), "Eventos de MDF-e", 590, 184);
            this.ckNFCeDoc = funcAdd(this, new CheckBox(), "NFC-e", 770, 184);
            this.ckNFCeEvt = funcAdd(this, new CheckBox(), "Eventos de NFC-e", 590, 206);
            this.ckCFeSatDoc = funcAdd(this, new CheckBox(), "CF-e SAT", 770, 206);
            this.ckCFeSatEvt = funcAdd(this, new CheckBox(), "Eventos de CF-e SAT", 590, 228);
            this.ckDocIn = funcAdd(this, new CheckBox(), "Documentos de entrada", 590, 254);
            this.ckDocOut = funcAdd(this, new CheckBox(), "Documentos de saída", 770, 254);
            this.lbEventFilter = funcAdd(this, new Label(), "Filtro de eventos", 590, 283);
            this.txEventFilter = funcAdd(this, new TextBox(), "", 700, 280, 200);
            this.picEventFilterLocker = funcAddLocker(this, 905, 282, picEventFilterLocker_Click);
            this.ckEventIfDocHasXML = funcAdd(this, new CheckBox(), "Eventos só de documentos com XML", 590, 306);

            // What a receiver does with what it reads, and what a sender writes.
            funcAdd(this, new Label { Font = new Font(Font, FontStyle.Bold) }, "Recebimento", 12, 338);
            this.ckDocInXmlJurVal = funcAdd(this, new CheckBox(), "Validar o XML na SEFAZ", 12, 358);
            this.picDocInXmlJurValLocker = funcAddLocker(this, 250, 360, picDocInXmlJurValLocker_Click);
            this.ckDocInNoValDown = funcAdd(this, new CheckBox(), "Baixar sem manifestação", 12, 381);
            this.picDocInNoValDownLocker = funcAddLocker(this, 250, 383, picDocInNoValDownLocker_Click);
            this.ckDocInValdQuery = funcAdd(this, new CheckBox(), "Consultar a situação na SEFAZ", 12, 404);
            this.picDocInValdQueryLocker = funcAddLocker(this, 250, 406, picDocInValdQueryLocker_Click);
            funcAdd(this, new Label(), "Etiqueta", 12, 433);
            this.cbDocInTagValue = funcAdd(this, funcNewList(), "", 80, 430, 150);
            this.btDocInTagValue = funcAdd(this, new Button(), "...", 235, 429, 30);
            this.ckDocInTagReplc = funcAdd(this, new CheckBox(), "Substituir a etiqueta do documento", 12, 458);

            funcAdd(this, new Label { Font = new Font(Font, FontStyle.Bold) }, "Envio", 295, 338);
            this.ckDocOutOnlyValid = funcAdd(this, new CheckBox(), "Somente documentos válidos", 295, 358);
            this.picDocOutXmlValidLocker = funcAddLocker(this, 520, 360, picDocOutXmlValidLocker_Click);
            this.lbDocOutQuarHours01 = funcAdd(this, new Label(), "Aguardar", 295, 384);
            this.txDocOutQuarHours = funcAdd(this, new NumericUpDown { Maximum = 999 }, "", 360, 381, 55);
            this.lbDocOutQuarHours02 = funcAdd(this, new Label(), "horas", 420, 384);
            this.ckDocOutFisXmlFile = funcAdd(this, new CheckBox(), "Arquivo XML", 295, 408);
            this.ckDocOutFisPdfFile = funcAdd(this, new CheckBox(), "Arquivo PDF", 420, 408);
            this.ckDocOutConembFile = funcAdd(this, new CheckBox(), "EDI CONEMB", 295, 431);
            this.ckDocOutNotFisFile = funcAdd(this, new CheckBox(), "EDI NOTFIS", 420, 431);
            this.lkbDocOutNameLayout = funcAdd(this, new LinkLabel(), "Nome dos arquivos EDI...", 295, 458);

            // Companies the channel serves.
            this.ckForAllCompanies = funcAdd(this, new CheckBox(), "Todas as empresas", 590, 336);
            this.lstCompanies = funcAdd(this, new ListView { View = View.Details, CheckBoxes = true, FullRowSelect = true, Height = 240 }, "", 590, 360, 358);
            this.clID = this.lstCompanies.Columns.Add("CNPJ", 130);
            this.clName = this.lstCompanies.Columns.Add("Empresa", 210);

            this.btSalvar = funcAdd(this, new Button(), "&Salvar", 760, 615, 90);
            this.btCancelar = funcAdd(this, new Button { DialogResult = DialogResult.Cancel }, "&Cancelar", 858, 615, 90);

            this.Load += frmChannelItem_Load;
            this.btSalvar.Click += btSalvar_Click;
            this.btProxy.Click += btProxy_Click;
            this.lkbTrace_Active.LinkClicked += lkbTrace_Active_LinkClicked;
            this.lkbHelpIntegration01.LinkClicked += lkbHelpIntegration_LinkClicked;
            this.cbProposal.SelectedIndexChanged += cbProposal_SelectedIndexChanged;
            this.cbTypeInt.SelectedIndexChanged += cbTypeInt_SelectedIndexChanged;
            this.btFolder_FolderIn.Click += btFolder_FolderIn_Click;
            this.btFolder_FolderOut.Click += btFolder_FolderOut_Click;
            this.txFolder_FolderIn.TextChanged += txFolder_FolderIn_TextChanged;
            this.txFolder_FolderOut.TextChanged += txFolder_FolderOut_TextChanged;
            this.cbFolder_ActionIn.SelectedIndexChanged += cbFolder_ActionIn_SelectedIndexChanged;
            this.ckFolder_SubDirIn.CheckedChanged += ckFolder_SubDirIn_CheckedChanged;
            this.lkbFolder_DynOut.LinkClicked += lkbFolder_DynOut_LinkClicked;
            this.cbFtp_ActionIn.SelectedIndexChanged += cbFtp_ActionIn_SelectedIndexChanged;
            this.lkbFtp_DynOut.LinkClicked += lkbFtp_DynOut_LinkClicked;
            this.btFtp_Test.Click += btFtp_Test_Click;
            this.cbEmail_Protocol.SelectedIndexChanged += cbEmail_Protocol_SelectedIndexChanged;
            this.cbEmail_ActionIn.SelectedIndexChanged += cbEmail_ActionIn_SelectedIndexChanged;
            this.btEmail_Test.Click += btEmail_Test_Click;
            this.lbkSockSrvDbaServer.LinkClicked += lbkSockSrvDbaServer_LinkClicked;
            this.lbkSockSrvFiscalServer.LinkClicked += lbkSockSrvFiscalServer_LinkClicked;
            this.lbkHttpSrvDbaServer.LinkClicked += lbkHttpSrvDbaServer_LinkClicked;
            this.lbkHttpSrvFiscalServer.LinkClicked += lbkHttpSrvFiscalServer_LinkClicked;
            foreach (CheckBox varCheckBox in new[] { ckNFeEvt, ckCTeEvt, ckMDFeEvt, ckNFCeEvt, ckCFeSatEvt })
            {
                varCheckBox.CheckedChanged += ckDocEvt_CheckedChanged;
            }
            foreach (CheckBox varCheckBox in new[] { ckNFeDocTom, ckNFeDocTer, ckCTeDocTom, ckCTeDocTer, ckNFCeDoc, ckCFeSatDoc })
            {
                varCheckBox.CheckedChanged += ckDocMain_CheckedChanged;
            }
            this.txEventFilter.KeyPress += txEventFilter_KeyPress;
            this.ckDocInXmlJurVal.CheckedChanged += ckDocInXmlJurVal_CheckedChanged;
            this.ckDocInNoValDown.CheckedChanged += ckDocInNoValDown_CheckedChanged;
            this.ckDocInValdQuery.CheckedChanged += ckDocInValdQuery_CheckedChanged;
            this.btDocInTagValue.Click += btDocInTagValue_Click;
            this.ckDocOutOnlyValid.CheckedChanged += ckDocOutOnlyValid_CheckedChanged;
            this.ckDocOutConembFile.CheckedChanged += ckDocOutConembFile_CheckedChanged;
            this.ckDocOutNotFisFile.CheckedChanged += ckDocOutNotFisFile_CheckedChanged;
            this.lkbDocOutNameLayout.LinkClicked += lkbDocOutNameLayout_LinkClicked;
            this.ckForAllCompanies.CheckedChanged += ckForAllCompanies_CheckedChanged;

            this.CancelButton = this.btCancelar;
            this.ClientSize = new Size(960, 652);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Canal de integração";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
