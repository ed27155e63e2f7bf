/*
 * Runs the monitor form's two-phase startup and feeds its status panel.
 * funcStartBackGroundObjectsAsync opens the database, sets process priority, starts the periodic
 * timers, loads certificates, sets the window title and runs background tasks, then sets
 * varObjectsLoaded in its finally block. funcStartForeGroundObjectsAsync polls that flag every
 * three seconds and only then builds managers, toolbars, the branch list, the backup and sales
 * panels, dynamic filters and the saved tabs. Both phases collect failures in a clsReturn that is
 * handed to clsSoftErrorService. Progress and errors reach the screen through funcSetTaskStatus,
 * whose link handlers read a clsReturn back from the clicked label's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using util.fiscal.io;
using screen.fiscal.io;
using srv.fiscal.io;
using manager.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        /// <summary>
        /// Fills the backup panel only when the database is local; for a remote database it hides
        /// pnBackupSet and returns early with the timer left off. For a local one, the first
        /// matching case sets icon, colours and text: feature type containing LOCK, then empty
        /// BackupActive, then a next run more than 120 minutes past, then no last run, else done.
        /// It returns true or rethrows for admins.
        /// </summary>
        private async Task<bool> funcShowBackupDataAsync()
        {
            clsDataConfig varclsDataConfig = new clsDataConfig();
            clsBackupService varclsBackupService = new clsBackupService();
            try
            {
                if (clsFunction.IsEqual(clsFunction.IsToUpdateScreen, "BACKUP"))
                {
                    clsFunction.funcSetToUpdateScreen();
                }
                // The timer is switched off while the panel is rebuilt and turned back on only on
                // the local-database path, so a remote database leaves it stopped.
                timerBackupAdv.Enabled = false;
                Configuration varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync("");
                clsDbaFactory varclsFactoryDb = new clsDbaFactory();
                // The using block disposes the database object on every exit, including the early
                // return for a remote database.
                using (intDatabase varclsDataBase = await varclsFactoryDb.funcGetClassAsync())
                {
                    bool varDbaIsLocal = true;
                    if (!varclsDataBase.funcIsLocalDba())
                    {
                        varDbaIsLocal = false;
                    }
                    splitMonDataLeft.Panel2Collapsed = false;
                    pnBackupSet.Visible = varDbaIsLocal;
                    if (!varDbaIsLocal)
                    {
                        return true;
                    }
                    timerBackupAdv.Enabled = true;
                    string varFeatKey = clsFeatureService.consFeatBackupOfData;
                    string varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatKey);
                    TaskAction varTaskConfig = await new clsTaskScheduler().funcGetTaskToBackupSlfProfileUserDataAsync(true);
                    DateTime varNextRunAdv = clsFunction.funcGetDateTime(varTaskConfig.NextRun);
                    // Positive when the scheduled next run is already past. Example: NextRun 10:00
                    // and now 12:30 gives 150 minutes, which is over 120, so the panel shows the
                    // pending state unless an earlier case matched. A next run still in the future
                    // gives a negative value.
                    double varDiffMinutes = DateTime.Now.Subtract(varNextRunAdv).TotalMinutes;
                    string varBackcupMode = clsFunction.funcGetValue(varclsConfig.BackupActive);
                    // The order of the cases matters: the two warning cases keep timerBackupAdv
                    // running, while the three OK cases stop it, so a locked feature wins over an
                    // overdue or completed backup.
                    if (clsFunction.Contains(varFeatType, "LOCK"))
                    {
                        picBackupSet.Image = Resources.image_warning;
                        lbkBckDate.ForeColor = Color.Salmon;
                        lkbBackupSet.Text = "Backup inativo";
                        timerBackupAdv.Enabled = true;
                    }
                    else if (clsFunction.IsEmpty(varclsConfig.BackupActive))
                    {
                        picBackupSet.Image = Resources.image_warning;
                        lbkBckDate.ForeColor = Color.Salmon;
                        lkbBackupSet.Text = "Backup inativo";
                        timerBackupAdv.Enabled = true;
                    }
                    else if (varDiffMinutes > 120)
                    {
                        picBackupSet.Image = Resources.image_ok;
                        lbkBckDate.ForeColor = Color.Teal;
                        lkbBackupSet.Text = "Backup pendente";
                        timerBackupAdv.Enabled = false;
                    }
                    else if (clsFunction.IsEmpty(varTaskConfig.LastRun))
                    {
                        picBackupSet.Image = Resources.image_ok;
                        lkbBackupSet.Text = "Backup planejado";
                        lbkBckDate.ForeColor = Color.Teal;
                        timerBackupAdv.Enabled = false;
                    }
                    else
                    {
                        picBackupSet.Image = Resources.image_ok;
                        lbkBckDate.ForeColor = Color.Teal;
                        lkbBackupSet.Text = "Backup realizado";
                        timerBackupAdv.Enabled = false;
                    }
                    // The date label prefers the last run, falls back to the next scheduled run,
                    // and otherwise shows a fixed text. The format has two spaces between date and
                    // time, e.g. 05/03  14:20:00.
                    if (!clsFunction.IsEmpty(varTaskConfig.LastRun))
                    {
                        DateTime varDataBck = clsFunction.funcGetDateTime(varTaskConfig.LastRun);
                        lbkBckDate.Text = varDataBck.ToString("dd/MM  HH:mm:ss");
                    }
                    else if (!clsFunction.IsEmpty(varTaskConfig.NextRun))
                    {
                        DateTime varNextRun = clsFunction.funcGetDateTime(varTaskConfig.NextRun);
                        lbkBckDate.Text = varNextRun.ToString("dd/MM  HH:mm:ss");
                    }
                    else
                    {
                        lbkBckDate.Text = "Não realizado";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed for normal users and rethrown with their original stack for
                // admins, so the panel just keeps whatever state it had.
                if (clsFunction.IsAdmin) { throw; }
            }
            return true;
        }

        /// <summary>
        /// Looks up the software record for the current external id. With no record, panel 2 of
        /// splitMonFeatures is collapsed and the result is false. Otherwise it shows either the
        /// paid-plan message or the signature button, the special-credit balance, and a storage bar
        /// when an alert applies, then resizes pnUserData and the splitter to match and returns
        /// true.
        /// </summary>
        private async Task<bool> funcShowSalesDataAsync()
        {
            try
            {
                clsSoftwareService varclsSoftwareService = new clsSoftwareService();
                clsBalanceService varclsBalanceService = new clsBalanceService();
                if (clsFunction.IsEqual(clsFunction.IsToUpdateScreen, "BALANCE"))
                {
                    clsFunction.funcSetToUpdateScreen();
                }
                string varSoftExtId = clsFunction.funcGetSoftExtId();
                clsDataSoftware varclsDataSoftBalance = new clsDataSoftware();
                Software varclsSoftware = await varclsDataSoftBalance.funcGetItemByExtIdAsync(varSoftExtId);
                if (varclsSoftware == null)
                {
                    splitMonFeatures.Panel2Collapsed = true;
                    return false;
                }
                // Layout is suspended so the many size and visibility changes below are applied
                // together by the ResumeLayout at the end of the block.
                splitMonFeatures.SuspendLayout();
                // These three splitter steps are repeated at the end after pnUserData.Height is
                // chosen, so panel 2's minimum follows the final panel height.
                splitMonFeatures.SplitterDistance = this.Height;
                pnUserData.Visible = true;
                splitMonFeatures.Panel2MinSize = pnUserData.Height;
                // All three controls start hidden; the plan check then reveals either the message
                // with the license link or the signature button, never both.
                btnSignature.Visible = lbSalesText01.Visible = lbLicenseManager.Visible = false;
                if (await varclsSoftwareService.funcHasPayedPlanAsync(varclsSoftware))
                {
                    lbSalesText01.Text = await varclsSoftwareService.funcGetPayedMessageAsync(varclsSoftware);
                    lbSalesText01.Visible = lbLicenseManager.Visible = true;
                }
                else
                {
                    btnSignature.Visible = true;
                }
                // With no answer from the vendor (no installation recorded yet) the figures are an
                // empty model's, as for the storage below.
                clsBalanceService.BalanceModel varclsBalance = await varclsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetDowQuerySpec) ?? new clsBalanceService.BalanceModel();
                // The label is built from a fixed prefix, the unit when present, and
                // funcGetValStr's formatting of TotalBalc for MeaType; the Tag keeps the raw
                // TotalBalc rather than the text.
                lkbBalance.Text = "Créditos especiais : ";
                if (!clsFunction.IsEmpty(varclsBalance.MeaUnit))
                {
                    lkbBalance.Text += varclsBalance.MeaUnit;
                }
                lkbBalance.Text += varclsBalanceService.funcGetValStr(varclsBalance.MeaType, varclsBalance.TotalBalc);
                lkbBalance.Tag = varclsBalance.TotalBalc;
                // HasBalance alone chooses the colour, independent of the figures shown.
                if (varclsBalance.HasBalance)
                {
                    lkbBalance.ForeColor = Color.MidnightBlue;
                }
                else
                {
                    lkbBalance.ForeColor = Color.Red;
                }
                // Second query, for open storage; a null answer is replaced by an empty model just
                // like the balance query above.
                varclsBalance = await varclsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetStorageOpen);
                if (varclsBalance == null)
                {
                    varclsBalance = new clsBalanceService.BalanceModel();
                }
                // Alert rule: when the limit comes from the local database, MustAlert decides;
                // otherwise any positive TotalPlan turns the storage display on.
                bool varllUserAlert = false;
                if (varclsBalance.IsLocalDbaLimit)
                {
                    if (varclsBalance.MustAlert)
                    {
                        varllUserAlert = true;
                    }
                }
                else
                {
                    if (varclsBalance.TotalPlan > 0)
                    {
                        varllUserAlert = true;
                    }
                }
                if (varllUserAlert)
                {
                    decimal varwidthPlanDcm = Convert.ToDecimal(pnStoragePlan.Width);
                    // The bar width is the plan bar's width scaled by TotalReal over TotalPlan.
                    // Example: plan bar 200 px, TotalReal 30, TotalPlan 120 gives 30 × 200 / 120 =
                    // 50 px, then 46 px after the 4 px reduction below. With TotalBalc at or below
                    // zero the bar takes the full plan width instead.
                    decimal varwidthRealDcm = (varclsBalance.TotalReal * varwidthPlanDcm) / varclsBalance.TotalPlan;
                    if (varclsBalance.TotalBalc <= 0)
                    {
                        pnStorageReal.Width = pnStoragePlan.Width;
                    }
                    else
                    {
                        pnStorageReal.Width = Convert.ToInt32(varwidthRealDcm);
                    }
                    // The 4 px reduction applies in both branches, so even a full bar is 4 px
                    // narrower than the plan bar.
                    pnStorageReal.Width -= 4;
                    // Percentage shown with two decimals, e.g. 37.456 becomes 37.46.
                    lkbStorage.Text = $"Limite de Armazenamento : {Math.Round(varclsBalance.TotalPerc, 2)}%";
                    // Centres the signature button vertically in its parent and then lifts it 50
                    // px. Example: parent height 300, button height 40 gives (300 − 40) / 2 − 50 =
                    // 80.
                    btnSignature.Top = ((btnSignature.Parent.ClientSize.Height - btnSignature.Height) / 2) - 50;
                }
                // The colour is set even when the alert is off and the bars are hidden.
                pnStorageReal.BackColor = varclsBalance.funcGetUserColor();
                lbLicSep03.Visible = picStorage.Visible = lkbStorage.Visible = varllUserAlert;
                pnStoragePlan.Visible = pnStorageReal.Visible = varllUserAlert;
                // Panel height switches between the two constants depending on whether the storage
                // section is shown.
                pnUserData.Height = (varllUserAlert) ? consPanelUserComStorage : consPanelUserSemStorage;
                splitMonFeatures.Panel2Collapsed = false;
                splitMonFeatures.SplitterDistance = this.Height;
                splitMonFeatures.Panel2MinSize = pnUserData.Height;
                splitMonFeatures.ResumeLayout();
            }
            catch
            {
                if (clsFunction.IsAdmin) { throw; }
            }
            return true;
        }

        /// <summary>
        /// Link click handler: opens frmStatusScan modally on the clsReturn held in the label's
        /// Tag, disposes it on close, reloads the tab view data, and clears the status panel. Being
        /// async void, exceptions from the reload are not returned to any caller.
        /// </summary>
        private async void funcShowStatusScan(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel varButton = (LinkLabel)sender;
            if (varButton == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            clsReturn varclsReturn = (clsReturn)varButton.Tag;
            if (varclsReturn == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            frmStatusScan varfrmStatus = new frmStatusScan(varclsReturn);
            varfrmStatus.ShowDialog();
            varfrmStatus.Dispose();
            await funcLoadTabViewDataAsync(false, true, true, false);
            funcSetTaskStatus(new clsTaskStatus(false));
        }

        /// <summary>
        /// Click handler for the error link built by funcSetTaskStatus(clsReturn); it shows the
        /// tagged clsReturn's messages only when there is at least one, and always clears the
        /// status panel afterwards.
        /// </summary>
        private void funcShowErrorTask(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel varButton = (LinkLabel)sender;
            if (varButton == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            clsReturn varclsReturn = (clsReturn)varButton.Tag;
            if (varclsReturn == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
                return;
            }
            if (varclsReturn.Messages.Count > 0)
            {
                clsScreenGeral.funcShowUserMessage(this, varclsReturn, false);
            }
            funcSetTaskStatus(new clsTaskStatus(false));
        }

        /// <summary>
        /// Same pattern as funcShowErrorTask, but a non-empty message list opens the
        /// improper-consumption help topic instead of showing the messages.
        /// </summary>
        private void funcShowErrorConsumoIndevidoTask(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel varButton = (LinkLabel)sender;
            if (varButton == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
            }
            clsReturn varclsReturn = (clsReturn)varButton.Tag;
            if (varclsReturn == null)
            {
                funcSetTaskStatus(new clsTaskStatus(false));
                return;
            }
            if (varclsReturn.Messages.Count > 0)
            {
                clsHelpService.funcCallConsumoIndevidoHelp();
            }
            funcSetTaskStatus(new clsTaskStatus(false));
        }

        /// <summary>
        /// Reads TaskRunInterval as minutes, defaulting to 5 when empty or "0", and converts it to
        /// milliseconds. Example: "5" gives 5 × 60000 = 300000. The check, user and system task
        /// timers get that interval and are started; the banner timer is started with its own
        /// interval; the backup timer gets the interval but runs only without a fiscal server.
        /// </summary>
        private async Task<clsReturn> funcStartTimerTaskRunAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                string varIntervalStr = await new clsDataParameter().funcGetAsync("TaskRunInterval", true, true, false);
                if (clsFunction.IsEqual(varIntervalStr, "", "0"))
                {
                    varIntervalStr = "5";
                }
                double varIntervalDbl = clsFunction.funcConvStrToDouble(varIntervalStr) * 60000;
                timerCheckScan.Interval = varIntervalDbl;
                timerCheckScan.Enabled = true;
                timerCheckScan.Start();
                timerTaskRunUser.Interval = varIntervalDbl;
                timerTaskRunUser.Enabled = true;
                timerTaskRunUser.Start();
                timerTaskRunSyst.Interval = varIntervalDbl;
                timerTaskRunSyst.Enabled = true;
                timerTaskRunSyst.Start();
                timerBannerCheck.Enabled = true;
                timerBannerCheck.Start();
                timerBackupAdv.Interval = varIntervalDbl;
                // With a fiscal server present the backup reminder timer is explicitly stopped.
                if (this._HasFiscalServer)
                {
                    timerBackupAdv.Enabled = false;
                    timerBackupAdv.Stop();
                }
                else
                {
                    timerBackupAdv.Enabled = true;
                    timerBackupAdv.Start();
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
                if (clsFunction.IsAdmin) { throw; }
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Disables and stops all five timers started by funcStartTimerTaskRunAsync, then clears
        /// the status panel. Background startup calls this first so no timer fires while the
        /// database is being opened.
        /// </summary>
        private clsReturn funcStopTimerTaskRun()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                timerCheckScan.Enabled = false;
                timerCheckScan.Stop();
                timerTaskRunUser.Enabled = false;
                timerTaskRunUser.Stop();
                timerTaskRunSyst.Enabled = false;
                timerTaskRunSyst.Stop();
                timerBackupAdv.Enabled = false;
                timerBackupAdv.Stop();
                timerBannerCheck.Enabled = false;
                timerBannerCheck.Stop();
                if (!varclsReturn.HasError)
                {
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
                if (clsFunction.IsAdmin) { throw; }
            }
            return varclsReturn;
        }

        /// <summary>
        /// Saves the chosen date type as the DateType parameter and reloads the tab data. It does
        /// nothing while varLoadingTabs is set, and the startup code detaches it while binding the
        /// combo, so only user changes reach this point.
        /// </summary>
        private async void tscDateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.varLoadingTabs)
            {
                return;
            }
            string varDateTypeStr = clsFunction.funcGetValue(tscDateType.ComboBox.SelectedValue);
            await _clsDataParam.funcSetAsync("DateType", varDateTypeStr);
            await funcLoadTabViewDataAsync(false, true, true, true);
        }

        /// <summary>
        /// Waits until background startup sets varObjectsLoaded, checking every three seconds, then
        /// builds the screen in a fixed order. Errors from sub-steps are merged into the result
        /// with AddRange, and later steps still run. An exception becomes an error message in the
        /// result. The finally block always resets the tab-loading state, shows tabContent and logs
        /// the result.
        /// </summary>
        private async Task<clsReturn> funcStartForeGroundObjectsAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                clsUpdaterService varclsUpdaterService = new clsUpdaterService();
                varclsUpdaterService.funcRunNow();
                while (!varObjectsLoaded)
                {
                    await Task.Delay(TimeSpan.FromSeconds(3));
                }
                string varPriorityText = await _clsDataParam.funcGetAsync("ClientThreadPrior");
                // The return value of funcSetProcessPriority is stored negated, as in the
                // non-startup case of the background phase.
                varFormIsIdle = !clsFunction.funcSetProcessPriority(varPriorityText, ProcessPriorityClass.High);
                // The filial and tab managers are created here, before the tag, integration and
                // branch loads that follow.
                varclsFilialManager = new clsFilialManager(this.trvFilial, this.tscFiliais, this.tsbFilterFilial);
                varclsTabManager = new clsTabManager();
                varclsTabManager.EventTabManager += new EventTabManagerHandler(this.funcEventTabManager);
                funcSetTaskStatus(new clsTaskStatus("Preparando as etiquetas..."));
                var varclsRetLoad = await funcLoadTagsAsync(false);
                if (varclsRetLoad.HasError) { varclsReturnFunc.AddRange(varclsRetLoad); }
                funcSetTaskStatus(new clsTaskStatus("Preparando lista de canais de integração..."));
                var varclsRetIntg = await funcLoadIntegrationButtonsAsync();
                if (varclsRetIntg.HasError) { varclsReturnFunc.AddRange(varclsRetIntg); }
                funcSetTaskStatus(new clsTaskStatus("Preparando as extensões..."));
                var varclsRetPlugs = funcLoadPluginButtons();
                if (varclsRetPlugs.HasError) { varclsReturnFunc.AddRange(varclsRetPlugs); }
                funcSetTaskStatus(new clsTaskStatus("Preparando Consulta Fiscal..."));
                await funcLoadConsFiscalAsync();
                // Any non-empty DEMO-MODE value enables demo mode; an empty one removes it.
                string varDemoMode = await _clsDataParam.funcGetAsync("DEMO-MODE", true, true, false);
                if (clsFunction.IsEmpty(varDemoMode))
                {
                    clsFunction.funcRemoveAsDemoMode();
                }
                else
                {
                    clsFunction.funcDefineAsDemoMode();
                }
                List<clsObjectType> varTypeDateList = new List<clsObjectType>();
                varTypeDateList.Add(new clsObjectType { Name = "Emissão", Value = "DtEmi" });
                varTypeDateList.Add(new clsObjectType { Name = "Autorização", Value = "DtAut" });
                // The handler is detached while DataSource and SelectedValue are set, so binding
                // does not save DateType or reload data; it is reattached once the stored value,
                // or "DtAut" by default, is selected.
                this.tscDateType.SelectedIndexChanged -= new EventHandler(this.tscDateType_SelectedIndexChanged);
                tscDateType.ComboBox.ValueMember = "Value";
                tscDateType.ComboBox.DisplayMember = "Name";
                tscDateType.ComboBox.DataSource = varTypeDateList;
                string varDateType = await _clsDataParam.funcGetAsync("DateType");
                if (clsFunction.IsEmpty(varDateType))
                {
                    varDateType = "DtAut";
                }
                tscDateType.ComboBox.SelectedValue = varDateType;
                this.tscDateType.SelectedIndexChanged += new EventHandler(this.tscDateType_SelectedIndexChanged);
                clsDbaUserQueryService varclsDbaUserQueryService = new clsDbaUserQueryService();
                // The stored query scope fills the date and page-size boxes, and the three values
                // are written back as parameters so they match what the toolbar shows.
                clsDbaUserQueryService.strScope varclsScope = await varclsDbaUserQueryService.funcGetAsync();
                tsbDataFim.Text = varclsScope.EndDate;
                tsbDataIni.Text = varclsScope.BeginDate;
                this.tsbPageSize.Text = varclsScope.PageSize.ToString();
                // Page-size controls are shown only when the scope defines a page size.
                if (varclsScope.HasPageSize)
                {
                    this.lbPageSize.Visible = tsbPageSize.Visible = lbPageSizeSep.Visible = true;
                }
                else
                {
                    this.lbPageSize.Visible = tsbPageSize.Visible = lbPageSizeSep.Visible = false;
                }
                await _clsDataParam.funcSetAsync("BeginDate", tsbDataIni.Text);
                await _clsDataParam.funcSetAsync("EndDate", tsbDataFim.Text);
                await _clsDataParam.funcSetAsync("PageSize", tsbPageSize.Text);
                string varsOrderByDesc = await _clsDataParam.funcGetAsync("FILIAL_ORDERBY_DESCT");
                this.tsmOrderByDesct.Checked = clsFunction.funcConvStrToBool(varsOrderByDesc);
                string varsOrderByIdxp = await _clsDataParam.funcGetAsync("FILIAL_ORDERBY_IDENT");
                this.tsmOrderByIdent.Checked = clsFunction.funcConvStrToBool(varsOrderByIdxp);
                funcSetTaskStatus(new clsTaskStatus("Carregando a lista de empresas..."));
                var varclsFiliais = await funcLoadFiliaisAsync();
                if (varclsFiliais.HasError) { varclsReturnFunc.AddRange(varclsFiliais); }
                funcSetTaskStatus(new clsTaskStatus("Carregando funcionalidades da tela..."));
                await funcShowSearchInteligentAsync();
                await funcShowBackupDataAsync();
                await funcShowSalesDataAsync();
                await funcCheckFiscalServerFunctionsAsync();
                funcAdjustMenuTools();
                string varPropControlYes = await _clsDataParam.funcGetAsync("MonitorIsCollapsed");
                // Any non-empty MonitorIsCollapsed value collapses both side panels, shows the
                // branch combo and checks the full-screen button; an empty value does the reverse.
                splitMonData.Panel1Collapsed = splitMonitorRight.Panel2Collapsed = !clsFunction.IsEmpty(varPropControlYes);
                tscFiliais.Visible = !clsFunction.IsEmpty(varPropControlYes);
                tsbFullScreen.Checked = !clsFunction.IsEmpty(varPropControlYes);
                funcSetTaskStatus(new clsTaskStatus("Carregando os filtros dinâmicos ..."));
                clsDataFilter varclsDataFilter = await funcGetDataFilterAsync();
                await varclsDataFilter.funcCreateAsync(trvFeatures);
                funcSetTaskStatus(new clsTaskStatus("Carregando últimas guias abertas ..."));
                var varclsTabDocTemp = await varclsTabManager.ListAsync();
                // varLoadingTabs stays set while the saved tabs are added, which keeps the
                // date-type handler from reacting. Tabs are added in the order ListAsync returns
                // them.
                varLoadingTabs = true;
                tabContent.SuspendLayout();
                foreach (intDocTabData varTabDocTemp in varclsTabDocTemp)
                {
                    tabContent.TabPages.Add(varTabDocTemp.funcGetTabPage());
                }
                // Restoring the selection, clearing the search term and loading the view data
                // happen only when at least one tab was restored; with none, the finally block
                // still resets the loading flag and layout.
                if (tabContent.TabPages.Count > 0)
                {
                    intDocTabData varTabDocTempSel = varclsTabManager.Selected();
                    string varTabDocTempName = string.Empty;
                    if (varTabDocTempSel != null)
                    {
                        varTabDocTempName = varclsTabManager.Selected().TabName;
                        // The selected tab is looked up again by name and reselected in
                        // tabContent.
                        tabContent.SelectTab(varTabDocTempName);
                    }
                    foreach (TabPage varTabPage in tabContent.TabPages)
                    {
                        if (varTabDocTempSel != null)
                        {
                            // Every page not equal to the selected entry gets a WhiteSmoke
                            // background; with no selected entry, no page is changed.
                            if (!varTabPage.Equals(varTabDocTempSel))
                            {
                                varTabPage.SuspendLayout();
                                varTabPage.BackColor = Color.WhiteSmoke;
                                varTabPage.ResumeLayout();
                            }
                        }
                    }
                    varLoadingTabs = false;
                    tabContent.ResumeLayout();
                    funcSetTaskStatus(new clsTaskStatus("Carregando dados para visualização ..."));
                    await funcClearSearchTermAsync();
                    await funcLoadTabViewDataAsync(true, true, true, false);
                    // The status panel is cleared only when no sub-step reported an error, so
                    // error statuses set earlier stay visible.
                    if (!varclsReturnFunc.HasError)
                    {
                        funcSetTaskStatus(new clsTaskStatus(false));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is stored as an error message in the result rather than rethrown,
                // so the finally block still runs and logs it.
                clsMessage varMesage = new clsMessage("E", "9999", "Erro ao executar a função funcStartForeGroundObjects", ex);
                varclsReturnFunc.AddMessage(varMesage);
            }
            finally
            {
                // ResumeLayout and the flag reset run here on every path, including the earlier
                // exit when no tabs were restored.
                varLoadingTabs = false;
                tabContent.ResumeLayout();
                if (!tabContent.Visible)
                {
                    tabContent.Visible = true;
                }
                // The result is logged under "Screen" whether or not it holds errors.
                new clsSoftErrorService().funcCreateAsync("Screen", varclsReturnFunc);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Runs once: when varObjectsLoaded is already set it returns an empty result. Otherwise it
        /// stops the timers, opens the database through clsStartupService and runs the remaining
        /// steps in order, returning at the first error. The finally block logs the result and sets
        /// varObjectsLoaded even after a failure, which releases the wait in the foreground phase.
        /// The status is cleared only on success and when pShowStatus is true.
        /// </summary>
        private async Task<clsReturn> funcStartBackGroundObjectsAsync(bool pShowStatus)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsUpdaterService varclsUpdaterService = new clsUpdaterService();
            varclsUpdaterService.funcRunNow();
            if (varObjectsLoaded)
            {
                return varclsReturnFunc;
            }
            try
            {
                funcStopTimerTaskRun();
                clsLogService varclsLogSrv = new clsLogService();
                varclsLogSrv.funcGetLogger("Zalsaria Monitor");
                clsStartupService varclsStartupService = new clsStartupService(pShowStatus);
                // Startup service events are routed to funcEventStartupSrv before the database is
                // opened, so progress from that call reaches the form.
                varclsStartupService.EventStartupSrv += new EventStartupSrvHandler(this.funcEventStartupSrv);
                varclsReturnFunc = await varclsStartupService.funcOpenDbaAsync();
                if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
                var varclsDbaFactory = new clsDbaFactory();
                using (intDatabase varclsDatabase = await varclsDbaFactory.funcGetClassAsync())
                {
                    string varDatabaseType = varclsDatabase.funcGetDbaType();
                    // For a SQLite database with MustRunDbaOptimize set, the migration dialog
                    // blocks startup until it is closed.
                    if (Program.MustRunDbaOptimize && clsFunction.IsEqual(varDatabaseType, "SQLLITE", true))
                    {
                        frmLocalMigration varfrmMigration = new frmLocalMigration();
                        varfrmMigration.ShowDialog(this);
                    }
                    varclsTracer = new clsTraceService();
                    string varPriorityText = await _clsDataParam.funcGetAsync("ClientThreadPrior");
                    // Launched at system startup, the process asks for Idle priority and stores
                    // the call's result directly; otherwise it asks for High priority and stores
                    // the negated result.
                    if (Program.LaunchedViaStartup)
                    {
                        varFormIsIdle = clsFunction.funcSetProcessPriority(varPriorityText, ProcessPriorityClass.Idle);
                    }
                    else
                    {
                        varFormIsIdle = !clsFunction.funcSetProcessPriority(varPriorityText, ProcessPriorityClass.High);
                    }
                    clsDataParameter varclsDataParam = new clsDataParameter();
                    clsDataFilial varclsDataFilial = new clsDataFilial();
                    // Both buffer loads are started without awaiting, so they run alongside the
                    // steps that follow.
                    varclsDataParam.funcBufferDataAsync();
                    varclsDataFilial.funcBufferDataAsync();
                    // Order: timers, certificates, window title, background tasks. The first
                    // failing step returns its own clsReturn, which replaces any earlier result,
                    // and the later steps are skipped.
                    varclsReturnFunc = await funcStartTimerTaskRunAsync();
                    if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
                    varclsReturnFunc = await varclsStartupService.funcLoadCertificatesAsync(true, pShowStatus);
                    if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
                    varclsReturnFunc = funcDefineMainScreenTitle();
                    if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
                    varclsReturnFunc = await varclsStartupService.funcExecuteBackgroundTasks();
                    if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
                }
            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddException(varException);
            }
            finally
            {
                new clsSoftErrorService().funcCreateAsync("Screen", varclsReturnFunc);
                varObjectsLoaded = true;
            }
            if (!varclsReturnFunc.HasError)
            {
                if (pShowStatus)
                {
                    funcSetTaskStatus(new clsTaskStatus(false));
                }
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds the window title from the fixed application name, Application.ProductVersion and
        /// the description of the database type, appending the database name only when it is not
        /// empty. Any exception is returned in the clsReturn and the title keeps what was set so
        /// far.
        /// </summary>
        private clsReturn funcDefineMainScreenTitle()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDbaFactory varclsDbaFactory = new clsDbaFactory();
            try
            {
                string varDatabaseType = varclsDbaFactory.funcGetDbaType();
                string varDataBaseName = varclsDbaFactory.funcGetDbaDesc();
                this.Text = "Zalsaria Monitor";
                this.Text += " | Versão : " + Application.ProductVersion;
                this.Text += " | Banco : " + clsDataGeral.funcGetDbaDescrpt(varDatabaseType);
                if (!clsFunction.IsEmpty(varDataBaseName))
                {
                    this.Text += " | " + varDataBaseName;
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Turns a clsReturn into an error status: visible, no progress bar, a fixed error message
        /// and a link wired to funcShowErrorTask, with the clsReturn attached. The status goes to
        /// the panel manager twice, once through the clsTaskStatus overload and once directly.
        /// </summary>
        private void funcSetTaskStatus(clsReturn pclsReturn)
        {
            Application.DoEvents();
            clsTaskStatus varTaskStatus = new clsTaskStatus();
            varTaskStatus.Show = true;
            varTaskStatus.Progress = false;
            varTaskStatus.Error = true;
            varTaskStatus.Message01 = "Houve um ou mais erros durante o processamento.";
            varTaskStatus.ButtonText = "Ver detalhe do erro";
            varTaskStatus.Event = new LinkLabelLinkClickedEventHandler(this.funcShowErrorTask);
            varTaskStatus.Return = pclsReturn;
            funcSetTaskStatus(varTaskStatus);
            varclsPanelManager.funcSet(varTaskStatus);
            Application.DoEvents();
        }

        private void funcSetTaskStatus(clsTaskStatus pTaskStatus)
        {
            // DoEvents before and after lets pending window messages run, so the panel repaints
            // during long awaited startup sequences.
            Application.DoEvents();
            varclsPanelManager.funcSet(pTaskStatus);
            Application.DoEvents();
        }

        /// <summary>
        /// Adds the four NSU counters of every branch, each converted from text. Example: NSUCTe
        /// "10", NSUNFe "25", NSUMDFe "0" and NSUNFSe "5" add 40 for that branch. The sum is kept
        /// in an int and widened to long on return.
        /// </summary>
        private long funcGetTotalNsuValues(List<FilialView> pFilialList)
        {
            int varListSize = 0;
            foreach (FilialView varFilial in pFilialList)
            {
                varListSize += clsFunction.funcConvStrToInt(varFilial.NSUCTe);
                varListSize += clsFunction.funcConvStrToInt(varFilial.NSUNFe);
                varListSize += clsFunction.funcConvStrToInt(varFilial.NSUMDFe);
                varListSize += clsFunction.funcConvStrToInt(varFilial.NSUNFSe);
            }
            return varListSize;
        }
    }
}
