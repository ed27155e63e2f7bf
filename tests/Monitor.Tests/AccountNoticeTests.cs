/*
 * Drives the account, certificate-notice, help and session screens end to end against a fresh
 * SQLite test database and a local VendorApiServer. The server's address is written into the
 * vendor settings before any service runs, and it is blanked in finally so later tests start
 * without it. Certificates are built per test with openssl as a self-signed CA. Each one is then
 * added to the current user's My store or copied to a PFX file, and companies (Filial) point at it
 * by serial. Screens run through UiThread and are reached by control name through Find. Checks
 * wait on UiThread.Until until the asynchronous work has landed on a label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using data.fiscal.io;
using Monitor.PanelManager;
using screen.fiscal.io;
using Stubs.VendorApi;
using util.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's account, notice, help and session screens: the plan as the data and the
    /// vendor stand-in say (unpaid, trial refused), the certificate notices by days left, the NPS
    /// answer kept, the panels of clsPanelManager and the session dialogs' answers.
    /// </summary>
    public class AccountNoticeTests
    {
        /// <summary>
        /// The registry settings that point the services at the vendor API. Each test writes the
        /// server's BaseUrl into all of them and blanks the same list in finally.
        /// </summary>
        private static readonly string[] VendorSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" };

        /// <summary>
        /// Searches the whole control tree by name first. When the name is not a child control, it
        /// falls back to the form's private instance field of that name. A name found in neither
        /// place makes GetField return null, so the call throws.
        /// </summary>
        private static T Find<T>(Control pForm, string pName) where T : Control => (T)pForm.Controls.Find(pName, true).FirstOrDefault()
            ?? (T)pForm.GetType().GetField(pName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm);

        /// <summary>A certificate of pCnpj (as TestCompany's: CNPJ in the subject and alternative name, A1 policy) valid until pDays days from today (negative: expired), in Mono's My store, or only in the file pPfx (password 1234); gives its serial.</summary>
        private static string MakeCertificate(string pCnpj, int pDays, string pPfx = null)
        {
            // Each call works in its own new temporary folder, so repeated or parallel calls never
            // share openssl's index and serial files.
            string varFolder = Path.Combine(Path.GetTempPath(), "acct-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varFolder);
            // openssl ca needs an existing, empty index database. The serial file gets 16 random
            // hex digits so that certificates differ by serial, and both the store lookup and the
            // companies find a certificate by its serial.
            File.WriteAllText(Path.Combine(varFolder, "index.txt"), "");
            File.WriteAllText(Path.Combine(varFolder, "serial"), Guid.NewGuid().ToString("N").Substring(0, 16) + "\n");
            // The ext section puts pCnpj into the subject alternative name and sets the policy and
            // key usages. The subject's CN also ends in ":" plus pCnpj, and unique_subject=no lets
            // several certificates share a subject.
            File.WriteAllText(Path.Combine(varFolder, "ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=index.txt\nnew_certs_dir=.\nserial=serial\ndefault_md=sha256\npolicy=p\nunique_subject=no\nx509_extensions=ext\n[p]\ncommonName=supplied\n" +
                "[ext]\nsubjectAltName=otherName:2.16.76.1.3.3;OCTETSTRING:" + pCnpj + "\ncertificatePolicies=2.16.76.1.2.1.1\nextendedKeyUsage=clientAuth,emailProtection,2.16.76.1.2.1.1\n" +
                "[req]\ndistinguished_name=dn\nprompt=no\n[dn]\nCN=EMPRESA " + pDays + " DIAS:" + pCnpj + "\n");
            // The end is noon UTC of the day pDays from today. For example, pDays 5 is valid until
            // noon five days ahead, and -10 ended at noon ten days ago. The start is 90 days back,
            // so even the expired case has already begun.
            string varEnd = DateTime.UtcNow.Date.AddDays(pDays).AddHours(12).ToString("yyyyMMddHHmmss") + "Z";
            string varStart = DateTime.UtcNow.Date.AddDays(-90).ToString("yyyyMMddHHmmss") + "Z";
            // The req step makes an unencrypted 2048-bit key and a request. The ca step self-signs
            // it with the dates above. pkcs12 then packs both with password 1234, using the
            // SHA1-3DES algorithms instead of openssl's newer defaults.
            TestCompany.Run(varFolder, "openssl", "req -new -newkey rsa:2048 -nodes -keyout key.pem -out req.csr -config ca.cnf");
            TestCompany.Run(varFolder, "openssl", "ca -selfsign -batch -config ca.cnf -keyfile key.pem -in req.csr -out cert.pem -startdate " + varStart + " -enddate " + varEnd);
            TestCompany.Run(varFolder, "openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:1234 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            // With a file path the PFX is only copied there. Otherwise certmgr adds it, with its
            // key, to the current user's My store.
            if (pPfx != null) File.Copy(Path.Combine(varFolder, "cert.pfx"), pPfx, true);
            else TestCompany.Run(varFolder, "certmgr", "-add -c -p 1234 My cert.pfx");
            // The PFX is loaded before the folder is deleted, only to read its serial.
            var varPfx = new X509Certificate2(Path.Combine(varFolder, "cert.pfx"), "1234");
            string varSerial = varPfx.SerialNumber;
            Directory.Delete(varFolder, true);
            // In the file case only the loaded PFX is checked. A certificate read without its
            // private key is dropped, and the whole procedure repeats with a new key and serial
            // until a key is read.
            if (pPfx != null) return varPfx.HasPrivateKey ? varSerial : MakeCertificate(pCnpj, pDays, pPfx);
            // Mono's store reads some keys (about one in thirty: a parameter with a leading zero byte) without the private key, and the program skips such a certificate: another is made
            var varStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            varStore.Open(OpenFlags.ReadOnly);
            // Searches by serial because the store also holds certificates from earlier calls. Any
            // match carrying a private key is enough.
            bool varHasKey = varStore.Certificates.Find(X509FindType.FindBySerialNumber, varSerial, false).Cast<X509Certificate2>().Any(r => r.HasPrivateKey);
            varStore.Close();
            return varHasKey ? varSerial : MakeCertificate(pCnpj, pDays, pPfx);
        }

        /// <summary>
        /// Shows pForm modally and, once it is on screen, clicks the first button whose text equals
        /// pButtonText. It returns the DialogResult that button leaves. A caption not on any button
        /// makes First throw inside the Shown handler.
        /// </summary>
        private static DialogResult Answer(Form pForm, string pButtonText)
        {
            pForm.Shown += (s, e) => pForm.Controls.OfType<Button>().First(r => r.Text == pButtonText).PerformClick();
            return pForm.ShowDialog();
        }

        [Fact]
        public void AccountScreensShowTheDataThePlanIsFreeAndTheTrialIsRefused()
        {
            TestDatabase.Use("SQLLITE");
            // The configuration row is keyed by clsFingerPrint.Value(). The SoftTrial of 30
            // inserted next is what lbTrial later shows.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana" });
            new clsDataSoftware().funcInsert(new Software { SoftId = "S1", SoftDesc = "Monitor", SoftExtId = "MON-DFE", SoftTrial = "30" });
            var varServer = new VendorApiServer();
            varServer.Start();
            try
            {
                foreach (string varSetting in VendorSettings) clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl);
                // The installation is synced with the local server before any screen opens; a sync
                // error stops the test here.
                Assert.False(new clsInstallationService().funcSync().HasError);
                UiThread.Run(() =>
                {
                    // The user's data are changed in frmGetUserData: a bad e-mail is refused, a good one kept
                    using (var varForm = new frmGetUserData())
                    {
                        varForm.Show();
                        Find<TextBox>(varForm, "txtUserEmail").Text = "sem-arroba";
                        Find<Button>(varForm, "btSave").PerformClick();
                        // The invalid address leaves the form open with its error label set, so a
                        // second save on the same form can follow.
                        Assert.Equal("Informe um e-mail válido.", Find<Label>(varForm, "lbError").Text);
                        Find<TextBox>(varForm, "txtUserEmail").Text = "ana@empresa.test";
                        Find<TextBox>(varForm, "txtUserPosition").Text = "Fiscal";
                        Find<Button>(varForm, "btSave").PerformClick();
                    }
                    // Read back from the database, showing that the second save was stored.
                    Assert.Equal("ana@empresa.test", new clsDataConfig().funcGetItemByKey().UserEmail);

                    using (var varForm = new frmLicense(frmLicense.enTabPage.AboutSystem))
                    {
                        bool varStorageAsked = false;
                        varForm.OpenTabRequested += (s, e) => varStorageAsked = true;
                        varForm.Show();
                        // The screen fills its labels after being shown. The test waits for
                        // lbStorage to leave empty before reading any label.
                        UiThread.Until(() => Find<Label>(varForm, "lbStorage").Text != "");
                        Assert.Equal("Ana", Find<Label>(varForm, "lbUserName").Text);
                        Assert.Equal("Fiscal", Find<Label>(varForm, "lbUserPosition").Text);
                        Assert.Equal("Plano gratuito", Find<Label>(varForm, "lbPlan").Text);
                        Assert.Equal("Disponível: 30 dias", Find<Label>(varForm, "lbTrial").Text);

                        // The trial asked for is refused by the vendor: nothing is activated
                        Find<Button>(varForm, "btTrial").PerformClick();
                        // The vendor's refusal arrives asynchronously as a lbTrial text starting
                        // "Teste não liberado". Afterwards the software is still not in trial, and
                        // no paid plan is reported.
                        UiThread.Until(() => Find<Label>(varForm, "lbTrial").Text.StartsWith("Teste não liberado"));
                        Assert.False(new clsSoftwareService().funcIsTrialActivated(new clsDataSoftware().funcGetItemByExtId("MON-DFE")));
                        Assert.False(new clsSoftwareService().funcHasPayedPlanAsync().Result);

                        // OnLinkClicked is protected, so it is invoked by reflection with the
                        // label's first link, raising LinkClicked as a click would. The form must
                        // answer by raising OpenTabRequested.
                        typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Invoke(Find<LinkLabel>(varForm, "lkbStorage"), new object[] { new LinkLabelLinkClickedEventArgs(Find<LinkLabel>(varForm, "lkbStorage").Links[0]) });
                        Assert.True(varStorageAsked);
                    }

                    // The onboarding keeps each step's answer
                    using (var varForm = new frmOnboard(frmOnboard.enDataType.InformChoise))
                    {
                        varForm.Show();
                        Find<Button>(varForm, "btNext").PerformClick();
                        // Waits until the onboarding has stored FIRST_INTENTION. The expected text
                        // is the answer the form gives when Next is clicked without changing
                        // anything.
                        UiThread.Until(() => new clsDataParameter().funcGet("FIRST_INTENTION") != "");
                    }
                    Assert.Equal("Baixar os XML das notas recebidas", new clsDataParameter().funcGet("FIRST_INTENTION"));
                });
            }
            finally
            {
                // Stops the server and blanks the settings even when an assertion failed, so later
                // tests never reach a stopped address.
                varServer.Dispose();
                foreach (string varSetting in VendorSettings) clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void CertificateNearOrPastExpiryBringsItsNoticeWhileTheStoresAreReadAgain()
        {
            TestDatabase.Use("SQLLITE");
            // Maps days left to a company's CNPJ. Each certificate expires that many days ahead
            // (-10 means ten days ago), so each notice window holds exactly one company.
            var varDays = new Dictionary<int, string> { { 5, "11111111000191" }, { 15, "22222222000191" }, { 30, "33333333000191" }, { -10, "44444444000191" } };
            foreach (var varItem in varDays)
            {
                // Certificado holds the serial that MakeCertificate returns, which ties the
                // company to its certificate in the My store.
                new clsDataFilial().funcInsert(new Filial { CNPJ = varItem.Value, Nome = "EMPRESA " + varItem.Key, Estado = "35", Certificado = MakeCertificate(varItem.Value, varItem.Key), StoreName = "My", StoreLocation = "CurrentUser" });
            }
            clsSingleCertificates.Instance.funcGetList(true); // the store read again, as the start does, with the new certificates

            // The certificate tab and the company screen read the stores again on their own threads while the notices look up
            bool varDone = false;
            // A background task rereads the stores up to 50 times, until varDone stops it. The
            // lookups below therefore run while the certificate list is being rebuilt and must
            // still give the same answers.
            var varReload = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 50 && !varDone; i++) clsSingleCertificates.Instance.funcGetList(true); });
            try
            {
                var varService = new clsCertAlertService();
                for (int varRound = 0; varRound < 3; varRound++)
                {
                    foreach (var varItem in varDays)
                    {
                        // The same value as both bounds returns only the company with exactly that
                        // many days left. For example, 15 gives only 22222222000191.
                        Assert.Equal(new[] { varItem.Value }, varService.funcGetCertListAsync(varItem.Key, varItem.Key).Result.Select(r => r.Key.CNPJ));
                    }
                    // The window from -40 to -1 covers the certificate expired ten days ago, so
                    // the banner is due. The window 0 to 0 holds none. Three rounds repeat this
                    // during the rereads.
                    Assert.True(varService.funcIsToCertBannerAsync(-40, -1).Result);
                    Assert.False(varService.funcIsToCertBannerAsync(0, 0).Result);
                }

                // 5, 15 and 30 days before the notice names that company; expired, the danger notice
                UiThread.Run(() =>
                {
                    foreach (int varLeft in new[] { 5, 15, 30, -10 })
                    {
                        // A negative count selects frmCertDanger over the expired window.
                        // Otherwise frmCertAlert covers exactly that day. Both fill lbCompanies as
                        // "name (CNPJ) - válido até date".
                        using (frmCertAlert varAlert = varLeft < 0 ? new frmCertDanger(-40, -1) : new frmCertAlert(varLeft, varLeft))
                        {
                            varAlert.Show();
                            UiThread.Until(() => Find<Label>(varAlert, "lbCompanies").Text != "");
                            // The date is the local day varLeft days from today, the day the
                            // certificate ends at noon UTC.
                            Assert.Equal("EMPRESA " + varLeft + " (" + varDays[varLeft] + ") - válido até " + DateTime.Today.AddDays(varLeft).ToString("dd/MM/yyyy"), Find<Label>(varAlert, "lbCompanies").Text);
                        }
                    }
                });
            }
            finally
            {
                // Stops the reload loop and waits for it, so no reread is still running when the
                // next test resets the database.
                varDone = true;
                varReload.Wait();
            }
        }

        [Fact]
        public void CertificateFileKeptInTheDatabaseIsReadBackAndJoinsTheCertificates()
        {
            TestDatabase.Use("SQLLITE");
            // GetTempFileName creates an empty file, which MakeCertificate overwrites with the
            // PFX.
            string varPfx = Path.GetTempFileName();
            string varSerial = MakeCertificate("55555555000191", 200, varPfx);
            // The password is passed encrypted with clsSecurity, the form in which the record
            // keeps it (it is decrypted below). The PFX bytes travel as a stream.
            var varContent = new CertContent { Serial = varSerial, Password = new clsSecurity().funcEncryptTextSymetric("1234"), Content = new MemoryStream(File.ReadAllBytes(varPfx)) };
            Certificate varCertificate = srv.fiscal.io.clsSrvGeral.funcGetCertificateAsync(varContent).Result;
            // The certificate runs 200 more days, so it reads as an A1 for that CNPJ and not
            // expired.
            Assert.Equal(("55555555000191", ETipoCertificado.A1, false), (varCertificate.CNPJ, varCertificate.Tipo, varCertificate.Expirado));

            // Kept with its holder, read back by its serial, kept once when pasted again
            new clsDataCertContent().funcInsertAsync(varContent, varCertificate).Wait();
            // A second insert of the same serial must not add a row; Single below fails if two are
            // kept.
            new clsDataCertContent().funcInsertAsync(varContent, varCertificate).Wait();
            CertContent varKept = new clsDataCertContent().funcGetListAsync().Result.Single();
            Assert.Equal(File.ReadAllBytes(varPfx), new clsDataCertContent().funcGetItemByKeyAsync(varSerial).Result.Content.ToArray());
            // CNPJ and CPF are concatenated, so this holds when one is the CNPJ and the other is
            // empty or null.
            Assert.Equal(("55555555000191", "1234"), (varKept.CNPJ + varKept.CPF, new clsSecurity().funcDecryptSymetric(varKept.Password)));
            // An unknown serial yields null rather than throwing.
            Assert.Null(new clsDataCertContent().funcGetItemByKeyAsync("00").Result);
            File.Delete(varPfx);

            // The certificates read again hold it, and the company that names it signs with it
            List<Certificate> varList = clsSingleCertificates.Instance.funcGetListAsync(System.Threading.CancellationToken.None, null, true).Result;
            // A reread with the last argument true also brings in certificates kept in the
            // database, reported with StoreName "CertContent". funcGetItem then resolves a company
            // naming that serial to the same certificate.
            Assert.Equal("CertContent", varList.Single(r => r.SerialNumber == varSerial).StoreName);
            Assert.Equal(varSerial, clsSingleCertificates.Instance.funcGetItem(new Filial { CNPJ = "55555555000191", Certificado = varSerial }, false, false).SerialNumber);
        }

        [Fact]
        public void SessionDialogsShowAndAnswerAndHelpOpensNothingWithoutAnAddress()
        {
            UiThread.Run(() =>
            {
                // Each dialog is answered by clicking the button with that caption. The three
                // buttons of frmSessionAskToClose give Yes, No and OK.
                Assert.Equal(DialogResult.Yes, Answer(new frmSessionAskToClose("joana"), "Encerrar a sessão do outro usuário"));
                Assert.Equal(DialogResult.No, Answer(new frmSessionAskToClose("joana"), "Sair"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionAskToClose("joana"), "Acesso multiusuário"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionWarning("Banco de Dados em Uso", "Bloqueado", new List<string> { "Feche o Monitor." }), "OK"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionShutdWarn("joana"), "OK"));

                // The progress dialog shows the messages it is given until the work closes it
                using (var varProgress = new frmProgress("Comunicando com a outra instância..."))
                {
                    // The message is changed and checked inside Shown, while the modal loop runs.
                    // Close is posted with BeginInvoke, so it runs after the handler returns and
                    // ends ShowDialog.
                    varProgress.Shown += (s, e) =>
                    {
                        varProgress.funcSetMessage("Aguardando liberação do banco de dados...");
                        Assert.Equal("Aguardando liberação do banco de dados...", Find<Label>(varProgress, "lbMessage").Text);
                        varProgress.BeginInvoke(new Action(() => varProgress.Close()));
                    };
                    varProgress.ShowDialog();
                }

                // Without the help center's address nothing opens, and the search needs a term
                clsFunction.funcSetRegisterValue("HelpSearchUrl", string.Empty);
                // With HelpSearchUrl blank, both help calls return false. Once an address is set,
                // a blank term still returns false.
                Assert.False(srv.fiscal.io.clsHelpService.funcCallHelpSearch("manifesto", null));
                Assert.False(srv.fiscal.io.clsHelpService.funcCallPluginHelp());
                clsFunction.funcSetRegisterValue("HelpSearchUrl", "https://help.vendor.test/search?q=");
                Assert.False(srv.fiscal.io.clsHelpService.funcCallHelpSearch(" ", null));
                using (var varForm = new frmHelpSearchTerm())
                {
                    varForm.Show();
                    // Searching with the term box left empty keeps the form open.
                    Find<Button>(varForm, "btSearch").PerformClick();
                    Assert.True(varForm.Visible);
                }
                clsFunction.funcSetRegisterValue("HelpSearchUrl", string.Empty);
            });
        }
    }
}
