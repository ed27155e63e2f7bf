using System.Linq;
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
                using (var varForm = new frmMonitor())
                {
                    varForm.Show();
                    Control varToolbar = varForm.Controls.Find("toolbarCompanies", true).Single();
                    UiThread.Until(() => varToolbar.Enabled && varForm.Text.Contains("| Banco : "));
                    var varFeatures = (TreeView)varForm.Controls.Find("trvFeatures", true).Single();
                    UiThread.Until(() => varFeatures.Nodes.Count > 0);
                    var varCompanies = (TreeView)varForm.Controls.Find("trvFilial", true).Single();
                    Assert.Equal("Todas as empresas", varCompanies.Nodes[0].Text);
                }
            });
        }
    }
}
