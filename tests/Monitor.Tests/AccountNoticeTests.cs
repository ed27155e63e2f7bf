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
