/*
 * A Windows Forms tab that shows document heads and items in a tree list and shows or hides a
 * sales panel. The Load handler fetches deadline data, feature flags and tags, and applies the
 * stored column layout. It then restores the two combo selections from stored parameters and
 * decides whether the panel is shown and whether the tab is locked. funcDefineListViewFeatures
 * wires getters that map each row's RegType, Status, DUE status, channel, tag and LPCO fields to
 * icons and display text. The form reports its lock state through funcIsLocked and raises
 * EventTabManager through OnEventTabManager.
 */
using BrightIdeasSoftware;
using screen.fiscal.io;
using srv.fiscal.io;
using srv.fiscal.io.Siscomex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmTabExpIndRem : Form
    {
        #region [SrvObject]
        private clsSrvTabExpIndRem _SqlTabData = new clsSrvTabExpIndRem();
        private clsComexProfile _clsComexProfile;
        #endregion

        #region [PrivateClasses]
        private Hashtable _HasColors = new Hashtable();
        /// <summary>
        /// Maps a row's Tag key to the value shown in the tag column; olvTag's AspectGetter reads
        /// it, and funcLoadTagsAsync fills it during Load before the list is shown.
        /// </summary>
        private Hashtable _TagHsList = new Hashtable();
        #endregion

        #region [DataObject]
        private clsDataDoc _clsDataDoc = new clsDataDoc();
        private data.fiscal.io.clsDataDueHeader _clsDataDueHeader = new data.fiscal.io.clsDataDueHeader();
        private data.fiscal.io.clsDataDueItem _clsDataDueItem = new data.fiscal.io.clsDataDueItem();
        private data.fiscal.io.clsDataDueItemRem _clsDataDueItemRem = new data.fiscal.io.clsDataDueItemRem();
        private clsDataParameter _clsDataParam = new clsDataParameter();
        private data.fiscal.io.clsDataDocItem _clsDataDocItem = new data.fiscal.io.clsDataDocItem();
        private clsDataDocEvent790700 _clsDataEvtAver = new clsDataDocEvent790700();
        private data.fiscal.io.clsDataComexDeadLine _clsDataComexDeadLine = new data.fiscal.io.clsDataComexDeadLine();
        #endregion

        #region [DataServices]
        private clsFeatureService _clsFeatService = new clsFeatureService();
        private clsComexEmailService _clsEmailService = new clsComexEmailService();
        #endregion

        #region [PrivateVariables]
        /// <summary>
        /// False while Load applies the stored column layout and true once it finishes.
        /// </summary>
        private bool _ColumnsLoaded = false;
        /// <summary>
        /// Set true at the start of Load and back to false at its end; if Load throws, the reset is
        /// never reached and the flag stays true.
        /// </summary>
        private bool _IsLoading = false;
        private bool _GroupColapsed = false;
        private string _FeatExtId = string.Empty;
        private string _consMarketScreenUser = string.Empty;
        /// <summary>
        /// Chosen once in Load; the LPCO getters read it on every draw to pick between the raw
        /// status with no icon and the fixed text "Detalhes" with an icon.
        /// </summary>
        private bool _IsLpcoControlEnabled = false;
        private decimal _TotalValue = 0;
        private Color _ColumnColor;
        /// <summary>
        /// Set only in Load when the sales data's FeatType contains "LOCK"; funcIsLocked returns it
        /// to callers.
        /// </summary>
        private bool _IsLocked = false;
        private bool _HasZalsariaConnect = false;
        #endregion

        #region [MarketPlace]
        private clsDataFilter _clsDataFilter = new clsDataFilter();
        private clsDataEstado _clsDataEstado = new clsDataEstado();
        private Configuration _clsConfig = new Configuration();
        #endregion

        #region [Controls]
        private System.ComponentModel.IContainer components = null;
        private ContextMenuStrip contextMenuDocs;
        private TreeListView lsvData;
        private OLVColumn olvDocNum;
        private OLVColumn olvDescript;
        private OLVColumn olvIdentity;
        private OLVColumn olvTag;
        private OLVColumn olvDtEmit;
        private OLVColumn olvDtEnd;
        private OLVColumn olvDays;
        private OLVColumn olvProduct;
        private OLVColumn olvUnit;
        private OLVColumn olvQtRem;
        private OLVColumn olvQtExport;
        private OLVColumn olvQtAverb;
        private OLVColumn olvQtDif01;
        private OLVColumn olvQtDif02;
        private OLVColumn olvQtDif03;
        private OLVColumn olvNCM;
        private OLVColumn olvCFOP;
        private OLVColumn olvDueItem;
        private OLVColumn olvFilial;
        private OLVColumn olvDataDue;
        private OLVColumn olvDataAverb;
        private OLVColumn olvDtEmbar;
        private OLVColumn olvDueNum;
        private OLVColumn olvDueChave;
        private OLVColumn olvDueStatus;
        private OLVColumn olvHasDossie;
        private OLVColumn olvDueCanal;
        private OLVColumn olvPaisDestName;
        private OLVColumn olvTipoDoc;
        private OLVColumn olvNatOper;
        private OLVColumn olvConEmbNum;
        private OLVColumn olvConEmbTipo;
        private OLVColumn olvConEmbData;
        private OLVColumn olvTpDocTrans;
        private OLVColumn olvViaTrans;
        private ToolStrip tspTaskMenu;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton tsbSuccess;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton tsbWarning;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton tsbError;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton tsbSync;
        private Panel plnMessage;
        private Label lbProgress;
        private Label lbProgress01;
        private PictureBox picProgress;
        private ToolStripComboBox tscUnitType;
        private ToolStripSeparator tssSepComex;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel tslUnitType;
        private ToolStripComboBox tscViewType;
        private ToolStripLabel tslViewType;
        private ToolStripSeparator toolStripSeparator7;
        private Panel pnMarket;
        private LinkLabel lknClose;
        private Panel pnMarketContent;
        private Button btSalesAction;
        private Label label3;
        private Label lbTitle03;
        private PictureBox picWarning;
        private LinkLabel lknAction;
        private Label lbText01;
        private Label lbTitle01;
        private Label lbTitle02;
        private Button btClose;
        private ImageList ImageListDocs;
        private Button btSalesContact;
        private ToolStripButton tsbDocs;
        private ToolStripSeparator tssSepDocs;
        private OLVColumn olvLpcoStat;
        #endregion

        #region [Events]
        public event EventTabManagerHandler EventTabManager;

        /// <summary>
        /// Raises EventTabManager with this form as sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnEventTabManager(EventTabManagerEventArgs e)
        {
            // Reads the delegate into a local first, so a handler removed between the null check
            // and the call cannot turn the call into a null invocation.
            EventTabManagerHandler varHandler = EventTabManager;
            if (varHandler != null)
            {
                varHandler(this, e);
            }
        }
        #endregion

        #region [Construct]
        /// <summary>
        /// Stores the title, column colour and feature id; all data loading is deferred to the Load
        /// handler.
        /// </summary>
        public frmTabExpIndRem(string pTitle, Color pColumnColor, string pFeatExtId)
        {
            InitializeComponent();

            #region [VarUser]
            // Parameter key that records whether the sales panel was dismissed; Load treats any
            // non-empty stored value under it as closed.
            _consMarketScreenUser = this.Name + "-market-close";
            #endregion

            #region [Visual]
            this.Text = pTitle;
            _ColumnColor = pColumnColor;
            #endregion

            _FeatExtId = pFeatExtId;
        }
        #endregion

        public bool funcIsLocked() { return _IsLocked; }

        /// <summary>
        /// Runs the setup in a fixed order, because later steps depend on earlier ones. Feature
        /// flags and tags must exist before the getters read them, the columns must exist before
        /// their events are hooked, and the sales data must be known before the panel layout is
        /// chosen. Any exception is rethrown, so none of the steps after the failing one run.
        /// </summary>
        private async void frmTabExpIndRem_Load(object sender, EventArgs e)
        {
            try
            {
                _IsLoading = true;

                // Clears the deadline buffer before reloading it, so entries from an earlier load
                // are not kept next to the new list.
                await _clsDataComexDeadLine.funcResetBufferAsync();
                await _clsDataComexDeadLine.funcLoadBufferListAsync();
                await new clsDataConfig().funcGetItemByKeyAsync("");

                _HasZalsariaConnect = await screen.fiscal.io.clsScreenGeral.funcMustShowRegFieldsAsync();
                _IsLpcoControlEnabled = await clsScreenGeral.funcHasLpcoControlFeatureAsync();

                #region [Tags]
                // Fills _TagHsList before the list draws, so the tag column's lookups can resolve.
                await funcLoadTagsAsync();
                #endregion

                #region [EventsSelections]
                // The flag is false only while the stored column layout is applied.
                _ColumnsLoaded = false;
                screen.fiscal.io.clsScreenGeral.funcSetColumnsObjectListView(this, lsvData);
                _ColumnsLoaded = true;

                #region [EventsCols]
                // VisibilityChanged handlers are attached only after the layout has been applied,
                // so changes made during setup do not reach them.
                foreach (var item in this.lsvData.AllColumns)
                {
                    item.VisibilityChanged += OlvColumn_VisibilityChanged;
                }
                #endregion

                // For admin users, the list's columns are checked against the clsOlvIndRem type.
                if (clsFunction.IsAdmin) { screen.fiscal.io.clsScreenGeral.funcCheckListViewDdic(typeof(clsOlvIndRem), lsvData); }
                #endregion

                funcDefineListViewFeatures();
                lsvData.CellToolTipShowing += olv_CellToolTipShowing;

                #region [ComboBox.ViewType]
                // The display names are Portuguese and the stored values are English; the stored
                // parameter and SelectedValue use the English Value.
                var varItems = new List<clsObjectType>();
                varItems.Add(new clsObjectType { Name = "Produtor", Value = "Producer" });
                varItems.Add(new clsObjectType { Name = "Exportador", Value = "Exporter" });

                // ValueMember and DisplayMember are set before DataSource, so the binding uses
                // Name for text and Value for SelectedValue from the first item.
                tscViewType.ComboBox.ValueMember = "Value";
                tscViewType.ComboBox.DisplayMember = "Name";
                tscViewType.ComboBox.DataSource = varItems;

                var varViewType = await _clsDataParam.funcGetAsync("TabExpIndRem-ViewType", true);

                // If no view type was saved, "Producer" is selected.
                if (clsFunction.IsEmpty(varViewType)) { varViewType = "Producer"; }
                tscViewType.ComboBox.SelectedValue = varViewType;
                #endregion

                #region [ComboBox.UnitType]
                var varItems2 = new List<clsObjectType>();
                varItems2.Add(new clsObjectType { Name = "Quantidade", Value = "Quantity" });
                varItems2.Add(new clsObjectType { Name = "Valor R$", Value = "Value" });

                tscUnitType.ComboBox.ValueMember = "Value";
                tscUnitType.ComboBox.DisplayMember = "Name";
                tscUnitType.ComboBox.DataSource = varItems2;

                var varUnitType = await _clsDataParam.funcGetAsync("TabExpIndRem-UnitType", true);

                // If no unit type was saved, "Quantity" is selected.
                if (clsFunction.IsEmpty(varUnitType)) { varUnitType = "Quantity"; }
                tscUnitType.ComboBox.SelectedValue = varUnitType;
                #endregion

                #region [MarketSrv]
                bool varMustShow = true;

                // The panel starts as shown, and is turned off only when a value was stored under
                // the market-close key.
                if (!clsFunction.IsEmpty(await _clsDataParam.funcGetAsync(_consMarketScreenUser, true))) { varMustShow = false; }

                clsFeatureService.strSalesData varSaleData = await _clsFeatService.funcGetSalesDataAsync(_FeatExtId);

                // A FeatType such as "PLAN-LOCK" would also match, because this is a containment
                // test and not an equality test.
                if (clsFunction.Contains(varSaleData.FeatType, "LOCK"))
                {
                    _IsLocked = true;
                }
                #endregion

                #region [CloseCtrl]
                this.lbTitle01.Text = "Relatório " + this.Text;
                #endregion

                // Both sales buttons start hidden; only the locked branch below turns them on.
                btSalesContact.Visible = btSalesAction.Visible = false;

                // A locked tab always shows the panel, even when the user stored a close value,
                // and disables the toolbar and the close controls.
                if (_IsLocked)
                {
                    pnMarket.Visible = true;
                    this.lsvData.Dock = DockStyle.None;
                    btClose.Visible = lknClose.Visible = tspTaskMenu.Enabled = false;
                    // The plan text from the sales data is added on a new line under the report
                    // title.
                    this.lbTitle01.Text += System.Environment.NewLine + varSaleData.PlanDirection;

                    picWarning.Image = Resources.image_locker;

                    // With a plan action, both buttons are shown and the contact button moves left
                    // to 90 to make room; without one, it shows alone at 188.
                    if (varSaleData.ShowPlanAction)
                    {
                        btSalesContact.Visible = true;
                        btSalesContact.Left = 90;
                        btSalesAction.Visible = true;
                    }
                    else
                    {
                        btSalesContact.Visible = true;
                        btSalesContact.Left = 188;
                        btSalesAction.Visible = false;
                    }
                }
                else
                {
                    // The panel is removed from Controls when it was dismissed, so the list fills
                    // the form; otherwise it stays visible beside the undocked list.
                    if (!varMustShow)
                    {
                        this.lsvData.Dock = DockStyle.Fill;
                        pnMarket.Visible = false;
                        this.Controls.Remove(pnMarket);
                    }
                    else
                    {
                        pnMarket.Visible = true;
                    }
                }

                // Reached only when every step above succeeded; after it, the form's completion
                // source is set to true.
                _IsLoading = false;
                _FormLoaded.TrySetResult(true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the tooltip only for the dossier column, and clears it when HasDossie is empty;
        /// other columns keep their default tooltip.
        /// </summary>
        private void lsvData_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            clsOlvIndRem varItem = (clsOlvIndRem)e.Model;
            if (varItem == null) { return; }

            if (e.ColumnIndex.Equals(olvHasDossie.Index))
            {
                if (!clsFunction.IsEmpty(varItem.HasDossie)) { e.Text = "Tem anexos vinculados a DUE"; return; }
                e.Text = string.Empty;
                return;
            }
        }

        /// <summary>
        /// Installs all the getters that ObjectListView calls per row while drawing; each casts the
        /// row to clsOlvIndRem and returns null when the cast object is null.
        /// </summary>
        private void funcDefineListViewFeatures()
        {
            #region [HasDossie]
            olvHasDossie.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                // A non-empty HasDossie gives image 28; otherwise no image is shown.
                if (!clsFunction.IsEmpty(varItem.HasDossie)) { return 28; }
                return null;
            };
            #endregion

            #region [DocNum]
            olvDocNum.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                // Head rows and item rows of both kinds map Status to the same images: SUCCESS 8,
                // WARNING 16, ERROR 17, and no image for any other status.
                if (clsFunction.IsEqual(varItem.RegType, "REM-DOC-HEAD", "EXP-DOC-HEAD", false))
                {
                    if (clsFunction.IsEqual(varItem.Status, "SUCCESS")) { return 8; }
                    if (clsFunction.IsEqual(varItem.Status, "WARNING")) { return 16; }
                    if (clsFunction.IsEqual(varItem.Status, "ERROR")) { return 17; }
                    return null;
                }

                if (clsFunction.IsEqual(varItem.RegType, "REM-DOC-ITEM", "EXP-DOC-ITEM", false))
                {
                    if (clsFunction.IsEqual(varItem.Status, "SUCCESS")) { return 8; }
                    if (clsFunction.IsEqual(varItem.Status, "WARNING")) { return 16; }
                    if (clsFunction.IsEqual(varItem.Status, "ERROR")) { return 17; }
                    return null;
                }

                // Rows whose RegType is neither a document head nor a document item always get
                // image 18, whatever their status.
                return 18;
            };
            #endregion

            #region [Tree]
            // A row shows an expander only when its Children list is non-null and has at least one
            // entry.
            lsvData.CanExpandGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return false; }
                if (varItem.Children == null) { return false; }
                if (varItem.Children.Count <= 0) { return false; }
                return true;
            };

            // Returns the row's own Children, so the tree's depth follows whatever nesting the row
            // objects carry.
            lsvData.ChildrenGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }
                return varItem.Children;
            };
            #endregion

            #region [Tag]
            // Only head rows with a non-empty DocNote get image 14; every other row gets -1, which
            // the list treats as no image.
            olvTag.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.IsEqual(varItem.RegType, "REM-DOC-HEAD", "EXP-DOC-HEAD", false))
                {
                    if (!clsFunction.IsEmpty(varItem.DocNote)) { return 14; }
                    return -1;
                }
                return -1;
            };

            // A head row's tag text comes from _TagHsList; a key missing from the Hashtable yields
            // null, which shows as a blank cell, as it does for item rows and empty tags.
            olvTag.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.IsEqual(varItem.RegType, "REM-DOC-HEAD", "EXP-DOC-HEAD", false))
                {
                    if (clsFunction.IsEmpty(varItem.Tag)) { return null; }
                    return _TagHsList[varItem.Tag];
                }
                return null;
            };
            #endregion

            #region [ComexCodes]
            // The four code columns show descriptions resolved by clsComexCodes from the row's
            // stored codes.
            olvTipoDoc.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }
                return clsComexCodes.funcGetTipoDocDesc(varItem.TipoDoc);
            };

            olvNatOper.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }
                return clsComexCodes.funcGetNatOperDesc(varItem.NatOper);
            };

            olvTpDocTrans.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }
                return clsComexCodes.funcGetTipoDocTransDesc(varItem.TpDocTrans);
            };

            olvViaTrans.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }
                return clsComexCodes.funcGetViaTransDesc(varItem.ViaTrans);
            };
            #endregion

            #region [DueStatus]
            // The tests run in order and the first match wins. "PENDEN" and "AGUARD" share image
            // 24, and a status matching none of them falls back to 25. A status holding both
            // "PARCIAL" and "AVERBADA" gets 25, because PARCIAL is tested first.
            olvDueStatus.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.IsEmpty(varItem.DueStatus)) { return null; }
                if (clsFunction.Contains(varItem.DueStatus, "REGIST", true)) { return 23; }
                if (clsFunction.Contains(varItem.DueStatus, "PENDEN", true)) { return 24; }
                if (clsFunction.Contains(varItem.DueStatus, "AGUARD", true)) { return 24; }
                if (clsFunction.Contains(varItem.DueStatus, "PARCIAL", true)) { return 25; }
                if (clsFunction.Contains(varItem.DueStatus, "AVERBADA", true)) { return 26; }
                if (clsFunction.Contains(varItem.DueStatus, "CANCEL", true)) { return 27; }
                return 25;
            };
            #endregion

            #region [DueCanal]
            // The channel colour names are mapped in this order: green 19, yellow 20, orange 21
            // and red 22. Any other value shows no image.
            olvDueCanal.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.Contains(varItem.DueCanal, "Verde", true)) { return 19; }
                if (clsFunction.Contains(varItem.DueCanal, "Amarelo", true)) { return 20; }
                if (clsFunction.Contains(varItem.DueCanal, "Laranja", true)) { return 21; }
                if (clsFunction.Contains(varItem.DueCanal, "Vermelho", true)) { return 22; }
                return null;
            };
            #endregion

            #region [LpcoStat]
            // An empty LpcoStatus shows an empty cell. Otherwise, with LPCO control on, the status
            // text is shown as is; with it off, the fixed label "Detalhes" is shown.
            olvLpcoStat.AspectGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.IsEmpty(varItem.LpcoStatus)) { return string.Empty; }
                if (_IsLpcoControlEnabled) { return varItem.LpcoStatus; }
                return "Detalhes";
            };

            // Pairs with the text getter above: with LPCO control off, a non-empty status also
            // gets image 15, and with it on, no image is shown.
            olvLpcoStat.ImageGetter = x =>
            {
                clsOlvIndRem varItem = (clsOlvIndRem)x;
                if (varItem == null) { return null; }

                if (clsFunction.IsEmpty(varItem.LpcoStatus)) { return string.Empty; }
                if (_IsLpcoControlEnabled) { return null; }
                return 15;
            };
            #endregion
        }
    }
}
