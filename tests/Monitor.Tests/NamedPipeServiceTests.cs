using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor.Models;
using Monitor.Services;
using screen.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// One copy of the program per database (clsNamedPipeService, lock id from the database in
    /// use): a second start by the same user hands over to the first, whose main window is
    /// brought up through the pipe, and leaves; a first start whose database cannot be opened
    /// tells so and leaves.
    /// </summary>
    public class NamedPipeServiceTests
    {
        [Fact]
        public void SecondStartHandsOverToTheFirstAndLeaves()
        {
            TestDatabase.Use("SQLLITE");
            string varLockId = clsNamedPipeService.funcGetConnectionLockId();
            UiThread.Run(() =>
            {
                var varForm = new frmMonitor();
                varForm.Show();
                varForm.Hide(); // in the tray, as after a start at logon
                using (var varFirst = new clsNamedPipeService())
                using (var varSecond = new clsNamedPipeService())
                {
                    Task<StartupResult> varFirstStart = Task.Run(() => varFirst.funcHandleStartup(varLockId));
                    UiThread.Until(() => varFirstStart.IsCompleted);
                    Assert.Equal(StartupResult.Run, varFirstStart.Result);

                    Task<StartupResult> varSecondStart = Task.Run(() => varSecond.funcHandleStartup(varLockId));
                    UiThread.Until(() => varSecondStart.IsCompleted);
                    Assert.Equal(StartupResult.Exit, varSecondStart.Result);
                    Assert.True(varForm.Visible);
                }
                StartTests.Close(varForm);
            });
        }

        [Fact]
        public void FirstStartWhoseDatabaseCannotBeOpenedTellsSoAndLeaves()
        {
            TestDatabase.Use("SQLLITE");
            string varLocalLockId = clsNamedPipeService.funcGetConnectionLockId();
            try
            {
                // A server database on a port where nothing listens: another lock id, and no open
                TestDatabase.Point("MYSQL", "monitor_absent", clsDataGeral.funcGetDbaStrCon("MYSQL", "127.0.0.1", "", "1", TestDatabase.User, TestDatabase.Password, "monitor_absent", ""));
                string varLockId = clsNamedPipeService.funcGetConnectionLockId();
                Assert.NotEqual(varLocalLockId, varLockId);
                using (var varService = new clsNamedPipeService())
                {
                    Task<StartupResult> varStart = Task.Run(() => varService.funcHandleStartup(varLockId));
                    UiThread.Until(() => Application.OpenForms.OfType<frmSessionWarning>().Any());
                    Form varWarning = Application.OpenForms.OfType<frmSessionWarning>().First();
                    Assert.Equal("Banco de Dados em Uso", varWarning.Invoke(new System.Func<string>(() => varWarning.Text)));
                    varWarning.Invoke(new System.Action(varWarning.Close));
                    Assert.Equal(StartupResult.Exit, varStart.Result);
                }
            }
            finally
            {
                TestDatabase.Use("SQLLITE");
            }
        }
    }
}
