/*
 * Handles the monitor form's user actions: feature-gated dialogs (backup, database, fiscal server,
 * gate), opening report and tool tabs, selecting filiais in the tree, filtering the current tab by
 * a search term, and keeping the layout right on resize. Most dialog handlers follow one sequence.
 * They count the click in _clsDataParam, ask varclsFeatService for the feature type and show a
 * sales action if it is locked, then check screen access. Next they show a modal form and dispose
 * it, and finally refresh screens, start the task timer and call the background workers. Every tab
 * request goes through varclsTabManager, which creates a tab on first use so its page can be added
 * to tabContent and selected by name. Filial choices are written to _clsDataParam under ActFilial
 * keys before tab data is reloaded. The flags varLoadingConfig, varLoadingTabs, varLoadingData,
 * varObjectsLoaded and the filial manager's IsLoading state make handlers return early while code
 * is still filling the controls.
 */
namespace Monitor
{
    using FlatTabControl;
    using Monitor.CustomControls;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml.Linq;

    using data.fiscal.io;

    using manager.fiscal.io;

    using srv.fiscal.io;

    using util.fiscal.io;


    public partial class frmMonitor : System.Windows.Forms.Form
    {
        #region "Métodos Internos ***"

        /// <summary>
        /// Mostra a Tela de Backup Manager.
        /// </summary>
        private async void funcLoadBackupScreenAsync()
        {
            //Incluindo verificação se o recurso foi liberado
            var varFeatureIdCode = clsFeatureService.consFeatBackupOfData;

            // The click is counted before the lock check, so clicks on a locked feature are still
            // recorded.
            await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");

            // Any feature type that contains "LOCK" shows the sales action and stops here, before
            // the access check runs.
            var varIdFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode);
            if (clsFunction.Contains(varIdFeatType, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
                return;
            }

            //----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("BACKUP-MANAGER", true))
                return;

            //----
            frmBackup varfrmBackup = new frmBackup();
            // ShowDialog blocks until the backup form closes, and a form shown modally is not
            // disposed on close, so it is disposed explicitly right after.
            varfrmBackup.ShowDialog(this);
            varfrmBackup.Dispose();

            // After the dialog the task timer is started, then the backup data is shown, and only
            // then are the background workers called.
            await funcStartTimerTaskRunAsync();
            await funcShowBackupDataAsync();

            funcCallBackgroundWorkers(true, false);
        }
        #endregion

        #region "Eventos Objeto .. tsbViewEdiAll"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbViewEdiAll' ocorre.
        /// </summary>
        private void tsbViewEdiAll_Click(object sender, System.EventArgs e)
        {
            // The handler is synchronous, so the viewer call starts with the third flag set and
            // the handler returns without waiting for it.
            funcShowDocViewerAsync(false, false, true);
        }

        #endregion

        private async void cbTimerScan_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the configuration is being loaded into the combo, selection changes come from
            // code and must not be saved as a new scan interval.
            if (varLoadingConfig)
                return;

            //-----
            string varTimeScan = string.Empty;
            try
            {
                // Any failure reading or casting SelectedValue is swallowed and leaves varTimeScan
                // empty, and the emptiness check below then turns it into an early return.
                varTimeScan = (string)cbTimerScan.SelectedValue;
            }
            catch { }

            if (clsFunction.IsEmpty(varTimeScan))
                return;

            //-----
            await funcSetTimeScanMenuAsync("cbTimerScan", varTimeScan);
        }

        private async void btBuscarDocsAll_Click(object sender, EventArgs e)
        {
            // The onboard button's action comes from its Tag; a null Tag becomes "".
            string varBtAction = clsFunction.funcGetValue((string)btOnboardAction.Tag, "");

            // The startup check runs first. When the button is in STARTUP_SCREEN mode, nothing
            // else happens after it.
            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            if (clsFunction.IsEqual(varBtAction, "STARTUP_SCREEN"))
                return;

            // Changing SelectedValue raises cbTimerScan_SelectedIndexChanged when the index
            // actually changes, and that handler saves the hourly interval through
            // funcSetTimeScanMenuAsync.
            cbTimerScan.SelectedValue = "EACH_1HOUR";
            // Only after the interval is set does the user-initiated scan start, and then the
            // onboard screen is recalculated.
            funcScanDocsByUserAction(null, true, false, true);

            funcDefineOnBoardScreen(null);
        }

        private async void btSrvDisagree_Click(object sender, EventArgs e)
        {
            // The disagreement event applies only to the CTe and CTeOs families, with the message
            // code supplied by clsDFeCodes.
            List<string> lstCodes = new List<string>() { "CTe", "CTeOs" };
            string varCodeMessage = new clsDFeCodes().GetCTeDisagree();
            await funcEventConfirmAsync(lstCodes, varCodeMessage);

            // After confirmation the onboard panel is recalculated and the tab view data is
            // reloaded so that the new event shows.
            funcDefineOnBoardScreen(null);
            await funcLoadTabViewDataAsync(false, false, true);
        }

        private void funcEventPanelManager(object sender, EventPanelManagerEventArgs e)
        {
            // Panel events are passed to the same dispatcher as tab events, together with the item
            // the panel supplies.
            funcOpenEventManager(e.UserAction, e.ObjectItem);
        }

