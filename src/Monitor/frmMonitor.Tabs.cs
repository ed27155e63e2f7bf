/*
 * Drives the monitor form's document tabs, feature tree and company tree, and gates user actions
 * behind a first-run onboarding check. funcCheckInitialStartupAsync runs before actions such as
 * the key search and may open the invoice-locker tab, the storage panel or a modal onboarding form
 * instead. Tree clicks and checks store their state in parameters through _clsDataParam, then call
 * funcLoadTabViewDataAsync. That method loads the selected tab with a filter built by
 * funcGetDataFilterAsync from the companies ticked in trvFilial. The varLoadingTree,
 * varLoadingTabs and varLoadingData flags are shared across the handlers to suppress re-entrant
 * loads while the tree or tabs are being changed.
 */
using data.fiscal.io;
using manager.fiscal.io;
using screen.fiscal.io;
using srv.fiscal.io;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {


        /// <summary>
        /// Returns true when the caller may proceed and false when the caller must stop because
        /// another screen was shown instead. The invoice locker comes first, then storage space.
        /// After that a cached _OnboardAlreadyDone flag short-circuits everything. Otherwise the
        /// stored INITIAL_ONBOARD parameter and the configuration decide whether the onboarding
        /// dialog is needed. When it is, the timer tasks are stopped around the dialog, the metric
        /// sync is waited for, and the result is recomputed from fresh data.
        /// </summary>
        private async Task<bool> funcCheckInitialStartupAsync(bool pCheckStorage = true, bool pCheckInvLocker = true)
        {

            // A hidden or unfocused form skips the whole check and lets the action run, so no
            // modal onboarding appears over another window.
            if (!Visible) { return true; }
            if (!ContainsFocus) { return true; }
            // Mono reports no session as user-interactive, so there a shown, focused form is taken as one.
            if (!SystemInformation.UserInteractive && Type.GetType("Mono.Runtime") == null) { return true; }

            // Non-short-circuit & evaluates both operands; pCheckInvLocker=false lets callers
            // bypass this gate only.
            if (clsFunction.HasInvoiceLocker & pCheckInvLocker)
            {
                await funcShowTabInvoiceLockerAsync();
                return false;
            }


            if (!clsFunction.HasStorageSpace & pCheckStorage)
            {
                // The storage balance is passed as the single list parameter of the Storage panel
                // task status, which shows that panel; the caller then stops.
                var varStorageBalance = await _clsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetStorageOpen, false);
                clsTaskStatus varclsStatus = new clsTaskStatus();
                varclsStatus.Show = true;
                varclsStatus.ParameterList = new List<object>() { varStorageBalance };
                varclsStatus.FormName = enPanelName.Storage;
                funcSetTaskStatus(varclsStatus);
                return false;
            }


            if (_OnboardAlreadyDone)
            {
                return true;
            }

            // Reads the configuration stored under the empty key; UserEmail, ContactId and
            // InstallId below all come from it.
            Configuration varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync("");

            string varIsOnboardDone = await _clsDataParam.funcGetAsync("INITIAL_ONBOARD", true, false, false);
            // A visible startup panel, or a configuration with no user email, overrides a stored
            // INITIAL_ONBOARD value so the onboarding steps below are evaluated again.
            if (pnStartup.Visible)
            {
                varIsOnboardDone = string.Empty;
            }
            else if (clsFunction.IsEmpty(varclsConfig.UserEmail))
            {
                varIsOnboardDone = string.Empty;
            }

            bool varMetricSyncNeeds = false;

            // A metric sync is only needed for a registered user whose contact or install id is
            // still empty; with no email there is nothing to sync yet.
            if (clsFunction.IsEmpty(varclsConfig.UserEmail)) { varMetricSyncNeeds = false; }
            else if (clsFunction.IsEmpty(varclsConfig.ContactId)) { varMetricSyncNeeds = true; }
            else if (clsFunction.IsEmpty(varclsConfig.InstallId)) { varMetricSyncNeeds = true; }

            if (varMetricSyncNeeds)
            {
                // Started without awaiting: once the metric sync ends, the screen is refreshed and
                // web data is synced, while this method continues at once.
                _ = _clsMetricService
                    .funcSyncAsync(false)
                    .ContinueWith(async t =>
                    {

                        await funcSyncUpdateScreenAsync(true, false);

                        return await clsSrvGeral.funcSyncWebDataAsync(string.Empty, false);

                    });
            }

            // Reaching past this point means varIsOnboardDone is empty; it only becomes "DONE"
            // again in the branches below.
            if (!clsFunction.IsEmpty(varIsOnboardDone))
            {
                _OnboardAlreadyDone = true;
                return true;
            }

            clsDataFilial varclsDataFilial = new clsDataFilial();
            clsSoftwareService varclsService = new clsSoftwareService(varclsConfig);

            // The company count and the three parameters pick which step frmOnboard opens at.
            long varTotalFilial = await varclsDataFilial.funcGetTotalAsync();

            string varInitialOnBoard = await _clsDataParam.funcGetAsync("INITIAL_ONBOARD", true, false, false);
            string varFirstIntent = await _clsDataParam.funcGetAsync("FIRST_INTENTION", true, false, false);
            string varShowYoutubeOnBoardVar = await _clsDataParam.funcGetAsync("YOUTUBE_ONBOARDING", true, false, false);

            frmOnboard.enDataType varDataType = frmOnboard.enDataType.Initial;

            // The first missing item picks the step, in order: email, first intention, company
            // count, YouTube onboarding. For example, an email and an intention with zero
            // companies opens InformCompany. When nothing is missing, onboarding counts as done.
            if (clsFunction.IsEmpty(varclsConfig.UserEmail))
            {
                varDataType = frmOnboard.enDataType.Initial;
            }
            else if (clsFunction.IsEmpty(varFirstIntent))
            {
                varDataType = frmOnboard.enDataType.InformChoise;
            }
            else if (varTotalFilial <= 0)
            {
                varDataType = frmOnboard.enDataType.InformCompany;
            }
            else if (clsFunction.IsEmpty(varFirstIntent))
            {
                if (await varclsService.funcHasPayedPlanAsync())
                {
                    varIsOnboardDone = "DONE";
                }
                else
                {
                    varDataType = frmOnboard.enDataType.InformChoise;
                }
            }
            else if (clsFunction.IsEmpty(varShowYoutubeOnBoardVar))
            {
                varDataType = frmOnboard.enDataType.YoutubeOnboarding;
            }
            else
            {
                varIsOnboardDone = "DONE";
            }

            if (!(clsFunction.IsEmpty(varIsOnboardDone)
                || !clsFunction.IsEmpty(varInitialOnBoard)))
            {
                await _clsDataParam.funcSetAsync("INITIAL_ONBOARD", "DONE", false, false);
                _OnboardAlreadyDone = true;
                return true;
            }

            if (!clsFunction.IsEmpty(varIsOnboardDone))
            {
                _OnboardAlreadyDone = true;
                return true;
            }

            // Timer tasks are stopped while the modal dialog runs and restarted after it, so
            // background work does not run under the dialog.
            this.funcStopTimerTaskRun();

            using (frmOnboard varfrmOnboard = new frmOnboard(varDataType))
            {
                varfrmOnboard.ShowDialog(this);
            }

            clsScreenGeral.funcCloseOnboardForms();

            // The configuration is reloaded because the dialog can change it, for example by
            // setting the user email checked below.
            varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync("");

            await funcStartTimerTaskRunAsync();

            btOnboardAction.Enabled = false;

            // Polls the metric service for at most 15 rounds of three 700 ms waits, about 31.5
            // seconds, with an animated status text; DoEvents keeps the form painting meanwhile.
            int varCounter = 0;
            varMetricSyncNeeds = false;

            while (_clsMetricService.funcIsRunning())
            {
                btOnboardAction.Enabled = false;

                varCounter++;
                varMetricSyncNeeds = true;

                funcSetTaskStatus(new clsTaskStatus("Só mais um instante. Habilitando as funcionalidades.."));
                await Task.Delay(TimeSpan.FromMilliseconds(700));
                Application.DoEvents();
                funcSetTaskStatus(new clsTaskStatus("Só mais um instante. Habilitando as funcionalidades.."));
                await Task.Delay(TimeSpan.FromMilliseconds(700));
                Application.DoEvents();
                funcSetTaskStatus(new clsTaskStatus("Só mais um instante. Habilitando as funcionalidades..."));
                await Task.Delay(TimeSpan.FromMilliseconds(700));
                Application.DoEvents();

                if (varCounter >= 15)
                {
                    break;
                }
            }

            btOnboardAction.Enabled = true;

            await funcSyncUpdateScreenAsync(true, true);

            // Recomputed with the same email, intention and company-count rules as before the
            // dialog, using the data as it stands after onboarding.
            bool varIsOnboardFinished = true;

            varTotalFilial = await varclsDataFilial.funcGetTotalAsync();
            varFirstIntent = await _clsDataParam.funcGetAsync("FIRST_INTENTION", true, false, false);

            if (clsFunction.IsEmpty(varclsConfig.UserEmail))
            {
                varIsOnboardFinished = false;
            }
            else if (clsFunction.IsEmpty(varFirstIntent))
            {
                varIsOnboardFinished = false;
            }
            else if (varTotalFilial <= 0)
            {
                varIsOnboardFinished = false;
            }


            if (varIsOnboardFinished)
            {
                await _clsMetricService.funcTrySetOnboardAsDoneAsync();
            }


            if (!varMetricSyncNeeds)
            {
                _ = _clsMetricService
                    .funcSyncAsync(true)
                    .ContinueWith(async t =>
                    {

                        return await clsSrvGeral.funcSyncWebDataAsync();

                    });
            }
            else
            {
                _ = clsSrvGeral.funcSyncWebDataAsync();
            }


            new clsTaskScheduler().funcAddTaskActionToLicenseSyncAsync();


            // When onboarding is still unfinished, the flag stays false, so the next call runs the
            // check again.
            _OnboardAlreadyDone = varIsOnboardFinished;

            return varIsOnboardFinished;

        }

        /// <summary>
        /// Returns the company for the selected trvFilial node, or null when no node is selected,
        /// its name or tag is empty, or its name contains "-FUNC-". The tag is the key passed to
        /// clsSrvGeral.funcGetFilialAsync.
        /// </summary>
        private async Task<FilialView> funcGetFilialSelectedAsync()
        {

            TreeNode varTreeNode = trvFilial.SelectedNode;
            if (varTreeNode == null) { return null; }
            if (varTreeNode.Tag == null) { return null; }

            string varName = clsFunction.funcGetValue(varTreeNode.Name, "");

            if (clsFunction.IsEmpty(varName)) { return null; }

            string varTag = clsFunction.funcGetValue(varTreeNode.Tag, "");

            if (clsFunction.IsEmpty(varTag)) { return null; }

            if (clsFunction.Contains(varName, "-FUNC-")) { return null; }

            return await clsSrvGeral.funcGetFilialAsync(varTag);

        }

        /// <summary>
        /// With pSelected true, returns the open companies whose root nodes are checked. When none
        /// qualify, it falls back to the selected node. With pSelected false, every root node is
        /// considered, and when none qualify the full list comes from clsDataFilial. Any exception
        /// is rethrown only for admins; for others, the list gathered so far is returned.
        /// </summary>
        private async Task<List<FilialView>> funcGetFilialListAsync(bool pSelected = true)
        {

            List<FilialView> varFilialList = new List<FilialView>();
            clsDataFilial varclsDataFilial = new clsDataFilial();

            try
            {

                // A tree tag containing "LOCK" skips the node scan, leaving only the fallbacks
                // below.
                if (!clsFunction.Contains(clsFunction.funcGetValue(trvFilial.Tag, ""), "LOCK"))
                {
                    foreach (TreeNode varTreeNode in trvFilial.Nodes)
                    {
                        if (!pSelected || varTreeNode.Checked)
                        {
                            string varTag = clsFunction.funcGetValue(varTreeNode.Tag, "");
                            // Tags shorter than 11 characters are not treated as company keys and
                            // are skipped.
                            if (!(clsFunction.IsEmpty(varTag) || varTag.Length < 11))
                            {
                                FilialView varclsFilial = await clsSrvGeral.funcGetFilialAsync(varTag);
                                if (varclsFilial != null)
                                {
                                    // Companies that are not open are left out even when checked.
                                    if (((Filial)varclsFilial).funcIsOpen())
                                    {
                                        varFilialList.Add(varclsFilial);
                                    }
                                }
                            }
                        }
                    }
                }

                if (varFilialList.Count == 0)
                {
                    FilialView varclsFilial = await funcGetFilialSelectedAsync();
                    // The selected node is only used as a fallback for the checked-list mode; with
                    // pSelected false, the result is discarded.
                    if (pSelected & varclsFilial != null)
                    {
                        varFilialList.Add(varclsFilial);
                    }
                }

                if (!pSelected & varFilialList.Count == 0)
                {
                    varFilialList = await varclsDataFilial.funcGetListAsync(true);
                }

            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin)
                {
                    throw;
                }
            }

            return varFilialList;
        }

        /// <summary>
        /// Runs the startup gate, requires at least one company, and opens the document-key dialog
        /// for the first company in the list. Only when the dialog ends with UserAction
        /// "FILTER_BY_KEY" are its keys added to a freshly built filter. The current tab is then
        /// reloaded with that filter, without resetting other tabs.
        /// </summary>
        private async void tsbChave_Click(object sender, EventArgs e)
        {

            List<FilialView> varFilialList = new List<FilialView>();

            if (!await funcCheckInitialStartupAsync()) { return; }

            string varUserMessage = string.Empty;

            varFilialList = await funcGetFilialListAsync();

            if (varFilialList.Count == 0)
            {
                varUserMessage = "Selecione pelo menos uma empresa para continuar !!!";
            }

            if (!clsFunction.IsEmpty(varUserMessage))
            {
                var varUserResponse = MessageBox.Show(
                        this,
                        varUserMessage,
                        "Operação cancelada",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                        );
                return;
            }

            frmDocKey varfrmDocSearch = new frmDocKey(varFilialList[0]);
            varfrmDocSearch.ShowDialog(this);

            if (!varfrmDocSearch.UserAction.Equals("FILTER_BY_KEY")) { return; }

            // The filter is built from the same checked companies, so the keys narrow the normal
            // company filter rather than replace it.
            clsDataFilter varclsDataFilterOnDB = await funcGetDataFilterAsync();
            varclsDataFilterOnDB.DocKeyList.AddRange(varfrmDocSearch.funcGetDocKeyList());

            await funcLoadTabViewDataAsync(false, true, false, false, varclsDataFilterOnDB);

            varfrmDocSearch.Dispose();


            if (clsFunction.funcIsShowBatchStatus())
            {
                await funcOpenTabPageAsync("TabBatch");
            }

            // After the load, the batch tab is opened when batch status is enabled, and background
            // workers are started.
            funcDefineOnBoardScreen(null);

            funcCallBackgroundWorkers(true, false);

        }

        /// <summary>
        /// Handles clicks on feature nodes under a root node. Each click on a "-FUNC-" feature adds
        /// to its click counter. Locked non-report features have their parameter cleared and do
        /// nothing else. Checkbox nodes are left to the check handlers. Group-by nodes act as a
        /// single choice and reload data. Report nodes open or select their tab.
        /// </summary>
        private async void trvFeatures_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {

            if (varLoadingTree) { return; }
            if (e.Node == null) { return; }
            if (varclsTabManager == null) { return; }

            string varNodeName = clsFunction.funcGetValue(e.Node.Name, "");

            if (clsFunction.IsEmpty(varNodeName)) { return; }

            string varNodeTag = clsFunction.funcGetValue(e.Node.Tag, "");

            if (clsFunction.IsEmpty(varNodeTag)) { return; }

            TreeNode varNodeRoot = e.Node.Parent;

            if (varNodeRoot == null) { return; }

            // The feature id comes from the node name, or from the tag when the tag carries
            // "-FUNC-", so the counter key below uses whichever holds the function marker.
            string varNodeExName = funcGetFeatExId(varNodeName);

            if (clsFunction.Contains(varNodeTag, "-FUNC-")) { varNodeExName = funcGetFeatExId(varNodeTag); }

            bool varIsCheckedBox = clsFunction.Contains(varNodeTag, "-CKB");
            bool varIsReport = varNodeRoot.Name.StartsWith("RootReport");

            if (clsFunction.Contains(varNodeExName, "-FUNC-"))
            {
                await _clsDataParam.funcAddCounterAsync(varNodeExName + "-CLICKS", false);
            }

            bool varNodeIsLocked = false;

            if (!varIsReport)
            {
                // Report nodes skip the lock check; they are gated by the invoice locker and the
                // access check further down instead.
                varNodeIsLocked = await funcFeatureSelectedIsLockedAsync(e.Node);
            }

            if (varNodeIsLocked)
            {
                await _clsDataParam.funcSetAsync(e.Node.Name, string.Empty, false, false);
                return;
            }

            if (varIsCheckedBox) { return; }

            await _clsDataParam.funcSetAsync("DataFilterNodeFocus", varNodeName, false, false);

            if (varIsReport)
            {
                if (clsFunction.HasInvoiceLocker)
                {
                    await funcShowTabInvoiceLockerAsync();
                    return;
                }
            }

            // Only one group-by child is active. The clicked node gets the selected icon and is
            // stored as selected. Each other node is stored as not selected and gets the paid icon
            // when its tag contains "PAYED" or "LOCK", or the default icon otherwise.
            if (varNodeRoot.Name.StartsWith("RootGroupBy"))
            {
                foreach (TreeNode varTreeNode in varNodeRoot.Nodes)
                {
                    string varTag = (string)varTreeNode.Tag;
                    if (varTag == null)
                    {
                        continue;
                    }

                    string varName = varTreeNode.Name;
                    if (varName == null)
                    {
                        continue;
                    }

                    int varIconIndex = clsFunction.icon_default;
                    bool varSelected = false;

                    if (clsFunction.IsEqual(varName, varNodeName))
                    {
                        varIconIndex = clsFunction.icon_selected;
                        varSelected = true;
                    }
                    else if (clsFunction.Contains(varTag, "PAYED", "LOCK", false))
                    {
                        varIconIndex = clsFunction.icon_payed;
                    }

                    varTreeNode.ImageIndex = varTreeNode.SelectedImageIndex = varIconIndex;
                    await _clsDataParam.funcSetAsync(varTreeNode.Name, clsFunction.funcConvBoolToStr(varSelected), false, false);
                }
                await funcLoadTabViewDataAsync(false, false, false);
            }
            else if (varIsReport)
            {

                // A tab known to the manager but without a page in tabContent is treated as absent
                // and added again.
                intDocTabData varTabData = varclsTabManager.Get(varNodeName);

                bool varLoadDataHere = false;

                if (varTabData != null && !tabContent.TabPages.ContainsKey(varTabData.TabName)) {
                    varTabData = null;
                }

                if (varTabData == null)
                {

                    await varclsTabManager.AddAsync(varNodeName);
                    varTabData = varclsTabManager.Get(varNodeName);
                    if (varTabData == null) { return; }

                    // When the control had no pages before this one, the data is loaded here
                    // directly instead of relying on tabContent_Selected.
                    if (tabContent.TabPages.Count <= 0)
                    {
                        varLoadDataHere = true;
                    }

                    // Without VIEW access to the report, the tab entry just added is removed again
                    // and no page is shown.
                    if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", varTabData.TabName))
                    {
                        await varclsTabManager.RemoveAsync(varTabData.TabName);
                        varTabData = null;
                    }
                    else
                    {
                        tabContent.TabPages.Add(varTabData.funcGetTabPage());
                    }

                }

                if (varTabData == null) { return; }
                tabContent.SelectTab(varTabData.TabName);

                if (varLoadDataHere)
                {
                    await funcLoadTabViewDataAsync(true, true, false);
                }

                // Calls an overload taking no tab.
                if (clsFunction.IsEmpty(tsbSearchTerm.Text))
                {
                    await funcClearSearchTermAsync();
                }

            }

            if (trvFeatures.SelectedNode != null)
            {
                trvFeatures.SelectedNode.EnsureVisible();
                trvFeatures.Focus();
            }

        }

        /// <summary>
        /// Cancels the check change while the tree is loading, for a null node or before the tab
        /// manager exists. Locked features are cancelled and their stored parameter cleared. Then,
        /// like a click, the change adds to the feature's click counter when its id carries
        /// "-FUNC-".
        /// </summary>
        private async void trvFeatures_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {

            if (varLoadingTree)
            {
                e.Cancel = true;
                return;
            }

            if (e.Node == null)
            {
                e.Cancel = true;
                return;
            }

            if (varclsTabManager == null)
            {
                e.Cancel = true;
                return;
            }

            var varIsLocked = await funcFeatureSelectedIsLockedAsync(e.Node);
            if (varIsLocked)
            {
                e.Cancel = true;
                await _clsDataParam.funcSetAsync(e.Node.Name, string.Empty, false, false);
            }

            string varNodeName = clsFunction.funcGetValue(e.Node.Name, "");

            if (clsFunction.IsEmpty(varNodeName)) { return; }

            string varNodeTag = clsFunction.funcGetValue(e.Node.Tag, "");

            if (clsFunction.IsEmpty(varNodeTag)) { return; }

            if (e.Node.Parent == null) { return; }

            string varNodeExName = funcGetFeatExId(varNodeName);

            if (clsFunction.Contains(varNodeTag, "-FUNC-")) { varNodeExName = funcGetFeatExId(varNodeTag); }

            if (!clsFunction.Contains(varNodeExName, "-FUNC-")) { return; }

            await _clsDataParam.funcAddCounterAsync(varNodeExName + "-CLICKS", false);

        }

        /// <summary>
        /// Stores the new check state of filter nodes and reloads the current tab with a tab reset.
        /// Checking a FilterByDocFisc node applies its state to all its children. Changing a child
        /// sets the parent checked only when every sibling is checked.
        /// </summary>
        private async void trvFeatures_AfterCheck(object sender, TreeViewEventArgs e)
        {

            if (varLoadingTree) { return; }

            TreeNode varNodeRoot = e.Node.Parent;

            if (varNodeRoot == null) { return; }

            // The flag makes this handler return early for the Checked changes it makes itself
            // below; it is cleared at the end.
            varLoadingTree = true;

            bool varMustLoad = false;

            string varNodeName = clsFunction.funcGetValue(varNodeRoot.Name, "");

            string varNodeChecked = clsFunction.funcConvBoolToStr(e.Node.Checked);

            if (varNodeName.StartsWith("RootFilterBy"))
            {
                await _clsDataParam.funcSetAsync(e.Node.Name, varNodeChecked, false, false);
                varMustLoad = true;

                if (clsFunction.Contains(e.Node.Name, "FilterByDocFisc"))
                {
                    foreach (TreeNode varNodeChild in e.Node.Nodes)
                    {
                        varNodeChild.Checked = e.Node.Checked;
                        await _clsDataParam.funcSetAsync(varNodeChild.Name, varNodeChecked, false, false);
                    }
                }
            }
            else if (varNodeName.StartsWith("FilterByDocFisc"))
            {
                await _clsDataParam.funcSetAsync(e.Node.Name, varNodeChecked, false, false);
                varMustLoad = true;

                int varCheckedCount = 0;
                foreach (TreeNode varNodeChild in varNodeRoot.Nodes)
                {
                    if (varNodeChild.Checked) { varCheckedCount++; }
                }

                // For example, with 3 children of which 2 are checked, the parent is unchecked and
                // stored as empty; with all 3 checked, it is stored as "X".
                if (varCheckedCount.Equals(varNodeRoot.Nodes.Count))
                {
                    varNodeRoot.Checked = true;
                    varNodeChecked = "X";
                }
                else
                {
                    varNodeRoot.Checked = false;
                    varNodeChecked = string.Empty;
                }

                await _clsDataParam.funcSetAsync(varNodeRoot.Name, varNodeChecked, false, false);
            }

            // A non-empty NotFilterByClick parameter keeps the check state saved but defers the
            // reload, for example to the refresh button.
            string varNotFilterByClickValue = await _clsDataParam.funcGetAsync("NotFilterByClick");
            if (!clsFunction.IsEmpty(varNotFilterByClickValue))
            {
                varMustLoad = false;
            }

            if (varMustLoad)
            {
                await funcLoadTabViewDataAsync(false, true, true, false, null, false);
            }

            varLoadingTree = false;

        }

        /// <summary>
        /// Loads the selected tab with the given or freshly built filter and updates the totals,
        /// the page-limit warning and the toolbar state. It does nothing while tabs are loading,
        /// when startup loading is turned off, or when no tab is selected. Errors are collected in
        /// the returned clsReturn and shown to the user after the loading indicators are restored.
        /// pResetTabs clears the manager's load status and also forces the audit sync.
        /// </summary>
        private async Task<clsReturn> funcLoadTabViewDataAsync(bool pSetTool, bool pSetTotal, bool pResetTabs, bool pShowMore = false, clsDataFilter pclsDataFilter = null, bool pSyncAudit = true)
        {

            clsReturn varclsReturnFunc = new clsReturn();
            if (varLoadingTabs) { return varclsReturnFunc; }

            if (Program.NotLoadDataInStart)
            {
                return varclsReturnFunc;
            }

            try
            {

                if (varclsTabManager == null) { return varclsReturnFunc; }
                intDocTabData varTabData = varclsTabManager.Selected();
                if (varTabData == null) { return varclsReturnFunc; }

                // Wait cursor, the loading GIF and the status text are set before the load;
                // DoEvents lets them paint before the possibly long query.
                Application.UseWaitCursor = true;

                tsbAtualizar01.Image = Resources.gif_loading;
                tsbAtualizar01.ToolTipText = "Carregando documentos ...";

                funcSyncLockedFeatures(varTabData);

                stsSumSep03.Visible = stsPageWarn.Visible = true;
                stsPageWarn.Text = " Carregando documentos ";
                stsPageWarn.BackColor = SystemColors.Info;
                stsPageWarn.Image = Resources.gif_loading;

                Application.DoEvents();

                if (pResetTabs)
                {
                    varclsTabManager.funcResetLoadStatus();
                }

                if (pclsDataFilter == null)
                {
                    pclsDataFilter = await funcGetDataFilterAsync();
                }

                await varTabData.funcLoadDataAsync(pclsDataFilter);

                int varTotalDocs = 0;
                Decimal varTotalValue = new Decimal();

                // A failure reading the totals shows zero instead of aborting the load.
                try
                {
                    varTotalDocs = varTabData.funcGetTotalDocs();
                    varTotalValue = varTabData.funcGetTotalValue();
                }
                catch
                {
                    varTotalDocs = 0;
                    varTotalValue = new Decimal();
                }

                long varPageSize = clsFunction.funcConvStrToLong(pclsDataFilter.PageSize);

                stsTotalQuant.Text = string.Format("Documentos : {0}", (varTotalDocs));
                stsTotalValue.Text = "Valor Total : " + string.Format("{0:C}", varTotalValue);

                // The "first N documents" warning only applies when DbaQueryLimit is on. For
                // example, with PageSize "500" and 500 documents returned, it reads " Primeiros
                // 500 documentos ", since the query may have been cut at the page size.
                bool pbool = clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("DbaQueryLimit", true, true, false));

                if (!pbool)
                {
                    stsSumSep03.Visible = stsPageWarn.Visible = false;
                }
                else if (varTotalDocs >= varPageSize)
                {
                    stsPageWarn.Image = Resources.image_warning;
                    stsPageWarn.Text = string.Format(" Primeiros {0} documentos ", varPageSize);
                    stsSumSep03.Visible = stsPageWarn.Visible = true;
                }
                else
                {
                    stsSumSep03.Visible = stsPageWarn.Visible = false;
                }

                stsSumary.Visible = varTabData.ShowSumary();
                Application.DoEvents();

                if (pSyncAudit | pResetTabs)
                {
                    await funcSyncAuditNodeDataAsync(pclsDataFilter);
                }

                if (pSetTool)
                {
                    // Not awaited; the toolbar setup and the totals calculation below keep running
                    // while this method continues.
                    varclsTabManager.funcSetToolsAsync(toolbarDocs01, trvFeatures);
                }

                if (pSetTotal & (varTabData != null))
                {
                    funcCalcRepTotalAsync(pclsDataFilter, pShowMore: pShowMore);
                }

                if (!clsFunction.IsEmpty(tsbSearchTerm.Text))
                {
                    await funcClearSearchTermAsync(varTabData);
                }

                // Called again after the load, since loading can change whether the tab data is
                // locked.
                funcSyncLockedFeatures(varTabData);

            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            finally
            {
                // The finally block resets varLoadingData and the refresh button even when loading
                // throws.
                varLoadingData = false;

                tsbAtualizar01.Image = Resources.image_refresh;
                tsbAtualizar01.ToolTipText = "Atualizar lista de documentos na tela";

                Application.UseWaitCursor = false;
            }

            if (varclsReturnFunc.HasError)
            {
                clsScreenGeral.funcShowUserMessage(this, varclsReturnFunc);
            }

            return varclsReturnFunc;

        }

        /// <summary>
        /// Clears the tab's text search while varLoadingData is set, so handlers that check the
        /// flag ignore the change. It returns false for a null tab and true otherwise.
        /// </summary>
        private async Task<bool> funcClearSearchTermAsync(intDocTabData pclsTabData)
        {

            if (pclsTabData == null) { return default; }

            try
            {
                varLoadingData = true;
                var varShowSearch = await funcShowSearchInteligentAsync();
                pclsTabData.funcSearchText("", varShowSearch);
            }
            finally
            {
                varLoadingData = false;
            }

            return true;

        }

        /// <summary>
        /// Builds a filter from the checked open companies (see funcGetFilialListAsync);
        /// funcLoadDataAsync then fills the rest of the filter itself.
        /// </summary>
        private async Task<clsDataFilter> funcGetDataFilterAsync()
        {

            var varclsDataFilter = new clsDataFilter();

            List<FilialView> varFilialList = await funcGetFilialListAsync();

            varclsDataFilter.FilialList.AddRange(varFilialList);

            await varclsDataFilter.funcLoadDataAsync();

            return varclsDataFilter;

        }

        /// <summary>
        /// When a tab page is removed, drops its entry from the tab manager, disposes it and clears
        /// the feature selection. It re-selects the visible page and, once no pages remain, expands
        /// the collapsed panels and stores MonitorIsCollapsed as false.
        /// </summary>
        private async void tabContent_ControlRemoved(object sender, ControlEventArgs e)
        {

            if (!(sender is TabControl)) { return; }

            Control varControl = e.Control;
            if (varControl == null) { return; }

            // Only pages whose names start with "Tab" are managed by the tab manager.
            if (!varControl.Name.StartsWith("Tab")) { return; }

            await varclsTabManager.RemoveAsync(varControl.Name);
            varControl.Dispose();

            trvFeatures.SelectedNode = null;

            await Task.Yield(); // the tab control still selects the removed page until its removal ends
            if (tabContent.SelectedTab != null && !tabContent.SelectedTab.Visible)
            {
                // Mono keeps the removed page's index without showing the page that now stands at it
                int varSelectedIndex = tabContent.SelectedIndex;
                tabContent.SelectedIndex = -1;
                tabContent.SelectedIndex = varSelectedIndex;
            }
            if (tabContent.TabPages.Count <= 0)
            {
                if (splitMonData.Panel1Collapsed || splitMonitorRight.Panel2Collapsed)
                {
                    splitMonData.Panel1Collapsed = splitMonitorRight.Panel2Collapsed = false;
                    await _clsDataParam.funcSetAsync("MonitorIsCollapsed", clsFunction.funcConvBoolToStr(false), false, false);
                    tsbFullScreen.Checked = false;
                }
            }

            GC.Collect();

        }

        /// <summary>
        /// Enables the document action buttons only when the tab's data is not locked; a null tab
        /// leaves them as they are.
        /// </summary>
        private void funcSyncLockedFeatures(intDocTabData pclsTabData)
        {

            if (pclsTabData == null) { return; }

            var vartabDataIsNotLocked = !pclsTabData.IsLocked();

            tsbEventosNFe.Enabled = vartabDataIsNotLocked;
            tsbConsStatusDFeSimple.Enabled = vartabDataIsNotLocked;
            tsbConsExtSyst.Enabled = vartabDataIsNotLocked;
            tsbTags.Enabled = vartabDataIsNotLocked;
            tsbViewEdiAll.Enabled = vartabDataIsNotLocked;
            tsbBaixarNotFis.Enabled = vartabDataIsNotLocked;
            tsbBaixarConemb.Enabled = vartabDataIsNotLocked;
            tsbExport.Enabled = vartabDataIsNotLocked;
            tsbExportar.Enabled = vartabDataIsNotLocked;
            tsbImprimir.Enabled = vartabDataIsNotLocked;
            tsbSendDoc.Enabled = vartabDataIsNotLocked;
            tsbIntegrations.Enabled = vartabDataIsNotLocked;
            tsbPlugins.Enabled = vartabDataIsNotLocked;

        }

        /// <summary>
        /// Keeps the button state in step with the newly selected page even when
        /// tabContent_Selected returns early.
        /// </summary>
        private void tabContent_SelectedIndexChanged(object sender, EventArgs e)
        {

            TabPage varTabPage = tabContent.SelectedTab;
            if (varTabPage == null) { return; }

            intDocTabData varintDocTabData = varclsTabManager.Get(varTabPage.Name);
            if (varintDocTabData == null) { return; }

            funcSyncLockedFeatures(varintDocTabData);

        }

        /// <summary>
        /// Selects the page's tab in the manager, then either loads it on first display or only
        /// refreshes the tools. It highlights the page colour and applies the panel layout and the
        /// current search term. Totals come from the tab's own cached data. Errors are rethrown
        /// only for admins.
        /// </summary>
        private async void tabContent_Selected(object sender, TabControlEventArgs e)
        {

            try
            {

                // Ignored while tabs are being loaded in bulk, so selection changes during setup
                // do not trigger loads.
                if (varLoadingTabs) { return; }

                if (e.TabPage == null) { return; }

                await varclsTabManager.SelectAsync(e.TabPage.Name);
                var varTabData = varclsTabManager.Get(e.TabPage.Name);
                if (varTabData == null) { return; }

                if (!varTabData.IsLoaded())
                {
                    await funcLoadTabViewDataAsync(true, true, false, true);
                }
                else
                {
                    varclsTabManager.funcSetToolsAsync(toolbarDocs01, trvFeatures);
                }

                e.TabPage.SuspendLayout();

                e.TabPage.BackColor = varTabData.TabColor;

                foreach (TabPage varTabPageNode in tabContent.TabPages)
                {
                    if (!varTabPageNode.Equals(e.TabPage))
                    {
                        varTabPageNode.BackColor = Color.WhiteSmoke;
                    }
                }

                string varNodeName = clsFunction.funcGetValue(e.TabPage.Name, "");

                bool varIsCollapsed = false;

                // Tool-like tabs always hide the right panel. TabInvLocker and document tabs
                // follow the stored MonitorIsCollapsed setting, which also controls the left
                // panel.
                if (varNodeName.Equals("TabAuditor")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabBatch")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabTools")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabPartner")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabPortaria")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabStorage")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabCertManager")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabInvoice")) { varIsCollapsed = true; }
                if (varNodeName.Equals("TabInvLocker")) { varIsCollapsed = false; }
                if (varNodeName.Equals("TabFilialManager")) { varIsCollapsed = true; }

                if (varIsCollapsed)
                {
                    splitMonitorRight.Panel2Collapsed = true;
                }
                else
                {
                    var varIsCollapsedAsDefault = !clsFunction.IsEmpty(await _clsDataParam.funcGetAsync("MonitorIsCollapsed", true, false, false));
                    splitMonData.Panel1Collapsed = splitMonitorRight.Panel2Collapsed = varIsCollapsedAsDefault;
                }

                bool pbool = await funcShowSearchInteligentAsync();

                funcGetSearchTerm(tsbSearchTerm.Text);
                varTabData.funcSearchText(tsbSearchTerm.Text, pbool);

                stsTotalQuant.Text = "Documentos : " + varTabData.funcGetTotalDocs().ToString();
                Decimal varTotalValue = varTabData.funcGetTotalValue();
                stsTotalValue.Text = "Valor Total : " + string.Format("{0:C}", varTotalValue);

                e.TabPage.ResumeLayout();

            }
            catch
            {
                if (clsFunction.IsAdmin)
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Returns the text after the first colon, found at index 1 or later, as cut by
        /// funcSubString. With no such colon, it returns empty when a comma appears after the first
        /// character or the term starts with "sql=". Otherwise it returns the toolbar text, not the
        /// argument.
        /// </summary>
        private string funcGetSearchTerm(string pSearchTerm)
        {
            int varIndex = pSearchTerm.IndexOf(":");
            if (varIndex > 0) { 
                pSearchTerm = clsFunction.funcSubString(pSearchTerm, varIndex + 1); 
            }
            else if (pSearchTerm.IndexOf(",") > 0) { 
                pSearchTerm = string.Empty;
            }
            else if (pSearchTerm.StartsWith("sql="))
            {
                pSearchTerm = string.Empty;
            }
            else { 
                pSearchTerm = tsbSearchTerm.Text; 
            }
            return pSearchTerm;
        }

        /// <summary>
        /// Clearing NotLoadDataInStart lets loads run from now on. The toolbar values are stored
        /// before the reload so that funcGetDataFilterAsync, through the filter's
        /// funcLoadDataAsync, can pick them up.
        /// </summary>
        private async void tsbAtualizar01_Click(object sender, EventArgs e)
        {
            Program.NotLoadDataInStart = false;
            await _clsDataParam.funcSetAsync("SearchTerm", tsbSearchTerm.Text, false, false);
            await _clsDataParam.funcSetAsync("BeginDate", tsbDataIni.Text, false, false);
            await _clsDataParam.funcSetAsync("EndDate", tsbDataFim.Text, false, false);
            await _clsDataParam.funcSetAsync("PageSize", tsbPageSize.Text, false, false);
            await funcLoadTabViewDataAsync(false, true, true);
        }

        /// <summary>
        /// Only Enter stores the search term and reloads all tabs; other keys just edit the text.
        /// </summary>
        private async void tsbSearchTerm_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.KeyCode.Equals(Keys.Enter))
            {
                return;
            }
            await _clsDataParam.funcSetAsync("SearchTerm", tsbSearchTerm.Text, false, false);
            await funcLoadTabViewDataAsync(false, true, true);
        }
    }

}
