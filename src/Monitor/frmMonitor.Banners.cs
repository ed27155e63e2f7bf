/*
 * Drives the monitor form's marketing and alert surfaces: a tray balloon, modal dialogs and one
 * panel in the tab area. Each tick, the timer handler first tries a NOTIFY banner as a balloon.
 * Only when several form gates pass does it pick at most one item from invoice alert status,
 * certificate dialogs, NPS survey or POPUP banner. It then picks at most one panel: storage,
 * certificate, SqlLite or BANNER. The show, click and closed balloon handlers share
 * _mktBannerNotifyClickHandled and _mktBannerNotifyCustomIcon, and funcResetMktBannerNotifyIcon
 * returns the tray icon to its idle state. The remaining handlers open report tabs after startup
 * and access checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using data.fiscal.io;
using manager.fiscal.io;
using Monitor.PanelManager;
using screen.fiscal.io;
using srv.fiscal.io;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        /// <summary>
        /// Shows a banner as a tray balloon and reports failures through the returned clsReturn
        /// instead of throwing; any exception also triggers a tray reset so no half-built balloon
        /// stays visible.
        /// </summary>
        private async Task<clsReturn> funcShowMktBannerNotifyAsync(MktBanner pclsMktBanner)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                clsDataMktBanner varclsDataMktBanner = new clsDataMktBanner();

                // A null banner, a missing tray component or a disposed form returns an empty
                // result and shows nothing.
                if (pclsMktBanner == null || notifyMktBanner == null || this.IsDisposed) return varclsReturnFunc;

                // Clearing the flag for the new balloon lets the closed handler tell a dismissal
                // apart from a click on this balloon.
                _mktBannerNotifyClickHandled = false;
                // Releases a custom icon left by the previous banner before a new one is built, so
                // at most one custom icon is held in the field.
                funcResetMktBannerNotifyIcon();

                clsMktBannerService varclsMktBannerService = new clsMktBannerService();
                Icon varMktBannerIcon = await clsMktBannerUiHelper.funcTryCreateNotifyIconAsync(pclsMktBanner, varclsDataMktBanner);
                // When no icon can be built, the icon already set on the tray control stays in
                // place.
                if (varMktBannerIcon != null)
                {
                    // Kept in the field so funcResetMktBannerNotifyIcon can dispose it once the
                    // balloon ends.
                    _mktBannerNotifyCustomIcon = varMktBannerIcon;
                    notifyMktBanner.Icon = varMktBannerIcon;
                }

                // The show is registered before the balloon becomes visible; if registration
                // throws, the catch resets the tray and nothing is displayed.
                await clsMktBannerUiHelper.funcRegisterShowAsync(pclsMktBanner, varclsMktBannerService, varclsDataMktBanner, _clsDataParam);

                // The NotifyIcon must be visible for ShowBalloonTip to display anything.
                notifyMktBanner.Visible = true;
                notifyMktBanner.BalloonTipIcon = ToolTipIcon.Info;
                MktBannerResolvedTexts varMktBannerTexts = await clsMktBannerUiHelper.funcResolveBannerTextsAsync(pclsMktBanner);
                notifyMktBanner.BalloonTipTitle = clsMktBannerUiHelper.funcFormatNotifyTitle(varMktBannerTexts.Title);
                notifyMktBanner.BalloonTipText = clsMktBannerUiHelper.funcFormatNotifyMessage(varMktBannerTexts.Message, pclsMktBanner.mbActionType, pclsMktBanner.mbButtonText);
                notifyMktBanner.Tag = clsMktBannerUiHelper.funcGetNotifyTag(pclsMktBanner.mbBannerId);
                // The timeout is in milliseconds, here ten seconds, and Windows may apply its own
                // limits to it.
                notifyMktBanner.ShowBalloonTip(10000);
            }
            catch (Exception exc)
            {
                varclsReturnFunc.AddException(exc);
                // Reset errors are merged only when the reset itself failed, so the result can
                // carry both the original exception and a cleanup failure.
                clsReturn varclsReturnReset = funcResetMktBannerNotifyIcon();
                if (varclsReturnReset.HasError) varclsReturnFunc.AddRange(varclsReturnReset);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Disposes the custom icon, puts back the saved default icon and hides the tray icon.
        /// Calling it twice is harmless because the second call finds the field already null.
        /// </summary>
        private clsReturn funcResetMktBannerNotifyIcon()
        {
            clsReturn varclsReturnPrivate = new clsReturn();
            try
            {
                // The custom icon is released before the tray null check, so it is freed even when
                // the tray control is missing.
                if (_mktBannerNotifyCustomIcon != null)
                {
                    _mktBannerNotifyCustomIcon.Dispose();
                    _mktBannerNotifyCustomIcon = null;
                }

                if (notifyMktBanner == null) return varclsReturnPrivate;
                // Without a saved default icon the Icon property is left unchanged and only
                // visibility is switched off.
                if (_notifyMktBannerDefaultIcon != null) notifyMktBanner.Icon = _notifyMktBannerDefaultIcon;
                notifyMktBanner.Visible = false;
            }
            catch (Exception exc)
            {
                varclsReturnPrivate.AddException(exc);
            }
            return varclsReturnPrivate;
        }

        /// <summary>
        /// Handles a click on the balloon for the given banner id. It sets the click flag first, so
        /// the closed event that follows only resets the tray and records no close. An unknown
        /// banner id ends the method quietly.
        /// </summary>
        private async Task funcHandleMktBannerNotifyClickAsync(string pBannerId)
        {
            if (clsFunction.IsEmpty(pBannerId) || this.IsDisposed) return;

            try
            {
                _mktBannerNotifyClickHandled = true;

                clsDataMktBanner varclsDataMktBanner = new clsDataMktBanner();
                clsMktBannerService varclsMktBannerService = new clsMktBannerService();
                MktBanner varclsMktBanner = await varclsDataMktBanner.funcGetItemByBannerIdAsync(pBannerId);
                if (varclsMktBanner == null) return;

                // The helper receives this form and a delegate that runs funcShowScreen(false)
                // when the helper invokes it.
                await clsMktBannerUiHelper.funcExecuteNotifyClickAsync(this, varclsMktBanner, varclsMktBannerService, varclsDataMktBanner, delegate
                {
                    funcShowScreen(false);
                });
            }
            catch (Exception)
            {
                // On failure the tray is always reset; the exception reaches the awaiting caller
                // only for admins and is swallowed for everyone else.
                funcResetMktBannerNotifyIcon();
                if (clsFunction.IsAdmin) throw;
            }
        }

        /// <summary>
        /// Handles the balloon closing. After a click, it only clears the flag and resets the tray.
        /// Otherwise it records a close with false for a known banner, then resets the tray either
        /// way.
        /// </summary>
        private async Task funcHandleMktBannerNotifyClosedAsync(string pBannerId)
        {
            if (clsFunction.IsEmpty(pBannerId) || this.IsDisposed) return;

            try
            {
                if (_mktBannerNotifyClickHandled)
                {
                    _mktBannerNotifyClickHandled = false;
                    funcResetMktBannerNotifyIcon();
                    return;
                }

                clsDataMktBanner varclsDataMktBanner = new clsDataMktBanner();
                clsMktBannerService varclsMktBannerService = new clsMktBannerService();
                MktBanner varclsMktBanner = await varclsDataMktBanner.funcGetItemByBannerIdAsync(pBannerId);
                if (varclsMktBanner != null)
                {
                    await clsMktBannerUiHelper.funcRegisterCloseAsync(varclsMktBanner, varclsMktBannerService, varclsDataMktBanner, false);
                }

                funcResetMktBannerNotifyIcon();
            }
            catch (Exception)
            {
                funcResetMktBannerNotifyIcon();
                if (clsFunction.IsAdmin) throw;
            }
        }

        /// <summary>
        /// Timer tick, written as async void. The timer is stopped for the whole run so ticks
        /// cannot overlap, and the finally block restarts it after early returns and exceptions
        /// alike.
        /// </summary>
        private async void timerBannerCheck_Elapsed(object sender, ElapsedEventArgs e)
        {
            clsDataConfig varclsDataConfig = new clsDataConfig();
            clsMktBannerService varclsMktBannerService = new clsMktBannerService();
            try
            {
                // Turned off when a certificate dialog is shown, so the certificate panels further
                // down are skipped in the same tick.
                bool varHasToShowPanelCert = true;

                timerBannerCheck.Enabled = false;
                timerBannerCheck.Stop();

                Configuration varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync("");
                // Usage is registered on every tick, before any of the visibility gates below.
                await varclsUserUsageService.funcRegisterAsync(false);

                // The NOTIFY balloon is tried before the gates, so it can appear even when the
                // form is unfocused or has no tabs. For admins, an error shows a message in place
                // of the balloon.
                clsReturn varclsRetNotify = await varclsMktBannerService.funcGetBannerToShowAsync("NOTIFY");
                MktBanner varclsNotifyBanner = varclsRetNotify.GetObject<MktBanner>("Object");
                if (varclsRetNotify.HasError && clsFunction.IsAdmin)
                {
                    clsScreenGeral.funcShowUserMessage(this, varclsRetNotify);
                }
                else if (varclsNotifyBanner != null)
                {
                    await funcShowMktBannerNotifyAsync(varclsNotifyBanner);
                    if (varclsRetNotify.HasError && clsFunction.IsAdmin)
                    {
                        clsScreenGeral.funcShowUserMessage(this, varclsRetNotify);
                    }
                }

                // Each gate ends the tick without showing a dialog or panel, and the finally block
                // still restarts the timer.
                if (varclsPanelManager == null) return;
                if (varclsPanelManager.IsVisible()) return;
                if (varclsTabManager == null) return;
                if (varclsTabManager.funcCount() <= 0) return;

                if (clsScreenGeral.funcHasFormOpenAsModal()) return;

                if (!this.ContainsFocus) return;
                if (!SystemInformation.UserInteractive && Type.GetType("Mono.Runtime") == null) return; // Mono reports no session as user-interactive
                if (this.pnStartup.Visible) return;

                // TimeSpan.Days counts whole days only. First access 23 hours ago gives Days 0 and
                // returns; 25 hours ago gives Days 1 and continues.
                if (clsFunction.IsEmpty(varclsConfig.FirstAccessDate)) return;
                DateTime varFirtAccessDate = clsFunction.funcGetDate(varclsConfig.FirstAccessDate);
                TimeSpan varTimeOpen = DateTime.Now.Subtract(varFirtAccessDate);
                if (varTimeOpen.Days < 1) return;

                clsTaskStatus varclsTaskStatus = new clsTaskStatus(true);
                varclsTaskStatus.ParameterList.Clear();

                if (varclsTabManager.Selected() == null) return;

                // The survey is loaded before the dialog chain, so it is fetched even when an
                // earlier branch wins.
                NpsSurvey varNpsSurveyItem = await funcGetNpsSurveyAsync(varclsConfig);

                // A new invoice alert service, built from the current configuration, replaces the
                // field on each tick.
                varclsInvoiceAlertService = new clsInvoiceAlertService(varclsConfig);
                clsTaskStatus varclsTaskCheck = await varclsInvoiceAlertService.funcGetBannerToShowAsync(varclsConfig);
                // A non-null invoice task status takes priority over the certificate dialogs, the
                // survey and the popup.
                if (varclsTaskCheck != null)
                {
                    funcSetTaskStatus(varclsTaskCheck);
                }
                else if (await varclsCertAlertService.funcIsToCertBannerAsync(-40, -1))
                {
                    varHasToShowPanelCert = false;
                    frmCertDanger varForm = null;
                    try
                    {
                        varForm = new frmCertDanger(-40, -1);
                        varForm.EventPanelManager += new EventPanelManagerHandler(funcEventPanelManager);
                        varForm.ShowDialog();
                    }
                    finally
                    {
                        if (varForm != null) varForm.Dispose();
                    }
                }
                else if (await varclsCertAlertService.funcIsToCertBannerAsync(0, 0))
                {
                    varHasToShowPanelCert = false;
                    frmCertAlert varForm = null;
                    try
                    {
                        varForm = new frmCertAlert(0, 0);
                        varForm.EventPanelManager += new EventPanelManagerHandler(funcEventPanelManager);
                        varForm.ShowDialog();
                    }
                    finally
                    {
                        if (varForm != null) varForm.Dispose();
                    }
                }
                else if (varNpsSurveyItem != null)
                {
                    frmNpsSurvey varForm = null;
                    try
                    {
                        varForm = new frmNpsSurvey(varNpsSurveyItem);
                        varForm.ShowDialog(this);
                    }
                    finally
                    {
                        if (varForm != null) varForm.Dispose();
                    }
                }
                else
                {
                    // POPUP banners are the last dialog choice and follow the same admin error
                    // handling as NOTIFY.
                    clsReturn varclsRetPopup = await varclsMktBannerService.funcGetBannerToShowAsync("POPUP");
                    MktBanner varclsPopupBanner = varclsRetPopup.GetObject<MktBanner>("Object");
                    if (varclsRetPopup.HasError && clsFunction.IsAdmin)
                    {
                        clsScreenGeral.funcShowUserMessage(this, varclsRetPopup);
                    }
                    else if (varclsPopupBanner != null)
                    {
                        frmDynamicPopup varForm = null;
                        try
                        {
                            varForm = new frmDynamicPopup(varclsPopupBanner, null);
                            varForm.ShowDialog(this);
                        }
                        finally
                        {
                            if (varForm != null) varForm.Dispose();
                        }
                    }
                }

                // This second chain runs whatever the first one chose, so one tick can show both a
                // dialog and a panel.
                clsBalanceService.BalanceModel varclsBalance = await _clsBalanceService.funcGetBalanceAsync(clsBalanceService.consMetStorageOpen, false);
                if (await varclsFeatService.funcIsToShowBannerStorageAsync(varclsBalance))
                {
                    varclsTaskStatus.Show = true;
                    // The alert id picks the panel variant: an AlertIdent containing FULL selects
                    // the FULL panel, and any other value selects ALERT.
                    if (clsFunction.Contains(varclsBalance.AlertIdent, "FULL", true))
                    {
                        varclsTaskStatus.FormName = enPanelName.TabStorageBannerFULL;
                    }
                    else
                    {
                        varclsTaskStatus.FormName = enPanelName.TabStorageBannerALERT;
                    }
                    varclsTaskStatus.ParameterList = new List<object>() { varclsBalance };
                    funcSetTaskStatus(varclsTaskStatus);
                }
                else if (varHasToShowPanelCert && await varclsCertAlertService.funcIsToCertBannerAsync(5, 5))
                {
                    varclsTaskStatus.Show = true;
                    varclsTaskStatus.ParameterList = new List<object>() { 5, 5 };
                    varclsTaskStatus.FormName = enPanelName.TabCertBannerA5D5;
                    funcSetTaskStatus(varclsTaskStatus);
                }
                else if (varHasToShowPanelCert && await varclsCertAlertService.funcIsToCertBannerAsync(15, 15))
                {
                    varclsTaskStatus.Show = true;
                    varclsTaskStatus.ParameterList = new List<object>() { 15, 15 };
                    varclsTaskStatus.FormName = enPanelName.TabCertBannerA5D5;
                    funcSetTaskStatus(varclsTaskStatus);
                }
                else if (varHasToShowPanelCert && await varclsCertAlertService.funcIsToCertBannerAsync(30, 30))
                {
                    varclsTaskStatus.Show = true;
                    varclsTaskStatus.ParameterList = new List<object>() { 30, 30 };
                    varclsTaskStatus.FormName = enPanelName.TabCertBannerA5D5;
                    funcSetTaskStatus(varclsTaskStatus);
                }
                else if (await varclsFeatService.funcIsToShowBannerSqlLiteAsync())
                {
                    varclsTaskStatus.Show = true;
                    varclsTaskStatus.FormName = enPanelName.TabSqlLiteBanner;
                    funcSetTaskStatus(varclsTaskStatus);
                }
                else
                {
                    // A BANNER is the fallback panel; it is marked Reload and passed both as
                    // ObjectItem and as the single parameter.
                    clsReturn varclsRetBanner = await varclsMktBannerService.funcGetBannerToShowAsync("BANNER");
                    MktBanner varclsBanner = varclsRetBanner.GetObject<MktBanner>("Object");
                    if (varclsRetBanner.HasError && clsFunction.IsAdmin)
                    {
                        clsScreenGeral.funcShowUserMessage(this, varclsRetBanner);
                    }
                    else if (varclsBanner != null)
                    {
                        varclsTaskStatus.Show = true;
                        varclsTaskStatus.Reload = true;
                        varclsTaskStatus.FormName = enPanelName.TabMktBanner;
                        varclsTaskStatus.ObjectItem = varclsBanner;
                        varclsTaskStatus.ParameterList = new List<object>() { varclsBanner };
                        funcSetTaskStatus(varclsTaskStatus);
                    }
                }
            }
            catch (Exception)
            {
                // Non-admin errors are swallowed. For admins the exception escapes this async void
                // handler as unhandled.
                if (clsFunction.IsAdmin) throw;
            }
            finally
            {
                timerBannerCheck.Enabled = true;
                timerBannerCheck.Start();
            }
        }

        /// <summary>
        /// Returns the first unanswered survey for this installation, or null when the timer gate
        /// says no or the list is null or empty. A null configuration is loaded before use.
        /// </summary>
        public async Task<NpsSurvey> funcGetNpsSurveyAsync(Configuration pConfiguration)
        {
            if (!await clsSrvGeral.funcIsToShowBannerTimerAsync("NPS-SURVEY", 1)) return null;

            if (pConfiguration == null)
            {
                clsDataConfig varclsDataConfig = new clsDataConfig();
                pConfiguration = await varclsDataConfig.funcGetItemByKeyAsync("");
            }

            clsDataNpsSurvey varclsDataNpsSurvey = new clsDataNpsSurvey();
            List<NpsSurvey> varList = await varclsDataNpsSurvey.funcGetNotAwnserListAsync(pConfiguration.InstallId);
            return varList?.FirstOrDefault();
        }

        /// <summary>
        /// Removes every tab except TabInvLocker and TabInvoice, opens TabInvoice if it is absent,
        /// then opens the TabInvLocker report. Errors are returned rather than thrown.
        /// </summary>
        private async Task<clsReturn> funcShowTabInvoiceLockerAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // ToList copies the tab list, so removing tabs inside the loop does not change the
                // sequence being enumerated.
                List<intDocTabData> varTabList = (await varclsTabManager.ListAsync()).ToList();
                foreach (intDocTabData varTabItem in varTabList)
                {
                    string varstrPageId = clsFunction.funcGetValue(varTabItem.TabName, "");
                    if (!clsFunction.IsEqual(varstrPageId, "TabInvLocker") && !clsFunction.IsEqual(varstrPageId, "TabInvoice"))
                    {
                        await varclsTabManager.RemoveAsync(varTabItem.TabName);
                        // Each tab is removed from both the tab manager and the TabControl, so the
                        // two stay in step.
                        tabContent.TabPages.RemoveByKey(varTabItem.TabName);
                    }
                }

                if (varclsTabManager.Get("TabInvoice") == null)
                {
                    await funcOpenTabPageAsync("TabInvoice", true);
                }

                await funcOpenTabReportAsync("TabInvLocker");
            }
            catch (Exception exc)
            {
                varclsReturnFunc.AddException(exc);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Opens the certificate manager only after the startup check and the report access check
        /// both pass.
        /// </summary>
        private async void tsbCertManager_Click(object sender, EventArgs e)
        {
            if (!await funcCheckInitialStartupAsync(true, true)) return;
            if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", "TabCertManager", true)) return;
            await funcOpenTabReportAsync("TabCertManager");
        }

        /// <summary>
        /// Opens the invoice report with no startup or access check.
        /// </summary>
        private async void lbMyInvoices_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            await funcOpenTabReportAsync("TabInvoice");
        }

        private async void tsbManager_Click(object sender, EventArgs e)
        {
            if (!await funcCheckInitialStartupAsync(true, true)) return;
            if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", "TabFilialManager", true)) return;
            await funcOpenTabReportAsync("TabFilialManager");
        }

        /// <summary>
        /// The three storage handlers share one path: check report access for TabStorage, then open
        /// it.
        /// </summary>
        private async void lkbStorage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", "TabStorage", true)) return;
            await funcOpenTabReportAsync("TabStorage");
        }

        private async void pnStoragePlan_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", "TabStorage", true)) return;
            await funcOpenTabReportAsync("TabStorage");
        }

        private async void pnStorageReal_Click(object sender, EventArgs e)
        {
            if (!await clsScreenGeral.funcHasAccessAsync("ACCESS-REPORT", "VIEW", "TabStorage", true)) return;
            await funcOpenTabReportAsync("TabStorage");
        }

        /// <summary>
        /// Designer components are disposed only when disposing is true, and the base form is then
        /// disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
