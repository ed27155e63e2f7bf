/*
 * Calls shared members of clsFunction and frmConfig as the main form would and checks what they
 * leave behind. That is the trace file written while the SQL tracer is on, date strings in their
 * various typed forms, the process priority class, and the plugin list built from a profile
 * folder. The tracer and plugin tests work on a SQLite test database and clear their files first,
 * so only this run's output is checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using manager.fiscal.io;
using plugin.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// Shared members the main form calls: the SQL tracer of the "sqltrace" commands, the date of
    /// the period fields, the process priority of the "ClientThreadPrior" setting and the plugins
    /// page of the settings dialog.
    /// </summary>
    public class SharedMembersTests
    {
        [Fact]
        public void SqlTracerWritesTheStatementsOnlyWhileOn()
        {
            intDatabase varDba = TestDatabase.Use("SQLLITE");
            // The trace file's path comes from the "Tracer" folder and consSqlTracerId; deleting
            // it first leaves only lines this test causes.
            string varFile = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath("Tracer", true) + "\\" + clsFunction.consSqlTracerId + ".txt");
            File.Delete(varFile);
            try
            {
                clsFunction.funcEnableSqlTracer();
                varDba.funcQueryAsync<Parameter>("SELECT * FROM Parameter WHERE Code = @Code", new { Code = "traced" }).Wait();
            }
            finally
            {
                // Disabling in finally keeps a failing query from leaving the tracer on for later
                // tests.
                clsFunction.funcDisableSqlTracer();
            }
            // The same statement text runs again with the tracer off, so a count of one line below
            // shows this run was not written.
            varDba.funcQueryAsync<Parameter>("SELECT * FROM Parameter WHERE Code = @Code", new { Code = "not-traced" }).Wait();

            string varTrace = File.ReadAllText(varFile);
            // A traced line names the database, a colon and the SQL with its parameter names, not
            // their values.
            Assert.Contains("SQLLITE : SELECT * FROM Parameter WHERE Code = @Code", varTrace);
            Assert.Equal(1, varTrace.Split('\n').Count(l => l.Contains("WHERE Code = @Code")));
        }

        [Fact]
        public void PeriodDatesAreShownAsDayMonthYear()
        {
            // Day-first input in several forms (separators with a two-digit year, bare six or
            // eight digits, year-first with dashes) all come out as day, month and four-digit year
            // with slashes.
            foreach (string varTyped in new[] { "1/2/26", "01022026", "010226", "01/02/2026", "2026-02-01" })
            {
                Assert.Equal("01/02/2026", clsFunction.funcFormatData(varTyped, true));
            }
            // With false the time is kept and seconds are added.
            Assert.Equal("01/02/2026 13:05:00", clsFunction.funcFormatData("1/2/2026 13:05", false));
            // A day that does not exist in the month comes back as typed, not rejected or rolled
            // into the next month.
            Assert.Equal("31/02/2026", clsFunction.funcFormatData("31/02/2026", true));
        }

        [Fact]
        public void PrioritySettingChoosesUpToTheClassAskedFor()
        {
            // Normal throughout, the priority the test run has: the setting lowers High to Normal,
            // RealTime does not lift Normal, and a text naming no class leaves the class asked for.
            foreach (var varCase in new[] { ("Normal", ProcessPriorityClass.High), ("RealTime", ProcessPriorityClass.Normal), ("", ProcessPriorityClass.Normal), ("rapido", ProcessPriorityClass.Normal) })
            {
                // The call returns true in every case, including texts that name no priority
                // class.
                Assert.True(clsFunction.funcSetProcessPriority(varCase.Item1, varCase.Item2));
                using (Process varProcess = Process.GetCurrentProcess())
                {
                    Assert.Equal(ProcessPriorityClass.Normal, varProcess.PriorityClass);
                }
            }
        }

        [Fact]
        public void PluginsPageListsThePluginsOfTheProfileFolder() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            // The folder is emptied so that the page can list only the file copied in below.
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(clsPluginService.consPluginFolder, true));
            foreach (string varFile in Directory.GetFiles(varFolder)) File.Delete(varFile);
            // The test assembly itself is copied in as the only plugin file.
            File.Copy(typeof(SharedMembersTests).Assembly.Location, Path.Combine(varFolder, "TestPlugin.dll"));

            using (var varForm = new frmConfig(frmConfig.enTabConfig.varTabPlugins))
            {
                varForm.Show();
                // lvPlugins and tcConfig are private fields of frmConfig, hence the reflection.
                ListView varList = (ListView)typeof(frmConfig).GetField("lvPlugins", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(varForm);
                // The list fills after Show, so the test waits for it.
                UiThread.Until(() => varList.Items.Count > 0);
                // The constructor argument makes the dialog open on the tpPlugins page.
                Assert.Equal("tpPlugins", ((TabControl)typeof(frmConfig).GetField("tcConfig", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(varForm)).SelectedTab.Name);
                // The first column holds the plugin's name and the second its type.
                Assert.Equal(new[] { "Plugin de Teste", "Exportar" }, new[] { varList.Items[0].Text, varList.Items[0].SubItems[1].Text });
                Assert.Single(varList.Items);
            }
            // The folder is emptied again so that later runs start without the copied plugin.
            foreach (string varFile in Directory.GetFiles(varFolder)) File.Delete(varFile);
        });
    }
}
