/*
 * Runs the monitor's tray side and its menu and toolbar handlers. On closing, the form may hide to
 * the notification area instead of exiting, and timerCheckScan keeps scanning there. The tray icon
 * and menu bring it back through funcShowScreen. The chosen scan interval is stored in the
 * configuration record, which the timer reads on each tick. Dialogs opened from menus reload data
 * after they close. Feature handlers check a feature type for "LOCK" before acting. Tree helpers
 * fill report totals and the audit filter. Exceptions are swallowed unless clsFunction.IsAdmin, in
 * which case they are rethrown.
 */
namespace Monitor {
  using data.fiscal.io;
  using Microsoft.Web.WebView2.WinForms;
  using plugin.fiscal.io;
  using srv.fiscal.io;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics.Eventing.Reader;
  using System.Diagnostics.Tracing;
  using System.Diagnostics;
  using System.Drawing;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Timers;
  using System.Windows.Forms;
  using util.fiscal.io;

  // References
  using DocViewer = screen.fiscal.io.frmDocViewer;
  using frmFilial = manager.fiscal.io.frmFilial;

  public partial class frmMonitor : Form {
    #region Corpo Formulário [FormClosing*]

    /// <summary>
    /// Decides between hiding to the tray and really closing. The form hides only when the user
    /// closes it or a pipe shutdown is forced, and then only if four things hold: NotAutoStartup
    /// compares equal to empty or "N", there was no startup error, the database is local, and the
    /// shutdown was not forced by the pipe. In every other case the tray icon is disposed and the
    /// scan timer stops. Any other close reason, such as a system shutdown, skips saving the grid
    /// columns.
    /// </summary>
    private void frmMonitor_FormClosing(object sender, FormClosingEventArgs e) {
      try {
        // The async call runs on the thread pool and the handler blocks on Result, so its
        // continuations need no UI thread. That lets the synchronous closing handler wait without
        // deadlocking.
        clsReturn varclsReturnAutoStartup = Task.Run(async () => await manager.fiscal.io.clsManGeral.funcSetAutoStartupAsync()).Result;

        // This usage record is fire-and-forget: closing does not wait for it, and its exceptions
        // are not seen here.
        Task.Run(async () => {
          await varclsUserUsageService.funcRegisterAsync(pClosing: true);
        });

        string varNotAutoStartup = varclsReturnAutoStartup.GetValue("NotAutoStartup");
        // Stored so funcShowScreen can restore this state when the window is brought back
        // minimized.
        varWindowState = WindowState;
        if (e.CloseReason == CloseReason.UserClosing || _IsShutdownForcedByPipe) {
          // Column layouts are saved before either branch, so they persist whether the form hides
          // or really closes.
          funcSaveTabsColumnsData();
          // Iniciar sem iniciar o monitor na inicialização do usuário e sem falha inicial...
          if (clsFunction.IsEqual(varNotAutoStartup, "", "N", false) && !varStartupError && varDbaFactory.funcIsLocalDba() && !_IsShutdownForcedByPipe) {
            notifyScan.Visible = true;
            this.Visible = false;
            timerCheckScan.Enabled = true;
            // Cancelling keeps the form and its timer alive while hidden. The process then drops
            // to Idle priority, and varFormIsIdle records the result of that call.
            e.Cancel = true;
            varFormIsIdle = clsFunction.funcSetProcessPriority(ProcessPriorityClass.Idle);
          } else {
            // Pools are cleared in the background; the close carries on without waiting for it.
            Task.Run(async () => {
              (await varDbaFactory.funcGetClassAsync())?.funcClearAllPools();
            });
            notifyScan.Visible = false;
            // Disposing the icon removes it from the notification area once the process ends.
            notifyScan.Dispose();
            timerCheckScan.Enabled = false;
          }
        } else {
          notifyScan.Visible = false;
          notifyScan.Dispose();
          timerCheckScan.Enabled = false;
        }
      } catch (Exception) {
        // Only an administrator sees the exception; for everyone else closing goes on as if
        // nothing failed.
        if (clsFunction.IsAdmin) {
          throw;
        }
      }
    }

    /// <summary>
    /// Each tab is expected to hold a container whose first child is the grid. The grid's public
    /// method funcSaveColumns is found by name through reflection and invoked with no arguments.
    /// Tabs without that nesting, or grids without that method, are skipped. Each tab has its own
    /// try, so one failing grid does not stop the others from saving.
    /// </summary>
    private void funcSaveTabsColumnsData() {
      foreach (TabPage varTabPage in this.tabContent.TabPages) {
        try {
          if (varTabPage.Controls.Count <= 0) {
            continue;
          }

          Control varDataGridViewTable = varTabPage.Controls[0];
          if (varDataGridViewTable.Controls.Count <= 0) {
            continue;
          }

          // GetMethod by name alone searches public methods only. If the name is overloaded it
          // throws, which the per-tab catch absorbs.
          MethodInfo varDynMethodInfo = varDataGridViewTable.Controls[0].GetType().GetMethod("funcSaveColumns");
          if (varDynMethodInfo != null) {
            varDynMethodInfo.Invoke(varDataGridViewTable.Controls[0], new object[] { });
          }
        } catch {
          if (clsFunction.IsAdmin) {
            throw;
          }
        }
      }
    }

