/*
 * Tests the marketing banners and the invoice panels against a local VendorApiServer. StartVendor
 * gives each test a fresh SQLite database, points the four vendor URL settings at the server and
 * registers the installation. The test then uses the resulting install ID to add balances, banners
 * or invoices on the server. The program's asynchronous services are awaited through Run on a pool
 * thread, while forms and tab pages are driven on the UI thread through UiThread.Until. Every test
 * clears the URL settings in finally, so later tests do not reach the stopped server.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor.PanelManager;
using srv.fiscal.io;
using Stubs.VendorApi;
using util.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The vendor's marketing banners and the invoice panels through the vendor stand-in, which
    /// has no banners and no invoices until a test gives it some.
    /// </summary>
    public class BannerTests
    {
        /// <summary>
        /// The four settings that hold the vendor's URLs; all of them point at the same test
        /// server, and ResetSettings clears the same list.
        /// </summary>
        private static readonly string[] VendorSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" };

        /// <summary>Starts the stand-in, points the settings at it and registers this installation there.</summary>
        private static VendorApiServer StartVendor(out string pInsId)
        {
            TestDatabase.Use("SQLLITE");
            // A configuration row with the machine fingerprint as ID and an e-mail must exist
            // before the installation can be synchronised.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            var varServer = new VendorApiServer();
            varServer.Start();
            foreach (string varSetting in VendorSettings)
            {
                // The settings are changed before funcSync so the registration goes to the test
                // server.
                clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl);
            }
            Assert.False(new clsInstallationService().funcSync().HasError);
            // The synchronisation stores the install ID in the configuration, and the server keys
            // balances and invoices by it.
            pInsId = new clsDataConfig().funcGetItemByKey().InstallId;
            return varServer;
        }

        private static void ResetSettings()
        {
            foreach (string varSetting in VendorSettings)
            {
                // Set to empty rather than removed; the finally blocks call this even when a test
                // fails, so the next test starts without these URLs.
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        /// <summary>
        /// Searches the form's whole control tree first and falls back to a private field by
        /// reflection for a control not reachable through Controls; the cast throws if the control
        /// found has another type.
        /// </summary>
        private static T Find<T>(Form pForm, string pName) where T : Control => (T)pForm.Controls.Find(pName, true).FirstOrDefault()
            ?? (T)pForm.GetType().GetField(pName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm);

        /// <summary>
        /// Waits for the program's async call on a pool thread: once a form exists, this thread has
        /// the form's synchronisation context, which a blocked thread would never serve.
        /// </summary>
        private static T Run<T>(Func<System.Threading.Tasks.Task<T>> pCall) => System.Threading.Tasks.Task.Run(pCall).Result;

        /// <summary>
        /// The banner row stored locally for an ID, or null when none is stored.
        /// </summary>
        private static MktBanner Stored(string pBannerId) => Run(() => new clsDataMktBanner().funcGetItemByBannerIdAsync(pBannerId));

        /// <summary>
        /// The banner the service would show for a location, read from the result's "Object" value;
        /// null when none is due.
        /// </summary>
        private static MktBanner Offered(string pLocal) => Run(() => new clsMktBannerService().funcGetBannerToShowAsync(pLocal)).GetObject<MktBanner>("Object");

        /// <summary>
        /// Reads a global parameter by code; the tests poll it for values that the forms write
        /// asynchronously.
        /// </summary>
        private static string Param(string pCode) => Run(() => new clsDataParameter().funcGetAsync(pCode));

        [Fact]
        public void BannerOfTheMarketingServiceIsStoredShownOnceAndClosedAsItSays()
        {
            UiThread.Run(() =>
            {
                try
                {
                    using (VendorApiServer varServer = StartVendor(out string varInsId))
                    {
                        // Marketing has nothing: nothing is stored and nothing is to show
                        clsReturn varSync = Run(() => new clsMktBannerSyncService().funcSyncByIdAsync("MKT001"));
                        // With no banner at the server, the sync returns no object and stores
                        // nothing.
                        Assert.Null(varSync.GetObject("Object"));
                        Assert.Null(Stored("MKT001"));
                        Assert.Null(Offered("POPUP"));

                        // The test's pop-up, with a picture, a measure in its title and a next show 3 days after a close
                        byte[] varPicture;
                        // A 40 by 20 PNG is published on the server so the stored image can be
                        // compared byte for byte.
                        using (var varBitmap = new Bitmap(40, 20))
                        using (var varStream = new MemoryStream())
                        {
                            varBitmap.Save(varStream, ImageFormat.Png);
                            varPicture = varStream.ToArray();
                        }
                        // The title's {PERC} resolves from this balance of 200 and 50: the test
                        // expects 25, which is 50 of 200.
                        varServer.SetBalance(varInsId, "MET-STORAGE-OPEN", 200, 50);
                        varServer.AddBanner(new MktBannerRecord
                        {
                            mbBannerId = "MKT001", mbLocal = "POPUP", mbTitle = "Armazenamento: {PERC}% usado", mbMessage = "Conheça os planos",
                            mbMeasureExtId = "MET-STORAGE-OPEN", mbImage = varServer.PublishFile("promo.png", varPicture),
                            mbActionType = "LINK-ACTION", mbRedirectLink = "https://vendor.example/planos", mbNextAppear = "3", mbHideAppear = "30",
                        });
                        // Syncing again now stores the banner and its picture.
                        varSync = Run(() => new clsMktBannerSyncService().funcSyncByIdAsync("MKT001"));
                        Assert.False(varSync.HasError, varSync.FirstErrorMessage());
                        Assert.NotNull(varSync.GetObject("Object"));
                        Assert.Equal(varPicture, Run(() => new clsDataMktBanner().funcGetImageAsync(Stored("MKT001"))).ToArray());
                        // The banner is offered only for its own location, POPUP.
                        Assert.Null(Offered("BANNER"));
                        MktBanner varBanner = Offered("POPUP");
                        Assert.Equal("MKT001", varBanner.mbBannerId);
                        Assert.Equal("Armazenamento: 25% usado", Run(() => clsMktBannerUiHelper.funcResolveBannerTextsAsync(varBanner)).Title);

                        // Shown: the show is recorded here and at the vendor; "Fechar" puts the next show 3 days ahead
                        using (var varPopup = new frmDynamicPopup(varBanner))
                        {
                            varPopup.Show();
                            // The banner row, the vendor and the global parameter are written in that order
                            UiThread.Until(() => !string.IsNullOrEmpty(Param("BANNER-LAST-SHOW-DATE")));
                            Assert.False(string.IsNullOrEmpty(Stored("MKT001").mbLastShow));
                            // Exactly one event has been posted so far, for the show.
                            Assert.Single(varServer.Posts("mktbanner"));
                            // The action button is visible because the banner has a LINK-ACTION.
                            Assert.True(Find<Button>(varPopup, "btAction").Visible);
                            Find<Button>(varPopup, "btDismiss").PerformClick();
                            UiThread.Until(() => varPopup.IsDisposed || !varPopup.Visible);
                        }
                        DateTime varNextShow = clsFunction.funcGetDateTime(Stored("MKT001").mbNextShow);
                        // mbNextAppear of 3 puts the next show 3 days after the close; the
                        // five-minute lower margin allows for the time passed since the close.
                        Assert.InRange(varNextShow, DateTime.Now.AddDays(3).AddMinutes(-5), DateTime.Now.AddDays(3));
                        // The server received the two events in this order.
                        Assert.Equal(new[] { "OPEN", "CLOSE" }, varServer.Posts("mktbanner").Select(r => (string)r["mbEvent"]));
                        // With the next show in the future, nothing is offered.
                        Assert.Null(Offered("POPUP"));

                        // A new synchronisation keeps what the installation did with it
                        Run(() => new clsMktBannerSyncService().funcSyncByIdAsync("MKT001"));
                        // The sync leaves the next show set by this installation unchanged.
                        Assert.Equal(varNextShow, clsFunction.funcGetDateTime(Stored("MKT001").mbNextShow));

                        // "Não mostrar novamente" marks it and puts it mbHideAppear days ahead
                        Run(async () => { await clsMktBannerUiHelper.funcRegisterCloseAsync(Stored("MKT001"), new clsMktBannerService(), new clsDataMktBanner(), true); return true; });
                        Assert.Equal("X", Param(clsMktBannerMetadata.funcGetNotShowAgainParamKey("MKT001")));
                        // mbHideAppear of 30 puts the next show 30 days ahead.
                        Assert.InRange(clsFunction.funcGetDateTime(Stored("MKT001").mbNextShow), DateTime.Now.AddDays(30).AddMinutes(-5), DateTime.Now.AddDays(30));
                    }
                }
                finally
                {
                    ResetSettings();
                }
            });
        }

        [Fact]
        public void InvoiceTabsListTheInstallationsInvoicesAndTheLockerOnlyThoseOverdue()
        {
            UiThread.Run(() =>
            {
                try
                {
                    using (VendorApiServer varServer = StartVendor(out string varInsId))
                    {
                        // Dates are sent as yyyy-MM-dd relative to today, so the invoice states do
                        // not depend on when the test runs.
                        string Day(int pDays) => DateTime.Today.AddDays(pDays).ToString("yyyy-MM-dd");
                        // F1 is open and due in 8 days, F2 is open and 5 days overdue, and F3 is
                        // paid although its due date passed 35 days ago.
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F1", InvNumber = "1", InvIssueDate = Day(-2), InvDueDate = Day(8), InvValue = 99.9m, InvStatus = "OPEN" });
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F2", InvNumber = "2", InvIssueDate = Day(-40), InvDueDate = Day(-5), InvValue = 99.9m, InvStatus = "OPEN" });
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F3", InvNumber = "3", InvIssueDate = Day(-70), InvDueDate = Day(-35), InvValue = 99.9m, InvStatus = "PAID" });
                        var varManager = new clsTabManager();
                        string[] Numbers(string pTabName)
                        {
                            // Adds the tab, loads its data and reads the row texts of its lsvData
                            // list, sorted so that the listing order does not matter; each task is
                            // waited for through UiThread.Until because its work needs this UI
                            // thread.
                            var varAdd = varManager.AddAsync(pTabName);
                            UiThread.Until(() => varAdd.IsCompleted);
                            var varLoad = varManager.Get(pTabName).funcLoadDataAsync();
                            UiThread.Until(() => varLoad.IsCompleted);
                            return ((ListView)varManager.Get(pTabName).funcGetTabPage().Controls["lsvData"]).Items.Cast<ListViewItem>().Select(r => r.Text).OrderBy(r => r).ToArray();
                        }
                        // The invoice tab lists all three, paid or not.
                        Assert.Equal(new[] { "1", "2", "3" }, Numbers("TabInvoice"));
                        // The locker tab lists only F2: F1 is not yet due and F3 is paid.
                        Assert.Equal(new[] { "2" }, Numbers("TabInvLocker"));
                    }
                }
                finally
                {
                    ResetSettings();
                }
            });
        }

        [Fact]
        public void InvoicePanelsOfferOpenInvoicesUntilThePanelCoveredThem()
        {
            UiThread.Run(() =>
            {
                try
                {
                    using (VendorApiServer varServer = StartVendor(out string varInsId))
                    {
                        // Billing answers unpaid: no invoice is due, no panel
                        Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                        var varService = new clsInvoiceAlertService(varConfig);
                        // With no invoices at the server, funcGetBannerToShowAsync returns null.
                        Assert.Null(Run(() => varService.funcGetBannerToShowAsync(varConfig)));

                        // The test bills the installation: an open invoice issued two days ago, and a paid one
                        string Day(int pDays) => DateTime.Today.AddDays(pDays).ToString("yyyy-MM-dd");
                        // F1 is open and was issued 2 days ago, inside the issued panel's window
                        // of 0 to 10 days; F0 is paid and is left out.
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F1", InvNumber = "1", InvIssueDate = Day(-2), InvDueDate = Day(8), InvValue = 99.9m, InvStatus = "OPEN" });
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F0", InvNumber = "0", InvIssueDate = Day(-3), InvDueDate = Day(7), InvValue = 99.9m, InvStatus = "PAID" });
                        clsTaskStatus varStatus = Run(() => varService.funcGetBannerToShowAsync(varConfig));
                        Assert.Equal(enPanelName.TabInvoiceIssued, varStatus.FormName);
                        // The first two parameters are that window, 0 and 10 days.
                        Assert.Equal(new object[] { 0, 10 }, varStatus.ParameterList.Take(2));
                        // The banner ID for that window keys both the invoice list and the
                        // parameters the panel writes.
                        string varBannerId = clsInvoiceAlertService.funcGetBannerId(clsInvoiceAlertService.consBannerIssued, 0, 10);
                        Assert.Equal(new[] { "F1" }, Run(() => varService.funcGetInvListBetweenDaysAsync(clsInvoiceAlertService.consBannerIssued, pStartDays: 0, pEndDays: 10, varBannerId)).Select(r => r.InvId));

                        // The issued panel, closed by the user, records the invoice and its next show
                        using (var varPanel = new frmPanelInvoiceIssued(0, 10, varConfig) { Tag = varStatus })
                        {
                            // The status object is the panel's Tag, and the panel records its
                            // close action there, as checked below.
                            varPanel.Show();
                            // The panel writes a last-show parameter under this banner ID; the
                            // test waits for it before closing.
                            UiThread.Until(() => !string.IsNullOrEmpty(Param(clsMktBannerMetadata.funcGetLegacyLastShowParamKey(varBannerId))));
                            Find<Button>(varPanel, "btClose").PerformClick();
                            UiThread.Until(() => varPanel.IsDisposed || !varPanel.Visible);
                        }
                        Assert.Equal("FORM_CLOSE", varStatus.FormAction);
                        // After the close, F1 counts as covered by this banner, so the window
                        // lists nothing.
                        Assert.Empty(Run(() => varService.funcGetInvListBetweenDaysAsync(clsInvoiceAlertService.consBannerIssued, pStartDays: 0, pEndDays: 10, varBannerId)));
                        // The next show is more than 23 hours ahead, and no panel is offered until
                        // then.
                        Assert.True(clsFunction.funcGetDateTime(Param(clsMktBannerMetadata.funcGetLegacyNextShowParamKey(varBannerId))) > DateTime.Now.AddHours(23));
                        Assert.Null(Run(() => varService.funcGetBannerToShowAsync(varConfig)));

                        // An overdue invoice comes before the issued ones, until its panel is closed for a day
                        varServer.AddInvoice(varInsId, new InvoiceRecord { InvId = "F2", InvNumber = "2", InvIssueDate = Day(-40), InvDueDate = Day(-5), InvValue = 99.9m, InvStatus = "OPEN" });
                        // F2, 5 days past due, falls in the overdue panel's range of 1 to 60 days;
                        // here the whole parameter list is exactly those two numbers.
                        varStatus = Run(() => varService.funcGetBannerToShowAsync(varConfig));
                        Assert.Equal(enPanelName.TabInvoiceOverdue, varStatus.FormName);
                        Assert.Equal(new object[] { 1, 60 }, varStatus.ParameterList);
                        // Setting the next-show parameter a day ahead, under the overdue panel's
                        // key for 1 to 60 days, has the effect of a close, so nothing is offered
                        // afterwards.
                        Run(() => new clsDataParameter().funcSetAsync(paramKey: clsMktBannerMetadata.funcGetLegacyNextShowParamKey("INVOICEALERTOVERDUE-1-60"), paramValue: DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:sszzz")));
                        Assert.Null(Run(() => varService.funcGetBannerToShowAsync(varConfig)));
                    }
                }
                finally
                {
                    ResetSettings();
                }
            });
        }
    }
}
