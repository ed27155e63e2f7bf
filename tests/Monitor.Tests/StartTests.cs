using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The program's start on a fresh profile: the main form opens the new database, loads the
    /// companies and the feature tree, names the database in its title and frees its toolbars; hidden, its tray icon shows it again.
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

                    // A scan asked for while one runs leaves the running one marked
                    FieldInfo varScanning = typeof(frmMonitor).GetField("varIsScanning", BindingFlags.Instance | BindingFlags.NonPublic);
                    varScanning.SetValue(varForm, true);
                    typeof(frmMonitor).GetMethod("funcScanDocsByUserAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(varForm, new object[] { null, false, false, false });
                    Assert.True((bool)varScanning.GetValue(varForm));
                    varScanning.SetValue(varForm, false);

                    // Closed to the tray, a click on its icon (Mono raises Click with a plain EventArgs) shows it again
                    varForm.Hide();
                    typeof(frmMonitor).GetMethod("notifyScan_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(varForm, new object[] { null, System.EventArgs.Empty });
                    Assert.True(varForm.Visible);
                }
                finally
                {
                    Close(varForm);
                }
            });
        }

        /// <summary>
        /// Closing the selected tab shows the tab then selected, as a click on its header does (the
        /// certificates hide the right panel); closing the only tab, one that hid the right panel,
        /// shows the panel again with no fault in the tabs' painting.
        /// </summary>
        [Fact]
        public void ClosingATabShowsTheOneThenSelectedAndTheLastBringsBackTheRightPanel()
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            new clsDataFeature().funcInsert(new Feature { FeatId = "MON-FUNC-140", FeatExtId = "MON-FUNC-140", FeatDescTecn = "Todos os documentos", FeatType = "FREE" });
            // onboarding done and the document area shown, as once documents exist
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test", NotShowFirstAct = "X" });
            new clsDataParameter().funcSet("INITIAL_ONBOARD", "DONE");
            UiThread.Run(() =>
            {
                System.Exception varError = null;
                System.Threading.ThreadExceptionEventHandler varHandler = (s, e) => varError = e.Exception;
                Application.ThreadException += varHandler;
                var varForm = new frmMonitor();
                try
                {
                    varForm.Show();
                    var varTabs = (TabControl)varForm.Controls.Find("tabContent", true).Single();
                    var varRight = (SplitContainer)varForm.Controls.Find("splitMonitorRight", true).Single();
                    UiThread.Until(() => varForm.Controls.Find("toolbarCompanies", true).Single().Enabled && varTabs.Visible);
                    MethodInfo varOpen = typeof(frmMonitor).GetMethod("funcOpenTabReportAsync", BindingFlags.Instance | BindingFlags.NonPublic);
                    varOpen.Invoke(varForm, new object[] { "TabMON-FUNC-140" });
                    UiThread.Until(() => varTabs.TabCount == 1);
                    varOpen.Invoke(varForm, new object[] { "TabCertManager" });
                    UiThread.Until(() => varTabs.TabCount == 2 && varRight.Panel2Collapsed);
                    varTabs.SelectedIndex = 0;
                    UiThread.Until(() => !varRight.Panel2Collapsed);

                    varTabs.TabPages.Remove(varTabs.TabPages[0]);
                    UiThread.Until(() => varRight.Panel2Collapsed);
                    Assert.True(varTabs.TabPages["TabCertManager"].Visible);

                    varTabs.TabPages.Remove(varTabs.TabPages[0]);
                    UiThread.Until(() => !varRight.Panel2Collapsed);
                    varForm.Refresh();
                    Assert.Null(varError);
                }
                finally
                {
                    Application.ThreadException -= varHandler;
                    Close(varForm);
                }
            });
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