    #endregion Corpo Formulário [FormClosing*]


    private async void notifyMktBanner_BalloonTipClicked(object sender, EventArgs e) {
      try {
        // A null Tag becomes an empty string. Any Tag that does not parse to an area ends the
        // handler quietly.
        if (!clsMktBannerUiHelper.funcTryParseNotifyTag(notifyMktBanner.Tag == null ? string.Empty : notifyMktBanner.Tag.ToString(), out string varAreaTopo)) {
          return;
        }

        await funcHandleMktBannerNotifyClickAsync(varAreaTopo);
      } catch (Exception) {
        if (clsFunction.IsAdmin) {
          throw;
        }
      }
    }

    /// <summary>
    /// Mirrors the click handler, but for a balloon the user dismissed. It parses the same Tag and
    /// hands the area to the closed-notification logic.
    /// </summary>
    private async void notifyMktBanner_BalloonTipClosed(object sender, EventArgs e) {
      try {
        if (!clsMktBannerUiHelper.funcTryParseNotifyTag(notifyMktBanner.Tag == null ? string.Empty : notifyMktBanner.Tag.ToString(), out string varAreaTopo)) {
          return;
        }

        await funcHandleMktBannerNotifyClosedAsync(varAreaTopo);
      } catch (Exception) {
        if (clsFunction.IsAdmin) {
          throw;
        }
      }
    }

    /// <summary>
    /// Brings the window back from the tray. Callers do not await it because it is async void, so
    /// the window shows at once and the awaited steps after Activate finish later. Those steps are:
    /// registering usage, an optional company dialog, reloading the company list, and resetting
    /// process priority from the ClientThreadPrior parameter, with High as the fallback.
    /// </summary>
    public async void funcShowScreen(bool pShowCompany = false) {
      varStartInHideMode = false;
      bool varTopMost = TopMost;
      notifyScan.Visible = false;
      if (WindowState.Equals(FormWindowState.Minimized)) {
        WindowState = varWindowState;
      }

      ShowInTaskbar = true;
      // TopMost is forced on just long enough to raise the window above others, then set back to
      // the caller's previous value.
      TopMost = true;
      Visible = true;
      Show();
      Activate();
      TopMost = varTopMost;

      await varclsUserUsageService.funcRegisterAsync();
      if (pShowCompany) {
        // The dialog opens on the currently selected company and is disposed once it closes.
        frmFilial varfrmFilial = new(await funcGetFilialSelectedAsync()) { TopMost = true };
        varfrmFilial.ShowDialog(this);
        varfrmFilial.Dispose();
      }

      await funcLoadFiliaisAsync();
      string varAppPriority = await _clsDataParam.funcGetAsync("ClientThreadPrior", pNullAccept: true, pMaskField: false, pSecondCrypt: false);
      // Undoes the Idle priority set when hiding to the tray.
      varFormIsIdle = !clsFunction.funcSetProcessPriority(varAppPriority, ProcessPriorityClass.High);
    }

    private void notifyScan_Click(object sender, EventArgs e) {
      // On Windows NotifyIcon.Click passes MouseEventArgs; Mono passes a plain EventArgs for either
      // button, after it has opened the context menu on a right-click. Right-click is left for the
      // context menu.
      if (e is MouseEventArgs varMouse ? varMouse.Button.Equals(MouseButtons.Left) : !contextMenuScan.Visible) {
        funcShowScreen();
      }
    }

    private void notifyScan_DoubleClick(object sender, EventArgs e) {
      // É executado após clicar em (Abrir)
      // Aqui não terá contato com o cliente...
      funcShowScreen();
    }

    // Aberto pela notificação clicável
    private void tsmShowMonitor_Click(object sender, EventArgs e) {
      funcShowScreen();
    }

    /// <summary>
    /// Each interval menu item carries its scan-type code in Tag. Passing the source "tsmScanTimer"
    /// makes the combo box follow the menu choice.
    /// </summary>
    private async void tsmScanTimer_Click(object sender, EventArgs e) {
      ToolStripMenuItem varToolStripMenuItem = (ToolStripMenuItem)sender;
      if (varToolStripMenuItem == null) {
        return;
      }

      string varDocScanType = (string)varToolStripMenuItem.Tag;
      await funcSetTimeScanMenuAsync("tsmScanTimer", varDocScanType);
    }