        private void funcEventStartupSrv(object sender, EventStartupSrvEventArgs e)
        {
            // DoEvents pumps pending messages before and after the status update, so the status
            // strip repaints while startup work is running on this thread.
            Application.DoEvents();

            // Events that ask not to show status are dropped after the message pump.
            if (!e.ShowStatus)
                return;

            //-----
            if (e.ReturnFunc != null)
            {
                // Precedence: a returned task status wins, then a plain message wrapped in a new
                // clsTaskStatus, and otherwise a status built from false.
                funcSetTaskStatus(e.ReturnFunc);
            }
            else if (!clsFunction.IsEmpty(e.RetMessage))
            {
                funcSetTaskStatus(new clsTaskStatus(e.RetMessage));
            }
            else funcSetTaskStatus(new clsTaskStatus(false));

            Application.DoEvents();
        }

        private void funcEventTabManager(object sender, EventTabManagerEventArgs e)
        {
            // Precedence: a user action opens a screen, else a progress text becomes the status,
            // else totals are shown, else a status built from false is set.
            if (!clsFunction.IsEmpty(e.UserAction))
            {
                funcOpenEventManager(e.UserAction);
            }
            else if (!clsFunction.IsEmpty(e.TaskProgress))
            {
                funcSetTaskStatus(new clsTaskStatus(e.TaskProgress));
            }
            else if ((e.TotalValue != null) || (e.TotalQuant != null))
            {
                // Either total may be null. string.Format prints null as empty, so a null quantity
                // gives "Documentos : ".
                stsTotalQuant.Text = string.Format("Documentos : {0}", e.TotalQuant);
                // The currency format follows the current culture. For example, a TotalValue of
                // 1500.5 under pt-BR shows "Valor Total : R$ 1.500,50".
                stsTotalValue.Text = "Valor Total : " + string.Format("{0:C}", e.TotalValue);
            }
            else funcSetTaskStatus(new clsTaskStatus(false));

        }

        /// <summary>
        /// Order matters because most branches use Contains. String.Contains is case-sensitive, so
        /// "TabInvoice" matches the "Tab" branch and opens directly, while "OPEN_TABINVOICE" skips
        /// it and reaches its own branch. CONFIG_DATABASE, CONFIG_BACKUP and CONFIG_SERVER must
        /// match exactly. An action that matches no branch does nothing.
        /// </summary>
        private async void funcOpenEventManager(string pUserAction, object pObjectItem = null)
        {
            if (clsFunction.IsEmpty(pUserAction))
                return;

            //----
            if (pUserAction.Equals("CONFIG_DATABASE"))
            {
                // These async void helpers are not awaited. Each runs until its first pending
                // await and then returns control here.
                funcOpenDbaWizardAsync();
            }
            else if (pUserAction.Equals("CONFIG_BACKUP"))
            {
                funcLoadBackupScreenAsync();
            }
            else if (pUserAction.Contains("CONFIG_CHANNEL"))
            {
                // The whole action string is passed on, so suffixes after CONFIG_CHANNEL reach the
                // channel manager.
                funcOpenChannelManager(pUserAction);
            }
            else if (pUserAction.Equals("CONFIG_SERVER"))
            {
                fncOpenFiscalServerAsync();
            }
            else if (pUserAction.Contains("Tab"))
            {
                // Here the action itself is the tab name.
                await funcOpenTabReportAsync(pUserAction);
            }
            else if (pUserAction.Contains("OPEN_BATCHSTATUS"))
            {
                fncOpenBatchViewStatus();
            }
            else if (pUserAction.Contains("CONFIG_EXTSYST"))
            {
                funcOpenExtSystManagerAsync();
            }
            else if (pUserAction.Contains("OPEN_TABDOCJUMP"))
            {
                await funcOpenTabReportAsync("TabDocJump");
            }
            else if (pUserAction.Contains("OPEN_CERTMANAGER"))
            {
                await funcOpenTabReportAsync("TabCertManager");
            }
            else if (pUserAction.Contains("OPEN_TABINVOICE"))
            {
                await funcOpenTabReportAsync("TabInvoice");
            }
            else if (pUserAction.Contains("OPEN_TABINVLOCKER"))
            {
                await funcOpenTabReportAsync("TabInvLocker");
            }
            else if (pUserAction.Contains("OPEN_STORAGE"))
            {
                await funcOpenTabReportAsync("TabStorage");
            }
        }

        private async void fncOpenBatchViewStatus()
        {
            // The batch status view is the TabBatch tab opened as a report tab.
            await funcOpenTabReportAsync("TabBatch");
        }

        private async Task<bool> funcOpenTabReportAsync(string pTabName)
        {
            // An empty name is the only case that returns false.
            if (clsFunction.IsEmpty(pTabName))
                return false;

            //-----
            var varclsTabData = varclsTabManager.Get(pTabName);
            if (varclsTabData == null)
            {
                // On first use the tab manager creates the tab. It is then fetched again and its
                // page is added to tabContent, because SelectTab by name needs the page to be
                // present there.
                await varclsTabManager.AddAsync(pTabName);

                //já adicionou a a guia em tabDocInfo.. varclsTabManager, pega a referência
                varclsTabData = varclsTabManager.Get(pTabName);

                tabContent.TabPages.Add(varclsTabData.funcGetTabPage());
            }
            else
            {
                // An already open tab is not added again; only its load status is reset.
                varclsTabData.funcResetLoadStatus();
            }

            // SelectTab(string) finds the page by its Name, so the page returned by funcGetTabPage
            // must carry the same name as pTabName.
            tabContent.SelectTab(pTabName);
            return true;
        }

