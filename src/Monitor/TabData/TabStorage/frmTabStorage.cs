/*
 * Shows a tab with the storage plan, used and free space in MB, a bar for the used share, and a
 * list of estimated size per category. Load restores the saved columns and opens the gate that
 * funcLoadDataAsync waits on; that method then sets up the release button, fetches the balance,
 * fills the labels, sizes the bar and loads the list. Resize events redraw the bar from the stored
 * balance. Column widths and visibility are stored under keys made from the form, list and column
 * names. The release button checks access, opens a dialog and then reloads everything with the
 * last filter.
 */
using data.fiscal.io;
using manager.fiscal.io;
using srv.fiscal.io;
using System;
using System.Windows.Forms;
using static srv.fiscal.io.clsBalanceService;

namespace Monitor.TabData.TabStorage
{
    public partial class frmTabStorage : Form, intDocTabData, intSkipDocCheck
    {
        /// <summary>
        /// Last balance loaded; stays null until the first funcLoadDataAsync, so resize events
        /// before then draw nothing.
        /// </summary>
        private clsBalanceService.BalanceModel varclsBalance = null;
        private clsDbaStorageService _clsStorageService = new clsDbaStorageService();
        private clsBalanceService _clsBalanceService = new clsBalanceService();
        private clsWorkProcService _clsDataWorkProcService = new clsWorkProcService();
        private clsDataParameter _clsDataParam = new clsDataParameter();
        private clsFeatureService _clsFeatureService = new clsFeatureService();
        /// <summary>
        /// Gate that funcLoadDataAsync polls; set true only at the end of Load.
        /// </summary>
        private bool _IsFormLoaded = false;
        /// <summary>
        /// Reported by IsLoaded; set after a data load and cleared by funcResetLoadStatus.
        /// </summary>
        private bool _IsLoaded = false;
        /// <summary>
        /// While false, the column width and visibility handlers return early and funcSaveColumns
        /// saves nothing.
        /// </summary>
        private bool _ColumnsLoaded = false;
        private System.Drawing.Color _ColumnColor = System.Drawing.Color.Black;
        /// <summary>
        /// Kept so the release button can reload with the same filter.
        /// </summary>
        private clsDataFilter _clsDataFilter = new clsDataFilter();
        /// <summary>
        /// Feature id used for the LOCK check, the click counter key and the purchase dialog.
        /// </summary>
        private string _FeatExtId = string.Empty;
        public event EventTabManagerHandler EventTabManager;
        protected virtual void OnEventTabManager(EventTabManagerEventArgs e)
        {
            // Copying to a local means the null check and the call use the same delegate, even if
            // a handler unsubscribes in between.
            EventTabManagerHandler handler = (EventTabManagerHandler)EventTabManager;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public frmTabStorage(string pTitle, System.Drawing.Color pColumnColor, string pFeatExtId)
        {
            InitializeComponent();
            this.Text = pTitle;
            _ColumnColor = pColumnColor;
            _FeatExtId = pFeatExtId;
        }
        private void frmTabStorage_Load(object sender, EventArgs e)
        {
            // Columns are restored with _ColumnsLoaded false, so the width changes this causes are
            // not written back as user settings.
            _IsFormLoaded = false;
            _ColumnsLoaded = false;
            screen.fiscal.io.clsScreenGeral.funcSetColumnsObjectListView((System.Windows.Forms.Form)this, lsvData);
            _ColumnsLoaded = true;
            // Handlers are attached only after the restore, so visibility set during it is not
            // saved.
            foreach (var column in lsvData.AllColumns)
            {
                column.VisibilityChanged += OlvColumn_VisibilityChanged;
            }
            if (clsFunction.IsAdmin)
            {
                screen.fiscal.io.clsScreenGeral.funcCheckListViewDdic(typeof(data.fiscal.io.clsAbsEngineer.clsDbaCategorySizeModel), lsvData);
            }
            funcDefineListViewFeatures();
            _IsFormLoaded = true;
        }
        private async void frmTabStorage_Shown(object sender, EventArgs e)
        {
            await funcLoadPlanAsync();
        }
        /// <summary>The plan's check of the release, when the tab is shown and at each load.</summary>
        private async System.Threading.Tasks.Task funcLoadPlanAsync()
        {
            await new clsDbaFactory().funcGetClassAsync();
            bool varIsFiscalServer = false;
            // Whether this machine is the fiscal server is asked only when one exists; with none,
            // varIsFiscalServer stays false.
            bool varHasFiscalServer = await _clsDataWorkProcService.funcHasFiscalServerAsync();
            if (varHasFiscalServer)
            {
                varIsFiscalServer = await _clsDataWorkProcService.funcIsFiscalServerAsync();
            }

            // The release button shows only if the feature type has no LOCK (or the user is a
            // storage manager) and this machine is the fiscal server or no server exists. Any
            // other case hides it.
            if (!clsFunction.Contains(await _clsFeatureService.funcGetFeatTypeAsync(_FeatExtId, true), "LOCK") || clsFunction.IsStorageManager)
            {
                if (varIsFiscalServer || !varHasFiscalServer)
                {
                    btRelease.Visible = true;
                }
                else
                {
                    btRelease.Visible = false;
                }
            }
            else
            {
                btRelease.Visible = false;
            }
            // The sales text asks the user to contact a consultant when releasing space is not
            // offered.
            if (btRelease.Visible)
            {
                lbStorageTitle04.Text = "Amplie o armazenamento do seu plano e mantenha o histórico fiscal completo, com buscas automáticas ativas.";
            }
            else
            {
                lbStorageTitle04.Text = "Fale com um consultor para ampliar o armazenamento, retomar as buscas e voltar a usar todas as funcionalidades.";
            }
        }
        private void funcDefineListViewFeatures()
        {
            //
            //  exibe a imagem da linha se for para trava/não trava
            //
            olvCatLock.ImageGetter = delegate (object x)
            {
                // A null row shows no image; 0 is the index into ImageListDocs, whose only named
                // image is the locker.
                var varclsDbaCategorySizeModel = (data.fiscal.io.clsAbsEngineer.clsDbaCategorySizeModel)x;
                if (varclsDbaCategorySizeModel == null) return null;
                if (varclsDbaCategorySizeModel.CatLock)
                    return 0;
                else
                    return null;
            };
        }
        private void lsvData_HandleDestroyed(object sender, EventArgs e)
        {
            funcSaveColumns();
        }
        public void funcSaveColumns()
        {
            // Without this check, a handle destroyed before Load would save a column order that
            // was never restored.
            if (this.lsvData is null || !_ColumnsLoaded)
            {
                return;
            }
            screen.fiscal.io.clsListViewUtils.funcSaveColumnsOrderAsDisplayed(this.lsvData, this.Name, false);
        }
        private void funcCalculeStoragePanel(clsBalanceService.BalanceModel pclsBalance)
        {
            // Width comes from the field varclsBalance and colour from the argument; every call in
            // this class passes that field.
            if (varclsBalance is null) return;
            var varWidthTotal = Convert.ToDecimal(pnDbaSizePlan.Width);
            var varWidthReal = default(decimal);
            if (varclsBalance.TotalPlan > 0)
            {
                // Used share of the outer width, e.g. 500 of 1000 MB on a 734 px panel gives 367
                // px.
                varWidthReal = (varclsBalance.TotalReal * varWidthTotal) / varclsBalance.TotalPlan;
            }
            else
            {
                // With no plan the bar is full, but this value is only used when TotalBalc is
                // above zero.
                varWidthReal = varWidthTotal;
            }
            // No balance left always fills the bar, whatever the used/plan ratio.
            if (varclsBalance.TotalBalc <= 0)
            {
                pnDbaSizeReal.Width = pnDbaSizePlan.Width;
            }
            else
            {
                pnDbaSizeReal.Width = System.Convert.ToInt32(varWidthReal);
            }
            // Takes off 4 px so the inner panel fits inside the outer border, e.g. 367 becomes 363
            // and a full 734 becomes 730.
            pnDbaSizeReal.Width -= 4;
            pnDbaSizeReal.BackColor = pclsBalance.funcGetUserColor();
        }
        public async System.Threading.Tasks.Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter)
        {
            var varclsReturnFunc = new clsReturn();
            // Polls once a second until Load has run; if the form never loads, this never returns.
            while (!_IsFormLoaded)
            {
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(1));
            }
            _clsDataFilter = pclsDataFilter;
            await funcLoadPlanAsync();
            varclsBalance = await _clsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetStorageOpen, true);
            // A missing balance becomes an empty model, so the labels and the bar still get
            // values.
            if (varclsBalance == null)
            {
                varclsBalance = new BalanceModel();
            }
            lbStoragePlan.Text = string.Format("{0} MB", varclsBalance.TotalPlan);
            lbStorageReal.Text = string.Format("{0} MB utilizados", varclsBalance.TotalReal);
            lbStorageBalc.Text = string.Format("{0} MB disponíveis", varclsBalance.TotalBalc);
            funcCalculeStoragePanel(varclsBalance);
            // Updates are held back while the list is replaced, then released in reverse order.
            lsvData.BeginUpdate();
            lsvData.SuspendLayout();
            var varData = await _clsStorageService.funcGetCategorySizeAsync();
            lsvData.SetObjects(varData);
            lsvData.ResumeLayout();
            lsvData.EndUpdate();
            _IsLoaded = true;
            // The returned clsReturn is new and nothing here fills it in.
            return varclsReturnFunc;
        }
        public string TabName => "TabStorage";
        public System.Drawing.Color TabColor => _ColumnColor;
        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => false;
        public bool ShowSumary() => false;
        /// <summary>
        /// TabName is the key used to build the tab page.
        /// </summary>
        public TabPage funcGetTabPage() => clsTabManager.funcGetFormTabPage(this, TabName);
        public int funcGetTotalDocs() => 0;
        public decimal funcGetTotalValue() => 0;
        public void funcResetLoadStatus() => _IsLoaded = false;
        /// <summary>
        /// Smart search turns the cleaned text into several space-separated terms; otherwise the
        /// whole text is one term.
        /// </summary>
        public void funcSearchText(string pSearchText, bool pSearchInteligent) => lsvData.ModelFilter = BrightIdeasSoftware.TextMatchFilter.Contains(lsvData, pSearchInteligent ? clsFunction.funcGetValue(pSearchText).Split(' ') : new[] { pSearchText });
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst) => System.Threading.Tasks.Task.FromResult(new System.Collections.Generic.List<Document>());
        public System.Threading.Tasks.Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked) => System.Threading.Tasks.Task.FromResult(false);
        public System.Threading.Tasks.Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked) => System.Threading.Tasks.Task.FromResult(false);
        public System.Threading.Tasks.Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked) => System.Threading.Tasks.Task.FromResult(false);
        public System.Threading.Tasks.Task<bool> funcLoadTagsAsync() => System.Threading.Tasks.Task.FromResult(false);
        public System.Threading.Tasks.Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange) => screen.fiscal.io.clsScreenGeral.funcExportDocToExcelAsync<clsAbsEngineer.clsDbaCategorySizeModel>(lsvData, onProgressChange);
        public void funcColapseExpand() => lsvData.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        public async System.Threading.Tasks.Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            return false;
        }
        private async void btPurchase_Click(object sender, EventArgs e)
        {
            // The click is counted under the feature id plus "-CLICKS" before the dialog opens.
            await _clsDataParam.funcAddCounterAsync(_FeatExtId + "-CLICKS", false);
            using (var fPurchaseForm = new screen.fiscal.io.SalesManager.frmSalesPayed02(_FeatExtId, "", "", true, ""))
            {
                fPurchaseForm.ShowDialog(this);
            }
        }
        /// <summary>
        /// The outer bar panel is anchored left and right, so its width follows the form and the
        /// inner width must be computed again.
        /// </summary>
        private void frmTabStorage_SizeChanged(object sender, EventArgs e)
        {
            funcCalculeStoragePanel(varclsBalance);
        }
        private void frmTabStorage_ResizeEnd(object sender, EventArgs e)
        {
            funcCalculeStoragePanel(varclsBalance);
        }
        private void lsvData_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (!_ColumnsLoaded)
            {
                return;
            }
            var varLsvDel = (ListView)sender;
            if (varLsvDel == null)
            {
                return;
            }
            // The index is of the shown columns (Columns), not of AllColumns, which also holds the
            // hidden CatIdent column.
            var varColumn = (BrightIdeasSoftware.OLVColumn)lsvData.Columns[e.ColumnIndex];
            var varColumnName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(varColumn);
            if (string.IsNullOrEmpty(varColumnName))
            {
                return;
            }
            // Saved under "form-list-column-Width", one value per column.
            clsFunction.funcSetRegisterValue(
                    this.Name + "-" + varLsvDel.Name + "-" + varColumnName + "-Width",
                     varColumn.Width.ToString(),
                     false
                    );
        }
        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            if (!_ColumnsLoaded)
            {
                return;
            }
            var varColumn = (BrightIdeasSoftware.OLVColumn)sender;
            var varColumnName = screen.fiscal.io.clsScreenGeral.funcGetColumnName(varColumn);
            if (string.IsNullOrEmpty(varColumnName))
            {
                return;
            }
            var varKeyName = this.Name + "-" + lsvData.Name + "-" + varColumnName + "-Hidden";
            if (!varColumn.IsVisible)
            {
                // "X" marks a hidden column and an empty value a shown one, under a key ending in
                // "-Hidden".
                clsFunction.funcSetRegisterValue(varKeyName, "X", false);
            }
            else
            {
                clsFunction.funcSetRegisterValue(varKeyName, string.Empty, false);
            }
        }
        private async void btRelease_Click(object sender, EventArgs e)
        {
            // Without STORAGE-MANAGER access nothing opens and nothing reloads.
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("STORAGE-MANAGER", "MANAGER", true))
            {
                return;
            }
            using (var fStorageForm = new manager.fiscal.io.frmStorageRelease())
            {
                fStorageForm.ShowDialog();
            }
            // Reloads with the last filter so the labels, bar and list show the space after the
            // release.
            await funcLoadDataAsync(_clsDataFilter);
        }
        private void lkbHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The task is discarded, so nothing here waits on it or sees its errors.
            _ = srv.fiscal.io.clsHelpService.funcCallStorageLimitAsync(this);
        }
    }
}