    /// <summary>
    /// Normalises the scan type, syncs the combo box and the menu check images, and saves the value
    /// to the configuration record. An empty value becomes EACH_1HOUR. SCAN_DISAB also becomes
    /// EACH_1HOUR when _HasFiscalServer is set. Example: "SCAN_DISAB" with a fiscal server stores
    /// EACH_1HOUR and checks tsmScanEach1Hour; without a fiscal server it stores SCAN_DISAB and
    /// checks tsmScanManually. The method returns true once the update finishes; failures propagate
    /// to the caller.
    /// </summary>
    private async Task<bool> funcSetTimeScanMenuAsync(string pSource, string pDocScanType) {
      string varDocScanType = clsFunction.funcGetValue(pDocScanType, "");
      if (clsFunction.IsEmpty(varDocScanType)) {
        varDocScanType = "EACH_1HOUR"; // default
      } else if (_HasFiscalServer && clsFunction.IsEqual(varDocScanType, "SCAN_DISAB")) {
        // Número de CNPJ(x) exigem que a sincronização esteja habilitada no Monitor
        varDocScanType = "EACH_1HOUR"; // default
      }

      // When the call comes from cbTimerScan itself, its selection is left as it is.
      if (!clsFunction.IsEqual(pSource, "cbTimerScan")) {
        this.cbTimerScan.SelectedValue = varDocScanType;
      }

      // Limpa todos os "VISTOS" do menu de intervalo de busca
      tsmScanEach1Hour.Image = tsmScanEach2Hour.Image = null;
      tsmScanEach3Hour.Image = tsmScanEach6Hour.Image = tsmScanManually.Image = null;
      // A code matching none of the known values falls to the last branch, which checks the hourly
      // item. The unmatched code itself is still what gets saved below.
      if (clsFunction.IsEqual(varDocScanType, "EACH_1HOUR")) {
        tsmScanEach1Hour.Image = Resources.image_ok;
      } else if (clsFunction.IsEqual(varDocScanType, "EACH_2HOUR")) {
        tsmScanEach2Hour.Image = Resources.image_ok;
      } else if (clsFunction.IsEqual(varDocScanType, "EACH_3HOUR")) {
        tsmScanEach3Hour.Image = Resources.image_ok;
      } else if (clsFunction.IsEqual(varDocScanType, "EACH_6HOUR")) {
        tsmScanEach6Hour.Image = Resources.image_ok;
      } else if (clsFunction.IsEqual(varDocScanType, "SCAN_DISAB")) {
        tsmScanManually.Image = Resources.image_ok;
      } else {
        tsmScanEach1Hour.Image = Resources.image_ok;
      }

      // The record is read, changed and written back whole. timerCheckScan_Elapsed reads
      // DocScanType from this same record on each tick.
      clsDataConfig varclsDataConfig = new();
      Configuration varclsConfiguration = await varclsDataConfig.funcGetItemByKeyAsync();
      varclsConfiguration.DocScanType = varDocScanType;
      await varclsDataConfig.funcUpdateAsync(varclsConfiguration);
      return true;
    }

    /// <summary>
    /// Opens configuration only if access to "CONFIG-MANAGER" is granted. Afterwards the screen is
    /// refreshed and the timer tasks restarted, so the new settings apply without a restart.
    /// </summary>
    private async void tsmShowConfig_Click(object sender, EventArgs e) {
      if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("CONFIG-MANAGER", pAutoFocus: true)) {
        return;
      }

      manager.fiscal.io.frmConfig varfrmConfig = new(manager.fiscal.io.frmConfig.enTabConfig.RightNow);
      varfrmConfig.ShowDialog(this);
      varfrmConfig.Dispose();

      await funcSyncUpdateScreenAsync(false, false);
      await funcStartTimerTaskRunAsync();
    }

    private async void tsmShowChannelManager_Click(object sender, EventArgs e) {
      // Same access gate as the configuration menu, here for "CHANNEL-MANAGER".
      if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("CHANNEL-MANAGER", pAutoFocus: true)) {
        return;
      }

      frmChannelManager varfrmCham = new(pUserAction: "");
      varfrmCham.ShowDialog(this);
      varfrmCham.Dispose();