        private async void funcOpenDbaWizardAsync()
        {
            //Incluindo verificação se o recurso foi liberado
            var varFeatureIdCode = clsFeatureService.consFeatMultiUserDatabase;

            // This uses the same counting and lock gate as the other feature screens, with the
            // multi-user database feature code.
            await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");

            var varIdFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode);
            if (clsFunction.Contains(varIdFeatType, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
                return;
            }

            //----
            funcStopTimerTaskRun();
            // The timer is stopped before this block, and every exit path below starts it again.
            // The using block disposes the database class even on the early return.
            using (intDatabase varclsDatabase = await new clsDbaFactory().funcGetClassAsync())
            {
                //pega o autal tipo de configuração (Banco Local vs Multi-Usuários)
                varclsDatabase.funcGetDbaType();

                Form varDialog = new Form();

                // With a local database, or for an admin, the database form opens directly on SQL
                // Server. Everyone else needs CONFIG-MANAGER access and gets the configuration
                // form on its Database tab.
                if (varclsDatabase.funcIsLocalDba() || clsFunction.IsAdmin)
                {
                    varDialog = new frmDatabase(manager.fiscal.io.frmDatabase.enDataType.SqlServer);
                }
                else
                {
                    if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("CONFIG-MANAGER", true))
                    {
                        // The timer was stopped above, so it is started again before leaving when
                        // access is denied.
                        await funcStartTimerTaskRunAsync();
                        return;
                    }

                    varDialog = new frmConfig(frmConfig.enTabConfig.Database);
                }

                // Whichever dialog was chosen is shown modally and then disposed.
                varDialog.ShowDialog(this);
                varDialog.Dispose();
                varDialog = null;

                // The database may have changed, so the screen is resynced and the filiais are
                // reloaded before the timer starts again.
                await funcSyncUpdateScreenAsync(true, true);
                await funcLoadFiliaisAsync(true);
                await funcStartTimerTaskRunAsync();
            }
        }

        private async void fncOpenFiscalServerAsync()
        {
            //Incluindo verificação se o recurso foi liberado
            var varFeatureIdCode = clsFeatureService.consFeatFiscalServer;

            // Same gate as above, with the fiscal server feature code and SERVER-MANAGER access.
            await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");

            var varIdFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode);
            if (clsFunction.Contains(varIdFeatType, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
                return;
            }

            //----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("SERVER-MANAGER", true))
                return;

            //----
            frmServerManager varfrmServerManager = new frmServerManager();
            varfrmServerManager.ShowDialog(this);
            varfrmServerManager.Dispose();

            // After the server manager closes, the screen is resynced, the timer is started and
            // the background workers are called, in that order.
            await funcSyncUpdateScreenAsync(true, true);
            await funcStartTimerTaskRunAsync();

            funcCallBackgroundWorkers(true, false);
        }

        private async void tsbMonTools_Click(object sender, EventArgs e)
        {
            // Goes through funcOpenTabPageAsync, so a warning appears if the tools tab is already
            // selected.
            await funcOpenTabPageAsync("TabTools");
        }

        private async void btnPortaria_Click(object sender, EventArgs e)
        {
            // The startup check comes before the feature gate, so no click is counted while
            // startup is incomplete.
            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            //-----
            var varFeatureIdCode = clsFeatureService.consFeatPortaria;

            await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");

            var varIdFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode);
            if (clsFunction.Contains(varIdFeatType, "LOCK"))
            {
                await new clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
                return;
            }

            //-----
            await funcOpenTabPageAsync("TabPortaria");
        }

        /// <summary>
        /// Returns false only when the tab manager cannot create the tab. Exceptions are rethrown
        /// for admins; for everyone else they are swallowed and true is returned.
        /// </summary>
        private async Task<bool> funcOpenTabPageAsync(string pTabName, bool pShowWarn = true)
        {
            //-----
            try
            {

                var varclsTabData = varclsTabManager.Get(pTabName);
                if (varclsTabData == null)
                {
                    // The tab is created, looked up again, and its page is added to tabContent
                    // before it is selected by name.
                    await varclsTabManager.AddAsync(pTabName);

                    //já adicionou a a guia em tabDocInfo.. varclsTabManager, pega a referência
                    varclsTabData = varclsTabManager.Get(pTabName);
                    if (varclsTabData == null)
                        return false;

                    tabContent.TabPages.Add(varclsTabData.funcGetTabPage());
                }
                else
                {
                    // The warning appears only when the requested tab is already the selected one
                    // and pShowWarn is set. An open tab that is not selected is just brought
                    // forward without a message.
                    var varSelectedTab = varclsTabManager.Selected();
                    if ((varSelectedTab != null && varSelectedTab.Equals(varclsTabData)) & pShowWarn)
                        MessageBox.Show(this, "A guia já está aberta.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                tabContent.SelectTab(pTabName);
                return true;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace for admins.
                if (clsFunction.IsAdmin) throw;
            }

            return true;
        }

        public async Task funcRequestOpenTab(string pTabName, bool pShowWarn = true)
        {
            // Public entry point for other code to open a tab. The success flag is discarded.
            await funcOpenTabPageAsync(pTabName, pShowWarn);
        }

        #region "Eventos Objeto .. btnSignature"

        private void btnSignature_Click(object sender, EventArgs e)
        {
            // Opens the product price page. The handler does not wait for it.
            clsHelpService.funcCallProductPricePageAsync(this);
        }

        #endregion

        private void lbSalesText03_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The sales link opens the trial extension.
            clsHelpService.funcCallExtendTrial();
        }

        #region "Eventos Objeto .. tsbSearchTerm"

        /// <summary>
        /// Chamado quando o evento 'TextChanged' do objeto 'tsbSearchTerm' ocorre.
        /// </summary>
        private async void tsbSearchTerm_TextChanged(object sender, System.EventArgs e)
        {
            // Text changes while tabs or data are loading, or before the tab manager exists, come
            // from code and are ignored.
            if (varLoadingTabs)
                return;

            if (varLoadingData)
                return;

            if (varclsTabManager == null)
                return;

            //-----
            bool varSearchInteligent = await funcShowSearchInteligentAsync();
            string varSearchTerm = funcGetSearchTerm(tsbSearchTerm.Text);

            //-----
            string varSearchConfig = await _clsDataParam.funcGetAsync("SearchTermCounter");
            if (clsFunction.IsEmpty(varSearchConfig))
                varSearchConfig = "1000";

            int varMinCount = clsFunction.funcConvStrToInt(varSearchConfig);
            // A limit of zero or less switches live search off.
            if (varMinCount <= 0)
                return;


            //pega a guia que está selecionada pra busca

            //-----
            var varSelectedDocTab = varclsTabManager.Selected();
            if (varSelectedDocTab == null)
                return;

            // Large tabs are not filtered on each keystroke. With the default limit, a tab with
            // 1500 documents is left untouched, while one with 800 is searched.
            if (varSelectedDocTab.funcGetTotalDocs() > varMinCount)
                return;

            //-----
            Application.UseWaitCursor = true;

            //realizar a busca !!
            varSelectedDocTab.funcSearchText(varSearchTerm, varSearchInteligent);

            //-----
            //mostra/esconde o painel totalizador de acordo com a busca
            stsTotalQuant.Text = "Documentos : " + varSelectedDocTab.funcGetTotalDocs().ToString();
            // The counts and value are read again after the search, so the status strip reflects
            // the tab's state after filtering.
            decimal varTotalValue = varSelectedDocTab.funcGetTotalValue();
            stsTotalValue.Text = "Valor Total : " + string.Format("{0:C}", varTotalValue);
            // The tab decides whether the summary panel stays visible after the search.
            stsSumary.Visible = varSelectedDocTab.ShowSumary();

            //-----
            Application.UseWaitCursor = false;
        }

        #endregion

        private async void frmMonitor_Resize(object sender, EventArgs e)
        {
            // evitar o Object reference not set to an instance of an object. ao fechar
            // o form com a aba 'Monitor'
            if (!varObjectsLoaded)
                return;

            // evitar Height or width cannot be less than zero. Parameter name: value
            // se o aplicativo estiver minimizado
            if (WindowState.Equals(FormWindowState.Minimized))
                return;

            try
            {
                // Both splitters are pushed to the form height. Any error from these layout
                // settings is swallowed for non-admins and rethrown for admins.
                splitMonDataLeft.SplitterDistance = this.Height;
                splitMonFeatures.SplitterDistance = this.Height;

                // The user data panel takes one of two fixed heights, depending on whether the
                // storage picture is shown.
                if (picStorage.Visible)
                { pnUserData.Height = consPanelUserComStorage; }
                else
                { pnUserData.Height = consPanelUserSemStorage; }

                // Panel2MinSize follows that height, so the splitter cannot squeeze the user data
                // panel below it.
                splitMonFeatures.Panel2MinSize = pnUserData.Height;
            }
            catch (Exception)
            {
                if (clsFunction.IsAdmin) throw;
            }

            //-----
            //ajustar o WorkerThread
            if (WindowState == FormWindowState.Minimized)
            {
                varFormIsIdle = clsFunction.funcSetProcessPriority(ProcessPriorityClass.Idle);
            }
            else if (varFormIsIdle)
            {
                // ClientThreadPrior supplies the priority to restore, with High passed as the
                // other option. varFormIsIdle stays true if setting the priority fails, so the
                // next resize tries again.
                var varThreadPriority = await _clsDataParam.funcGetAsync("ClientThreadPrior");
                varFormIsIdle = !clsFunction.funcSetProcessPriority(varThreadPriority, ProcessPriorityClass.High);
            }

        }

        #region "Eventos Objeto .. lkbSupportChat"

        /// <summary>
        /// The link, the picture and the panel all open the same support chat page.
        /// </summary>
        private void lkbSupportChat_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            clsHelpService.funcCallChatWebPageAsync();
        }
        #endregion

        #region "Eventos Objeto .. picSupportChat"

        private void picSupportChat_Click(object sender, EventArgs e)
        {
            clsHelpService.funcCallChatWebPageAsync();
        }

        #endregion

        #region "Eventos Objeto .. pnSupportChat"

        private void pnSupportChat_Click(object sender, EventArgs e)
        {
            clsHelpService.funcCallChatWebPageAsync();
        }
        #endregion

        #region "Eventos Objeto .. tsbConsStatusDFeSimple"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbConsStatusDFeSimple' ocorre.
        /// </summary>
        private async void tsbConsStatusDFeSimple_Click(object sender, EventArgs e)
        {
            // The simple status query covers all six document families with one fixed message
            // code.
            List<string> lstCodes = new List<string>() { "NFe", "CTe", "CTeOs", "MDFe", "NFCe", "NFSe" };
            await funcEventConfirmAsync(lstCodes, "949494");
        }
        #endregion

        #region "Eventos Objeto .. tsbConsStatusDFeFull"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbConsStatusDFeFull' ocorre.
        /// </summary>
        private async void tsbConsStatusDFeFull_Click(object sender, EventArgs e)
        {
            List<string> lstCodes = new List<string>() { "NFe", "CTe", "CTeOs" };
            // The full query covers only NFe, CTe and CTeOs, with a different fixed message code.
            await funcEventConfirmAsync(lstCodes, "747474");
        }
        #endregion

        #region "Eventos Objeto .. tsbConsStatusDFeHelp"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbConsStatusDFeHelp' ocorre.
        /// </summary>
        private void tsbConsStatusDFeHelp_Click(object sender, EventArgs e)
        {
            // Opens help for the status queries.
            clsHelpService.funcCallConsStatusDFeHelp();
        }
        #endregion

        private async void tsbRefreshFilial_Click(object sender, EventArgs e)
        {
            // Passes false and no filial to reselect when reloading the filial list.
            await funcLoadFiliaisAsync(false, null);
        }

        private async void tsbUploadXml_Click(object sender, EventArgs e)
        {
            // Mass import requires a completed startup and EXECUTE access on DFE-IMPORT-MASS.
            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            //-----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("DFE-IMPORT-MASS", "EXECUTE", true))
                return;

            //mostra o form pra importar manualmente os documentos
            frmDocUpload varUploadForm = new frmDocUpload();
            varUploadForm.ShowDialog(this);
            varUploadForm.Dispose();

            // After the upload form closes, the onboard screen is recalculated and the background
            // workers are called.
            funcDefineOnBoardScreen(null);

            funcCallBackgroundWorkers(true, false);
        }

        #region "Eventos Objeto .. tsbEdiProcedaHelp"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbEdiProcedaHelp' ocorre.
        /// </summary>
        private void tsbEdiProcedaHelp_Click(object sender, EventArgs e)
        {
            // Opens help for the EDI screens.
            clsHelpService.funcCallEdiProcedaHelp();
        }
        #endregion

        #region "Eventos Objeto .. trvFilial"

        /// <summary>
        /// Chamado quando o evento NodeMouseClick do objeto 'trvFilial' ocorre.
        /// </summary>
        private async void trvFilial_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Clicks are ignored while the filial manager is filling or updating the tree.
            if (varclsFilialManager.IsLoading())
                return;

            // A node needs both a Name and a Tag. Filial nodes use the Tag as their value, and
            // function nodes use the Name.
            if (e.Node == null)
                return;

            //-----
            string varNodeName = clsFunction.funcGetValue(e.Node.Name);
            if (clsFunction.IsEmpty(varNodeName))
                return;

            //-----
            string varNodeTag = clsFunction.funcGetValue(e.Node.Tag);
            if (clsFunction.IsEmpty(varNodeTag))
                return;


            //incluindo o click nos filtros de filiais
            if (clsFunction.Contains(varNodeName, "-FUNC-"))
                await _clsDataParam.funcAddCounterAsync(varNodeName + "-CLICKS");

            var varHasNodeLocked = false;
            //checando se é filtro
            if (clsFunction.Contains(varNodeName, "-FUNC-"))
                varHasNodeLocked = await funcFeatureSelectedIsLockedAsync(e.Node);

            if (varHasNodeLocked)
                return;

            //checando filially
            if (clsFunction.Contains(varNodeName, "FILIAL-OPEN-LOCKED", true))
                varHasNodeLocked = funcFilialOpenIsLocked(e.Node);

            if (varHasNodeLocked)
                return;
            //-----
            if (clsFunction.Contains(varNodeName, "-FUNC-"))
            {
                // LAST-FILIAL-FOCUSED follows the same rule as funcFilialAfterUserSelect: the node
                // name for function nodes and the tag for filial nodes.
                await _clsDataParam.funcSetAsync("LAST-FILIAL-FOCUSED", varNodeName);
            }
            else
            {
                await _clsDataParam.funcSetAsync("LAST-FILIAL-FOCUSED", varNodeTag);
            }

            FilialView varclsFilial = await funcGetFilialSelectedAsync();
            // The scan button's visibility is recalculated only when a filial is selected and a
            // fiscal server exists; otherwise it keeps its current state.
            if (varclsFilial != null && _HasFiscalServer)
            {
                tsbBuscarDocs.Visible = await manager.fiscal.io.clsManGeral.funcMustScanLocalAsync(_HasFiscalServer, varclsFilial);
            }

            //como o sender pode ter sido a trvFilial ou a tscFilial
            //verificar o evento que mandou trigger
            if (sender.GetType().Equals(trvFilial.GetType()) && (trvFilial.CheckBoxes))
                return;

            //-----
            try
            {
                // Reached only when the tree is not in checkbox mode or the sender is not a
                // TreeView. In checkbox mode trvFilial_AfterCheck applies the selection instead,
                // so the node is not handled twice.
                Application.UseWaitCursor = true;

                await funcFilialAfterUserSelect(e.Node, true);
            }
            finally
            {
                // The finally block clears the wait cursor even if the selection throws.
                Application.UseWaitCursor = false;
            }
        }
        #endregion
        #region "Eventos Objeto .. trvFilial"
        /// <summary>
        /// Chamado quando o evento AfterCheck do objeto 'trvFilial' ocorre.
        /// </summary>
        private async void trvFilial_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // funcFilialAfterUserSelect sets the manager's loading state while it changes
            // checkboxes by code, so the AfterCheck events those changes raise stop here instead
            // of recursing.
            if (varclsFilialManager.IsLoading())
                return;

            // TreeViewAction.Unknown marks a check change made by code rather than by mouse or
            // keyboard, so only user changes pass.
            if (e.Action.Equals(TreeViewAction.Unknown))
                return;

            //-----
            try
            {
                Application.UseWaitCursor = true;
                // The last node is not recolored here; only the mouse click path passes true.
                await funcFilialAfterUserSelect(e.Node, false);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        #endregion

        /// <summary>
        /// Returns false when the node, its name or its tag is missing. Otherwise it stores the
        /// selection, syncs the combo, optionally highlights the node and reloads tab data, then
        /// returns true.
        /// </summary>
        private async Task<bool> funcFilialAfterUserSelect(TreeNode pNode, bool pSetLastNode)
        {
            if (pNode == null)
                return false;

            //-----
            string varNodeName = clsFunction.funcGetValue(pNode.Name);
            if (clsFunction.IsEmpty(varNodeName))
                return false;

            //-----
            string varNodeTag = clsFunction.funcGetValue(pNode.Tag);
            if (clsFunction.IsEmpty(varNodeTag))
                return false;

            //-----
            varclsFilialManager.IsLoading(true);

            // Function nodes select by their name; filial nodes select by their tag.
            string varSelectValue = string.Empty;
            if (clsFunction.Contains(varNodeName, "-FUNC-"))
                varSelectValue = varNodeName;
            else
                varSelectValue = varNodeTag;

            //-----
            if (clsFunction.Contains(varNodeName, "-FUNC-"))
            {
                //clicou no node "-FUNC-FILIAL-ALL": marcar ou desmarcar todas as filiais
                await varclsFilialManager
                      .funcSetNodeCheckBoxAsync(pNode.Checked);
            }
            else
            {
                //clicou num node filial; verificar se o "-FUNC-FILIAL-ALL" não precisa ser
                //desmarcado
                TreeNode varNodeAll = varclsFilialManager.funcGetNodeSelectAll();
                // Unchecking one filial also unchecks the select-all node. Checking a filial never
                // checks select-all again, even when every filial ends up checked.
                if ((!pNode.Checked) && (varNodeAll != null))
                    varNodeAll.Checked = false;
            }

            //-----
            if (trvFilial.CheckBoxes && (pNode.Checked))
            {
                // In checkbox mode each filial has its own key. Checking a node whose tag is "ABC"
                // writes ActFilial-ABC = "X", and unchecking it writes an empty value.
                await _clsDataParam.funcSetAsync("ActFilial-" + varSelectValue, "X");
            }
            else if (trvFilial.CheckBoxes)
            {
                // Without checkboxes, a single ActFilial key holds the one selected value.
                await _clsDataParam.funcSetAsync("ActFilial-" + varSelectValue, string.Empty);
            }
            else
                await _clsDataParam.funcSetAsync("ActFilial", varSelectValue);


            //CHAMA EVENTO tscFiliais !!
            tscFiliais.ComboBox.SelectedValue = varSelectValue;

            //-----
            varclsFilialManager.IsLoading(false);

            // The previously highlighted node is reset to white. The highlight moves up at most
            // two levels: a grandchild colors its grandparent, a child colors its parent, and a
            // root node colors itself.
            if (pSetLastNode)
            {
                if (_LastFilialNode != null)
                    _LastFilialNode.BackColor = Color.White;

                TreeNode varNodeToColor = pNode;
                if (varNodeToColor.Parent != null)
                    varNodeToColor = varNodeToColor.Parent;

                if (varNodeToColor.Parent != null)
                    varNodeToColor = varNodeToColor.Parent;

                //nao queremos o TreeNode.FullPath, mas o antigo de colocar node a node
                trvFilial.SelectedNode = varNodeToColor;
                if (trvFilial.SelectedNode != null)
                    trvFilial.SelectedNode.BackColor = Color.CornflowerBlue;

                // The highlighted node is remembered so the next selection can clear its color.
                _LastFilialNode = trvFilial.SelectedNode;
            }

            //-----
            await funcLoadTabViewDataAsync(false, true, true);

            // Tab data is reloaded before returning, so the tabs show the new filial selection.
            return true;
        }

        #region "Eventos Objeto .. tsmEditFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsmEditFilial' ocorre.
        /// </summary>
        private void tsmEditFilial_Click(object sender, EventArgs e)
        {
            // The context menu item reuses the toolbar handler.
            tsbEdtFilial_Click(sender, e);
        }
        #endregion

        #region "Eventos Objeto .. tsbEdtFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbEdtFilial' ocorre.
        /// </summary>
        private async void tsbEdtFilial_Click(object sender, EventArgs e)
        {
            // The measure service is created up front and synced only after a successful edit.
            clsMeasureService varclsMeasureService = new clsMeasureService();

            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            //-----
            FilialView varclsFilial = await funcGetFilialSelectedAsync();
            if (varclsFilial == null)
                return;

            //-----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("FILIAL-MANAGER", "EDIT", varclsFilial.CNPJ, true))
                return;

            // The automatically created dummy filial can never be edited, not even by an admin.
            string varDummyCnpj = clsDataGeral.funcGetFilialDummnyIdnt();
            if (varclsFilial.CNPJ.Equals(varDummyCnpj))
            {
                MessageBox.Show("Empresa criada automaticamente Contoso Monitor." + Environment.NewLine + Environment.NewLine +
                                    "Ela não pode ser alterada manualmente !" + Environment.NewLine, "Operação Cancelada",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //-----
            frmFilial varfrmFilial = new frmFilial(varclsFilial);
            varfrmFilial.ShowDialog(this);
            varfrmFilial.Dispose();

            // The list is reloaded with the edited filial passed in. The fiscal server check is
            // not awaited, and the workers are called with both flags set.
            await funcLoadFiliaisAsync(true, varclsFilial);
            funcCheckFiscalServerFunctionsAsync();

            funcCallBackgroundWorkers(true, true);
            varclsMeasureService.funcSyncAsync();
        }

        #endregion

        #region "Eventos Objeto .. tsmAddFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsmAddFilial' ocorre.
        /// </summary>
        private void tsmAddFilial_Click(object sender, EventArgs e)
        {
            // The context menu item reuses the toolbar handler.
            tsbAddFilial_Click(sender, e);
        }

        #endregion

        #region "Eventos Objeto .. tsbAddFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbAddFilial' ocorre.
        /// </summary>
        private async void tsbAddFilial_Click(object sender, EventArgs e)
        {
            clsMeasureService varclsMeasureService = new clsMeasureService();

            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            //-----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("FILIAL-MANAGER", "INSERT", true))
                return;

            //-----
            decimal varMaxCnpj = 0;
            decimal varTotalBalance = 0;

            // The balance for the open-filial metric limits how many filiais can be added. A null
            // result leaves plan and balance at zero.
            var varclsBalance = await _clsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetFilialOpen, true);
            if (varclsBalance != null)
            {
                varTotalBalance = varclsBalance.TotalBalc;
                varMaxCnpj = varclsBalance.TotalPlan;
            }

            // Adding is blocked only when a plan exists but no balance remains. TotalPlan 3 with
            // TotalBalc 0 shows the limit screen, while TotalPlan 0 never blocks.
            if ((varMaxCnpj > 0) && (varTotalBalance == 0))
            {
                //-----
                screen.fiscal.io.frmLimitReached varScreen = new screen.fiscal.io.frmLimitReached();

                // The limit screen is modal but opened without an owner.
                varScreen.ShowDialog();

                varScreen.Dispose();
                varScreen = null;

                return;
            }

            //-----
            frmFilial varfrmFilial = new frmFilial(null);
            varfrmFilial.ShowDialog(this);
            varfrmFilial.Dispose();

            // Here the measure sync starts before the list reload, and it is not awaited.
            varclsMeasureService.funcSyncAsync();

            await funcLoadFiliaisAsync(true);
            funcCheckFiscalServerFunctionsAsync();

            funcCallBackgroundWorkers(true, true);
        }

        #endregion

        #region "Eventos Objeto .. tsmDelFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsmDelFilial' ocorre.
        /// </summary>
        private void tsmDelFilial_Click(object sender, EventArgs e)
        {
            // The context menu item reuses the toolbar handler.
            tsbExcFilial_Click(sender, e);
        }
        #endregion

        #region "Eventos Objeto .. tsbExcFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbExcFilial' ocorre.
        /// </summary>
        private async void tsbExcFilial_Click(object sender, EventArgs e)
        {
            clsDataFilial varclsDataFilial = new clsDataFilial();
            clsMeasureService varclsMeasureService = new clsMeasureService();
            clsInstallFilialService varclsInstallFilial = new clsInstallFilialService();

            if (!await funcCheckInitialStartupAsync(true, true))
                return;

            //-----
            FilialView varclsFilial = await funcGetFilialSelectedAsync();
            if (varclsFilial == null)
                return;

            //-----
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("FILIAL-MANAGER", "DELETE", varclsFilial.CNPJ, true))
                return;

            string varDummyCnpj = clsDataGeral.funcGetFilialDummnyIdnt();
            // Unlike editing, an admin may delete the dummy filial.
            if (varclsFilial.CNPJ.Equals(varDummyCnpj) && (!clsFunction.IsAdmin))
            {
                MessageBox.Show("Empresa criada automaticamente Contoso Monitor." + Environment.NewLine + Environment.NewLine +
                                    "Ela não pode ser excluída manualmente !" + Environment.NewLine, "Operação Cancelada",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Only an explicit No cancels the deletion.
            if (MessageBox.Show("Deseja excluir a empresa [ " + varclsFilial.NomeView + " - " +
                                                                varclsFilial.CNPJView + " ] ?", Text,
                                 MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;

            // The filial record is deleted first, then its task actions are deleted by CNPJ; both
            // steps are awaited.
            await varclsDataFilial.funcDeleteAsync(varclsFilial);
            await new clsDataTaskAction().funcDeleteByFilialAsync(varclsFilial.CNPJ);

            // The install-side delete is not awaited. ContinueWith runs the measure sync after it
            // ends, whether it succeeded or failed.
            varclsInstallFilial.funcDeleteAsync(varclsFilial)
                .ContinueWith(
                    (t) => varclsMeasureService.funcSyncAsync()
                );

            // The filial list is reloaded and the fiscal server functions are rechecked without
            // waiting for the install-side delete.
            await funcLoadFiliaisAsync(true);
            funcCheckFiscalServerFunctionsAsync();
        }
        #endregion

        #region "Eventos Objeto .. tsbFilterFilial"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbFilterFilial' ocorre.
        /// </summary>
        private async void tsbFilterFilial_Click(object sender, EventArgs e)
        {
            try
            {
                Application.UseWaitCursor = true;
                // The button is disabled while the toggle is saved and the list reloads, which
                // prevents overlapping clicks.
                tsbFilterFilial.Enabled = false;

                // Flips the checked state; the new state is what gets saved.
                if (tsbFilterFilial.Checked)
                {
                    tsbFilterFilial.Checked = false;
                }
                else tsbFilterFilial.Checked = true;

                //-----
                string varParValue = clsFunction.funcConvBoolToStr(tsbFilterFilial.Checked);

                // The same string is saved as FilialShowHideFilter and passed to the filial
                // manager before the list reloads.
                await _clsDataParam.funcSetAsync("FilialShowHideFilter", varParValue);
                await varclsFilialManager.funcDefineFilterListAsync(varParValue);

                await funcLoadFiliaisAsync(true);

                tsbFilterFilial.Enabled = true;
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }
        #endregion

        #region "Eventos Objeto .. tsbEventsDFeHelp"

        private void tsbEventsDFeHelp_Click(object sender, EventArgs e)
        {
            // Opens help for the DFe manifest events.
            clsHelpService.funcCallEventManifestDFeHelp();
        }
        #endregion

        #region "Eventos Objeto .. tsbPluginHelp"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbPluginHelp' ocorre.
        /// </summary>
        private void tsbPluginHelp_Click(object sender, EventArgs e)
        {
            // Opens help for plugins.
            clsHelpService.funcCallPluginHelp();
        }
        #endregion

        #region "Eventos Objeto .. tsbFullScreen"

        /// <summary>
        /// Chamado quando o evento Click do objeto 'tsbFullScreen' ocorre.
        /// </summary>
        private async void tsbFullScreen_Click(object sender, EventArgs e)
        {
            // Toggles collapse based on the current state: if the left panel is collapsed it
            // expands, otherwise it collapses.
            bool varMustCollapsed = true;
            if (splitMonData.Panel1Collapsed)
                varMustCollapsed = false;

            // The left data panel and the right panel are collapsed or expanded together, and the
            // filial combo is visible exactly when they are collapsed.
            splitMonData.Panel1Collapsed = splitMonitorRight.Panel2Collapsed = varMustCollapsed;
            tscFiliais.Visible = varMustCollapsed;

            // The state is saved as MonitorIsCollapsed and mirrored on the button before the combo
            // selection is set.
            await _clsDataParam.funcSetAsync("MonitorIsCollapsed", clsFunction.funcConvBoolToStr(varMustCollapsed));
            tsbFullScreen.Checked = varMustCollapsed;

            await funcSetSelectedTscFilialAsync();
        }

        #endregion

        private void tsbDataColapse_Click(object sender, EventArgs e)
        {
            // Does nothing when there is no tab manager or no selected tab.
            var varSelectedDocTab = varclsTabManager?.Selected();
            varSelectedDocTab?.funcColapseExpand();
        }

        private void lbLicenseManager_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the license manager page with fixed identifiers, with this form as the owner.
            clsHelpService.funcOpenUrl(MANAGER_URL, "license_manager_external", this, "license_manager");
        }

        private async void lbUserData_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (screen.fiscal.io.frmLicense varColForm = new screen.fiscal.io.frmLicense(screen.fiscal.io.frmLicense.enTabPage.AboutSystem))
            {
                // While the license dialog is open it can ask this form to open the storage tab;
                // the handler opens it on this form.
                varColForm.OpenTabRequested += async (s, args) =>
                {
                    //-----
                    await funcOpenTabPageAsync("TabStorage");
                };
                // The dialog is disposed by the using block when ShowDialog returns.
                varColForm.ShowDialog(this);
            }

            // After the dialog the screen is resynced. Invoice data is reloaded only if the
            // TabInvoice tab is already open.
            await funcSyncUpdateScreenAsync(true, false);

            //-----
            var varclsTabData = varclsTabManager.Get("TabInvoice");
            if (varclsTabData != null)
                await varclsTabData.funcLoadDataAsync();
        }

    }
}
