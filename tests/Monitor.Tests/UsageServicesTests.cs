/*
 * Tests for the services that report to the vendor API, each against a VendorApiServer started on
 * a local port. Install registers the installation and returns the InstallId the services send.
 * The server keeps every post by resource name ("measure", "userusage", "softerror", "image") for
 * the assertions. Every test resets the registry URLs in finally so later tests do not reach a
 * stopped server; the last one uses an address nothing listens on.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using srv.fiscal.io;
using Stubs.VendorApi;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// What the main form tells the vendor about the installation, through the vendor's stand-in:
    /// the metered measures, the user's use of the program, the screens' errors and images, and
    /// the update it runs at start-up.
    /// </summary>
    public class UsageServicesTests
    {
        /// <summary>
        /// All four registry settings get the same URL, so authentication and every API call reach
        /// one server; an empty string clears them again.
        /// </summary>
        private static void PointAt(string pUrl)
        {
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, pUrl);
            }
        }

        /// <summary>A fresh database whose installation the stand-in has registered; its id.</summary>
        private static string Install(VendorApiServer pServer)
        {
            TestDatabase.Use("SQLLITE");
            // The configuration row is keyed by this machine's fingerprint.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            PointAt(pServer.BaseUrl);
            // The sync must succeed, since it is what stores the InstallId read back on the next
            // line.
            Assert.False(new clsInstallationService().funcSync().HasError);
            return new clsDataConfig().funcGetItemByKey().InstallId;
        }

        [Fact]
        public void MeasuresSentAreTheCompaniesAndDataSizeOfTheLocalDatabase()
        {
            using (var varServer = new VendorApiServer())
            {
                varServer.Start();
                try
                {
                    string varInsId = Install(varServer);
                    new clsDataFilial().funcInsert(new Filial { CNPJ = "12345678000195", Nome = "Matriz" });
                    new clsDataFilial().funcInsert(new Filial { CNPJ = "98765432000198", Nome = "Outra" });
                    // Gives the installation a plan of five open companies, the figure the balance
                    // at 242 is checked against.
                    varServer.SetBalance(varInsId, clsBalanceService.consMetFilialOpen, 5, 0);

                    // Result blocks on the async call, because the test method itself is
                    // synchronous.
                    clsReturn varReturn = new clsMeasureService().funcSyncAsync().Result;

                    Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                    JToken varSent = varServer.Posts("measure").Single();
                    Assert.Equal(varInsId, (string)varSent["InsId"]);
                    // ToDictionary throws on a repeated metric, so this also checks that each
                    // metric was sent once.
                    var varItems = varSent["MeaItems"].ToDictionary(r => (string)r["MeaMetric"], r => (decimal)r["MeaValue"]);
                    // Two companies were inserted, so the open-company measure is 2.
                    Assert.Equal(2m, varItems[clsBalanceService.consMetFilialOpen]);
                    // The storage measure must equal the size the backup service reports for the
                    // same database, parsed with the invariant culture.
                    string varSize = new clsBackupService().funcGetDbaSizeInMegaBytes(new clsDataConfig().funcGetItemByKey());
                    Assert.Equal(decimal.Parse(varSize, CultureInfo.InvariantCulture), varItems[clsBalanceService.consMetStorageOpen]);
                    Assert.True(varItems[clsBalanceService.consMetStorageOpen] > 0);
                    // The vendor takes them as used: three of the plan's five companies are left
                    Assert.Equal(3m, new clsBalanceService().funcGetBalanceAsync(clsBalanceService.consMetFilialOpen).Result.TotalBalc);
                }
                finally
                {
                    // Runs even if an assertion fails, so no later test is pointed at this server
                    // once it is disposed.
                    PointAt(string.Empty);
                }
            }
        }

        [Fact]
        public void UseOfTheProgramCountsOpeningsAndMinutesOfTheDay()
        {
            using (var varServer = new VendorApiServer())
            {
                varServer.Start();
                try
                {
                    string varInsId = Install(varServer);
                    var varService = new clsUserUsageService();
                    string varFormat = "yyyy-MM-dd HH:mm:ss";

                    // Opened, then the screen's timer: one opening, sent once
                    Assert.False(varService.funcRegisterAsync().Result.HasError);
                    // The timer's call (false) adds no opening, so the server still holds only the
                    // one post from opening.
                    Assert.False(varService.funcRegisterAsync(false).Result.HasError);
                    Assert.Single(varServer.Posts("userusage"));

                    // Closed three minutes after the last registration
                    new clsDataParameter().funcSet(clsUserUsageService.consParUsageMark, DateTime.Now.AddMinutes(-3).ToString(varFormat, CultureInfo.InvariantCulture));
                    // Closing sends the minutes since the mark and clears the mark, which is
                    // checked at 276.
                    clsReturn varClose = varService.funcRegisterAsync(pClosing: true).Result;
                    Assert.False(varClose.HasError, varClose.FirstErrorMessage());
                    JObject varDay = varServer.UsageDays(varInsId).Single();
                    Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)varDay["UsuDate"]);
                    Assert.Equal(1, (int)varDay["UsuOpens"]);
                    // Three minutes plus the time the calls take; the range allows for that.
                    Assert.InRange((double)varDay["UsuMinutes"], 2.9, 3.5);
                    Assert.Equal(string.Empty, new clsDataParameter().funcGetAsync(clsUserUsageService.consParUsageMark).Result);

                    // Opened again; then a silence of two hours (the program was ended) is not counted
                    varService.funcRegisterAsync().Wait();
                    // A mark two hours old is treated as a gap in use, so this registration counts
                    // one more opening and adds no minutes.
                    new clsDataParameter().funcSet(clsUserUsageService.consParUsageMark, DateTime.Now.AddHours(-2).ToString(varFormat, CultureInfo.InvariantCulture));
                    varService.funcRegisterAsync().Wait();
                    varDay = varServer.UsageDays(varInsId).Single();
                    // Three openings in all: the first, the one at 279 and the one at 281; the
                    // minutes stay at about 3.
                    Assert.Equal(3, (int)varDay["UsuOpens"]);
                    Assert.InRange((double)varDay["UsuMinutes"], 2.9, 3.5);
                }
                finally
                {
                    PointAt(string.Empty);
                }
            }
        }

        [Fact]
        public void ScreenErrorsAreLoggedAndReportedAndImagesSent()
        {
            using (var varServer = new VendorApiServer())
            {
                varServer.Start();
                try
                {
                    string varInsId = Install(varServer);
                    // The "S" message is not an error, so only the exception becomes an item of
                    // the report.
                    var varFailed = new clsReturn();
                    varFailed.AddMessage(new clsMessage("S", "200", "Certificados carregados"));
                    varFailed.AddException(new InvalidOperationException("Banco de dados indisponível"));

                    clsReturn varReturn = new clsSoftErrorService().funcCreateAsync("Screen", varFailed).Result;

                    Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                    JToken varReport = varServer.Posts("softerror").Single();
                    Assert.Equal(new[] { "Screen", varInsId }, new[] { (string)varReport["SerSource"], (string)varReport["InsId"] });
                    JToken varItem = varReport["SerItems"].Single();
                    Assert.Equal("Banco de dados indisponível", (string)varItem["SerMessage"]);
                    // The detail carries the exception's type name, not just its message.
                    Assert.Contains("InvalidOperationException", (string)varItem["SerDetail"]);
                    // Flushing writes NLog's pending entries to the day's log file before it is
                    // read.
                    NLog.LogManager.Flush();
                    string varLog = Path.Combine(clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath("Log")), "Monitor_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    // The exception is logged under code 9999 with its source and message.
                    Assert.Contains("Screen | 9999 - Banco de dados indisponível", File.ReadAllText(varLog));
                    // A start-up without errors is not reported
                    new clsSoftErrorService().funcCreateAsync("Screen", new clsReturn()).Wait();
                    Assert.Single(varServer.Posts("softerror"));

                    // An image goes; a file that is not an image is refused and told
                    byte[] varPng;
                    // A real 4×4 PNG, so the service accepts it as an image.
                    using (var varBitmap = new Bitmap(4, 4))
                    using (var varStream = new MemoryStream())
                    {
                        varBitmap.Save(varStream, System.Drawing.Imaging.ImageFormat.Png);
                        varPng = varStream.ToArray();
                    }
                    clsReturn varImage = new clsImageService().funcPostAsync(new ImagePostModel { imaType = "RECTV", imaText = "logo", imaImage = Convert.ToBase64String(varPng) }).Result;
                    Assert.False(varImage.HasError, varImage.FirstErrorMessage());
                    // The server numbers images from 1, and this is the first one.
                    Assert.Equal("1", varImage.GetValue("imaId"));
                    // The size the server reports must equal the number of PNG bytes sent.
                    Assert.Equal(varPng.Length, (int)((JObject)varImage.GetObject("Object"))["imaSize"]);
                    // A few bytes that are not an image.
                    clsReturn varText = new clsImageService().funcPostAsync(new ImagePostModel { imaType = "RECTV", imaText = "notas", imaImage = Convert.ToBase64String(new byte[] { 0x6E, 0x6F, 0x74, 0x61 }) }).Result;
                    Assert.True(varText.HasError);
                    // The error names the refused file by its text, "notas".
                    Assert.Contains("notas", varText.FirstErrorMessage());
                    // Only the PNG reached the server: the other file was refused before posting.
                    Assert.Single(varServer.Posts("image"));
                }
                finally
                {
                    PointAt(string.Empty);
                }
            }
        }

        [Fact]
        public void UpdateCheckDownloadsThePackageAndSaysWhyItIsNotInstalledOutsideWindows()
        {
            using (var varServer = new VendorApiServer())
            {
                varServer.Start();
                try
                {
                    TestDatabase.Use("SQLLITE");
                    new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
                    PointAt(varServer.BaseUrl);
                    varServer.Installers.Add(new CatalogueInstaller
                    {
                        SoftExtId = "MON-DFE", ItrId = "10", ItrDescription = "Versão 9", ItrVersionInit = "0.0.0.0", ItrVersionEnd = "99.0.0.0",
                        ItrSetupLink = varServer.PublishFile("setup.msi", System.Text.Encoding.ASCII.GetBytes("setup package")),
                    });

                    // The user's check is done first; the run then acts on the installer row it
                    // saved.
                    clsReturn varCheck = new clsUpdaterService().funcUserCheckNow();
                    clsReturn varRun = new clsUpdaterService().funcRunNow();

                    Assert.False(varCheck.HasError, varCheck.FirstErrorMessage());
                    Assert.False(varRun.HasError, varRun.FirstErrorMessage());
                    Installer varInstaller = new clsDataInstaller().funcGetList().Single();
                    // DONE and the local file show the package was downloaded, whatever the
                    // platform.
                    Assert.Equal("DONE", varInstaller.DownloadAction);
                    Assert.True(File.Exists(varInstaller.LocalInstaller));
                    // On other platforms the installer is not started, so the warning must say
                    // which version is waiting and that msiexec is needed.
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        // Nothing was started, so no attempt was counted against the package
                        Assert.Contains("Versão 9", varRun.FirstWarningMessage());
                        Assert.Contains("msiexec", varRun.FirstWarningMessage());
                        // Both calls give the same warning.
                        Assert.Equal(varRun.FirstWarningMessage(), varCheck.FirstWarningMessage());
                        Assert.True(string.IsNullOrEmpty(varInstaller.InstallCounter));
                    }
                }
                finally
                {
                    PointAt(string.Empty);
                }
            }
        }

        [Fact]
        public void WithTheApiNotAnsweringNothingIsLostQuietly()
        {
            TestDatabase.Use("SQLLITE");
            // The InstallId is stored directly, since no server answers to register it.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", InstallId = "INS-1" });
            string varClosedUrl;
            // The server is started only to get an address and disposed at once, so nothing
            // answers there.
            using (var varServer = new VendorApiServer())
            {
                varServer.Start();
                varClosedUrl = varServer.BaseUrl;
            }
            PointAt(varClosedUrl);
            try
            {
                clsReturn varMeasure = new clsMeasureService().funcSyncAsync().Result;
                Assert.True(varMeasure.HasError);
                // The failure is reported with the message "Api não respondeu", not dropped.
                Assert.Contains("Api não respondeu", varMeasure.FirstErrorMessage());

                // The opening is kept here, to go with the day's next registration
                clsReturn varUsage = new clsUserUsageService().funcRegisterAsync().Result;
                Assert.True(varUsage.HasError);
                // The failed call still returns its record with one opening, kept to go with the
                // next registration.
                Assert.Equal(1, ((MarketUserUsage)varUsage.GetObject("Object")).mktscopens);

                var varFailed = new clsReturn();
                varFailed.AddMessage(new clsMessage("E", "9999", "Falha ao abrir o banco de dados"));
                // A screen error that cannot be sent is reported as an error.
                Assert.True(new clsSoftErrorService().funcCreateAsync("Screen", varFailed).Result.HasError);
            }
            finally
            {
                // Clears the closed server's address from the registry.
                PointAt(string.Empty);
            }
        }
    }
}
