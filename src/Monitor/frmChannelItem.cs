/*
 * Fills a Windows Forms dialog with the settings of one Channel so they can be edited. The
 * constructor stores the channel it is given, or a new one, and loads the proposal and type lists.
 * The Load handler then reads the configuration, works out the licence tier and the feature types,
 * and calls funcLoadChannelData. That method first fills every combo box and then copies each
 * Channel property into its control. varLoaded is false while the controls are being filled and
 * becomes true only once every value, the company list call and the enabled-state pass are done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using srv.fiscal.io;

namespace Monitor {
    public partial class frmChannelItem : Form {
        /// <summary>
        /// Service objects are created once per dialog and shared by the Load handler and the data
        /// loader; they serve the trace, feature, software-plan and work-process lookups.
        /// </summary>
        private clsTraceService varclsTracer = new clsTraceService();
        private clsFeatureService varclsFeatureService = new clsFeatureService();
        private clsSoftwareService varclsSoftwareService = new clsSoftwareService();
        private clsWorkProcService varclsWorkProcSrv = new clsWorkProcService();
        /// <summary>
        /// Set in the Load handler from clsDataConfig before any channel data is shown; it is null
        /// until then.
        /// </summary>
        private Configuration varclsConfig;
        /// <summary>
        /// The channel being edited. The constructor never leaves it null, and funcLoadChannelData
        /// may replace it with the object returned by funcNewChannelAsync.
        /// </summary>
        private Channel varclsChannel;
        /// <summary>
        /// Cleared at the start of funcLoadChannelData and set again as its last step, so it is
        /// true only after every control holds the channel's values.
        /// </summary>
        private bool varLoaded;
        private IContainer components;
        private Button btCancelar;
        private Button btSalvar;
        private Label lbTrace_Active;
        private LinkLabel lkbTrace_Active;
        private CheckBox ckTrace_Active;
        private Label label9;
        private Label label3;
        private Panel panel5;
        private Label label32;
        private Panel panel6;
        private Label label5;
        private LinkLabel lkbHelpIntegration01;
        private CheckBox ckNFeDocTom;
        private Label lbNFeContent;
        private CheckBox ckNFeEvt;
        private Label label10;
        private CheckBox ckNFeDocDist;
        private CheckBox ckMDFeDoc;
        private Label lbMDFeContent;
        private CheckBox ckMDFeEvt;
        private Label label11;
        private CheckBox ckCTeDocTom;
        private Label lbCTeContent;
        private CheckBox ckCTeEvt;
        private Label label14;
        private Panel panel1;
        private Label label1;
        private Panel panel2;
        private CheckBox ckForAllCompanies;
        private Panel panel3;
        private Panel panel4;
        private Label label4;
        private ListView lstCompanies;
        private ColumnHeader clID;
        private ColumnHeader clName;
        private LinkLabel lkbHelpIntegration02;
        private ImageList imageList01;
        private CheckBox ckDocOut;
        private Label label2;
        private CheckBox ckDocIn;
        private Label lbFrequency;
        private Label lbFrequency02;
        private Label lbFrequency01;
        private NumericUpDown txFrequency;
        private ComboBox cbProposal;
        private Label lbProposal;
        private ComboBox cbTypeInt;
        private Label lbTypeInt;
        private TabControl tabChannel;
        private TabPage tabFolder;
        private ComboBox cbFolder_ActionIn;
        private Label lbFolder_FolderIn04;
        private Label lbFolder_FolderIn03;
        private Button btFolder_FolderIn;
        private Button btFolder_FolderOut;
        private Label lbFolder_FolderOut02;
        private Label lbFolder_FolderOut01;
        private Label lbFolder_FolderIn02;
        private TextBox txFolder_FolderOut;
        private TextBox txFolder_FolderIn;
        private Label lbFolder_FolderIn01;
        private TabPage tabFtp;
        private ComboBox cbFtp_ActionIn;
        private Label lbFtp_FolderIn04;
        private Label lbFtp_FolderIn03;
        private CheckBox ckFtp_Tls;
        private CheckBox ckFtp_Ssl;
        private ComboBox cbFtp_Protocol;
        private Label lbFtp_Protocol;
        private Label lbFtp_FolderOut02;
        private Label lbFtp_FolderOut01;
        private Label lbFtp_FolderIn02;
        private TextBox txFtp_FolderOut;
        private TextBox txFtp_FolderIn;
        private TextBox txFtp_Password;
        private TextBox txFtp_UserId;
        private TextBox txFtp_Port;
        private TextBox txFtp_Server;
        private Label lbFtp_FolderIn01;
        private Button btFtp_Test;
        private Label lbFtp_Password;
        private Label lbFtp_UserId;
        private Label lbFtp_Server;
        private TabPage tabEmail;
        private ComboBox cbEmail_ActionIn;
        private CheckBox ckEmail_TlsOut;
        private CheckBox ckEmail_SslOut;
        private CheckBox ckEmail_TlsIn;
        private CheckBox ckEmail_SslIn;
        private Label lbEmail_DeleteIn02;
        private Label lbEmail_DeleteIn01;
        private Label lbEmail_MailBox01;
        private TextBox txEmail_PortOut;
        private TextBox txEmail_ServerOut;
        private TextBox txEmail_MailBox;
        private TextBox txEmail_Password;
        private TextBox txEmail_UserId;
        private TextBox txEmail_PortIn;
        private TextBox txEmail_ServerIn;
        private Label lbEmail_ServerOut;
        private Button btEmail_Test;
        private Label lbEmail_MailBox02;
        private Label lbEmail_Password;
        private Label lbEmail_UserId;
        private Label lbEmail_ServerIn;
        private ComboBox cbEmail_Protocol;
        private Label lbEmail_Protocol;
        private TabPage tabApiSocket;
        private LinkLabel linkLabel2;
        private Label lbSockSrvIn_Port;
        private TextBox txSockSrvIn_Port;
        private Label lbSockSrvIn02_IPAddress;
        private ComboBox cbSockSrvIn_IPAddress;
        private Label lbFrequency03;
        private Label label6;
        private CheckBox ckNFCeEvt;
        private Label lbNFCeContent;
        private CheckBox ckNFCeDoc;
        private Button btProxy;
        private CheckBox ckCTeDocTer;
        private TextBox txEventFilter;
        private Label lbEventFilter;
        private Label label7;
        private CheckBox ckRunOnServer;
        private CheckBox ckEventIfDocHasXML;
        private Label label8;
        private CheckBox ckNFeDocTer;
        private CheckBox ckDocOutOnlyValid;
        private CheckBox ckFolder_SubDirIn;
        private Label lbFolder_FolderIn05;
        private Label lbFolder_FolderIn08;
        private Label lbFolder_FolderIn06;
        private Label lbFolder_FolderIn07;
        private ToolTip toolTipInfAdd;
        private Label label16;
        private CheckBox ckDocInXmlJurVal;
        private PictureBox picDocInXmlJurValLocker;
        private PictureBox picDocOutXmlValidLocker;
        private Label lbDocInValdQuery;
        private Label lbDocInNoValDown;
        private PictureBox picDocInValdQueryLocker;
        private CheckBox ckDocInValdQuery;
        private PictureBox picDocInNoValDownLocker;
        private CheckBox ckDocInNoValDown;
        private PictureBox picFolder_SubDirInLocker;
        private PictureBox picEventFilterLocker;
        private Panel panel7;
        private Label label12;
        private CheckBox ckDocOutNotFisFile;
        private CheckBox ckDocOutConembFile;
        private CheckBox ckDocOutFisPdfFile;
        private CheckBox ckDocOutFisXmlFile;
        private LinkLabel lkbDocOutNameLayout;
        private Label label13;
        private ComboBox cbDocInTagValue;
        private Label lbDocInTagValue01;
        private Label lbDocInTagValue02;
        private Button btDocInTagValue;
        private CheckBox ckDocInTagReplc;
        private Label lbSockSrvIn01_IPAddress;
        private Label lbSockSrvOut01_IPAddress;
        private Label lbSockSrvOut_Port;
        private TextBox txSockSrvOut_Port;
        private Label lbSockSrvOut02_IPAddress;
        private TextBox txSockSrvOut_IPAddress;
        private Label label17;
        private Label label15;
        private TabPage tabApiWeb;
        private Label label19;
        private LinkLabel linkLabel1;
        private Label label18;
        private TextBox txHttpSrvOut_Address;
        private Label lbHttpSrvOut01_Address;
        private Label lbHttpSrvOut02_Address;
        private Label lbHttpSrvIn01_IPAddress;
        private Label lbHttpSrvIn_Port;
        private TextBox txHttpSrvIn_Port;
        private Label lbHttpSrvIn02_IPAddress;
        private ComboBox cbHttpSrvIn_IPAddress;
        private Panel pnSockSrvIn;
        private Label label22;
        private Panel pnHttpSrvIn;
        private LinkLabel lbkHttpSrvFiscalServer;
        private LinkLabel lbkHttpSrvDbaServer;
        private Label label23;
        private Label label24;
        private Label label25;
        private LinkLabel lbkSockSrvFiscalServer;
        private LinkLabel lbkSockSrvDbaServer;
        private Label label21;
        private Label label20;
        private LinkLabel lkbFolder_DynOut;
        private PictureBox picFolder_DynOut;
        private PictureBox picFtp_DynOut;
        private LinkLabel lkbFtp_DynOut;
        private Label lbDocOutQuarHours02;
        private NumericUpDown txDocOutQuarHours;
        private Label lbDocOutQuarHours01;
        private Label lbFolder_Separator;
        private TextBox txFolder_Password;
        private TextBox txFolder_UserId;
        private Label lbFolder_Password;
        private Label lbFolder_UserId;
        private Label label26;
        private CheckBox ckCFeSatEvt;
        private Label lbCFeSatContent;
        private CheckBox ckCFeSatDoc;
        private CheckBox ckFolder_RCopyFull;
        /// <summary>
        /// Both lists start empty but are replaced in the constructor by the lists from
        /// clsMonGeral.
        /// </summary>
        private List<clsObjectType> _ProposalList = new List<clsObjectType>();
        private List<clsObjectType> _TypeList = new List<clsObjectType>();
        /// <summary>
        /// Holds one of "PAYED", "TRIAL" or "LOCKED" after Load. It stays an empty string before
        /// then, and an empty string contains no "LOCK".
        /// </summary>
        private string varFeatSubDirect = string.Empty;
        /// <summary>
        /// These feature-type strings stay empty until the Load handler fills each one from
        /// clsFeatureService.funcGetFeatTypeAsync with its own feature constant.
        /// </summary>
        private string varFeatEvtFilter = string.Empty;
        private string varFeatXmlValJur = string.Empty;
        private string varFeatDownSemMan = string.Empty;
        private string varFeatStatSemMan = string.Empty;
        private string varFeatDynFolder = string.Empty;
        /// <summary>
        /// The parameter is optional. Passing null, or nothing, edits a new Channel whose ID is
        /// empty, and funcLoadChannelData later hands that channel to funcNewChannelAsync.
        /// </summary>
        public frmChannelItem(Channel pclsChannel = null) {
            InitializeComponent();
            // Guarding here means varclsChannel is never null by the time the Load handler reads
            // varclsChannel.ID.
            if (pclsChannel == null) {
                this.varclsChannel = new Channel();
            } else {
                this.varclsChannel = pclsChannel;
            }
            // These overwrite the empty lists set by the field initializers.
            _ProposalList = clsMonGeral.funcGetChannelProposalList();
            _TypeList = clsMonGeral.funcGetChannelTypeList();
        }
        /// <summary>
        /// Runs as an async event handler. Each await yields to the message loop, so the controls
        /// stay empty until funcLoadChannelData runs at the end.
        /// </summary>
        private async void frmChannelItem_Load(object sender, EventArgs e) {
            varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();
            // Tiers are tested in order: a payed plan wins even when a trial is also active, and
            // "LOCKED" is chosen only when neither call returns true.
            if (await varclsSoftwareService.funcHasPayedPlanAsync()) {
                varFeatSubDirect = "PAYED";
            } else if (await varclsSoftwareService.funcIsTrialActivatedAsync()) {
                varFeatSubDirect = "TRIAL";
            } else {
                varFeatSubDirect = "LOCKED";
            }
            // All five feature types are fetched before funcLoadChannelData is called, so they
            // hold their values by the time the controls are filled.
            varFeatEvtFilter = await varclsFeatureService.funcGetFeatTypeAsync(clsFeatureService.consFeatIntegEventFilter);
            varFeatXmlValJur = await varclsFeatureService.funcGetFeatTypeAsync(clsFeatureService.consFeatXmlJuridicValidation);
            varFeatDownSemMan = await varclsFeatureService.funcGetFeatTypeAsync(clsFeatureService.consDownAutoSemMan);
            varFeatStatSemMan = await varclsFeatureService.funcGetFeatTypeAsync(clsFeatureService.consStatusDFeWhSec);
            varFeatDynFolder = await varclsFeatureService.funcGetFeatTypeAsync(clsFeatureService.consFeatDynamicExportation);
            funcLoadChannelData();
        }
        /// <summary>
        /// Loads the channel into the controls. Every list-backed combo box is filled first,
        /// because selecting a value by SelectedValue only works once the box has items. Only after
        /// that are the values copied in.
        /// </summary>
        private async void funcLoadChannelData() {
            // Lowered before any control changes, and raised again only at the end of the method.
            varLoaded = false;
            funcLoadProposal();
            funcLoadChannelType();
            funcLoadFolderActionIn();
            funcLoadFtpActionIn();
            funcLoadEmailActionIn();
            // The IP address lists must exist before the HTTP and socket address boxes get their
            // text further down.
            await funcLoadIPAddressAsync();
            funcLoadFtpProtocol();
            // Fills cbDocInTagValue, so the SelectedValue assignment for DocInTagValue further
            // down has items to match.
            await funcLoadTagListAsync(cbDocInTagValue);
            // A channel with an empty ID is replaced by whatever funcNewChannelAsync returns. All
            // later reads, including the second ID check, use the replaced object.
            if (clsFunction.IsEmpty(varclsChannel.ID)) {
                this.varclsChannel = await funcNewChannelAsync(varclsChannel);
            }
            // The email protocol list is built for the channel's Proposal, so it is loaded only
            // after the channel is final.
            funcLoadEmailProtocol(varclsChannel.Proposal);
            // Each SelectedValue assignment is wrapped so that an exception leaves the combo box
            // with no selection (index -1) instead of stopping the load.
            try {
                this.cbTypeInt.SelectedValue = varclsChannel.TypeInt;
            } catch {
                this.cbTypeInt.SelectedIndex = -1;
            }
            try {
                this.cbProposal.SelectedValue = varclsChannel.Proposal;
            } catch {
                this.cbProposal.SelectedIndex = -1;
            }
            try {
                // If Frequency cannot be converted, or the conversion or the NumericUpDown
                // assignment throws, the box falls back to 5. For example, a value of "abc" fails
                // to convert and shows 5.
                this.txFrequency.Value = Convert.ToDecimal(varclsChannel.Frequency);
            } catch {
                this.txFrequency.Value = 5;
            }
            // The run-on-server box is enabled when this machine is itself the server. Otherwise
            // it is enabled only when a fiscal server exists, and it is disabled only when both
            // checks are false.
            if (await varclsWorkProcSrv.funcIsServerAsync(Environment.MachineName)) {
                ckRunOnServer.Enabled = true;
            } else {
                if (await varclsWorkProcSrv.funcHasFiscalServerAsync()) {
                    ckRunOnServer.Enabled = true;
                } else {
                    ckRunOnServer.Enabled = false;
                }
            }
            // The stored flag is applied even when the box was just disabled, so the saved value
            // still shows.
            ckRunOnServer.Checked = clsFunction.funcConvStrToBool(varclsChannel.RunOnServer);
            txFolder_FolderIn.Text = varclsChannel.Folder_FolderIn;
            ckFolder_SubDirIn.Checked = clsFunction.funcConvStrToBool(varclsChannel.Folder_SubDirIn);
            txFolder_FolderOut.Text = varclsChannel.Folder_FolderOut;
            // The action is normalized through funcGetValue and written back into the channel. The
            // KEEP comparison below uses this normalized value rather than the raw stored one.
            varclsChannel.Folder_ActionIn = clsFunction.funcGetValue(varclsChannel.Folder_ActionIn);
            try {
                this.cbFolder_ActionIn.SelectedValue = varclsChannel.Folder_ActionIn;
            } catch {
                this.cbFolder_ActionIn.SelectedIndex = -1;
            }
            // The check reads the ID after the possible replacement by funcNewChannelAsync. When
            // it is still empty, the recursive-copy option stays hidden.
            if (clsFunction.IsEmpty(varclsChannel.ID)) {
                ckFolder_RCopyFull.Visible = false;
            } else {
                // Any tier containing "LOCK" hides the option. With "PAYED" or "TRIAL" it shows
                // only when the input action is exactly "KEEP". For example, TRIAL with KEEP shows
                // it, and TRIAL with another action hides it.
                if (varFeatSubDirect.Contains("LOCK")) {
                    ckFolder_RCopyFull.Visible = false;
                } else if (varclsChannel.Folder_ActionIn.Equals("KEEP")) {
                    ckFolder_RCopyFull.Visible = true;
                } else {
                    ckFolder_RCopyFull.Visible = false;
                }
            }
            // The stored value is applied whether or not the box is visible.
            ckFolder_RCopyFull.Checked = clsFunction.funcConvStrToBool(varclsChannel.Folder_RCopyFull);
            this.txFolder_UserId.Text = varclsChannel.Folder_UserId;
            this.txFolder_Password.Text = varclsChannel.Folder_Password;
            string lvarDirIn = clsFunction.funcGetValue(varclsChannel.Folder_FolderIn);
            string lvarDirOut = clsFunction.funcGetValue(varclsChannel.Folder_FolderOut);
            // The folder user and password fields are enabled only when the input folder starts
            // with a backslash. For example, "\\host\share" enables them, while "C:\in" leaves
            // both the labels and the text boxes disabled.
            bool llvarEnabled = false;
            if (lvarDirIn.StartsWith(@"\") || lvarDirIn.StartsWith(@"\")) {
                llvarEnabled = true;
            }
            this.lbFolder_UserId.Enabled = this.txFolder_UserId.Enabled = llvarEnabled;
            this.lbFolder_Password.Enabled = this.txFolder_Password.Enabled = llvarEnabled;

            try {
                this.cbFtp_Protocol.SelectedValue = varclsChannel.Ftp_Protocol;
            } catch {
                this.cbFtp_Protocol.SelectedIndex = -1;
            }
            this.txFtp_Server.Text = varclsChannel.Ftp_Server;
            this.txFtp_Port.Text = varclsChannel.Ftp_Port;
            this.ckFtp_Ssl.Checked = clsFunction.funcConvStrToBool(varclsChannel.Ftp_Ssl);
            this.ckFtp_Tls.Checked = clsFunction.funcConvStrToBool(varclsChannel.Ftp_Tls);
            this.txFtp_UserId.Text = varclsChannel.Ftp_UserId;
            this.txFtp_Password.Text = varclsChannel.Ftp_Password;
            this.txFtp_FolderOut.Text = varclsChannel.Ftp_FolderOut;
            this.txFtp_FolderIn.Text = varclsChannel.Ftp_FolderIn;
            try {
                this.cbFtp_ActionIn.SelectedValue = varclsChannel.Ftp_ActionIn;
            } catch {
                this.cbFtp_ActionIn.SelectedIndex = -1;
            }
            // The HTTP and socket addresses are set through Text, not SelectedValue, so they are
            // matched on displayed text rather than on item values.
            this.cbHttpSrvIn_IPAddress.Text = varclsChannel.HttpSrvIn_IPAddress;
            this.txHttpSrvIn_Port.Text = varclsChannel.HttpSrvIn_Port;
            this.txHttpSrvOut_Address.Text = varclsChannel.HttpSrvOut_Address;
            this.cbSockSrvIn_IPAddress.Text = varclsChannel.SockSrvIn_IPAddress;
            this.txSockSrvIn_Port.Text = varclsChannel.SockSrvIn_Port;
            this.txSockSrvOut_IPAddress.Text = varclsChannel.SockSrvOut_IPAddress;
            this.txSockSrvOut_Port.Text = varclsChannel.SockSrvOut_Port;
            try {
                // The email protocol is also set through Text, against the list that
                // funcLoadEmailProtocol built for this channel's Proposal.
                this.cbEmail_Protocol.Text = varclsChannel.Email_Protocol;
            } catch {
                this.cbEmail_Protocol.SelectedIndex = -1;
            }
            this.txEmail_ServerIn.Text = varclsChannel.Email_ServerIn;
            this.txEmail_PortIn.Text = varclsChannel.Email_PortIn;
            this.ckEmail_SslIn.Checked = clsFunction.funcConvStrToBool(varclsChannel.Email_SslIn);
            this.ckEmail_TlsIn.Checked = clsFunction.funcConvStrToBool(varclsChannel.Email_TlsIn);
            this.txEmail_ServerOut.Text = varclsChannel.Email_ServerOut;
            this.txEmail_PortOut.Text = varclsChannel.Email_PortOut;
            this.ckEmail_SslOut.Checked = clsFunction.funcConvStrToBool(varclsChannel.Email_SslOut);
            this.ckEmail_TlsOut.Checked = clsFunction.funcConvStrToBool(varclsChannel.Email_TlsOut);
            this.txEmail_UserId.Text = varclsChannel.Email_UserId;
            this.txEmail_Password.Text = varclsChannel.Email_Password;
            this.txEmail_MailBox.Text = varclsChannel.Email_MailBox;
            try {
                this.cbEmail_ActionIn.SelectedValue = varclsChannel.Email_ActionIn;
            } catch {
                this.cbEmail_ActionIn.SelectedIndex = -1;
            }
            this.ckTrace_Active.Checked = clsFunction.funcConvStrToBool(varclsChannel.Trace_Active);
            // Any non-empty NFeDoc checks both the Tom and Ter boxes and ignores NFeDocTom and
            // NFeDocTer. The two separate flags are read only when NFeDoc is null or empty.
            if (!String.IsNullOrEmpty(varclsChannel.NFeDoc)) {
                this.ckNFeDocTom.Checked = true;
                this.ckNFeDocTer.Checked = true;
            } else {
                this.ckNFeDocTom.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFeDocTom);
                this.ckNFeDocTer.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFeDocTer);
            }
            this.ckNFeDocDist.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFeDist);
            this.ckNFeEvt.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFeEvt);
            this.ckNFCeDoc.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFCeDoc);
            this.ckNFCeEvt.Checked = clsFunction.funcConvStrToBool(varclsChannel.NFCeEvt);
            this.ckCFeSatDoc.Checked = clsFunction.funcConvStrToBool(varclsChannel.CFeSatDoc);
            this.ckCFeSatEvt.Checked = clsFunction.funcConvStrToBool(varclsChannel.CFeSatEvt);
            // CTe follows the same rule as NFe: a non-empty CTeDoc checks both boxes, and
            // otherwise CTeDocTom and CTeDocTer are read one by one.
            if (!String.IsNullOrEmpty(varclsChannel.CTeDoc)) {
                this.ckCTeDocTom.Checked = true;
                this.ckCTeDocTer.Checked = true;
            } else {
                this.ckCTeDocTom.Checked = clsFunction.funcConvStrToBool(varclsChannel.CTeDocTom);
                this.ckCTeDocTer.Checked = clsFunction.funcConvStrToBool(varclsChannel.CTeDocTer);
            }
            this.ckCTeEvt.Checked = clsFunction.funcConvStrToBool(varclsChannel.CTeEvt);
            this.ckMDFeDoc.Checked = clsFunction.funcConvStrToBool(varclsChannel.MDFeDoc);
            this.ckMDFeEvt.Checked = clsFunction.funcConvStrToBool(varclsChannel.MDFeEvt);
            this.ckDocIn.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocIn);
            this.ckDocOut.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOut);
            this.txEventFilter.Text = clsFunction.funcGetValue(varclsChannel.EventFilter);
            this.ckEventIfDocHasXML.Checked = clsFunction.funcConvStrToBool(varclsChannel.EventIfDocHasXML);
            this.ckDocOutOnlyValid.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOutOnlyValid);
            // The quarantine hours and their labels follow the only-valid checkbox. When that box
            // is unchecked the value is forced to 0, so a stored "12" with DocOutOnlyValid false
            // shows 0.
            this.txDocOutQuarHours.Value = clsFunction.funcConvStrToInt(varclsChannel.DocOutQuarHours);
            lbDocOutQuarHours01.Enabled = lbDocOutQuarHours02.Enabled = ckDocOutOnlyValid.Checked;
            txDocOutQuarHours.Enabled = ckDocOutOnlyValid.Checked;
            if (!ckDocOutOnlyValid.Checked) { txDocOutQuarHours.Value = 0; }
            this.ckDocInXmlJurVal.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocInXmlJurVal);
            this.ckDocInNoValDown.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocInNoValDown);
            this.ckDocInValdQuery.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocInValdQuery);
            // The selection relies on the tag list loaded earlier in this method. The stored value
            // goes through funcGetValue first.
            this.cbDocInTagValue.SelectedValue = clsFunction.funcGetValue(varclsChannel.DocInTagValue);
            this.ckDocInTagReplc.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocInTagReplc);
            this.ckDocOutFisXmlFile.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOutFisXmlFile);
            this.ckDocOutFisPdfFile.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOutFisPdfFile);
            this.ckDocOutConembFile.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOutConembFile);
            this.ckDocOutNotFisFile.Checked = clsFunction.funcConvStrToBool(varclsChannel.DocOutNotFisFile);
            this.ckForAllCompanies.Checked = clsFunction.funcConvStrToBool(varclsChannel.ForAllCompanies);
            // The company list is loaded only after ckForAllCompanies holds the stored flag.
            funcLoadCompaniesAsync();
            // Runs after every checkbox and combo box holds its stored value, so the enabled
            // states it sets are based on the loaded channel.
            funcDefineEnabledFields();
            // Set last, after all the assignments above.
            varLoaded = true;
        }
    }
}
