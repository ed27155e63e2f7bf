/*
 * Drives the program's vendor-facing services end to end against an in-process VendorApiServer,
 * each test first selecting a SQLite database and inserting one Configuration whose ID is the
 * machine fingerprint. StartVendor starts the server, points the register's four API address
 * settings at it and seeds one catalogue entry, so every service call in a test reaches it. Tests
 * then change the server's records (paid plan, balance, alerts, catalogue, partners) and call the
 * services' sync methods again to see the local database follow. Order matters: installation sync
 * must run before anything that needs InstallId, and contact sync before an alert addressed to a
 * CntId. Each test empties the register settings it set once its server is disposed.
 */
using System;
using System.Linq;
using Stubs.VendorApi;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The vendor's services through its stand-in: the installation record, the catalogue, the
    /// feature gate and the trial, which the stand-in always refuses.
    /// </summary>
    public class VendorServicesTests
    {
        /// <summary>
        /// The caller owns the returned server and disposes it with using; the register keeps
        /// pointing at its BaseUrl until the test clears the settings.
        /// </summary>
        private static VendorApiServer StartVendor()
        {
            var varServer = new VendorApiServer();
            varServer.Start();
            // All four address settings get the same base URL, so every endpoint reaches this one
            // server whichever setting it reads.
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl);
            }
            // Seeds software MON-DFE with a FREE product P1, a PAYED product P2, a FREE feature
            // MON-FUNC-100 and a PAYED feature MON-FUNC-105; only F2 is linked to P2, so paying
            // for MON-PRO is what should unlock MON-FUNC-105.
            varServer.AddSoftware(new CatalogueSoftware
            {
                SoftId = "S1", SoftDesc = "Monitor", SoftExtId = "MON-DFE",
                Products = { new CatalogueProduct { ProdId = "P1", ProdExtId = "MON-FREE", ProdType = "FREE" }, new CatalogueProduct { ProdId = "P2", ProdExtId = "MON-PRO", ProdType = "PAYED" } },
                Features = { new CatalogueFeature { FeatId = "F1", FeatExtId = "MON-FUNC-100", FeatType = "FREE" }, new CatalogueFeature { FeatId = "F2", FeatExtId = "MON-FUNC-105", FeatType = "PAYED" } },
                FeatureProduct = { new CatalogueLink { FeatId = "F2", ProdId = "P2" } },
            });
            return varServer;
        }

        [Fact]
        public void PaidFeatureStaysLockedUntilThePlanIsPaidAndTrialIsRefused()
        {
            // The database is selected before any data class is used, since every clsData call in
            // the test goes to it.
            TestDatabase.Use("SQLLITE");
            // The email is inserted in mixed case; the assertion on the vendor's installation
            // record expects it lower-cased.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "Fiscal@Empresa.Test" });
            using (VendorApiServer varServer = StartVendor())
            {
                // The installation is recorded at the vendor and its id kept
                Assert.False(new clsInstallationService().funcSync().HasError);
                // funcSync writes the vendor-assigned id back into the Configuration row, so it is
                // read again from the database rather than from the object inserted above.
                string varInsId = new clsDataConfig().funcGetItemByKey().InstallId;
                Assert.False(string.IsNullOrEmpty(varInsId));
                Assert.Equal("fiscal@empresa.test", varServer.Installations.Single().CntEmail);

                Assert.False(new clsSoftwareService().funcSync().HasError);
                // After software sync a FREE feature reads ftFree, while the PAYED one stays
                // ftLocked because no plan is paid for this installation yet.
                Assert.Equal(enFeatStatus.ftFree, new clsFeatureService().funcGet("MON-FUNC-100").ftStatus);
                Assert.Equal(enFeatStatus.ftLocked, new clsFeatureService().funcGet("MON-FUNC-105").ftStatus);

                // Asking for a trial is refused and unlocks nothing
                Software varSoftware = new clsDataSoftware().funcGetItemByExtId("MON-DFE");
                // Wait blocks until the trial request finishes; the Software row is then read
                // again so the check sees whatever the request stored.
                new clsSoftwareService().funcActiveTrial(varSoftware).Wait();
                Assert.False(new clsSoftwareService().funcIsTrialActivated(new clsDataSoftware().funcGetItemByExtId("MON-DFE")));
                Assert.Equal(enFeatStatus.ftLocked, new clsFeatureService().funcGet("MON-FUNC-105").ftStatus);

                // Only the test's own call pays the plan; then the feature opens
                varServer.SetPaidPlan(varInsId, "MON-PRO");
                new clsSoftwareService().funcSync();
                Assert.Equal(enFeatStatus.ftPayed, new clsFeatureService().funcGet("MON-FUNC-105").ftStatus);

                // A feature the catalogue no longer sends is deleted
                varServer.Catalogue.Single().Features.RemoveAll(f => f.FeatId == "F1");
                new clsSoftwareService().funcSync();
                Assert.Null(new clsFeatureService().funcGet("MON-FUNC-100"));
            }
            // Register settings outlive the test, so they are emptied after the server is
            // disposed.
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void OfferedUpdatePackageIsStoredAndDownloaded()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            using (VendorApiServer varServer = StartVendor())
            {
                // The file is compared byte for byte after download, so any content serves.
                byte[] varPackage = System.Text.Encoding.ASCII.GetBytes("setup package");
                varServer.Installers.Add(new CatalogueInstaller
                {
                    SoftExtId = "MON-DFE", ItrId = "10", ItrDescription = "Versão 9", ItrVersionInit = "0.0.0.0", ItrVersionEnd = "99.0.0.0",
                    ItrSetupLink = varServer.PublishFile("setup.exe", varPackage),
                });

                // One funcSync both stores the installer record and downloads its setup file; the
                // first error message is passed to the assertion so a failure shows why.
                clsReturn varReturn = new clsInstallerService().funcSync();
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                Installer varInstaller = new clsDataInstaller().funcGetList().Single();
                Assert.Equal("10", varInstaller.ItrId);
                Assert.Equal(varPackage, System.IO.File.ReadAllBytes(varInstaller.LocalInstaller));
                // The downloaded file's local path must contain Installer.
                Assert.Contains("Installer", varInstaller.LocalInstaller);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void PartnerContactAndDeviceRecordsAreKeptInStep()
        {
            TestDatabase.Use("SQLLITE");
            // PartnerCode is given the same value as the partner's ParPubKey; the sync is expected
            // to copy that partner's name, lower-cased email and ParSecKey into the Configuration.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana", PartnerCode = "PUB-1" });
            using (VendorApiServer varServer = StartVendor())
            {
                varServer.Partners.Add(new PartnerRecord { ParId = "1", ParName = "Revenda Sul", ParEmail = "Contato@Revenda.Example", ParPubKey = "PUB-1", ParSecKey = "SEC-1" });

                Assert.False(new clsPartnerService().funcSync().HasError);
                Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                Assert.Equal(new[] { "Revenda Sul", "contato@revenda.example", "SEC-1" }, new[] { varConfig.PartnerName, varConfig.PartnerEmail, varConfig.PartnerSecKey });

                Assert.False(new clsContactService().funcSync().HasError);
                Assert.Equal("fiscal@empresa.test", varServer.Contacts.Single().CntEmail);
                // The contact id the vendor assigned is kept locally in ContactId.
                Assert.Equal(varServer.Contacts.Single().CntId, new clsDataConfig().funcGetItemByKey().ContactId);
                // Synchronised again, the record is updated, not duplicated
                Assert.False(new clsContactService().funcSync().HasError);
                Assert.Single(varServer.Contacts);

                Assert.False(new clsDeviceService().funcSync().HasError);
                // The device is recorded under the fingerprint: DevSerial must equal
                // clsFingerPrint.Value().
                Assert.Equal(clsFingerPrint.Value(), varServer.Devices.Single().DevSerial);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void ReferredContactIsCreatedInTheCrmOnceByItsTask()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana" });
            using (VendorApiServer varServer = StartVendor())
            {
                // The CRM address is a setting of its own pointing at the server's CrmUrl, and it
                // is added to the settings cleared at the end.
                clsFunction.funcSetRegisterValue("MauticUrl", varServer.CrmUrl);
                new clsDataReferralEmail().funcInsert(new ReferralEmail { Email = "joao@cliente.example", Name = "Joao da Silva", Proposal = "Indicação" });
                // NextRun is one minute in the past, in yyyy-MM-ddTHH:mm:sszzz form with its
                // offset, so the task is due when funcExecute runs; DocKey names the referral by
                // its email.
                new clsDataTaskAction().funcInsert(new TaskAction { Action = "DATA_TO_MAUTIC", DocType = "EMAIL", DocKey = "joao@cliente.example", NextRun = System.DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz"), Times = "1" });

                new clsTaskRunner(new clsDataConfig().funcGetItemByKey(), new clsTraceService()).funcExecute();

                var varContact = varServer.Crm.Contacts.Single()["fields"]["all"];
                // Only the first word of Name reaches firstname (Joao da Silva gives Joao), and
                // referral_owner_email carries the user's email from the Configuration.
                Assert.Equal(new[] { "joao@cliente.example", "Joao", "fiscal@empresa.test" }, new[] { (string)varContact["email"], (string)varContact["firstname"], (string)varContact["referral_owner_email"] });
                // A contact the CRM already holds is left as it is
                Assert.True(new clsMauticReferral().funcCreateContact(new ReferralEmail { Email = "joao@cliente.example", Name = "Outro" }));
                Assert.Single(varServer.Crm.Contacts);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MauticUrl" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void AlertPagesAreMirroredAndTheirCountersSent()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            using (VendorApiServer varServer = StartVendor())
            {
                // Contact sync runs first because the alert is addressed to the ContactId it
                // stores.
                new clsContactService().funcSync();
                string varCntId = new clsDataConfig().funcGetItemByKey().ContactId;
                // AltTimes is a number at the server but a string locally, as the assertion below
                // compares it with "3".
                varServer.Alerts.Add(new AlertDelivery { SoftExtId = "MON-DFE", CntId = varCntId, CndId = "A1", AltPageUrl = "http://alert.example/a1", AltHeight = 300, AltTimes = 3 });

                Assert.False(new clsAlertService().funcSync().HasError);
                Alert varAlert = new clsDataAlert().funcGetList().Single();
                Assert.Equal(new[] { "A1", "http://alert.example/a1", "3" }, new[] { varAlert.CndId, varAlert.AltPageUrl, varAlert.AltTimes });

                // The program shows it once: the counter goes back to the vendor on the next sync
                varAlert.CndDisplays = "1";
                // The display count set locally as "1" is pushed on the next funcSync and arrives
                // at the server as the number 1.
                new clsDataAlert().funcUpdate(varAlert);
                Assert.False(new clsAlertService().funcSync().HasError);
                Assert.Equal(1, varServer.Alerts.Single().CndDisplays);

                // An alert the vendor no longer sends is removed here
                varServer.Alerts.Clear();
                new clsAlertService().funcSync();
                Assert.Empty(new clsDataAlert().funcGetList());
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void SoftSyncSendsTheMetricsCountedInTheDatabaseToUsabilityAndCrm()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana Souza" });
            // Three CNPJs, two of them branches of one company; an A1 and an A3 certificate
            new clsDataFilial().funcInsert(new Filial { CNPJ = "12345678000195", Nome = "Matriz", CertifType = "A1" });
            new clsDataFilial().funcInsert(new Filial { CNPJ = "12345678000276", Nome = "Filial", CertifType = "A3" });
            // This filial has no CertifType, so the certificate totals stay at one A1 and one A3.
            new clsDataFilial().funcInsert(new Filial { CNPJ = "98765432000198", Nome = "Outra" });
            // Two calls on the same name leave the counter at 2, which the usability post reports
            // under mon_func_105_clicks.
            new clsDataParameter().funcAddCounter("MON-FUNC-105-CLICKS");
            new clsDataParameter().funcAddCounter("MON-FUNC-105-CLICKS");
            using (VendorApiServer varServer = StartVendor())
            {
                clsFunction.funcSetRegisterValue("MauticUrl", varServer.CrmUrl);
                // Installation and software syncs come first: the usability post carries InstallId
                // as UstObjId.
                Assert.False(new clsInstallationService().funcSync().HasError);
                Assert.False(new clsSoftwareService().funcSync().HasError);

                // funcSyncAsync(true) is the soft sync; Result blocks until it ends, and the first
                // message's TExpection is added to any failure text.
                clsReturn varReturn = new clsMetricService().funcSyncAsync(true).Result;
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);

                // Posts("usability") gives the bodies the server received there; one sync must
                // send exactly one.
                var varPost = (Newtonsoft.Json.Linq.JObject)varServer.Posts("usability").Single();
                Assert.Equal(new clsDataConfig().funcGetItemByKey().InstallId, (string)varPost["UstObjId"]);
                // UstItems is a list of parameter and value pairs, turned into a dictionary keyed
                // by UstParam; a repeated UstParam would throw here.
                var varItems = varPost["UstItems"].ToDictionary(r => (string)r["UstParam"], r => (string)r["UstValue"]);
                Assert.Equal(new[] { "3", "2", "1", "1", "2" }, new[] { varItems["monitor_cnpj_recorded"], varItems["monitor_company_recorded"],
                    varItems["monitor_total_cert_a1"], varItems["monitor_total_cert_a3"], varItems["mon_func_105_clicks"] });
                // The same CNPJ count is also written to the CRM contact's fields.
                Assert.Equal("3", (string)varServer.Crm.Contacts.Single()["fields"]["all"]["monitor_cnpj_recorded"]);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MauticUrl" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void HardSyncOfANewInstallationRecordsItAndBringsTheCatalogue()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana Souza" });
            using (VendorApiServer varServer = StartVendor())
            {
                clsFunction.funcSetRegisterValue("MauticUrl", varServer.CrmUrl);
                var varService = new clsMetricService();
                // funcSyncAsync(false) is the hard sync; the running flag reads true as soon as
                // the task is returned and false once Result has come back.
                System.Threading.Tasks.Task<clsReturn> varSync = varService.funcSyncAsync(false);
                Assert.True(varService.funcIsRunning());
                clsReturn varReturn = varSync.Result;
                Assert.False(varService.funcIsRunning());

                Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                // The new installation has no InstallId before this call; one hard sync must
                // record it at the vendor, bring the catalogue and create the CRM contact.
                Assert.False(string.IsNullOrEmpty(varConfig.InstallId), varReturn.FirstErrorMessage());
                Assert.Equal("MON-DFE", new clsDataSoftware().funcGetItemByExtId("MON-DFE")?.SoftExtId);
                Assert.Equal("fiscal@empresa.test", (string)varServer.Crm.Contacts.Single()["fields"]["all"]["email"]);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MauticUrl" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void SettingThatSpendsTheBalanceNeedsABalanceAndTheUsersYes()
        {
            // Runs on the UI thread because the confirmation opens a modal WinForms dialog.
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
                using (VendorApiServer varServer = StartVendor())
                {
                    Assert.False(new clsInstallationService().funcSync().HasError);
                    // The metric whose balance the setting draws on.
                    string varMetric = srv.fiscal.io.clsBalanceService.consMetDowQuerySpec;
                    // Asks for the confirmation, answers its dialog with Yes and returns what the
                    // manager decided after that answer.
                    Func<bool> varConfirm = () =>
                    {
                        // the user's yes, given when the question's dialog is idle (Mono's WinForms timers
                        // can fail when a form of an earlier test is gone)
                        EventHandler varAnswer = (s, e) =>
                        {
                            // ToList copies the open forms first, since closing a form changes
                            // Application.OpenForms during the loop.
                            foreach (var varDialog in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Visible && f.Modal).ToList())
                            {
                                varDialog.DialogResult = System.Windows.Forms.DialogResult.Yes;
                                varDialog.Close();
                            }
                        };
                        // The handler is attached only for this call and removed in finally, so no
                        // later dialog is answered by it.
                        System.Windows.Forms.Application.Idle += varAnswer;
                        try
                        {
                            var varTask = new manager.fiscal.io.clsBalanceManager().funcConfirmConfigAsync(varMetric);
                            // DoEvents keeps messages flowing on this thread so the dialog can
                            // show and Idle can fire while the task is pending.
                            while (!varTask.IsCompleted)
                                System.Windows.Forms.Application.DoEvents();
                            return varTask.Result;
                        }
                        finally
                        {
                            System.Windows.Forms.Application.Idle -= varAnswer;
                        }
                    };

                    // Unpaid: no balance, so the setting is refused whatever the user says
                    Assert.False(varConfirm());
                    // With no balance set at the server, TotalPlan reads 0.
                    Assert.Equal(0m, new srv.fiscal.io.clsBalanceService().funcGetBalanceAsync(varMetric).Result.TotalPlan);

                    // A balance the test gives: 100 of which 40 used leaves 60, and the user's yes is taken
                    varServer.SetBalance(new clsDataConfig().funcGetItemByKey().InstallId, varMetric, 100, 40);
                    // The new balance is seen without any sync call in between.
                    Assert.Equal(60m, new srv.fiscal.io.clsBalanceService().funcGetBalanceAsync(varMetric).Result.TotalBalc);
                    Assert.True(varConfirm());
                }
                foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
                {
                    clsFunction.funcSetRegisterValue(varSetting, string.Empty);
                }
            });
        }

        [Fact]
        public void VendorRestartedOnItsRecordsFileKnowsTheInstallation()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            // A unique name per run keeps records apart; the file is deleted at the end.
            string varRecords = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vendor-records-" + Guid.NewGuid().ToString("N") + ".json");
            using (VendorApiServer varServer = StartVendor())
            {
                // KeepRecords ties the server's records to the file, so the installation recorded
                // here must still be known to the second server started on the same file.
                varServer.KeepRecords(varRecords);
                Assert.False(new clsInstallationService().funcSync().HasError);
            }
            using (VendorApiServer varServer = StartVendor())
            {
                varServer.KeepRecords(varRecords);
                // A non-null balance from the second server is taken as proof that it knows the
                // installation recorded by the first.
                Assert.NotNull(new srv.fiscal.io.clsBalanceService().funcGetBalanceAsync(srv.fiscal.io.clsBalanceService.consMetStorageOpen).Result);
            }
            System.IO.File.Delete(varRecords);
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void StorageBannerRisesWithThePlansUseAndTheKeptBalanceWaitsForARequest()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            using (VendorApiServer varServer = StartVendor())
            {
                Assert.False(new clsInstallationService().funcSync().HasError);
                string varMetric = srv.fiscal.io.clsBalanceService.consMetStorageOpen, varInsId = new clsDataConfig().funcGetItemByKey().InstallId;
                var varService = new srv.fiscal.io.clsBalanceService();
                var varFeatService = new clsFeatureService();

                // Unpaid: no plan, no banner
                Assert.False(varFeatService.funcIsToShowBannerStorageAsync(varService.funcGetBalanceAsync(varMetric, true).Result).Result);

                // 60 of 100 used still shows no banner.
                varServer.SetBalance(varInsId, varMetric, 100, 60);
                Assert.False(varFeatService.funcIsToShowBannerStorageAsync(varService.funcGetBalanceAsync(varMetric, true).Result).Result);

                // 86 of 100 used raises the banner with the -WARN-02 alert and orange as the user
                // colour.
                varServer.SetBalance(varInsId, varMetric, 100, 86);
                var varBalance = varService.funcGetBalanceAsync(varMetric, true).Result;
                Assert.True(varFeatService.funcIsToShowBannerStorageAsync(varBalance).Result);
                Assert.Equal(clsFeatureService.consFeatReleaseDbaStorage + "-WARN-02", varBalance.AlertIdent);
                Assert.Equal(System.Drawing.Color.Orange, varBalance.funcGetUserColor());

                // Full at the vendor: the kept balance is answered until one is asked for again
                varServer.SetBalance(varInsId, varMetric, 100, 100);
                // Assert.Same checks identity: with false the very object kept from the last
                // request comes back, even though the server now holds 100 of 100 used.
                Assert.Same(varBalance, varService.funcGetBalanceAsync(varMetric, false).Result);
                // Asked again with true, the full state comes through: the -FULL alert and
                // HasBalance false.
                varBalance = varService.funcGetBalanceAsync(varMetric, true).Result;
                Assert.True(varFeatService.funcIsToShowBannerStorageAsync(varBalance).Result);
                Assert.Equal(clsFeatureService.consFeatReleaseDbaStorage + "-FULL", varBalance.AlertIdent);
                Assert.False(varBalance.HasBalance);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void CertificateBannerIsDueOnlyInTheDaysAroundItsExpiry()
        {
            TestDatabase.Use("SQLLITE");
            // TestCompany.Create provides the company and its certificate; the extra filial has
            // none.
            TestCompany.Create();
            new clsDataFilial().funcInsert(new Filial { CNPJ = "98765432000198", Nome = "Sem certificado" });
            var varStore = new System.Security.Cryptography.X509Certificates.X509Store("My", System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            varStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
            // varDays is the whole days from today to the certificate's NotAfter date, found in
            // the CurrentUser My store by serial; false lets Find return certificates that fail
            // validation too.
            int varDays = (varStore.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySerialNumber, TestCompany.CertificateSerial(), false)[0].NotAfter.Date - DateTime.Today).Days;
            varStore.Close();

            var varService = new clsCertAlertService();
            // A range holding varDays is due; one starting a day after it, or one ending before
            // today, is not.
            Assert.True(varService.funcIsToCertBannerAsync(varDays, varDays).Result);
            Assert.True(varService.funcIsToCertBannerAsync(varDays - 5, varDays + 5).Result);
            Assert.False(varService.funcIsToCertBannerAsync(varDays + 1, varDays + 30).Result);
            Assert.False(varService.funcIsToCertBannerAsync(-40, -1).Result);
        }

        [Fact]
        public void StoredTrialIsActiveOnlyUntilItsEndDate()
        {
            TestDatabase.Use("SQLLITE");
            string varToday = System.DateTime.Now.ToString("yyyy-MM-dd");
            // The trial begins and ends today, stored in yyyy-MM-dd form.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), TrialBeginDate = varToday, TrialEndDate = varToday });
            var varSoftware = new Software { SoftTrial = "30" };
            // A trial ending today still counts as active, so the end date is inclusive.
            Assert.True(new clsSoftwareService().funcIsTrialActivated(varSoftware));

            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            // Moving the end date to yesterday makes the trial inactive.
            varConfig.TrialEndDate = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            new clsDataConfig().funcUpdate(varConfig);
            Assert.False(new clsSoftwareService().funcIsTrialActivated(varSoftware));
            // A program the vendor gives no trial days never has one
            Assert.False(new clsSoftwareService().funcIsTrialActivated(new Software { SoftTrial = "0" }));
        }

        [Fact]
        public void CrmContactIsCreatedThenEditedWithTheMetrics()
        {
            TestDatabase.Use("SQLLITE");
            // UserName Ana Souza gives firstname Ana in the contact.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana Souza", UserCompany = "Empresa Teste" });
            using (VendorApiServer varServer = StartVendor())
            {
                clsFunction.funcSetRegisterValue("MauticUrl", varServer.CrmUrl);
                // Only monitor_cnpj_recorded is set, the field checked in the contact after each
                // sync.
                var varMetric = new MetricModel { monitor_cnpj_recorded = "3", FeatureList = new System.Collections.Generic.List<MetricModelItem>() };
                clsReturn varReturn = new clsMauticService().funcSync(varMetric);
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);
                var varFields = varServer.Crm.Contacts.Single()["fields"]["all"];
                Assert.Equal(new[] { "fiscal@empresa.test", "Ana" }, new[] { (string)varFields["email"], (string)varFields["firstname"] });

                // The next sync finds the same contact and edits it
                varMetric.monitor_cnpj_recorded = "5";
                Assert.False(new clsMauticService().funcSync(varMetric).HasError);
                Assert.Single(varServer.Crm.Contacts);
                Assert.Equal("5", (string)varServer.Crm.Contacts.Single()["fields"]["all"]["monitor_cnpj_recorded"]);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MauticUrl" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void PackageThatFailedToInstallSixTimesIsReportedToSupport()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
            // An installer record already downloaded with InstallCounter 6; after
            // funcCheckActualVersion its InstallAction must read ERROR.
            new clsDataInstaller().funcInsert(new Installer { ItrId = "10", ItrDescription = "Versão 9", ItrVersionInit = "0.0.0.0", ItrVersionEnd = "99.99.99.99", DownloadAction = "DONE", InstallCounter = "6" });
            using (VendorApiServer varServer = StartVendor())
            {
                // No SMTP server answers, so the support mail goes through the vendor's mail API
                clsFunction.funcSetRegisterValue("MailSmtpHost", "127.0.0.1");
                // Port 1 on loopback gives a mail server that does not answer.
                clsFunction.funcSetRegisterValue("MailSmtpPort", "1");

                // The check returns without error even though the installation is given up.
                Assert.False(new clsInstallerService().funcCheckActualVersion().HasError);

                Assert.Equal("ERROR", new clsDataInstaller().funcGetList().Single().InstallAction);
                // Polls up to 50 × 100 ms, about 5 seconds, since the mail may reach the server
                // after the call returns.
                for (int varWait = 0; varWait < 50 && varServer.Mails.Count == 0; varWait++) System.Threading.Thread.Sleep(100);
                var varMail = varServer.Mails.Single();
                // The recipient list may end with ';', trimmed before the comparison.
                Assert.Equal("error@support.example", varMail.maiMailTo.TrimEnd(';'));
                Assert.Contains("Versão 9", varMail.maiTextBody);
            }
            foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase", "MailSmtpHost", "MailSmtpPort" })
            {
                clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }
    }
}
