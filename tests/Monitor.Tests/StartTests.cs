using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The program's start on a fresh profile: the main form opens the new database, loads the
    /// companies and the feature tree, names the database in its title and frees its toolbars.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void MainFormStartsOnAFreshDatabase()
        {
            TestDatabase.Use("SQLLITE");
            UiThread.Run(() =>
            {
                var varForm = new frmMonitor();
                try
                {
                    varForm.Show();
                    Control varToolbar = varForm.Controls.Find("toolbarCompanies", true).Single();
                    UiThread.Until(() => varToolbar.Enabled && varForm.Text.Contains("| Banco : "));
                    var varFeatures = (TreeView)varForm.Controls.Find("trvFeatures", true).Single();
                    UiThread.Until(() => varFeatures.Nodes.Count > 0);
                    var varCompanies = (TreeView)varForm.Controls.Find("trvFilial", true).Single();
                    Assert.Equal("Todas as empresas", varCompanies.Nodes[0].Text);
                }
                finally
                {
                    Close(varForm);
                }
            });
        }

        [Fact]
        public void ScanOfAllCompaniesFromTheToolbarTellsHowManyNewDocuments()
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create();
            // onboarding done (the user, known to the vendor, the first intention and the video step)
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "ana@example.com", ContactId = "1", InstallId = "1" });
            new clsDataParameter().funcSet("FIRST_INTENTION", "X");
            new clsDataParameter().funcSet("YOUTUBE_ONBOARDING", "X");
            using (var varSefaz = new Stubs.Sefaz.SefazServer(TestCompany.DataFolder))
            using (var varVendor = new Stubs.VendorApi.VendorApiServer())
            {
                varSefaz.Start();
                TestCompany.PointServices(varSefaz.BaseUrl);
                varVendor.Start(); // the vendor's services the start and the scan call, on loopback
                foreach (string varSetting in new[] { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" })
                {
                    clsFunction.funcSetRegisterValue(varSetting, varVendor.BaseUrl);
                }
                UiThread.Run(() =>
                {
                    var varForm = new frmMonitor();
                    try
                    {
                        varForm.Show();
                        var varToolbar = (ToolStrip)varForm.Controls.Find("toolbarDocs01", true).Single();
                        UiThread.Until(() => varToolbar.Enabled && varForm.Text.Contains("| Banco : "));
                        varToolbar.Items["tsbBuscarDocsAll"].PerformClick();
                        UiThread.Until(() => Labels(varForm).Any(r => r.Text.Contains("novos documentos identificados")));
                        string varStatus = Labels(varForm).First(r => r.Text.Contains("novos documentos identificados")).Text;
                        Assert.False(varStatus.StartsWith("0 "), varStatus);
                        Assert.NotEmpty(new clsDataDoc().funcGetListByFilial(TestCompany.Cnpj, 100, 0));
                    }
                    finally
                    {
                        Close(varForm);
                    }
                });
            }
        }

        private static IEnumerable<Control> Labels(Control pControl)
        {
            return pControl.Controls.Cast<Control>().SelectMany(r => Labels(r).Prepend(r)).Where(r => r is Label);
        }

        /// <summary>
        /// Disposes a main form made by a test with its timers (System.Timers, which the form's
        /// disposal leaves running): the program itself ends with its process.
        /// </summary>
        internal static void Close(frmMonitor pForm)
        {
            foreach (var varField in typeof(frmMonitor).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(r => r.FieldType == typeof(System.Timers.Timer)))
            {
                ((System.Timers.Timer)varField.GetValue(pForm))?.Dispose();
            }
            pForm.Dispose();
        }
    }
}
