/*
 * Manages the main monitor form's toolbar and first-run screens. funcDefineOnBoardScreen picks the
 * startup panel or the main content from the branch list, NSU totals, document count and a
 * persisted config flag. funcSyncUpdateScreenAsync and the funcLoad... methods clear and rebuild
 * the toolbar dropdowns (plugins, integration channels, tags, workflows) from stored data. Most
 * click handlers follow the same order: count the click, stop on a locked feature or a failed
 * access check, show a modal manager, then reload the affected menus. Handlers that act on
 * documents read the selected tab from varclsTabManager and do nothing when there is no tab
 * manager or no tab is selected.
 */
using data.fiscal.io;
using manager.fiscal.io;
using plugin.fiscal.io;
using screen.fiscal.io;
using srv.fiscal.io;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        /// <summary>
        /// Chooses between the onboarding panel (pnStartup) and the main content (pnContent), and
        /// fills the onboarding texts. pFilialList may be null, in which case the branch list is
        /// loaded here.
        /// </summary>
        private async void funcDefineOnBoardScreen(List<FilialView> pFilialList)
        {
            // Once the main content is visible, onboarding is never evaluated again, so later
            // calls cost nothing and cannot bring the startup panel back.
            if (pnContent.Visible)
            {
                return;
            }

            var varFilialList = pFilialList;

            if (varFilialList == null)
            {
                varFilialList = await new clsDataFilial().funcGetListAsync(true);
            }

            var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();

            long varTotalNSUValues = 0;
            double varTotalDocs = 0;
            string varActionItem = string.Empty;

            // NSU totals come from the branch list itself. The document count is only queried
            // further down when this total is not positive.
            varTotalNSUValues = funcGetTotalNsuValues(varFilialList);

            // The document count query is skipped when the first-action flag is already set or NSU
            // values exist. varTotalDocs then stays 0 and does not reflect the real count.
            if (clsFunction.IsEmpty(varclsConfig.NotShowFirstAct) && varTotalNSUValues <= 0)
            {
                varTotalDocs = await new clsDataDoc().funcGetTotalAsync();
            }

            // Any NSU value or stored document marks the first action as done and persists the
            // flag. For example, NSU total 120 sets NotShowFirstAct to "X", so this and every
            // later call fall through to the main content.
            if (varTotalDocs > 0 || varTotalNSUValues > 0)
            {
                varclsConfig.NotShowFirstAct = "X";
                await new clsDataConfig().funcUpdateAsync(varclsConfig);
            }

            // With no branches at all, the configuration prompt wins over every other case, and
            // the flag is cleared. After branches are added, the scan prompt can appear again if
            // no data exists yet.
            if (varFilialList.Count == 0)
            {
                pnStartup.Visible = false;
                pnContent.Visible = false;
                varActionItem = "STARTUP_SCREEN";
                varclsConfig.NotShowFirstAct = string.Empty;
                new clsDataConfig().funcUpdateAsync(varclsConfig);
            }
            else if (!clsFunction.IsEmpty(varclsConfig.NotShowFirstAct))
            {
                // When the flag is set, the action stays empty, which selects the main content
                // below.
                varActionItem = string.Empty;
            }
            else if (varTotalNSUValues == 0 && varTotalDocs == 0)
            {
                // The flag is empty and there are neither NSU values nor documents, so the user is
                // asked to run a first search. Example: 2 branches, NSU total 0, document count 0
                // gives BUTTON_SCAN.
                varActionItem = "BUTTON_SCAN";
                pnStartup.Visible = true;
                pnContent.Visible = false;
            }
            else
            {
                varActionItem = string.Empty;
            }

            // The greeting omits the name when no user name is configured, giving "Olá," instead
            // of "Olá {name},".
            if (clsFunction.IsEmpty(varclsConfig.UserName))
            {
                lbOnboardText01.Text = $"Olá,";
            }
            else
            {
                lbOnboardText01.Text = $"Olá {varclsConfig.UserName},";
            }

            // An empty action means no onboarding step is pending.
            if (clsFunction.IsEmpty(varActionItem))
            {
                pnStartup.Visible = false;
                pnContent.Visible = true;
            }
            else
            {
                if (clsFunction.IsEqual(varActionItem, "STARTUP_SCREEN"))
                {
                    lbOnboardText02.Text = "Configure o Zalsaria Monitor";
                    lbOnboardText03.Text = "e utilize todas as suas funcionalidades.";
                    lbOnboardText04.Text = "VAMOS COMEÇAR?";
                    lbOnboardText05.Text = "A configuração é muito simples. Você só precisa informar alguns parâmetros básicos de negócio.";
                    btOnboardAction.Text = "INICIAR CONFIGURAÇÃO";
                    // The button's Tag records which onboarding action it represents, matching the
                    // varActionItem key.
                    btOnboardAction.Tag = "STARTUP_SCREEN";
                    pnStartup.Visible = true;
                    pnContent.Visible = false;

                    // In the configuration state the scan-related labels, separators and shortcut
                    // buttons are hidden. The BUTTON_SCAN branch shows the same set again.
                    lbOnboardText06.Visible = lbOnboardText07.Visible = lbOnboardText08.Visible = false;
                    lbLine01.Visible = lbOnboardText09.Visible = btSrvDisagree.Visible = false;
                    lbLine02.Visible = lbOnboardText10.Visible = btDFeDownload.Visible = btNFeManifest.Visible = false;
                }
                else if (clsFunction.IsEqual(varActionItem, "BUTTON_SCAN"))
                {
                    lbOnboardText02.Text = "Parabéns. Você fez todas as configurações";
                    lbOnboardText03.Text = "para a utilização do Zalsaria Monitor !";
                    lbOnboardText04.Text = "VAMOS INICIAR?";
                    lbOnboardText05.Text = "Se o seu objetivo é fazer a gestão dos documentos fiscais, o primeiro passo é fazer uma busca na SEFAZ.";
                    btOnboardAction.Text = "BUSCAR DOCUMENTOS NA SEFAZ";
                    btOnboardAction.Tag = "BUTTON_SCAN";
                    pnStartup.Visible = true;
                    pnContent.Visible = false;

                    lbOnboardText06.Visible = lbOnboardText07.Visible = lbOnboardText08.Visible = true;
                    lbLine01.Visible = lbOnboardText09.Visible = btSrvDisagree.Visible = true;
                    lbLine02.Visible = lbOnboardText10.Visible = btDFeDownload.Visible = btNFeManifest.Visible = true;
                }
            }
        }

        /// <summary>
        /// Refreshes toolbar features and, on request, the feature filter tree (pReloadFilter) and
        /// tab data (pReloadData). Returns the filter object it built so callers can reuse it.
        /// </summary>
        private async Task<clsDataFilter> funcSyncUpdateScreenAsync(bool pReloadFilter, bool pReloadData)
        {
            // Clears the pending-update marker first, so a request raised while this refresh runs
            // is not lost by a later reset.
            clsFunction.funcSetToUpdateScreen(string.Empty);

            var varSetLoadTotal = true;

            // Report totals are only loaded when the ShowReportSum parameter has a value.
            if (clsFunction.IsEmpty(await _clsDataParam.funcGetAsync("ShowReportSum")))
            {
                varSetLoadTotal = false;
            }

            funcSetTaskStatus(new clsTaskStatus("Carregando funcionalidades liberadas..."));

            var varclsDataFilter = await funcGetDataFilterAsync();

            // The page-size label, separator and control are shown only when the DbaQueryLimit
            // parameter converts to true.
            if (clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("DbaQueryLimit", true, true, false)))
            {
                lbPageSizeSep.Visible = lbPageSize.Visible = tsbPageSize.Visible = true;
            }
            else
            {
                lbPageSizeSep.Visible = lbPageSize.Visible = tsbPageSize.Visible = false;
            }

            // Branches are loaded before the feature panels and menus that follow.
            await funcLoadFiliaisAsync();

            await funcShowSearchInteligentAsync();
            await funcShowBackupDataAsync();
            await funcShowSalesDataAsync();
            await funcLoadIntegrationButtonsAsync();
            await funcCheckFiscalServerFunctionsAsync();
            funcAdjustMenuTools();

            var varIsDone = false;
            var varCounter = 0;

            // Rebuilding the filter tree is retried after a one-second pause on each failure. The
            // counter goes up before each try and is checked after it, so a user who is not an
            // admin gets up to six attempts (counter 1 to 6) before the loop gives up without an
            // error. Admins get the exception rethrown after the first pause.
            if (pReloadFilter)
            {
                while (!varIsDone)
                {
                    try
                    {
                        varCounter += 1;
                        trvFeatures = await varclsDataFilter.funcCreateAsync(trvFeatures);
                        varIsDone = true;
                    }
                    catch
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));

                        if (clsFunction.IsAdmin)
                        {
                            throw;
                        }
                    }

                    if (varCounter > 5)
                    {
                        break;
                    }
                }
            }

            if (pReloadData)
            {
                // Tab data is reloaded only after the filter tree, so it is built against the
                // current filter.
                await funcLoadTabViewDataAsync(false, varSetLoadTotal, false, false, null, true);
            }

            // Clears the status message and updates the window title once all loading is finished.
            funcSetTaskStatus(new clsTaskStatus(false));
            funcDefineMainScreenTitle();

            return varclsDataFilter;
        }

        /// <summary>
        /// Empties the search box, stores the empty SearchTerm parameter, recomputes the
        /// smart-search state and passes it to the selected tab's search. Returns false, leaving
        /// the box untouched, when there is no tab manager or no selected tab.
        /// </summary>
        private async Task<bool> funcClearSearchTermAsync()
        {
            if (this.varclsTabManager == null)
            {
                return false;
            }

            var varTabData = this.varclsTabManager.Selected();

            if (varTabData == null)
            {
                return false;
            }

            tsbSearchTerm.Text = string.Empty;
            await _clsDataParam.funcSetAsync("SearchTerm", tsbSearchTerm.Text);
            var varResultCheck = await funcShowSearchInteligentAsync();
            varTabData.funcSearchText(string.Empty, varResultCheck);
            return true;
        }

        /// <summary>
        /// Opens configuration on its main tab for users with CONFIG-MANAGER access. Afterwards it
        /// refreshes the toolbar without rebuilding the filter or reloading data, and restarts the
        /// timed task run, because settings may have changed.
        /// </summary>
        private async void tsbConfiguration_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("CONFIG-MANAGER"))
            {
                return;
            }

            using (frmConfig varfrmConfig = new frmConfig(manager.fiscal.io.frmConfig.enTabConfig.varTabConfig))
            {
                varfrmConfig.ShowDialog(this);
            }

            await funcSyncUpdateScreenAsync(false, false);
            await funcStartTimerTaskRunAsync();
        }

        /// <summary>
        /// Rebuilds the plugin dropdown. Each plugin gets a submenu named by its Guid, and each
        /// plugin button gets an item whose Name and Tag hold the button Guid.
        /// tsbPluginButton_Click uses that Name to find the button again. Exceptions are collected
        /// in the returned clsReturn instead of being thrown, and items added before a failure stay
        /// in the menu.
        /// </summary>
        private clsReturn funcLoadPluginButtons()
        {
            var varclsReturnFunc = new clsReturn();

            try
            {
                var varPlugins = new clsPluginService().funcGetPluginList();
                tsbPlugins.DropDownItems.Clear();

                foreach (var varPlugin in varPlugins)
                {
                    var varMainMenu = new ToolStripMenuItem();
                    varMainMenu.Name = varPlugin.Guid;
                    varMainMenu.Text = varPlugin.Name;
                    varMainMenu.Image = (Image)varPlugin.Icon;
                    tsbPlugins.DropDownItems.Add(varMainMenu);

                    foreach (var varButtom in varPlugin.ButtonList)
                    {
                        var varToolStripMenuItem = new ToolStripMenuItem();
                        varToolStripMenuItem.Name = varButtom.ibGuid;
                        varToolStripMenuItem.Tag = varButtom.ibGuid;
                        varToolStripMenuItem.Text = varButtom.ibName;
                        varToolStripMenuItem.Image = (Image)varButtom.ibIcon;
                        varToolStripMenuItem.Click += new EventHandler(tsbPluginButton_Click);
                        varMainMenu.DropDownItems.Add(varToolStripMenuItem);
                    }
                }

                // The dropdown was cleared above, so a count above zero means at least one plugin
                // was added, and only then does a separator go before the fixed entries.
                if (tsbPlugins.DropDownItems.Count > 0)
                {
                    tsbPlugins.DropDownItems.Add(new ToolStripSeparator());
                }

                // The manager and help entries are added whether or not any plugins exist.
                var varPluginManager = new ToolStripMenuItem();
                varPluginManager.Text = "Gerenciar Extensões";
                varPluginManager.Image = Resources.image_configuration;
                varPluginManager.Click += new EventHandler(tsbPluginManager_Click);
                tsbPlugins.DropDownItems.Add(varPluginManager);

                tsbPlugins.DropDownItems.Add(new ToolStripSeparator());

                var varPluginHelp = new ToolStripMenuItem();
                varPluginHelp.Text = "Ajuda";
                varPluginHelp.Image = Resources.image_help;
                varPluginHelp.Click += new EventHandler(tsbPluginHelp_Click);
                tsbPlugins.DropDownItems.Add(varPluginHelp);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Rebuilds the integration dropdown from the channel senders. Errors are returned in
        /// clsReturn and not thrown.
        /// </summary>
        private async Task<clsReturn> funcLoadIntegrationButtonsAsync()
        {
            var varclsReturnFunc = new clsReturn();

            try
            {
                tsbIntegrations.DropDownItems.Clear();

                var varSenders = await new clsDataChannel().funcGetSenderListAsync();

                // The "run all" entry appears only with two or more senders. It shares
                // tsbIntegrate_Click with the single-sender items and is told apart by its fixed
                // Name. Example: 3 senders give run-all, separator, 3 items, separator, manager; 1
                // sender gives 1 item, separator, manager.
                if (varSenders.Count > 1)
                {
                    var varToolStripMenuItem = new ToolStripMenuItem() { Name = "tsbiALL_INT", Text = "Executar todas as integrações" };
                    varToolStripMenuItem.Click += new EventHandler(tsbIntegrate_Click);
                    tsbIntegrations.DropDownItems.Add(varToolStripMenuItem);

                    tsbIntegrations.DropDownItems.Add(new ToolStripSeparator());
                }

                foreach (var varSender in varSenders)
                {
                    // Each item's Name is the sender ID, which is what the shared click handler
                    // receives through the sender item.
                    var varToolStripMenuItem = new ToolStripMenuItem() { Name = varSender.ID, Text = clsFunction.funcGetValue(varSender.Description, varSender.ID) };
                    varToolStripMenuItem.Click += new EventHandler(tsbIntegrate_Click);
                    tsbIntegrations.DropDownItems.Add(varToolStripMenuItem);
                }

                // The separator before the manager entry is added only when at least one sender
                // item exists. The manager entry itself is always added.
                if (varSenders.Count > 0)
                {
                    tsbIntegrations.DropDownItems.Add(new ToolStripSeparator());
                }

                var varToolStripMenuItemCH = new ToolStripMenuItem() { Name = "tsbChannelManager", Text = "Gerenciar Canais de Integração", Image = Resources.image_process_done };
                varToolStripMenuItemCH.Click += new EventHandler(tsbChannelCreate_Click);
                tsbIntegrations.DropDownItems.Add(varToolStripMenuItemCH);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }

        private void tsbChannelCreate_Click(object sender, EventArgs e)
        {
            this.funcOpenChannelManager("");
        }

        /// <summary>
        /// Shows or hides the external-system consult button and its separator together. The result
        /// is always true.
        /// </summary>
        private async Task<bool> funcLoadConsFiscalAsync()
        {
            if (await clsScreenGeral.funcMustShowRegFieldsAsync())
            {
                tsbConsExtSyst.Visible = tssSepCons02.Visible = true;
            }
            else
            {
                tsbConsExtSyst.Visible = tssSepCons02.Visible = false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the tag dropdown: one colored item per tag, a "no tag" item, the
        /// automatic-determination entry with its workflows, then the management and note entries.
        /// With pReloadTabs set, every open tab also reloads its tags. Errors are returned in
        /// clsReturn.
        /// </summary>
        private async Task<clsReturn> funcLoadTagsAsync(bool pReloadTabs)
        {
            var varclsReturnFunc = new clsReturn();

            clsDataTag varclsDataTag = new clsDataTag();
            clsDataWorkFlow varclsDataWork = new clsDataWorkFlow();
            string varFeatTagManager = clsFeatureService.consFeatTagManager;
            string varFeatAutoTagDet = clsFeatureService.consFeatAutTagDeter;

            try
            {
                // The database object is opened in a using block, so it is disposed when the menu
                // is finished or an exception leaves the block.
                using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
                {
                    var varDbaKind = varclsDatabase.funcGetDbaType();

                    tsbTags.DropDownItems.Clear();

                    var varTags = await varclsDataTag.funcGetListAsync(true);

                    foreach (var varTag in varTags)
                    {
                        var varToolStripMenuItem = new ToolStripMenuItem();
                        // The tag code travels in Tag, and tsbTagCode_Click reads it back as a
                        // string. The background color is parsed from the tag's HTML color text.
                        varToolStripMenuItem.Tag = varTag.Code;
                        varToolStripMenuItem.Text = varTag.Nome;
                        varToolStripMenuItem.BackColor = ColorTranslator.FromHtml(varTag.Color);
                        varToolStripMenuItem.Click += new EventHandler(tsbTagCode_Click);
                        tsbTags.DropDownItems.Add(varToolStripMenuItem);
                    }

                    tsbTags.DropDownItems.Add(new ToolStripSeparator());

                    var varToolStripMenuItemEmpty = new ToolStripMenuItem();
                    // An empty-string Tag is not null, so tsbTagCode_Click passes it on and
                    // applies an empty tag code to the documents.
                    varToolStripMenuItemEmpty.Tag = "";
                    varToolStripMenuItemEmpty.Text = "Sem Etiqueta";
                    varToolStripMenuItemEmpty.BackColor = System.Drawing.Color.White;
                    varToolStripMenuItemEmpty.Click += new EventHandler(tsbTagCode_Click);
                    tsbTags.DropDownItems.Add(varToolStripMenuItemEmpty);

                    var varFeatType01 = await varclsFeatService.funcGetFeatTypeAsync(varFeatAutoTagDet);

                    var varWorkFlows = await varclsDataWork.funcGetListAsync("PROC-SETTING-TAG");

                    var varToolStripMenuItemWork = new ToolStripMenuItem();
                    varToolStripMenuItemWork.Tag = "";
                    varToolStripMenuItemWork.Text = "Determinação automática";
                    varToolStripMenuItemWork.Image = Resources.image_workflow;

                    // A locked automatic-determination feature drops all workflows. The item then
                    // behaves as in the no-workflow case, and its click reaches tsbWorkFlow_Click,
                    // which shows the sales action.
                    if (clsFunction.Contains(varFeatType01, "LOCK"))
                    {
                        varWorkFlows.Clear();
                    }

                    // With no workflows the entry itself is clickable and opens the workflow
                    // manager. With workflows it acts only as a submenu parent and gets no click
                    // handler of its own.
                    if (varWorkFlows.Count <= 0)
                    {
                        varToolStripMenuItemWork.Click += new EventHandler(tsbWorkFlow_Click);
                    }

                    tsbTags.DropDownItems.Add(new ToolStripSeparator());
                    tsbTags.DropDownItems.Add(varToolStripMenuItemWork);

                    foreach (var varItem in varWorkFlows)
                    {
                        var varToolStripMenuItem = new ToolStripMenuItem();
                        // Workflow items put the workflow ID in Tag and use the same
                        // tsbTagCode_Click handler as tags, so the ID reaches funcSetTagAsync the
                        // same way a tag code does.
                        varToolStripMenuItem.Tag = varItem.ID;
                        varToolStripMenuItem.Text = varItem.Description;
                        varToolStripMenuItem.Click += new EventHandler(tsbTagCode_Click);
                        varToolStripMenuItemWork.DropDownItems.Add(varToolStripMenuItem);
                    }

                    // The manager entry inside the submenu exists only when there are workflows,
                    // because otherwise the parent item opens the manager directly.
                    if (varWorkFlows.Count > 0)
                    {
                        varToolStripMenuItemWork.DropDownItems.Add(new ToolStripSeparator());

                        var varToolStripMenuItem = new ToolStripMenuItem();
                        varToolStripMenuItem.Tag = "";
                        varToolStripMenuItem.Text = "Gerenciar Fluxos de Decisão";
                        varToolStripMenuItem.Image = Resources.image_workflow;
                        varToolStripMenuItem.Click += new EventHandler(tsbWorkFlow_Click);
                        varToolStripMenuItemWork.DropDownItems.Add(varToolStripMenuItem);
                    }

                    tsbTags.DropDownItems.Add(new ToolStripSeparator());

                    var varFeatType02 = await varclsFeatService.funcGetFeatTypeAsync(varFeatTagManager);

                    var varToolStripMenuItemMng = new ToolStripMenuItem();
                    varToolStripMenuItemMng.Image = Resources.image_tag_manager;
                    varToolStripMenuItemMng.Text = "Gerenciar Etiquetas";
                    varToolStripMenuItemMng.Click += new EventHandler(tsbTagManager_Click);
                    tsbTags.DropDownItems.Add(varToolStripMenuItemMng);
                    tsbTags.DropDownItems.Add(new ToolStripSeparator());

                    var varToolStripMenuItemNote = new ToolStripMenuItem();
                    varToolStripMenuItemNote.Image = Resources.image_notes;
                    varToolStripMenuItemNote.Text = "Atribuir comentário";
                    varToolStripMenuItemNote.Click += new EventHandler(tsbDocNote_Click);
                    tsbTags.DropDownItems.Add(varToolStripMenuItemNote);

                    tsbTags.DropDownItems.Add(new ToolStripSeparator());

                    var varToolStripMenuItemRmNote = new ToolStripMenuItem();
                    varToolStripMenuItemRmNote.Image = Resources.image_delete_object;
                    varToolStripMenuItemRmNote.Text = "Remover comentário";
                    varToolStripMenuItemRmNote.Click += new EventHandler(tsbRemoveDocNote_Click);
                    tsbTags.DropDownItems.Add(varToolStripMenuItemRmNote);

                    // Open tabs are refreshed one after another, awaiting each. This runs only
                    // when a tab manager exists.
                    if (pReloadTabs && this.varclsTabManager != null)
                    {
                        var varTabsData = await this.varclsTabManager.ListAsync();

                        foreach (var varTabData in varTabsData)
                        {
                            await varTabData.funcLoadTagsAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Opens the workflow manager for tag determination. When the feature is locked it shows
        /// the sales action instead.
        /// </summary>
        private async void tsbWorkFlow_Click(object sender, EventArgs e)
        {
            var varFeatExtId = clsFeatureService.consFeatAutTagDeter;

            // ------------------------------------------
            // Adiciona Cliques
            // ------------------------------------------
            _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");

            // ------------------------------------------
            // Verifica se a funcionalidade está bloqueada
            // ------------------------------------------
            var varFeatType01 = await varclsFeatService.funcGetFeatTypeAsync(varFeatExtId);

            // A locked feature shows the sales action and stops before any access check.
            if (clsFunction.Contains(varFeatType01, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatExtId);
                return;
            }

            if (!await clsScreenGeral.funcHasAccessAsync("WORKFLOW-MANAGER"))
            {
                return;
            }

            // Uses the same PROC-SETTING-TAG process key that funcLoadTagsAsync reads workflows
            // with, so the menu reload afterwards shows the edited workflows.
            frmWorkFlowManager varfrmWorkFlowManager = new frmWorkFlowManager("PROC-SETTING-TAG");
            varfrmWorkFlowManager.ShowDialog(this);
            varfrmWorkFlowManager.Dispose();

            await funcLoadTagsAsync(true);
        }

        /// <summary>
        /// Applies the clicked tag code or workflow ID to the selected tab's documents.
        /// </summary>
        private async void tsbTagCode_Click(object sender, EventArgs e)
        {
            var varToolStripMenuItem = (ToolStripDropDownItem)sender;

            if (varToolStripMenuItem == null)
            {
                return;
            }

            var varTagCode = (string)varToolStripMenuItem.Tag;

            // Only a null Tag is rejected. The empty string of the "no tag" and determination
            // entries passes through.
            if (varTagCode == null)
            {
                return;
            }

            if (this.varclsTabManager == null)
            {
                return;
            }

            var varTabData = this.varclsTabManager.Selected();

            if (varTabData == null)
            {
                return;
            }

            // Every branch in the list must grant TAG-ASSIGN. The first denial cancels the whole
            // assignment, and an empty branch list does no checks and proceeds.
            var varFilialList = await funcGetFilialListAsync(true);

            foreach (var varFilial in varFilialList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("TAG-ASSIGN", "ASSIGN", varFilial.CNPJ))
                {
                    return;
                }
            }

            await varTabData.funcSetTagAsync(varTagCode, false, true);
        }

        /// <summary>
        /// Runs the plugin button whose Guid is stored in the clicked item's Name on the selected
        /// tab's documents.
        /// </summary>
        private async void tsbPluginButton_Click(object sender, EventArgs e)
        {
            var varToolStripMenuItem = (ToolStripMenuItem)sender;

            if (varToolStripMenuItem == null)
            {
                return;
            }

            var varButtonGuid = varToolStripMenuItem.Name;

            if (clsFunction.IsEmpty(varButtonGuid))
            {
                return;
            }

            if (this.varclsTabManager == null)
            {
                return;
            }

            var varTabData = this.varclsTabManager.Selected();

            if (varTabData == null)
            {
                return;
            }

            var varclsDataDoc = new clsDataDoc();
            var varclsDataDocLink = new clsDataDocLink();

            funcSetTaskStatus(new clsTaskStatus("Obtendo lista de documentos ..."));
            // The selected tab's document view is turned into the plugin's document list before
            // related documents are collected.
            var varListTabView = await varTabData.funcGetDocListAsync(true, true, true);

            funcSetTaskStatus(new clsTaskStatus("Preparando lista de documentos ..."));
            var varDocList = await varclsDataDoc.funcGetListToPluginAsync(varListTabView);

            var varRefList = new List<DocLink>();

            funcSetTaskStatus(new clsTaskStatus("Preparando documentos relacionados..."));
            // Collects links two levels deep: the links of each document, then the links of each
            // referenced key. Nothing is de-duplicated, so a document reachable by several paths
            // appears several times in varRefList.
            foreach (var varDoc in varDocList)
            {
                var varListDocLinks = await varclsDataDocLink.funcGetListByDocKeyAsync(varDoc.Chave);
                varRefList.AddRange(varListDocLinks);

                foreach (var varDocLink in varListDocLinks)
                {
                    var varListDocGrp02 = await varclsDataDocLink.funcGetListByDocKeyAsync(varDocLink.RefKey);
                    varRefList.AddRange(varListDocGrp02);
                }
            }

            // Plugins are listed again here, and buttons are matched by Guid, so a button removed
            // since the menu was built matches nothing and nothing runs.
            var varListPlugin = new clsPluginService().funcGetPluginList();

            funcSetTaskStatus(new clsTaskStatus("Processando lista de documentos ..."));
            foreach (var varPlugin in varListPlugin)
            {
                foreach (var varButtom in varPlugin.ButtonList)
                {
                    if (clsFunction.IsEqual(varButtonGuid, varButtom.ibGuid))
                    {
                        // The matching button is called twice: once with the document list, once
                        // with the documents and their related links.
                        varButtom.funcExecute((object)varDocList);
                        varButtom.funcExecute((object)varDocList, (object)varRefList);
                    }
                }
            }

            // Refreshes the tab after the plugins ran and clears the status text.
            await varTabData.funcRefreshItensAsync(false, false);
            funcSetTaskStatus(new clsTaskStatus());
        }

        /// <summary>
        /// Opens the tag manager unless the feature is locked or TAG-MANAGER access is missing.
        /// </summary>
        private async void tsbTagManager_Click(object sender, EventArgs e)
        {
            var varFeatExtId = clsFeatureService.consFeatTagManager;

            // ------------------------------------------
            // Adiciona Cliques
            // ------------------------------------------
            _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");

            // ------------------------------------------
            // Verifica se a funcionalidade está bloqueada
            // ------------------------------------------
            var varFeatType01 = await varclsFeatService.funcGetFeatTypeAsync(varFeatExtId);

            if (clsFunction.Contains(varFeatType01, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatExtId);
                return;
            }

            if (!await clsScreenGeral.funcHasAccessAsync("TAG-MANAGER"))
            {
                return;
            }

            frmTags varfrmTags = new frmTags();
            varfrmTags.ShowDialog(this);
            varfrmTags.Dispose();

            // After tags change, the feature filter tree is rebuilt and then the tag menu and
            // every tab's tags are reloaded.
            var varFilterData = await funcGetDataFilterAsync();
            trvFeatures = await varFilterData.funcCreateAsync(trvFeatures);
            await funcLoadTagsAsync(true);
        }

        /// <summary>
        /// Assigns a note to the selected tab's documents. It requires the initial startup check to
        /// pass and DOCNOTE-ASSIGN on every branch, and any single denial cancels the action.
        /// </summary>
        private async void tsbDocNote_Click(object sender, EventArgs e)
        {
            if (!await funcCheckInitialStartupAsync(true, true))
            {
                return;
            }

            if (this.varclsTabManager == null)
            {
                return;
            }

            var varTabData = this.varclsTabManager.Selected();

            if (varTabData == null)
            {
                return;
            }

            var varFilialList = await funcGetFilialListAsync(true);

            foreach (var varFilial in varFilialList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilial.CNPJ))
                {
                    return;
                }
            }

            await varTabData.funcSetDocNoteAsync(true, true);
        }

        /// <summary>
        /// Removes notes using the same checks as adding them, including the same DOCNOTE-ASSIGN
        /// right.
        /// </summary>
        private async void tsbRemoveDocNote_Click(object sender, EventArgs e)
        {
            if (!await funcCheckInitialStartupAsync(true, true))
            {
                return;
            }

            if (this.varclsTabManager == null)
            {
                return;
            }

            var varTabData = this.varclsTabManager.Selected();

            if (varTabData == null)
            {
                return;
            }

            var varFilialList = await funcGetFilialListAsync(true);

            foreach (var varFilial in varFilialList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilial.CNPJ))
                {
                    return;
                }
            }

            await varTabData.funcRemoveDocNoteAsync(true, true);
        }

        /// <summary>
        /// Opens configuration on its plugins tab. Afterwards it rebuilds the plugin menu before
        /// refreshing the rest of the toolbar.
        /// </summary>
        private async void tsbPluginManager_Click(object sender, EventArgs e)
        {
            var varFeatExtId = clsFeatureService.consFeatExtension;

            // ------------------------------------------
            // Adiciona Cliques
            // ------------------------------------------
            _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");

            if (!await clsScreenGeral.funcHasAccessAsync("CONFIG-MANAGER"))
            {
                return;
            }

            frmConfig varfrmConfig = new frmConfig(manager.fiscal.io.frmConfig.enTabConfig.varTabPlugins);
            varfrmConfig.ShowDialog(this);
            varfrmConfig.Dispose();

            this.funcLoadPluginButtons();
            await funcSyncUpdateScreenAsync(false, false);
        }

        /// <summary>
        /// Opens the license terms page through the help service with this form as owner.
        /// </summary>
        private void tslLicenseAgreement_Click(object sender, EventArgs e)
        {
            clsHelpService.funcOpenUrl("https://terms.example/contract/terms_and_conditions", "license_terms", this, "license_agreement");
        }

        /// <summary>
        /// Requires TASK-MANAGER view access. After the dialog closes it refreshes the consult
        /// button and triggers the background runs at once.
        /// </summary>
        private async void lkbTaskManager_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("TASK-MANAGER", "VIEW"))
            {
                return;
            }

            frmTaskManager varfrmTaskManager = new frmTaskManager(false);
            varfrmTaskManager.ShowDialog(this);
            varfrmTaskManager.Dispose();

            await funcLoadConsFiscalAsync();
            funcCallBackgroundWorkers(true, true);
        }

        /// <summary>
        /// Calls the elapsed handlers directly with null arguments, so a run starts now and not at
        /// the next tick. Only timers that are currently enabled are triggered.
        /// </summary>
        private void funcCallBackgroundWorkers(bool pTasks, bool pScan)
        {
            if (timerTaskRunUser.Enabled)
            {
                timerTaskRunUser_Elapsed(null, null);
            }

            if (timerTaskRunSyst.Enabled)
            {
                timerTaskRunSyst_Elapsed(null, null);
            }
        }

        /// <summary>
        /// Opens the channel manager without a preset user action.
        /// </summary>
        private void lkbIntegration03_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.funcOpenChannelManager(string.Empty);
        }

        /// <summary>
        /// Opens the channel manager for users with CHANNEL-MANAGER access. It then refreshes the
        /// consult button and integration menu and triggers the background runs.
        /// </summary>
        private async void funcOpenChannelManager(string pUserAction)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("CHANNEL-MANAGER"))
            {
                return;
            }

            frmChannelManager varfrmChannelManager = new frmChannelManager(pUserAction);
            varfrmChannelManager.ShowDialog(this);
            varfrmChannelManager.Dispose();

            funcLoadConsFiscalAsync();
            funcLoadIntegrationButtonsAsync();
            funcCallBackgroundWorkers(true, true);
        }

        /// <summary>
        /// Opens the external-system manager. A locked feature shows the sales action and a missing
        /// EXTSYS-MANAGER right stops it.
        /// </summary>
        private async void funcOpenExtSystManagerAsync()
        {
            var varFeatExtId = clsFeatureService.consFeatFiscalConnect;

            // ------------------------------------------
            // Adiciona Cliques
            // ------------------------------------------
            _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");

            // ------------------------------------------
            // Verifica se a funcionalidade está bloqueada
            // ------------------------------------------
            var varFeatType01 = await varclsFeatService.funcGetFeatTypeAsync(varFeatExtId);

            if (clsFunction.Contains(varFeatType01, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatExtId);
                return;
            }

            if (!await clsScreenGeral.funcHasAccessAsync("EXTSYS-MANAGER"))
            {
                return;
            }

            frmExtSystManager varfrmExtSystManager = new frmExtSystManager();
            varfrmExtSystManager.ShowDialog(this);
            varfrmExtSystManager.Dispose();

            // The consult button visibility depends on external-system settings, so it is
            // refreshed before the background runs are triggered.
            await funcLoadConsFiscalAsync();
            funcCallBackgroundWorkers(true, false);
        }
    }
}