      await funcLoadConsFiscalAsync(); // Recarrega os dados para mudanças de IP e porta na tela principal
      // The workers run again with the reloaded IP and port values.
      funcCallBackgroundWorkers(true, true);
    }

    private async void tsmShowTaskManager_Click(object sender, EventArgs e) {
      // The task manager check also passes the "VIEW" period, and the dialog opens with pIsStartup
      // false.
      if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("TASK-MANAGER", pPeriod: "VIEW", pAutoFocus: true)) {
        return;
      }

      manager.fiscal.io.frmTaskManager varfrmTmgr = new(pIsStartup: false);
      varfrmTmgr.ShowDialog(this);
      varfrmTmgr.Dispose();

      // Same reload as after the channel manager, since tasks can change the same IP and port
      // values.
      await funcLoadConsFiscalAsync(); // Recarrega os dados para mudanças de IP e porta na tela principal
      funcCallBackgroundWorkers(true, true);
    }

    private void tsmSair_Click(object sender, EventArgs e) {
      notifyScan.Dispose(); notifyMktBanner.Dispose(); // the tray icons leave before the exit, not from their finalizers (Mono's NotifyIcon joins no container)
      Dispose(); // so do the form's other components and controls: the toolbars' hosted controls, from their finalizers, lay out a form whose images and X11 connection are gone
      // Exiting this way does not go through Close, so FormClosing's hide-to-tray branch and
      // column saving do not run.
      Environment.Exit(0);
    }

    /// <summary>
    /// Runs on each tick of timerCheckScan. It does nothing until the form's objects are loaded,
    /// while scanning is disabled, or while clsSrvGeral.funcIsTimeToScan says it is not yet time.
    /// During a scan the timer is stopped so ticks cannot start a second scan.
    /// </summary>
    private async void timerCheckScan_Elapsed(object sender, ElapsedEventArgs e) {
      clsReturn varclsRetFunc = new();
      try {
        if (!varObjectsLoaded) {
          return;
        }

        clsDataConfig varclsDataConfig = new();
        Configuration varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync();
        if (clsFunction.IsEqual(varclsConfig.DocScanType, "SCAN_DISAB")) {
          return;
        }

        if (!clsSrvGeral.funcIsTimeToScan(varclsConfig)) {
          return;
        }

        timerCheckScan.Enabled = false;
        timerCheckScan.Stop();

        varclsRetFunc = await funcScanDocsByNotificationAsync(pCheckAutoScan: true);
      } catch (Exception Ex) {
        varclsRetFunc.AddException(Ex);
        if (clsFunction.IsAdmin) {
          throw;
        }
      } finally {
        // The finally block also runs after the early returns above, so the timer is enabled and
        // started again on every tick, not only after a scan.
        timerCheckScan.Enabled = true;
        timerCheckScan.Start();
      }

      // Exibir esse erro somente caso seja administrador
      if (clsFunction.IsAdmin && varclsRetFunc.HasError) {
        screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsRetFunc, pIsError: false); // Estava dizendo que é erro mas é usado só pra exibir como mensagem no log
      }
    }

    /// <summary>
    /// With no company registered, it shows a balloon asking for one and tags the tray icon
    /// "CADEMP" instead of scanning. Otherwise it runs the same scan as a user action, passing
    /// pCheckAutoScan. Either way LastDocScan is then stamped and the tray tooltip reset. Errors go
    /// into the returned clsReturn for non-administrators.
    /// </summary>
    private async Task<clsReturn> funcScanDocsByNotificationAsync(bool pCheckAutoScan) {
      clsReturn varclsReturn = new();
      try {
        // Exibe mensagem para inserir nova filial ou rever as filiais cadastradas
        IEnumerable<FilialView> varDataList = await new clsDataFilial().funcGetListAsync(false, false);
        if (!varDataList.Any()) {
          notifyScan.BalloonTipText = "[Fiscal.io]. Cadastre alguma EMPRESA para" + Environment.NewLine +
            "iniciarmos a busca dos documentos na SEFAZ" + Environment.NewLine + "Você pode utilizar um Certificado Digital A1 ou A3";
          notifyScan.ShowBalloonTip(150);
          notifyScan.Tag = "CADEMP";
        } else {
          varclsReturn = await funcScanDocsByUserAction(null, false, pCheckAutoScan, false);
        }

        clsDataConfig varclsDataConfig = new();
        Configuration varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync();
        // The zzz specifier adds the local UTC offset, for example "-03:00", so the stored time
        // carries its zone.
        varclsConfig.LastDocScan = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        await varclsDataConfig.funcUpdateAsync(varclsConfig);

        notifyScan.Text = "Fiscal.io Monitor";
      } catch (Exception Ex) {
        varclsReturn.AddException(Ex);
        if (clsFunction.IsAdmin) {
          throw;
        }
      }
      return varclsReturn;
    }

    /// <summary>
    /// Async void, so the caller continues before the viewer opens. It stops silently on a failed
    /// startup check, a missing tab manager, or no selected tab. Otherwise it loads the documents
    /// for the selected tab and opens the viewer with the requested PDF, XML and EDI flags.
    /// </summary>
    private async void funcShowDocViewerAsync(bool pShowPDF, bool pShowXML, bool pShowEDI) {
      // Verifica se não houve erro de conexão com o banco de dados.
      if (!await funcCheckInitialStartupAsync()) {
        return;
      }

      if (varclsTabManager == null) {
        return;
      }

      // Recupera os dados do Filial/Reports selecionado na TabManager
      intDocTabData varDocTabData = varclsTabManager.Selected();
      if (varDocTabData == null) {
        return;
      }

      List<Document> varListAuxDocument = await funcGetDocListAsync(varDocTabData, false, true);
      await clsMonGeral.funcDocViewerAsync(this, varListAuxDocument, pShowPDF: pShowPDF, pShowXML: pShowXML, pShowEDI: pShowEDI);
      funcShowBannerNFSeIfLocked();
    }

    /// <summary>
    /// Each event button passes the same pattern to funcEventConfirmAsync: the document types the
    /// event applies to, plus the event code taken from clsDFeCodes.
    /// </summary>
    private async void tsbEventoCTeDesacordo_Click(object sender, EventArgs e) {
      // 610110
      List<string> varDynDocTypes = new() { "CTe", "CTeOs" };
      string varDynEventCode = new clsDFeCodes().GetCTeDisagree();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    private async void tsbEventoCTeDesacordoCanc_Click(object sender, EventArgs e) {
      // 610111
      List<string> varDynDocTypes = new() { "CTe", "CTeOs" };
      string varDynEventCode = new clsDFeCodes().GetCTeDisagreeCanc();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    private async void tsbEventosNFeCiencia_Click(object sender, EventArgs e) {
      // 210210
      List<string> varDynDocTypes = new() { "NFe" };
      string varDynEventCode = new clsDFeCodes().GetNFeAcknow();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    private async void tsbEventosNFeConfirmacao_Click(object sender, EventArgs e) {
      // 210200
      List<string> varDynDocTypes = new() { "NFe" };
      string varDynEventCode = new clsDFeCodes().GetNFeConfirm();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    private async void tsbEventosNFeNaoRealizada_Click(object sender, EventArgs e) {
      // 210240
      List<string> varDynDocTypes = new() { "NFe" };
      string varDynEventCode = new clsDFeCodes().GetNFeDisagree();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    private async void tsbEventosNFeDesconhecida_Click(object sender, EventArgs e) {
      // 210220
      List<string> varDynDocTypes = new() { "NFe" };
      string varDynEventCode = new clsDFeCodes().GetNFeUnknow();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    /// <summary>
    /// The NFSe event buttons first add to a click counter. They then request the feature type
    /// fresh, because of pAlwaysRequest. A type containing "LOCK" opens the sales action and sends
    /// no event.
    /// </summary>
    private async void tsbEventosNFSeConfirmacao_Click(object sender, EventArgs e) {
      // Teste de Veracidade NFSeIn...
      string varFeatureIdCode = clsFeatureService.consFeatScanDocNFSeIn;
      await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");
      string varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode, pAlwaysRequest: true);
      if (clsFunction.Contains(varFeatType, "LOCK")) {
        await new manager.fiscal.io.clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
        return;
      }

      List<string> varDynDocTypes = new() { "NFSe" };
      string varDynEventCode = new clsDFeCodes().GetNFSeConfirm();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    /// <summary>
    /// Same lock gate and click counter as the confirmation button, then sends the disagreement
    /// event for NFSe.
    /// </summary>
    private async void tsbEventosNFSeRecusa_Click(object sender, EventArgs e) {
      // Teste de Veracidade NFSeIn...
      string varFeatureIdCode = clsFeatureService.consFeatScanDocNFSeIn;
      await _clsDataParam.funcAddCounterAsync(varFeatureIdCode + "-CLICKS");
      string varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatureIdCode, pAlwaysRequest: true);
      if (clsFunction.Contains(varFeatType, "LOCK")) {
        await new manager.fiscal.io.clsManGeral().funcGetSalesActionAsync(this, varFeatureIdCode);
        return;
      }

      List<string> varDynDocTypes = new() { "NFSe" };
      string varDynEventCode = new clsDFeCodes().GetNFSeDisagree();
      await funcEventConfirmAsync(varDynDocTypes, varDynEventCode, true);
    }

    /// <summary>
    /// Strips the plan suffixes to get the base feature id. Example: "SEARCH-CKB-LOCK-PAYED" loses
    /// "-CKB" to give "SEARCH-LOCK-PAYED", then loses "-PAYED" to give "SEARCH-LOCK". Replace
    /// removes each occurrence anywhere in the string, not only at the end. The order matters,
    /// since "-CKB" is removed before the other suffixes.
    /// </summary>
    private string funcGetFeatExId(string pFeatExtId) {
      // Recuperar o 'OBJ-SHOW-TAG' removendo os acréscimos para recupear apenas a funcionalidade básica
      // Acréscimos
      // SEARCH-CKB-LOCK -CKB
      // SEARCH-CKB-LOCK -LOCKED
      // SEARCH-CKB-LOCK -PAYED
      // SEARCH-CKB-LOCK -FREE
      // SEARCH-CKB-LOCK -TRIAL
      string varIdCode = clsFunction.funcGetValue(pFeatExtId);
      // Emptiness is tested on the raw parameter, not on the value funcGetValue returned.
      if (clsFunction.IsEmpty(pFeatExtId)) {
        return string.Empty;
      }

      varIdCode = varIdCode.Replace("-CKB", "");
      varIdCode = varIdCode.Replace("-LOCKED", "");
      varIdCode = varIdCode.Replace("-PAYED", "");
      varIdCode = varIdCode.Replace("-FREE", "");
      varIdCode = varIdCode.Replace("-TRIAL", "");
      return varIdCode;
    }

    /// <summary>Tenta mostrar a mensagem de recurso LOCK, pelo lado do cliente</summary>
    private async Task<bool> funcFeatureSelectedIsLockedAsync(TreeNode pNode) {
      // Validações...
      if (pNode == null) {
        return false;
      }

      // A node counts only when it has both a Name and a Tag. The feature id comes from the Tag
      // when the Tag contains "-FUNC-", and from the Name otherwise. While the sales action is
      // awaited, the node is drawn as locked with a highlight colour, a locker icon and italics.
      // It is then restored, but with a regular font rather than its previous NodeFont. Returning
      // true tells the caller to stop.
      string varNodeName = clsFunction.funcGetValue(pNode.Name);
      if (clsFunction.IsEmpty(varNodeName)) {
        return false;
      }

      string varNodeTag = clsFunction.funcGetValue(pNode.Tag);
      if (clsFunction.IsEmpty(varNodeTag)) {
        return false;
      }

      // Monitor -> -FUNC- show funcionalidade parametrizada
      string varFeatName = varNodeName;
      if (clsFunction.Contains(varNodeTag, "-FUNC-")) {
        varFeatName = varNodeTag;
      }

      // Recupera o nome da funcionalidade sem os acréscimos
      string varIdCode = funcGetFeatExId(varFeatName);
      if (clsFunction.IsEmpty(varIdCode)) {
        return false;
      }

      // Exibe se o nome da funcionalidade ainda não estiver licenciado...
      bool varFeatureIsLocked = false;
      // Contains also matches "LOCKED", so either suffix marks the feature as locked.
      if (clsFunction.Contains(varNodeName, "LOCK")) {
        varFeatureIsLocked = true;
      } else if (clsFunction.Contains(varNodeTag, "LOCK")) {
        varFeatureIsLocked = true;
      }

      if (!varFeatureIsLocked) {
        return false;
      }

      // ID da Funcionalidade exclusiva de suporte (Estilo de acesso negado)
      Color varForeColor = pNode.ForeColor;
      int varImageIcon = pNode.ImageIndex;
      pNode.ForeColor = SystemColors.Highlight; // Cor escura no fundo cinza
      pNode.ImageIndex = pNode.SelectedImageIndex = clsFunction.icon_locker;
      // A new Font is built from the TreeView's own font each time the style is swapped.
      pNode.NodeFont = new Font(pNode.TreeView.Font.FontFamily, pNode.TreeView.Font.Size, FontStyle.Italic);
      await new manager.fiscal.io.clsManGeral().funcGetSalesActionAsync(this, varIdCode);
      pNode.ForeColor = varForeColor;
      pNode.NodeFont = new Font(pNode.TreeView.Font.FontFamily, pNode.TreeView.Font.Size, FontStyle.Regular);
      pNode.ImageIndex = pNode.SelectedImageIndex = varImageIcon;
      return true; // Funcionalidade bloqueada
    }

    /// <summary>
    /// Synchronous counterpart for company nodes. Only a Name containing "FILIAL-OPEN-LOCKED"
    /// triggers it. The node takes the same locked styling while the limit dialog is open modally
    /// without an owner. ForeColor, BackColor, icon and a regular font are then put back, and true
    /// is returned.
    /// </summary>
    private bool funcFilialOpenIsLocked(TreeNode pNode) {
      // Validações...
      if (pNode == null) {
        return false;
      }

      string varNodeName = clsFunction.funcGetValue(pNode.Name);
      if (clsFunction.IsEmpty(varNodeName)) {
        return false;
      }

      // Exibe se o nome da funcionalidade ainda não estiver licenciado...
      bool varFeatureIsLocked = false;
      if (clsFunction.Contains(varNodeName, "FILIAL-OPEN-LOCKED")) {
        varFeatureIsLocked = true;
      }

      if (!varFeatureIsLocked) {
        return false;
      }

      // ID da Funcionalidade exclusiva de suporte (Estilo de acesso negado)
      Color varForeColor = pNode.ForeColor;
      Color varForeBGColor = pNode.BackColor;
      int varImageIcon = pNode.ImageIndex;
      pNode.ForeColor = SystemColors.Highlight; // Cor escura no fundo cinza
      pNode.ImageIndex = pNode.SelectedImageIndex = clsFunction.icon_locker;
      pNode.NodeFont = new Font(pNode.TreeView.Font.FontFamily, pNode.TreeView.Font.Size, FontStyle.Italic);

      using (screen.fiscal.io.frmLimitReached varfrmLimitReached = new()) {
        varfrmLimitReached.ShowDialog();
        varfrmLimitReached.Dispose();
      }

      pNode.ForeColor = varForeColor;
      pNode.BackColor = varForeBGColor;
      pNode.NodeFont = new Font(pNode.TreeView.Font.FontFamily, pNode.TreeView.Font.Size, FontStyle.Regular);
      pNode.ImageIndex = pNode.SelectedImageIndex = varImageIcon;
      return true; // Funcionalidade bloqueada
    }

    private void tsbSearchHelp_Click(object sender, EventArgs e) {
      // Mostra mensagem de ajuda do usuário
      frmHelpSearchTerm varfrmHelpSearchTerm = new();
      varfrmHelpSearchTerm.ShowDialog(this);
      varfrmHelpSearchTerm.Dispose();
    }

    /// <summary>
    /// Picks the free or paid support form from the support feature's type, freshly requested. A
    /// type containing "LOCK" gets the free form. The click is counted before the chosen form
    /// opens.
    /// </summary>
    private async void tsbSupport_Click(object sender, EventArgs e) {
      if (!await funcCheckInitialStartupAsync()) {
        return;
      }

      string varFeatExtId = clsFeatureService.consSupportPriority;
      string varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varFeatExtId, pAlwaysRequest: true);
      Form varfrmHelpSupport = new();
      if (varFeatType.Contains("LOCK")) {
        varfrmHelpSupport = new screen.fiscal.io.frmHelpSupportFree();
      } else {
        varfrmHelpSupport = new screen.fiscal.io.frmHelpSupportPayed();
      }

      await _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS");
      varfrmHelpSupport.ShowDialog(this);
      varfrmHelpSupport.Dispose();
    }

    /// <summary>
    /// Async void, called without awaiting. It needs a filter and a non-empty ShowReportSum
    /// parameter. For each child of "RootReports" it fetches the feature type and totals, keeping
    /// results that have an ObjectId. Each matched child is then rebuilt with two colored subnodes:
    /// value first, then quantity. Example: a child with QuantNum 0 collapses; one with QuantNum 3
    /// expands and sets varShowMore. Only with pShowMore and at least one count above 1 is the
    /// StatusRep panel sent the totals for detail.
    /// </summary>
    private async void funcCalcRepTotalAsync(clsDataFilter pclsDataFilter, bool pShowMore) {
      try {
        // valida se utiliza somente TreeView como Filtro de Documentos pelo Usuário
        if (pclsDataFilter == null) {
          return;
        }

        // Verifica parametro que carrega os totais
        List<clsObjData> varResultList = new(); // resultado com dados... para nâo travar...
        string varShowReportSum = await _clsDataParam.funcGetAsync("ShowReportSum", true, false, false);
        if (clsFunction.IsEmpty(varShowReportSum)) {
          return;
        }

        List<string> varListTreeLocked = new();
        int varListTreeNodeIndex = this.trvFeatures.Nodes.IndexOfKey("RootReports");
        if (varListTreeNodeIndex < 0) {
          return;
        }

        TreeNode varRootNode = this.trvFeatures.Nodes[varListTreeNodeIndex];
        if (varRootNode == null) {
          return;
        }

        // Recupera as quantidades e valores...
        string varFeatType;
        clsObjData varclsResult;
        // Data is fetched before BeginUpdate, so the tree stays responsive during these awaited
        // queries.
        foreach (TreeNode varTreeNode in varRootNode.Nodes) {
          varFeatType = await varclsFeatService.funcGetFeatTypeAsync(varTreeNode.Name, pAlwaysRequest: true);
          varclsResult = await pclsDataFilter.funcGetDataAsync(varTreeNode.Name, varFeatType);
          if ((varclsResult == null) || clsFunction.IsEmpty(varclsResult.ObjectId)) {
            continue;
          }

          varResultList.Add(varclsResult);
        }

        // Atualiza os nós da Raiz...
        this.trvFeatures.SuspendLayout();
        this.trvFeatures.BeginUpdate();
        bool varShowMore = false;
        foreach (TreeNode varTreeNode in varRootNode.Nodes) {
          // Results are matched back to nodes by ObjectId equal to the node's Name. Nodes without
          // a result keep their old subnodes.
          varclsResult = varResultList.FirstOrDefault(r => r.ObjectId.Equals(varTreeNode.Name));
          if (varclsResult == null) {
            continue;
          }

          varTreeNode.Nodes.Clear();
          Color varFeatColor = varclsFeatService.funcGetTotalColor(varTreeNode.Name);
          TreeNode varNodeVALUESTR = clsFunction.funcGetDefaultNode(varTreeNode.Name, "", varTreeNode.Tag);
          varNodeVALUESTR.Text = varclsResult.ValueStr;
          varNodeVALUESTR.ForeColor = varFeatColor;
          varTreeNode.Nodes.Add(varNodeVALUESTR);
          TreeNode varNodeQUANTSTR = clsFunction.funcGetDefaultNode(varTreeNode.Name, "", varTreeNode.Tag);
          varNodeQUANTSTR.Text = varclsResult.QuantStr;
          varNodeQUANTSTR.ForeColor = varFeatColor;
          varTreeNode.Nodes.Add(varNodeQUANTSTR);
          if (varclsResult.QuantNum > 0) {
            varTreeNode.Expand();
          } else {
            varTreeNode.Collapse();
          }

          // Só busca o detalhado para funcionalidades válidas e com registros
          if (varclsResult.QuantNum > 1) {
            varShowMore = true;
          }
        }

        this.trvFeatures.EndUpdate();
        this.trvFeatures.ResumeLayout();
        // Falls back to selecting the first root node so there is always a visible selection when
        // the tree has nodes.
        if ((this.trvFeatures.SelectedNode == null) && (this.trvFeatures.Nodes.Count > 0)) {
          this.trvFeatures.SelectedNode = this.trvFeatures.Nodes[0];
        }

        if (this.trvFeatures.SelectedNode != null) {
          this.trvFeatures.SelectedNode.EnsureVisible();
        }

        if (!pShowMore) {
          return;
        }

        if (!varShowMore) {
          return;
        }

        // Excutar provedor de Background para mostrar mais informação dos documentos...
        clsTaskStatus varclsTaskStatus = new();
        varclsTaskStatus.Show = true;
        varclsTaskStatus.Reload = true;
        varclsTaskStatus.FormName = enPanelName.StatusRep;
        varclsTaskStatus.TotalList = varResultList;
        funcSetTaskStatus(varclsTaskStatus);
      } catch (Exception) {
        if (clsFunction.IsAdmin) {
          throw;
        }
      } finally {
        trvFeatures.EndUpdate();
        trvFeatures.ResumeLayout();
      }
    }

    /// <summary>
    /// Replaces the "RootFilterByAudit" root with the node the filter builds from it. A missing
    /// filter or root returns an empty clsReturn. For non-administrators, failures are recorded in
    /// the return value; administrators get the exception rethrown before it is recorded.
    /// </summary>
    private async Task<clsReturn> funcSyncAuditNodeDataAsync(clsDataFilter pclsDataFilter) {
      clsReturn varclsReturnFunc = new();
      try {
        // valida se utiliza somente TreeView como Filtro de Documentos pelo Usuário
        if (pclsDataFilter == null) {
          return varclsReturnFunc;
        }

        // Apaga os totais dos Relatórios...
        List<string> varListTreeLocked = new();
        int varListTreeNodeIndex = this.trvFeatures.Nodes.IndexOfKey("RootFilterByAudit");
        if (varListTreeNodeIndex < 0) {
          return varclsReturnFunc;
        }

        TreeNode varRootNode = this.trvFeatures.Nodes[varListTreeNodeIndex];
        if (varRootNode == null) {
          return varclsReturnFunc;
        }

        // Atualiza os nós da Raiz...
        this.trvFeatures.SuspendLayout();
        this.trvFeatures.BeginUpdate();

        TreeNode varNodeRootFilterByAudit = await pclsDataFilter.funcAddFilterByAuditAsync(varRootNode);
        // Removing and then inserting at the saved index keeps the audit root in the same position
        // among the roots.
        this.trvFeatures.Nodes.Remove(varRootNode);
        this.trvFeatures.Nodes.Insert(varListTreeNodeIndex, varNodeRootFilterByAudit);

        this.trvFeatures.EndUpdate();
        this.trvFeatures.ResumeLayout();
      } catch (Exception Ex) {
        if (clsFunction.IsAdmin) {
          throw;
        }

        varclsReturnFunc.AddException(Ex);
      } finally {
        trvFeatures.EndUpdate();
        trvFeatures.ResumeLayout();
      }

      return varclsReturnFunc;
    }

    private async void tsbSyncronize_Click(object sender, EventArgs e) {
      await funcLicenseSyncFiscalAsync();
    }

    /// <summary>
    /// Toggles the stored flag between "X" and empty, then updates the check mark to match. The
    /// company list is reloaded so the new order shows.
    /// </summary>
    private async void tsmOrderByDesct_Click(object sender, EventArgs e) {
      if (tsmOrderByDesct.Checked) {
        await _clsDataParam.funcSetAsync("FILIAL_ORDERBY_DESCT", "", false, false);
        tsmOrderByDesct.Checked = false;
      } else {
        // X = maior para o menor
        await _clsDataParam.funcSetAsync("FILIAL_ORDERBY_DESCT", "X", false, false);
        tsmOrderByDesct.Checked = true;
      }

      await funcLoadFiliaisAsync();
    }

    /// <summary>
    /// Same toggle as the order-by-description item, stored under FILIAL_ORDERBY_IDENT.
    /// </summary>
    private async void tsmOrderByIdent_Click(object sender, EventArgs e) {
      if (tsmOrderByIdent.Checked) {
        await _clsDataParam.funcSetAsync("FILIAL_ORDERBY_IDENT", "", false, false);
        tsmOrderByIdent.Checked = false;
      } else {
        // X = maior para o menor
        await _clsDataParam.funcSetAsync("FILIAL_ORDERBY_IDENT", "X", false, false);
        tsmOrderByIdent.Checked = true;
      }

      await funcLoadFiliaisAsync();
    }

    private void tsbSortFilial_Click(object sender, EventArgs e) {
      // Menu de Classificação da Empresa apresentado na tela principal
      contextSortFilial.Show(Cursor.Position);
    }

    /// <summary>
    /// On each tick, while the form is visible and loaded, with no fiscal server and a local
    /// database, the backup indicator is hidden for one second and shown again. The backup data is
    /// then refreshed. The database class is disposed when the using block ends.
    /// </summary>
    private async void timerBackupAdv_Elapsed(object sender, ElapsedEventArgs e) {
      if (!this.Visible) {
        return;
      }

      if (!varObjectsLoaded) {
        return;
      }

      if (_HasFiscalServer) {
        return;
      }

      try {
        clsDbaFactory varDBAFactory = new();
        using (intDatabase varclsDataBase = await varDBAFactory.funcGetClassAsync()) {
          if (!varclsDataBase.funcIsLocalDba()) {
            return;
          }

          picBackupSet.Visible = lkbBackupSet.Visible = false;
          lbkBckDate.Visible = false;
          await Task.Delay(1000); // flash
          picBackupSet.Visible = lkbBackupSet.Visible = true;
          lbkBckDate.Visible = true;
          await funcShowBackupDataAsync();
        }
      } catch {
        if (clsFunction.IsAdmin) {
          throw;
        }
      }
    }

    // Manutenção - PEGA
    private void lkbBackup_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // All three backup controls open the same screen. The call is not awaited, so the click
      // handler returns at once.
      funcLoadBackupScreenAsync();
    }

    private void lbBackup_Click(object sender, EventArgs e) {
      funcLoadBackupScreenAsync();
    }

    private void lbkBckDate_Click(object sender, EventArgs e) {
      funcLoadBackupScreenAsync();
    }
  }
}
