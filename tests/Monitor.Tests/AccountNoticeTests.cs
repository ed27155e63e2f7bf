using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
        private static readonly string[] VendorSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" };

        private static T Find<T>(Control pForm, string pName) where T : Control => (T)pForm.Controls.Find(pName, true).FirstOrDefault()
            ?? (T)pForm.GetType().GetField(pName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm);

        /// <summary>A certificate of pCnpj (as TestCompany's: CNPJ in the subject and alternative name, A1 policy) valid until pDays days from today (negative: expired), in Mono's My store; gives its serial.</summary>
        private static string MakeCertificate(string pCnpj, int pDays)
        {
            string varFolder = Path.Combine(Path.GetTempPath(), "acct-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varFolder);
            File.WriteAllText(Path.Combine(varFolder, "index.txt"), "");
            File.WriteAllText(Path.Combine(varFolder, "serial"), Guid.NewGuid().ToString("N").Substring(0, 16) + "\n");
            File.WriteAllText(Path.Combine(varFolder, "ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=index.txt\nnew_certs_dir=.\nserial=serial\ndefault_md=sha256\npolicy=p\nunique_subject=no\nx509_extensions=ext\n[p]\ncommonName=supplied\n" +
                "[ext]\nsubjectAltName=otherName:2.16.76.1.3.3;OCTETSTRING:" + pCnpj + "\ncertificatePolicies=2.16.76.1.2.1.1\nextendedKeyUsage=clientAuth,emailProtection,2.16.76.1.2.1.1\n" +
                "[req]\ndistinguished_name=dn\nprompt=no\n[dn]\nCN=EMPRESA " + pDays + " DIAS:" + pCnpj + "\n");
            string varEnd = DateTime.UtcNow.Date.AddDays(pDays).AddHours(12).ToString("yyyyMMddHHmmss") + "Z";
            string varStart = DateTime.UtcNow.Date.AddDays(-90).ToString("yyyyMMddHHmmss") + "Z";
            Run(varFolder, "openssl", "req -new -newkey rsa:2048 -nodes -keyout key.pem -out req.csr -config ca.cnf");
            Run(varFolder, "openssl", "ca -selfsign -batch -config ca.cnf -keyfile key.pem -in req.csr -out cert.pem -startdate " + varStart + " -enddate " + varEnd);
            Run(varFolder, "openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:1234 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            Run(varFolder, "certmgr", "-add -c -p 1234 My cert.pfx");
            string varSerial = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(varFolder, "cert.pfx"), "1234").SerialNumber;
            Directory.Delete(varFolder, true);
            return varSerial;
        }

        private static void Run(string pFolder, string pFile, string pArguments)
        {
            var varInfo = new ProcessStartInfo(pFile, pArguments) { WorkingDirectory = pFolder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var varProcess = Process.Start(varInfo))
            {
                string varOutput = varProcess.StandardOutput.ReadToEnd() + varProcess.StandardError.ReadToEnd();
                varProcess.WaitForExit();
                if (varProcess.ExitCode != 0) throw new Exception(pFile + " " + pArguments + ": " + varOutput);
            }
        }

        private static DialogResult Answer(Form pForm, string pButtonText)
        {
            pForm.Shown += (s, e) => pForm.Controls.OfType<Button>().First(r => r.Text == pButtonText).PerformClick();
            return pForm.ShowDialog();
        }

        [Fact]
        public void AccountScreensShowTheDataThePlanIsFreeAndTheTrialIsRefused()
        {
            TestDatabase.Use("SQLLITE");
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", UserName = "Ana" });
            new clsDataSoftware().funcInsert(new Software { SoftId = "S1", SoftDesc = "Monitor", SoftExtId = "MON-DFE", SoftTrial = "30" });
            var varServer = new VendorApiServer();
            varServer.Start();
            try
            {
                foreach (string varSetting in VendorSettings) clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl);
                Assert.False(new clsInstallationService().funcSync().HasError);
                UiThread.Run(() =>
                {
                    // The user's data are changed in frmGetUserData: a bad e-mail is refused, a good one kept
                    using (var varForm = new frmGetUserData())
                    {
                        varForm.Show();
                        Find<TextBox>(varForm, "txtUserEmail").Text = "sem-arroba";
                        Find<Button>(varForm, "btSave").PerformClick();
                        Assert.Equal("Informe um e-mail válido.", Find<Label>(varForm, "lbError").Text);
                        Find<TextBox>(varForm, "txtUserEmail").Text = "ana@empresa.test";
                        Find<TextBox>(varForm, "txtUserPosition").Text = "Fiscal";
                        Find<Button>(varForm, "btSave").PerformClick();
                    }
                    Assert.Equal("ana@empresa.test", new clsDataConfig().funcGetItemByKey().UserEmail);

                    using (var varForm = new frmLicense(frmLicense.enTabPage.AboutSystem))
                    {
                        bool varStorageAsked = false;
                        varForm.OpenTabRequested += (s, e) => varStorageAsked = true;
                        varForm.Show();
                        UiThread.Until(() => Find<Label>(varForm, "lbStorage").Text != "");
                        Assert.Equal("Ana", Find<Label>(varForm, "lbUserName").Text);
                        Assert.Equal("Fiscal", Find<Label>(varForm, "lbUserPosition").Text);
                        Assert.Equal("Plano gratuito", Find<Label>(varForm, "lbPlan").Text);
                        Assert.Equal("Disponível: 30 dias", Find<Label>(varForm, "lbTrial").Text);

                        // The trial asked for is refused by the vendor: nothing is activated
                        Find<Button>(varForm, "btTrial").PerformClick();
                        UiThread.Until(() => Find<Label>(varForm, "lbTrial").Text.StartsWith("Teste não liberado"));
                        Assert.False(new clsSoftwareService().funcIsTrialActivated(new clsDataSoftware().funcGetItemByExtId("MON-DFE")));
                        Assert.False(new clsSoftwareService().funcHasPayedPlanAsync().Result);

                        typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Invoke(Find<LinkLabel>(varForm, "lkbStorage"), new object[] { new LinkLabelLinkClickedEventArgs(Find<LinkLabel>(varForm, "lkbStorage").Links[0]) });
                        Assert.True(varStorageAsked);
                    }

                    // The onboarding keeps each step's answer
                    using (var varForm = new frmOnboard(frmOnboard.enDataType.InformChoise))
                    {
                        varForm.Show();
                        Find<Button>(varForm, "btNext").PerformClick();
                        UiThread.Until(() => new clsDataParameter().funcGet("FIRST_INTENTION") != "");
                    }
                    Assert.Equal("Baixar os XML das notas recebidas", new clsDataParameter().funcGet("FIRST_INTENTION"));
                });
            }
            finally
            {
                varServer.Dispose();
                foreach (string varSetting in VendorSettings) clsFunction.funcSetRegisterValue(varSetting, string.Empty);
            }
        }

        [Fact]
        public void CertificateNearOrPastExpiryBringsItsNoticeAndTheNpsAnswerIsKept()
        {
            TestDatabase.Use("SQLLITE");
            var varDays = new Dictionary<int, string> { { 5, "11111111000191" }, { 15, "22222222000191" }, { 30, "33333333000191" }, { -10, "44444444000191" } };
            foreach (var varItem in varDays)
            {
                new clsDataFilial().funcInsert(new Filial { CNPJ = varItem.Value, Nome = "EMPRESA " + varItem.Key, Estado = "35", Certificado = MakeCertificate(varItem.Value, varItem.Key), StoreName = "My", StoreLocation = "CurrentUser" });
            }
            clsSingleCertificates.Instance.funcGetList(true); // the store read again, as the start does, with the new certificates
            var varService = new clsCertAlertService();
            Assert.True(varService.funcIsToCertBannerAsync(-40, -1).Result);
            Assert.False(varService.funcIsToCertBannerAsync(0, 0).Result);

            UiThread.Run(() =>
            {
                using (var varMain = new Form { ClientSize = new System.Drawing.Size(800, 300) })
                {
                    var varPanel = new Panel { Dock = DockStyle.Top, Visible = false };
                    varMain.Controls.Add(varPanel);
                    varMain.Show();
                    var varManager = new clsPanelManager(varPanel);
                    var varActions = new List<string>();
                    varManager.EventPanelManager += (s, e) => varActions.Add(e.UserAction);

                    // 5, 15 and 30 days before: the banner above the tabs names that company
                    foreach (int varLeft in new[] { 5, 15, 30 })
                    {
                        Assert.True(varService.funcIsToCertBannerAsync(varLeft, varLeft).Result);
                        varManager.funcSet(new clsTaskStatus(true) { FormName = enPanelName.TabCertBannerA5D5, ParameterList = new List<object> { varLeft, varLeft } });
                        Assert.True(varManager.IsVisible());
                        var varAlert = varPanel.Controls.OfType<frmCertAlert>().Single();
                        UiThread.Until(() => Find<Label>(varAlert, "lbCompanies").Text != "");
                        Assert.Contains("EMPRESA " + varLeft + " (" + varDays[varLeft] + ")", Find<Label>(varAlert, "lbCompanies").Text);
                        Assert.DoesNotContain("EMPRESA -10", Find<Label>(varAlert, "lbCompanies").Text);
                    }
                    // Its button asks for the certificate manager and the banner goes
                    Find<Button>(varPanel.Controls.OfType<frmCertAlert>().Single(), "btCertManager").PerformClick();
                    Assert.Equal(new[] { "OPEN_CERTMANAGER" }, varActions);
                    Assert.False(varManager.IsVisible());

                    // The task status line is updated in place and cleared
                    varManager.funcSet(new clsTaskStatus("Buscando documentos..."));
                    var varStatus = varPanel.Controls.OfType<frmPanelUserStatus>().Single();
                    varManager.funcSet(new clsTaskStatus("Processando Excel, processamento em 50.00%"));
                    Assert.Same(varStatus, varPanel.Controls.OfType<frmPanelUserStatus>().Single());
                    Assert.Equal("Processando Excel, processamento em 50.00%", Find<Label>(varStatus, "lbMessage01").Text);
                    varManager.funcSet(new clsTaskStatus(false));
                    Assert.False(varManager.IsVisible());

                    // The overdue invoices' panel asks for the invoice tab
                    varManager.funcSet(new clsTaskStatus(true) { FormName = enPanelName.TabInvoiceOverdue, ParameterList = new List<object> { 0, 30 } });
                    Find<Button>(varPanel.Controls.OfType<frmPanelInvoiceOverdue>().Single(), "btnViewInvoices").PerformClick();
                    Assert.Equal("OPEN_TABINVOICE", varActions.Last());
                }

                // Expired: the danger dialog names the company whose certificate expired
                using (var varDanger = new frmCertDanger(-40, -1))
                {
                    varDanger.Show();
                    UiThread.Until(() => Find<Label>(varDanger, "lbCompanies").Text != "");
                    Assert.StartsWith("EMPRESA -10 (44444444000191)", Find<Label>(varDanger, "lbCompanies").Text);
                }

                // The NPS answer is kept on its row and the survey is no longer pending
                System.Threading.Tasks.Task.Run(() => clsSingleTDataBase.Instance().funcExecuteAsync(new clsDataNpsSurvey().funcGetInsertSql(typeof(NpsSurvey)),
                    new NpsSurvey { NpsId = "NPS1", InstallId = "INS1", NpsQuestion = "Recomendaria?" })).Wait();
                NpsSurvey varSurvey = System.Threading.Tasks.Task.Run(() => new clsDataNpsSurvey().funcGetNotAwnserListAsync("INS1")).Result.Single();
                using (var varForm = new frmNpsSurvey(varSurvey))
                {
                    varForm.Shown += (s, e) =>
                    {
                        varForm.Controls.OfType<RadioButton>().Single(r => r.Text == "9").Checked = true;
                        varForm.Controls.OfType<TextBox>().Single().Text = "Muito bom";
                        varForm.Controls.OfType<Button>().Single(r => r.Text == "Enviar").PerformClick();
                    };
                    Assert.Equal(DialogResult.OK, varForm.ShowDialog());
                }
                Assert.Empty(System.Threading.Tasks.Task.Run(() => new clsDataNpsSurvey().funcGetNotAwnserListAsync("INS1")).Result);
            });
        }

        [Fact]
        public void SessionDialogsShowAndAnswerAndHelpOpensNothingWithoutAnAddress()
        {
            UiThread.Run(() =>
            {
                Assert.Equal(DialogResult.Yes, Answer(new frmSessionAskToClose("joana"), "Encerrar a sessão do outro usuário"));
                Assert.Equal(DialogResult.No, Answer(new frmSessionAskToClose("joana"), "Sair"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionAskToClose("joana"), "Acesso multiusuário"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionWarning("Banco de Dados em Uso", "Bloqueado", new List<string> { "Feche o Monitor." }), "OK"));
                Assert.Equal(DialogResult.OK, Answer(new frmSessionShutdWarn("joana"), "OK"));

                // The progress dialog shows the messages it is given until the work closes it
                using (var varProgress = new frmProgress("Comunicando com a outra instância..."))
                {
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
                Assert.False(srv.fiscal.io.clsHelpService.funcCallHelpSearch("manifesto", null));
                Assert.False(srv.fiscal.io.clsHelpService.funcCallPluginHelp());
                clsFunction.funcSetRegisterValue("HelpSearchUrl", "https://help.vendor.test/search?q=");
                Assert.False(srv.fiscal.io.clsHelpService.funcCallHelpSearch(" ", null));
                using (var varForm = new frmHelpSearchTerm())
                {
                    varForm.Show();
                    Find<Button>(varForm, "btSearch").PerformClick();
                    Assert.True(varForm.Visible);
                }
                clsFunction.funcSetRegisterValue("HelpSearchUrl", string.Empty);
            });
        }
    }
}
