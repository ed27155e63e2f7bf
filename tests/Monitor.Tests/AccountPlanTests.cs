/*
 * Checks the plan rules behind the main form against a local VendorApiServer and a fresh SQLite
 * database. StartVendor must run first in each test. It resets the database, inserts the
 * configuration, starts the server, points every vendor setting at it (MauticUrl at its CrmUrl)
 * and syncs the installation. ResetSettings in finally blanks the settings again. Between service
 * calls the tests change the server's invoices, catalogue and paid plan, so each service sees the
 * new state on its next request. Posts the services send are read back from the server.
 */
using System;
using System.Linq;
using srv.fiscal.io;
using Stubs.VendorApi;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The account and plan rules the main form leans on, through the vendor stand-in (unpaid, no
    /// invoices unless a test bills the installation): the invoice locker, the daily licence sync,
    /// the onboarding and first-value marks the metric sync reports, and the local database banner.
    /// </summary>
    public class AccountPlanTests
    {
        private static readonly string[] VendorSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MauticUrl" };

        private static VendorApiServer StartVendor()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            var varServer = new VendorApiServer();
            varServer.Start();
            foreach (string varSetting in VendorSettings)
            {
                // MauticUrl alone goes to the server's CrmUrl; the other settings use BaseUrl.
                clsFunction.funcSetRegisterValue(varSetting, varSetting == "MauticUrl" ? varServer.CrmUrl : varServer.BaseUrl);
            }
            Assert.False(new clsInstallationService().funcSync().HasError);
            return varServer;
        }

        private static void ResetSettings()
        {
            foreach (string varSetting in VendorSettings)
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void InvoiceLockerComesWithAnOpenInvoicePastTheOverduePanelsDays()
        {
            try
            {
                using (VendorApiServer varServer = StartVendor())
                {
                    Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                    // Formats a day offset from today as yyyy-MM-dd, the form of the invoice
                    // records' dates.
                    string Day(int pDays) => DateTime.Today.AddDays(pDays).ToString("yyyy-MM-dd");
                    // Waits for the invoice lookup to finish and then reads the shared
                    // HasInvoiceLocker flag. Each call therefore reflects the invoices as the
                    // server holds them at that moment.
                    bool Locked()
                    {
                        new clsInvoiceAlertService(varConfig).funcGetInvoiceListAsync(varConfig.InstallId).Wait();
                        return clsFunction.HasInvoiceLocker;
                    }

                    // 60 days past due is still the overdue panel's; a paid invoice never locks
                    varServer.AddInvoice(varConfig.InstallId, new InvoiceRecord { InvId = "F1", InvNumber = "1", InvIssueDate = Day(-90), InvDueDate = Day(-60), InvValue = 99.9m, InvStatus = "OPEN" });
                    // F2 is 90 days overdue but PAID, so status is checked and not age alone.
                    varServer.AddInvoice(varConfig.InstallId, new InvoiceRecord { InvId = "F2", InvNumber = "2", InvIssueDate = Day(-120), InvDueDate = Day(-90), InvValue = 99.9m, InvStatus = "PAID" });
                    Assert.False(Locked());
                    varServer.AddInvoice(varConfig.InstallId, new InvoiceRecord { InvId = "F1", InvNumber = "1", InvIssueDate = Day(-91), InvDueDate = Day(-61), InvValue = 99.9m, InvStatus = "OPEN" });
                    Assert.True(Locked());
                    varServer.AddInvoice(varConfig.InstallId, new InvoiceRecord { InvId = "F1", InvNumber = "1", InvIssueDate = Day(-91), InvDueDate = Day(-61), InvValue = 99.9m, InvStatus = "PAID" });
                    Assert.False(Locked());
                }
            }
            finally
            {
                ResetSettings();
            }
        }

        [Fact]
        public void LicenceSyncIsScheduledOnceADayAndTheMetricSyncReportsTheFirstOnboardingAndValueMarks()
        {
            try
            {
                using (VendorApiServer varServer = StartVendor())
                {
                    clsMetricService varMetric = new clsMetricService();
                    // Each mark is taken only once: the first call returns true and a repeat
                    // returns false. A different aha moment afterwards is refused too, so
                    // SCAN_DOCS is the one reported.
                    Assert.True(varMetric.funcTrySetOnboardAsDoneAsync().Result);
                    Assert.False(varMetric.funcTrySetOnboardAsDoneAsync().Result);
                    Assert.True(varMetric.funcTrySetAhaMomentAsync("SCAN_DOCS").Result);
                    Assert.False(varMetric.funcTrySetAhaMomentAsync("EXPORT").Result);

                    clsTaskScheduler varScheduler = new clsTaskScheduler();
                    // Scheduling twice without error still leaves a single licence-sync task, with
                    // Frequency 1440, a day in minutes.
                    Assert.False(varScheduler.funcAddTaskActionToLicenseSyncAsync().Result.HasError);
                    Assert.False(varScheduler.funcAddTaskActionToLicenseSyncAsync().Result.HasError);
                    TaskAction varTask = new clsDataTaskAction().funcGetList().Single(r => r.Action == clsTaskScheduler.consActionLicenseSync);
                    Assert.Equal("1440", varTask.Frequency);

                    // The runner executes the due task. Then the metric sync, called with true,
                    // posts exactly one usability record whose UstItems carry the onboarding date
                    // and the aha moment as "name;date".
                    new clsTaskRunner(new clsDataConfig().funcGetItemByKey(), new clsTraceService()).funcExecute();
                    varMetric.funcSyncAsync(true).Wait();

                    var varItems = varServer.Posts("usability").Single()["UstItems"].ToDictionary(r => (string)r["UstParam"], r => (string)r["UstValue"]);
                    // Uses the local date, matching the dates the services wrote.
                    string varToday = DateTime.Now.ToString("yyyy-MM-dd");
                    Assert.Equal(varToday, varItems["monitor_onboard_date"]);
                    Assert.Equal("SCAN_DOCS;" + varToday, varItems["monitor_aha_moment"]);
                    // The task stays for the next day
                    varTask = new clsDataTaskAction().funcGetList().Single(r => r.Action == clsTaskScheduler.consActionLicenseSync);
                    // After running, the task is not marked finished, and its next run moves more
                    // than 23 hours ahead, so it repeats daily.
                    Assert.True(string.IsNullOrEmpty(varTask.Finished));
                    Assert.True(clsFunction.funcGetDateTime(varTask.NextRun) > DateTime.Now.AddHours(23));
                    // A task already scheduled keeps its next run
                    varScheduler.funcAddTaskActionToLicenseSyncAsync().Wait();
                    // Scheduling again does not reset the next run of an existing task.
                    Assert.Equal(varTask.NextRun, new clsDataTaskAction().funcGetList().Single(r => r.Action == clsTaskScheduler.consActionLicenseSync).NextRun);
                }
            }
            finally
            {
                ResetSettings();
            }
        }

        [Fact]
        public void LocalDatabaseBannerOffersTheServerDatabaseWhileThePlanLocksItAndAPaidPlanIsNamed()
        {
            try
            {
                using (VendorApiServer varServer = StartVendor())
                {
                    // Not in the catalogue: nothing to offer
                    Assert.False(new clsFeatureService().funcIsToShowBannerSqlLiteAsync().Result);
                    // The catalogue ties the multi-user database feature only to the paid product
                    // P2.
                    varServer.AddSoftware(new CatalogueSoftware
                    {
                        SoftId = "S1", SoftDesc = "Monitor", SoftExtId = clsFunction.funcGetSoftExtId(),
                        Products = { new CatalogueProduct { ProdId = "P2", ProdDesc = "Ouro", ProdExtId = "MON-PRO", ProdType = "PAYED" } },
                        Features = { new CatalogueFeature { FeatId = "F630", FeatExtId = clsFeatureService.consFeatMultiUserDatabase, FeatType = "PAYED" } },
                        FeatureProduct = { new CatalogueLink { FeatId = "F630", ProdId = "P2" } },
                    });
                    Assert.False(new clsSoftwareService().funcSync().HasError);
                    // The software sync brings in the catalogue. Without P2 the feature is locked,
                    // so the banner offering the server database appears.
                    Assert.True(new clsFeatureService().funcIsToShowBannerSqlLiteAsync().Result);

                    // Once the installation pays for P2, the feature is available, the banner goes
                    // away and the paid message names the product's description.
                    varServer.SetPaidPlan(new clsDataConfig().funcGetItemByKey().InstallId, "P2");
                    Assert.False(new clsSoftwareService().funcSync().HasError);
                    Assert.False(new clsFeatureService().funcIsToShowBannerSqlLiteAsync().Result);
                    Assert.Equal("Plano assinado : Ouro", new clsSoftwareService(new clsDataConfig().funcGetItemByKey()).funcGetPayedMessageAsync(null).Result);
                }
            }
            finally
            {
                ResetSettings();
            }
        }
    }
}
