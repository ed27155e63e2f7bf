using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The start's steps (clsStartupService) and the task timers' split of the TaskAction rows
    /// (clsTaskManager): the database is made and its structure created at the first start of a
    /// version, the program's update check is scheduled, and each timer runs only its own rows.
    /// </summary>
    public class StartupServiceTests
    {
        [Fact]
        public void FirstStartMakesTheDatabaseAndSchedulesTheProgramsTasks()
        {
            TestDatabase.Use("SQLLITE").funcDeleteDataBaseAsync().Wait();
            File.Delete(new clsFileManager().funcGetSqlScriptFilePath()); // no start of this version yet
            new clsDbaFactory().funcClearBuffer();

            var varMessages = new List<string>();
            var varService = new clsStartupService(true);
            varService.EventStartupSrv += (s, e) => varMessages.Add(e.ReturnFunc?.FirstErrorMessage() ?? e.RetMessage ?? "");
            TestDatabase.Check(varService.funcOpenDbaAsync().Result);
            Assert.True(File.Exists(new clsFileManager().funcGetSqlScriptFilePath()));
            Assert.Empty(new clsDataTaskAction().funcGetList());
            Assert.Contains("Abrindo o banco de dados...", varMessages);

            TestDatabase.Check(varService.funcLoadCertificatesAsync(true, true).Result);
            Assert.Contains(varMessages, r => r.EndsWith("certificado(s) digital(is) encontrado(s)."));

            TestDatabase.Check(varService.funcExecuteBackgroundTasks().Result);
            TestDatabase.Check(varService.funcExecuteBackgroundTasks().Result); // a second start keeps the row
            TaskAction varUpdate = new clsDataTaskAction().funcGetList().Single();
            Assert.Equal(new[] { "SOFTWARE-UPDATE", "30", "X" }, new[] { varUpdate.Action, varUpdate.Frequency, varUpdate.SystemAct });
        }

        [Fact]
        public void EachTimerRunsOnlyItsOwnTasksAndTheResetDropsThePendingOnes()
        {
            TestDatabase.Use("SQLLITE");
            var varData = new clsDataTaskAction();
            string varPast = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:sszzz");
            varData.funcInsert(new TaskAction { Action = "SYSTEM-ACTION", DocType = "T", DocKey = "1", NextRun = varPast, SystemAct = "X", NextAction = "FINISH" });
            varData.funcInsert(new TaskAction { Action = "OBJECT-ACTION", DocType = "T", DocKey = "2", NextRun = varPast, NextAction = "FINISH" });
            varData.funcInsert(new TaskAction { Action = "OBJECT-ACTION", DocType = "T", DocKey = "3", Finished = "X" });
            Assert.Equal("SYSTEM-ACTION", varData.funcGetPendentList(clsDataTaskAction.enProcType.SystemMtrc).Single().Action);
            Assert.Equal("2", varData.funcGetPendentList(clsDataTaskAction.enProcType.ObjectsTask).Single().DocKey);

            new clsTaskManager(new clsTraceService()).funcExecuteByLocalAsync(clsDataTaskAction.enProcType.ObjectsTask).Wait();
            Dictionary<string, TaskAction> varRows = varData.funcGetList().ToDictionary(r => r.DocKey);
            Assert.Equal("X", varRows["2"].Finished); // ran (no work of that name: done at once)
            Assert.True(string.IsNullOrEmpty(varRows["1"].LastRun)); // the system timer's, not run

            new clsTaskManager(new clsTraceService()).funcExecuteByLocalAsync(clsDataTaskAction.enProcType.SystemMtrc).Wait();
            Assert.Equal("X", varData.funcGetItemByKey("SYSTEM-ACTION", "T", "1", "").Finished);

            varData.funcInsert(new TaskAction { Action = "OBJECT-ACTION", DocType = "T", DocKey = "4" });
            Assert.Equal(1, varData.funcDeletePendentAsync().Result);
            Assert.Equal(new[] { "1", "2", "3" }, varData.funcGetList().Select(r => r.DocKey).OrderBy(r => r));
        }
    }
}
