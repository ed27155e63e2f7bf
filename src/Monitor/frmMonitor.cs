/*
 * Main monitor window: it builds and sizes the form, starts the background and timer work it
 * depends on, and then unlocks its toolbars. The constructor scales the font for the screen DPI
 * and registers the marketing banner popup and command handlers. It also hooks the message panel,
 * and on a startup launch it starts background objects and timer tasks at once and keeps the form
 * hidden. The Shown handler locks the toolbars, starts or reuses that background work, and
 * collects every result in one clsReturn. It stops at the first failed check and shows the error
 * through the task status panel. On success it starts the foreground objects, lays out the side
 * tool panels, records the last-use date and registers usage. SetVisibleCore reads the hide flag
 * on each visibility change, so it must be set before the form is shown.
 */
using data.fiscal.io;
using manager.fiscal.io;
using Monitor.CustomControls;
using srv.fiscal.io;
using TheArtOfDev.HtmlRenderer.WinForms;
using util.fiscal.io;
using screen.fiscal.io;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        private clsDbaFactory varDbaFactory = new clsDbaFactory();

        /// <summary>
        /// Parameter store; the Shown handler writes the USER_LAST_USE value through it.
        /// </summary>
        private clsDataParameter _clsDataParam = new clsDataParameter();

        /// <summary>
        /// Feature lookup; the smart search check asks it for the feature type that decides which
        /// search tooltip is shown.
        /// </summary>
        private clsFeatureService varclsFeatService = new clsFeatureService();

        private clsCertAlertService varclsCertAlertService = new clsCertAlertService();

        private clsBalanceService _clsBalanceService = new clsBalanceService();

        private bool varIsScanning = false;

        private bool varFormIsIdle = false;

        private bool varLoadingTree = false;

        private bool varLoadingTabs = false;

        private bool varLoadingData = false;

        private bool _IsFiscalServer = false;

        private bool varObjectsLoaded = false;

        private bool varLoadingConfig = false;

        private bool _HasFiscalServer = false;

        /// <summary>
        /// When true, SetVisibleCore turns every request to show the form into a hide. The
        /// constructor sets it on a startup launch, and funcSetStartInHideMode sets it from
        /// outside.
        /// </summary>
        private bool varStartInHideMode = false;

        /// <summary>
        /// The Shown handler sets this to true when either of its two error checks fails, and never
        /// sets it back to false.
        /// </summary>
        private bool varStartupError = false;

        /// <summary>
        /// Holds the messages from starting background objects and timer tasks inside the
        /// constructor on a startup launch. Shown copies them instead of starting that work again,
        /// and on a normal launch it stays empty.
        /// </summary>
        private clsReturn varclsReturnStartup = new clsReturn();

        /// <summary>
        /// Only funcSetIsShutdownForcedByPipe writes this flag, and it only ever sets it to true.
        /// </summary>
        private bool _IsShutdownForcedByPipe = false;

        private clsTraceService varclsTracer;

        private clsTabManager varclsTabManager;

        /// <summary>
        /// Starts one day before the moment the form is built, so it is already a full day older
        /// than the current time when first read.
        /// </summary>
        private DateTime _LastDataSync = DateTime.Now.AddDays(-1);

        private Boolean _varHasNFSeFromSEFAZ = false;

        private Boolean _OnboardAlreadyDone = false;

        private System.Windows.Forms.TreeNode _LastFilialNode;

        /// <summary>
        /// Created in the constructor around plnMessage. Its EventPanelManager event is handled by
        /// funcEventPanelManager.
        /// </summary>
        private clsPanelManager varclsPanelManager;

        private FormWindowState varWindowState = FormWindowState.Maximized;

        private clsFilialManager varclsFilialManager;

        private clsMetricService _clsMetricService = new clsMetricService();


        /// <summary>
        /// Bound in the constructor to ChangeExcelPanelPercent, so a call through this delegate
        /// updates the Excel panel percentage.
        /// </summary>
        private ExcelPanelDelegate ExcelPanelAction;

        private clsInvoiceAlertService varclsInvoiceAlertService;

        /// <summary>
        /// Used at the end of a successful Shown sequence to register usage.
        /// </summary>
        private clsUserUsageService varclsUserUsageService = new clsUserUsageService();

        private readonly string MANAGER_URL = "https://app.fiscal.io";

        /// <summary>
        /// Copy of the banner tray icon taken in the constructor, made with Icon.Clone so later
        /// changes to notifyMktBanner.Icon do not touch it. It stays null when the banner has no
        /// icon at construction.
        /// </summary>
        private Icon _notifyMktBannerDefaultIcon;

        private Icon _mktBannerNotifyCustomIcon;

        private bool _mktBannerNotifyClickHandled;

        private Point _imgHitArea = new Point(13, 2);

        private Point _imageLocation = new Point(13, 5);

        private const int consPanelUserComStorage = 204;

        private const int consPanelUserSemStorage = 157;

        private System.Windows.Forms.SplitContainer splitMonData;
        private System.Windows.Forms.SplitContainer splitMonitorRight;
        private System.Windows.Forms.ToolStrip toolbarCompanies;
        private System.Windows.Forms.ToolStripButton tsbAddFilial;
        private System.Windows.Forms.ToolStripButton tsbEdtFilial;
        private System.Windows.Forms.ToolStripButton tsbExcFilial;
        private System.Windows.Forms.ToolStrip toolbarFeatures;
        private System.Windows.Forms.ToolStripButton tsbSupport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.LinkLabel lkbTaskManager;
        private System.Windows.Forms.LinkLabel lkbIntegration03;
        private System.Windows.Forms.PictureBox picTaskManager;
        private System.Windows.Forms.PictureBox picIntegration;
        private System.Windows.Forms.Panel plnMessage;
        private System.Windows.Forms.ToolStrip toolbarDocs02;
        private System.Windows.Forms.ToolStripButton tsbChave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripLabel toolStripLabel5;
        private System.Windows.Forms.ToolStripTextBox tsbSearchTerm;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripTextBox tsbDataIni;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripTextBox tsbDataFim;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripButton tsbAtualizar01;
        private System.Windows.Forms.ToolStripButton tsbSearchHelp;
        private System.Windows.Forms.Panel pnContent;
        private System.Windows.Forms.NotifyIcon notifyScan;
        private System.Windows.Forms.NotifyIcon notifyMktBanner;
        private System.Timers.Timer timerTaskRunUser;
        private System.Timers.Timer timerCheckScan;
        private System.Windows.Forms.ContextMenuStrip contextMenuScan;
        private System.Windows.Forms.ToolStripMenuItem tsmShowMonitor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator19;
        private System.Windows.Forms.ToolStripMenuItem tsmShowConfig;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator26;
        private System.Windows.Forms.ToolStripMenuItem tsmShowChannelManager;
        private System.Windows.Forms.ToolStripMenuItem tsmShowTaskManager;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator27;
        private System.Windows.Forms.ToolStripMenuItem tsmSair;
        private FlatTabControl.FlatTabControl tabContent;
        private System.Windows.Forms.ImageList imgTabContent;
        private System.Windows.Forms.ToolStripComboBox tscFiliais;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ImageList ImgLibrary;
        private System.Windows.Forms.ToolStripButton tsbSyncronize;
        private System.Timers.Timer timerTaskRunSyst;
        private System.Windows.Forms.ContextMenuStrip contextSortFilial;
        private System.Windows.Forms.ToolStripMenuItem tsmOrderByDesct;
        private System.Windows.Forms.ToolStripMenuItem tsmOrderByIdent;
        private System.Windows.Forms.ToolStripButton tsbSortFilial;
        private System.Windows.Forms.LinkLabel lkbBackupSet;
        private System.Windows.Forms.PictureBox picBackupSet;
        private System.Timers.Timer timerBackupAdv;
        private System.Windows.Forms.Label lbkBckDate;
        private System.Windows.Forms.ToolTip toolTipDbaSize;
        private System.Windows.Forms.Panel pnMonTools;
        private System.Windows.Forms.PictureBox picTimerScan;
        private System.Windows.Forms.ComboBox cbTimerScan;
        private System.Windows.Forms.Label lbTimerScan;
        private System.Windows.Forms.SplitContainer splitMonDataLeft;
        private System.Windows.Forms.StatusStrip stsFilial;
        private System.Windows.Forms.ToolStripStatusLabel tslLicenseAgreement;
        private System.Windows.Forms.Label lbMonToolsSep01;
        private System.Windows.Forms.ToolStripMenuItem tsmTimerScan;
        private System.Windows.Forms.ToolStripMenuItem tsmScanEach1Hour;
        private System.Windows.Forms.ToolStripMenuItem tsmScanEach2Hour;
        private System.Windows.Forms.ToolStripMenuItem tsmScanEach6Hour;
        private System.Windows.Forms.ToolStripMenuItem tsmScanEach3Hour;
        private System.Windows.Forms.Panel pnAdmTools;
        private System.Windows.Forms.Panel pnBackupSet;
        private System.Windows.Forms.Panel pnTimerScan;
        private System.Windows.Forms.Label lbMonToolsSep02;
        private System.Windows.Forms.ToolStripMenuItem tsmScanManually;
        private System.Windows.Forms.SplitContainer splitMonFeatures;
        private System.Windows.Forms.Button btnSignature;
        private System.Windows.Forms.LinkLabel lkbSupportChat;
        private System.Windows.Forms.PictureBox picSupportChat;
        private System.Windows.Forms.ToolStripButton tsbRefreshFilial;
        private System.Windows.Forms.ToolStripButton tsbSearch;
        private System.Windows.Forms.ToolStripButton tsbFilterFilial;
        private System.Windows.Forms.ContextMenuStrip contextMenuFilial;
        private System.Windows.Forms.ToolStripMenuItem tsmEditFilial;
        private System.Windows.Forms.ToolStripMenuItem tsmDelFilial;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator35;
        private System.Windows.Forms.ToolStripMenuItem tsmAddFilial;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator36;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator37;
        private System.Windows.Forms.ToolStripButton tsbDataColapse;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator40;
        private System.Windows.Forms.ToolStripButton tsbFullScreen;
        private System.Windows.Forms.LinkLabel lbLicenseManager;
        private System.Windows.Forms.Label lbSalesText01;
        private System.Windows.Forms.Panel pnUserData;
        private System.Windows.Forms.Label lbLicSep03;
        private System.Windows.Forms.PictureBox picUserData;
        private System.Windows.Forms.LinkLabel lbUserData;
        private System.Windows.Forms.Label lbLicSep01;
        private System.Windows.Forms.ContextMenuStrip contextManifest;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem tsmEventosNFeConfirmacao;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem tsmEventosNFeNaoRealizada;
        private System.Windows.Forms.ToolStripMenuItem tsmEventosNFeDesconhecida;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripMenuItem tsmEventosNFeCiencia;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyFilial;
        private System.Windows.Forms.StatusStrip stsSumary;
        private System.Windows.Forms.ToolStripStatusLabel stsTotalValue;
        private System.Windows.Forms.ToolStripStatusLabel stsTotalQuant;
        private System.Windows.Forms.ToolStripStatusLabel stsSumSep01;
        private System.ComponentModel.BackgroundWorker backTaskRunUser;
        private System.ComponentModel.BackgroundWorker backTaskRunSyst;
        private System.Windows.Forms.ToolStripComboBox tscDateType;
        private System.Windows.Forms.Panel pnStartup;
        private System.Windows.Forms.Button btDFeDownload;
        private System.Windows.Forms.Label lbLine02;
        private System.Windows.Forms.Label lbOnboardText10;
        private System.Windows.Forms.Button btNFeManifest;
        private System.Windows.Forms.Label lbOnboardText08;
        private System.Windows.Forms.Label lbOnboardText07;
        private System.Windows.Forms.Label lbOnboardText06;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbOnboardText05;
        private System.Windows.Forms.Label lbLine01;
        private System.Windows.Forms.Label lbOnboardText09;
        private System.Windows.Forms.Button btSrvDisagree;
        private System.Windows.Forms.Label lbOnboardText03;
        private System.Windows.Forms.Label lbOnboardText04;
        private System.Windows.Forms.Label lbOnboardText02;
        private System.Windows.Forms.Label lbOnboardText01;
        private System.Windows.Forms.Button btOnboardAction;
        private System.Windows.Forms.Label lbLicSep02;
        private System.Windows.Forms.LinkLabel lkbBalance;
        private Monitor.CustomControls.CustomTreeview trvFeatures;
        private Monitor.CustomControls.CustomTreeview trvFilial;
        private System.Windows.Forms.ToolStripStatusLabel stsSumSep02;
        private System.Windows.Forms.ToolStripStatusLabel stsHelpCenter;
        private System.Windows.Forms.ToolStrip toolbarDocs01;
        private System.Windows.Forms.ToolStripButton tsbConfiguration;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator41;
        private System.Windows.Forms.ToolStripButton tsbBuscarDocs;
        private System.Windows.Forms.ToolStripButton tsbBuscarDocsAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator29;
        private System.Windows.Forms.ToolStripDropDownButton tsmDownDFeMenu;
        private System.Windows.Forms.ToolStripMenuItem tsbDowDFeStart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator42;
        private System.Windows.Forms.ToolStripMenuItem tsbDowDFeBatch_Click;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator24;
        private System.Windows.Forms.ToolStripDropDownButton tsbEventosNFe;
        private System.Windows.Forms.ToolStripMenuItem tsbEventoCTeDesacordo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator01;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFeConfirmacao;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFeNaoRealizada;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFeDesconhecida;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator33;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFeCiencia;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator02;
        private System.Windows.Forms.ToolStripMenuItem tsbEventsDFeHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripDropDownButton tsbDFeConsStatus;
        private System.Windows.Forms.ToolStripMenuItem tsbConsStatusDFeSimple;
        private System.Windows.Forms.ToolStripMenuItem tsbConsStatusDFeFull;
        private System.Windows.Forms.ToolStripSeparator tssSepCons01;
        private System.Windows.Forms.ToolStripMenuItem tsbConsStatusDFeHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator22;
        private System.Windows.Forms.ToolStripDropDownButton tsbTags;
        private System.Windows.Forms.ToolStripSeparator SepAuditor;
        private System.Windows.Forms.ToolStripButton tsbAuditor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator18;
        private System.Windows.Forms.ToolStripDropDownButton tsbHandlerEdiFile;
        private System.Windows.Forms.ToolStripMenuItem tsbViewEdiAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator31;
        private System.Windows.Forms.ToolStripMenuItem tsbBaixarNotFis;
        private System.Windows.Forms.ToolStripMenuItem tsbBaixarConemb;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator30;
        private System.Windows.Forms.ToolStripMenuItem tsbEdiProcedaHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripButton tsbUploadXml;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator23;
        private System.Windows.Forms.ToolStripButton tsbExport;
        private System.Windows.Forms.ToolStripButton tsbExportar;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator28;
        private System.Windows.Forms.ToolStripButton tsbImprimir;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator34;
        private System.Windows.Forms.ToolStripDropDownButton tsbIntegrations;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator32;
        private System.Windows.Forms.ToolStripButton tsbSendDoc;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator38;
        private System.Windows.Forms.ToolStripButton tsbMonTools;
        private System.Windows.Forms.ToolStripButton portariaBtn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorPortaria;
        private System.Windows.Forms.ToolStripDropDownButton tsbPlugins;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator39;
        private System.Windows.Forms.ToolStripMenuItem tsbConsExtSyst;
        private System.Windows.Forms.ToolStripSeparator tssSepCons02;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton toolStripBtnFilterClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripLabel lbPageSize;
        private System.Windows.Forms.ToolStripTextBox tsbPageSize;
        private System.Windows.Forms.ToolStripSeparator lbPageSizeSep;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlToolTip htmlToolTip1;
        private System.Windows.Forms.ToolStripStatusLabel stsSumSep03;
        private System.Windows.Forms.ToolStripStatusLabel stsPageWarn;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFSeConfirmacao;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator20;
        private System.Windows.Forms.ToolStripMenuItem tsbEventosNFSeRecusa;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Timers.Timer timerBannerCheck;
        private System.Windows.Forms.ToolStripStatusLabel stsWhatNew;
        private System.Windows.Forms.ToolStripStatusLabel stsSumSep04;
        private System.Windows.Forms.ToolStripMenuItem tsbEventoCTeDesacordoCanc;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator25;
        private System.Windows.Forms.ToolStripButton tsbCertManager;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator43;
        private System.Windows.Forms.ToolStripButton tsbManager;
        private System.Windows.Forms.ToolStripStatusLabel stsYoutube;
        private System.Windows.Forms.Label lbLicSep04;
        private System.Windows.Forms.LinkLabel lkbStorage;
        private System.Windows.Forms.LinkLabel lbMyInvoices;
        private System.Windows.Forms.PictureBox picStorage;
        private System.Windows.Forms.Panel pnStoragePlan;
        private System.Windows.Forms.Panel pnStorageReal;
        private System.Windows.Forms.Panel pnStartupCenter;

        public frmMonitor()
        {
            // Creates every designer control. All control references below depend on it, so it has
            // to run first.
            InitializeComponent();

            // Controls scale with the font, so the font size set a few lines below drives the
            // layout size.
            AutoScaleMode = AutoScaleMode.Font;

            this.WindowState = FormWindowState.Maximized;

            // The point size becomes 8.25 × 96 / DpiX, so it shrinks as DPI rises. At 96 DPI it
            // stays 8.25, at 120 DPI it becomes 6.6, and at 144 DPI it becomes 5.5. Name, style,
            // unit, charset and vertical flag are copied from the current font.
            var graphics = this.CreateGraphics();
            this.Font = new Font(this.Font.Name,
                                                            8.25f * 96f / graphics.DpiX,
                                                             this.Font.Style,
                                                             this.Font.Unit,
                                                             this.Font.GdiCharSet,
                                                             this.Font.GdiVerticalFont);

            // Adds the running product version to the designer title in the window caption.
            this.Text = this.Text + " - Versão : " + Application.ProductVersion;

            //------------------------------
            //Ajuste da v.2.4.40
            //Auditoria para ficar invisivel de inicio
            //------------------------------
            splitMonFeatures.Panel2Collapsed = true;
            //------------------------------

            splitMonDataLeft.Panel2Collapsed = true;

            // Guarda o ícone padrão
            if (notifyMktBanner?.Icon != null)
                _notifyMktBannerDefaultIcon = (Icon)notifyMktBanner.Icon.Clone();

            // Registra o handler de exibição de popup permanente para o NotifyIcon do banner
            clsScreenGeral.funcSetMktBannerPopupShowHandler(
                new clsScreenGeral.MktBannerPopupShowHandler(clsMktBannerUiHelper.funcShowPermanentPopupAsync));

            // Registra o handler de comandos internos do monitor
            clsScreenGeral.funcSetMktBannerMonitorCommandHandler(
                new clsScreenGeral.MktBannerMonitorCommandHandler(
                    (owner, command) =>
                    {
                        // Every internal banner command is passed as the first argument to
                        // funcOpenEventManager, with null as the second. The delegate must return
                        // a Task, so a finished Task<int> with 0 is handed back once the call
                        // returns.
                        funcOpenEventManager(command, null);
                        return Task.FromResult(0);
                    }));

            // The panel manager drives the plnMessage panel, and its events come back into this
            // form through funcEventPanelManager.
            varclsPanelManager = new clsPanelManager(plnMessage);
            varclsPanelManager.EventPanelManager += new EventPanelManagerHandler(funcEventPanelManager);

            //------------------------------
            //Metodo para disparo do thread de atualização do Excel
            //------------------------------
            ExcelPanelAction = new ExcelPanelDelegate(ChangeExcelPanelPercent);
            //------------------------------

            //------------------------------
            //Ajuste da v.2.4.54
            //Tratamento para se iniciar em modo oculto
            //------------------------------
            try
            {
                // On a startup launch, background objects (with false) and then timer tasks are
                // started here rather than in Shown. Each Task.Run is waited on with .Result, so
                // their messages are already in varclsReturnStartup when Shown reads them.
                if (Program.LaunchedViaStartup)
                {
                    // The timer tasks below run only if starting the background objects left no
                    // error in the collected messages.
                    varclsReturnStartup.AddRange(Task.Run(async () =>
                            await funcStartBackGroundObjectsAsync(false)).Result.Messages);

                    if (!varclsReturnStartup.HasError)
                        varclsReturnStartup.AddRange(Task.Run(async () =>
                                await funcStartTimerTaskRunAsync()).Result.Messages);

                    // The tray icon is the only visible entry point while the window stays hidden.
                    // The hide flag set next makes SetVisibleCore refuse to show the form.
                    notifyScan.Visible = true;

                    varStartInHideMode = true;
                }
                else
                {
                    // On a normal launch the tray icon stays hidden and the form shows normally.
                    // Background objects and timer tasks are then started by the Shown handler
                    // instead.
                    notifyScan.Visible = false;

                    varStartInHideMode = false;
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown only when clsFunction.IsAdmin is true; otherwise they
                // are swallowed and the form is still built. The same rule guards every try block
                // in this class.
                if (clsFunction.IsAdmin) throw;
                //Sem tratamento aqui
            }
            //------------------------------
        }

        /// <summary>
        /// Runs the startup sequence after the form first appears. It collects each step's messages
        /// into one clsReturn, checks for errors twice and leaves early on either failure. The
        /// steps must stay in this order because the toolbars are enabled only after background
        /// objects load without error.
        /// </summary>
        private async void frmMonitor_Shown(object sender, EventArgs e)
        {
            var varclsReturnFunc = new clsReturn();

            //------------------------------
            //Ajuste da v.2.4.40
            //Splitter na inicialização
            //------------------------------
            try
            {
                // Uses the form height as the splitter distance to push both splitters toward the
                // bottom. The minimum lower-panel size of the features split is then tied to the
                // user data panel height. Any layout exception here follows the IsAdmin rethrow
                // rule.
                splitMonDataLeft.SplitterDistance = this.Height;
                splitMonFeatures.SplitterDistance = this.Height;
                splitMonFeatures.Panel2MinSize = pnUserData.Height;
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
                //Sem tratamento aqui
            }
            //------------------------------

            //------------------------------
            //Ajuste da v.2.5.3
            //Bloqueio dos controles permitindo inicio com erro ocultoo
            //------------------------------
            try
            {
                // Toolbars and the tray menu start disabled so nothing that needs the background
                // objects can be clicked while they load. They are enabled again only after the
                // first error check passes.
                toolbarDocs01.Enabled = toolbarDocs02.Enabled = false;
                toolbarCompanies.Enabled = toolbarFeatures.Enabled = false;
                contextMenuScan.Enabled = false;
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
                //Sem tratamento aqui
            }
            //------------------------------

            //------------------------------
            //Ajuste da v.2.4.50
            //Tratamento no FormShown se abertura em background demorar e usuario clicar algo que precisa das threads em background carregadas
            //------------------------------
            if (!Program.LaunchedViaStartup)
            {
                // On a normal launch the background objects are started here with true. On a
                // startup launch the constructor already started them with false, so its saved
                // messages are reused instead.
                var varclsReturnBackGround = await funcStartBackGroundObjectsAsync(true);

                varclsReturnFunc.AddRange(varclsReturnBackGround.Messages);
            }
            else
            {
                varclsReturnFunc.AddRange(varclsReturnStartup.Messages);
            }

            // On failure only toolbarDocs02 is unlocked, so the configuration tab can still be
            // reached. The return skips timer tasks, foreground objects, layout, usage
            // registration and onboarding.
            if (varclsReturnFunc.HasError)
            {
                //------------------------------
                //Ajuste da v.2.5.3
                //Desbloquear aba de Config se houve erro de inicialização
                //------------------------------
                toolbarDocs02.Enabled = true;
                //------------------------------

                varStartupError = true;

                funcShowErrorInStartup(varclsReturnFunc, null);

                return;
            }

            //------------------------------
            //Ajuste da v.2.5.3
            //Tratamento a abertura caso não tenha erro na inicialização
            //------------------------------
            try
            {
                // Reached only when the first error check passes, so the startup error path keeps
                // the other toolbars and the tray menu disabled.
                toolbarDocs01.Enabled = toolbarDocs02.Enabled = true;
                toolbarCompanies.Enabled = toolbarFeatures.Enabled = true;
                contextMenuScan.Enabled = true;
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
                //Sem tratamento aqui
            }
            //------------------------------

            if (!Program.LaunchedViaStartup)
            {
                // Timer tasks start here only on a normal launch, because a startup launch began
                // them in the constructor.
                var varclsReturnTask = await funcStartTimerTaskRunAsync();

                varclsReturnFunc.AddRange(varclsReturnTask.Messages);
            }

            // Foreground objects start in either launch mode, and their result is merged before
            // the second error check.
            var varclsReturnObjects = await funcStartForeGroundObjectsAsync();

            varclsReturnFunc.AddRange(varclsReturnObjects);

            // This second check also covers errors from the timer tasks and foreground objects. It
            // shows them the same way and stops before layout and usage steps.
            if (varclsReturnFunc.HasError)
            {
                varStartupError = true;

                funcShowErrorInStartup(varclsReturnFunc, null);

                return;
            }

            // Lays out the side tool panels now that startup has passed both error checks.
            funcAdjustMenuTools();

            //------------------------------
            //Ajuste da v.2.4.44
            //Tratar tarefas em execução
            //------------------------------
            funcSetTaskStatus(new clsTaskStatus(false));
            //------------------------------

            //------------------------------
            //Ajuste da v.2.4.62
            //Incluir data de ultimo uso
            //------------------------------
            var varLastUsed = DateTime.Now.ToString("yyyy-MM-dd");

            // Stores today's date as a four-digit year, month and day joined by dashes. The
            // returned result is discarded, so a failure here does not stop the sequence.
            _ = await _clsDataParam.funcSetAsync("USER_LAST_USE", varLastUsed, false, false);

            // Registers usage once per successful start, after the last-use date is stored.
            await varclsUserUsageService.funcRegisterAsync(false);
            //------------------------------

            //------------------------------
            //Verifica se deve exibir cards de onborading
            //------------------------------
            await funcCheckInitialStartupAsync(true, true);
            //------------------------------
        }

        /// <summary>
        /// WinForms shows the main form through this method. While varStartInHideMode is true,
        /// every show request becomes a hide, not only the first. Without this override a startup
        /// launch would flash the window before hiding it.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (varStartInHideMode)
            {
                base.SetVisibleCore(false);

                return;
            }

            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Lets outside code ask for hidden mode. It only sets the flag to true, and the flag is
        /// read on later visibility changes.
        /// </summary>
        public void funcSetStartInHideMode()
        {
            varStartInHideMode = true;
        }

        /// <summary>
        /// Only raises the flag; nothing in this method lowers it again.
        /// </summary>
        public void funcSetIsShutdownForcedByPipe()
        {
            _IsShutdownForcedByPipe = true;
        }

        /// <summary>
        /// Turns a failed startup result into an error card in the task status panel. A null result
        /// shows nothing. The "DBA-ALREADY-IN-USE" help code swaps the generic text for the
        /// file-in-use summary. The final text is appended to the caller's clsReturn as error "999"
        /// with the given exception. That same clsReturn is attached to the card, so the "Ver
        /// detalhe do erro" link passes the full message list to funcShowErrorTask.
        /// </summary>
        private void funcShowErrorInStartup(clsReturn pclsReturn, Exception pException)
        {
            if (pclsReturn is null) return;

            var varMessage = "Não é possivel iniciar alguns objetos do Fiscal.io Monitor";

            if (pclsReturn.HasUserHelp("DBA-ALREADY-IN-USE"))
            {
                varMessage = clsFunction.funcAlertFileInUseResume();
            }

            pclsReturn.AddMessage(new clsMessage("E", "999", varMessage, pException, ""));

            var varclsTaskStatus = new clsTaskStatus();
            varclsTaskStatus.Show = true;
            varclsTaskStatus.Progress = false;
            varclsTaskStatus.Error = true;
            varclsTaskStatus.Message01 = varMessage;
            varclsTaskStatus.ButtonText = "Ver detalhe do erro";
            varclsTaskStatus.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            varclsTaskStatus.Return = pclsReturn;

            funcSetTaskStatus(varclsTaskStatus);
        }

        /// <summary>
        /// Returns true when the smart search feature is locked, which happens when its type is
        /// null or contains "LOCK". A locked feature gets a tooltip listing which plan unlocks each
        /// kind of search, and an unlocked one gets the prefix syntax list. For example, a type
        /// containing "LOCK" returns true with the plan list shown. AutoToolTip is switched between
        /// the two cases.
        /// </summary>
        private async Task<bool> funcShowSearchInteligentAsync()
        {
            var varFeatCode = clsFeatureService.consSearchInteligent;

            var varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatCode, true);

            var varIsLocked = false;

            if (varFeatType == null)
            {
                varIsLocked = true;
            }
            else if (clsFunction.Contains(varFeatType, "LOCK"))
            {
                varIsLocked = true;
            }
            else
            {
                varIsLocked = false;
            }

            if (varIsLocked)
            {
                tsbSearchTerm.ToolTipText = "Gratuito -- > Busca por Número de Documento" + Environment.NewLine +
                                            "Plano Básico --> Busca por CFOP e NCM" + Environment.NewLine +
                                            "Plano Básico --> Busca por CNPJ e/ou CPF do Parceiro Comercial" + Environment.NewLine +
                                            "Plano Básico -- > Busca por Nome do Parceiro Comercial" + Environment.NewLine +
                                            "Plano Básico -- > Busca por Chave de Acesso";
                tsbSearchTerm.AutoToolTip = true;
            }
            else
            {
                tsbSearchTerm.ToolTipText = "A Busca inteligente aceita termos como :" + Environment.NewLine +
                                            "CFOP:  + Número do CFOP nos documentos que deseja buscar" + Environment.NewLine +
                                            "NCM:   + Número do NCM nos documentos que deseja buscar" + Environment.NewLine +
                                            "CHAVE: + Chave do documento que deseja buscar" + Environment.NewLine +
                                            "CNPJ:  + Número do CNPJ do Parceiro Comercial" + Environment.NewLine +
                                            "CPF:   + Número do CPF do Parceiro Comercial" + Environment.NewLine +
                                            "COMENTARIO:   + Texto do comentário que deseja buscar" + Environment.NewLine;
                tsbSearchTerm.AutoToolTip = false;
            }

            return varIsLocked;
        }

        /// <summary>
        /// Stacks whichever of the timer, backup and admin panels are visible from the top, each
        /// placed one pixel over the panel above, and sets the lower panel's minimum height for
        /// that case. For example, with both timer and backup visible and a 40-pixel timer panel,
        /// backup gets Top 39 and admin gets 39 plus backup height minus 1, with minimum 170. Timer
        /// alone gives 132, backup alone 120 and admin alone 80. In the first three branches admin
        /// is placed even when hidden, and with nothing visible positions and minimum are left
        /// unchanged.
        /// </summary>
        private void funcAdjustMenuTools()
        {
            try
            {
                // The splitter is pushed toward the bottom before the minimum size is changed, and
                // the features split is reset the same way afterward.
                splitMonDataLeft.SplitterDistance = this.Height;

                if (pnTimerScan.Visible && pnBackupSet.Visible)
                {
                    pnTimerScan.Top = 0;
                    pnBackupSet.Top = pnTimerScan.Height - 1;
                    pnAdmTools.Top = pnBackupSet.Top + pnBackupSet.Height - 1;
                    splitMonDataLeft.Panel2MinSize = 170;
                }
                else if (pnTimerScan.Visible)
                {
                    pnTimerScan.Top = 0;
                    pnAdmTools.Top = pnTimerScan.Height - 1;
                    splitMonDataLeft.Panel2MinSize = 132;
                }
                else if (pnBackupSet.Visible)
                {
                    pnBackupSet.Top = 0;
                    pnAdmTools.Top = pnBackupSet.Height - 1;
                    splitMonDataLeft.Panel2MinSize = 120;
                }
                else if (pnAdmTools.Visible)
                {
                    pnAdmTools.Top = 0;
                    splitMonDataLeft.Panel2MinSize = 80;
                }

                splitMonFeatures.SplitterDistance = this.Height;
                splitMonFeatures.Panel2MinSize = pnUserData.Height;
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
                //Sem tratamento aqui
            }
        }
    }
}
