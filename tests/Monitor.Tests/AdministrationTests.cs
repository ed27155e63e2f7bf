/*
 * Drives the administration screens and services end to end against a fresh SQLite test database.
 * Each test runs on the UI thread through UiThread.Run and seeds the stored configuration with
 * SetConfig. It then opens a form, reaches its private controls through Get, and waits for
 * asynchronous work with Wait or UiThread.Until instead of blocking. Finally it checks what was
 * written to the database, the file system or the auto-start entry. Temporary folders come from
 * NewFolder and are deleted at the end of the test that made them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using manager.fiscal.io;
using srv.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's administration: the settings dialog, the task manager, the backup and the
    /// auto-start entry.
    /// </summary>
    public class AdministrationTests
    {
        /// <summary>
        /// Reads a private instance field of the form by reflection, so the control name passed in
        /// must match the form's field name exactly; an unknown name makes GetField return null and
        /// the call throws a NullReferenceException.
        /// </summary>
        private static T Get<T>(object pForm, string pName) =>
            (T)pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);

        /// <summary>
        /// Waits through UiThread.Until instead of blocking on Result, so the form's
        /// synchronisation context on this thread can still be served while the task finishes;
        /// Result then only reads a completed task, and a faulted one rethrows wrapped in an
        /// AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        private static string NewFolder()
        {
            // The GUID in "N" format is 32 hex digits without dashes, so every call gets a folder
            // of its own under the temp path.
            string varFolder = Path.Combine(Path.GetTempPath(), "monitor-adm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varFolder);
            return varFolder;
        }

        /// <summary>
        /// Applies pChange to the stored configuration row and writes it back: on a fresh database
        /// the row has no ID, so it gets the machine fingerprint and is inserted; otherwise it is
        /// updated.
        /// </summary>
        private static void SetConfig(Action<Configuration> pChange)
        {
            var varData = new clsDataConfig();
            Configuration varConfig = varData.funcGetItemByKey();
            pChange(varConfig);
            if (string.IsNullOrEmpty(varConfig.ID))
            {
                varConfig.ID = clsFingerPrint.Value();
                varData.funcInsert(varConfig);
            }
            else
            {
                varData.funcUpdate(varConfig);
            }
        }

        /// <summary>Clicks the button; each dialog it opens is closed once shown and its title kept.</summary>
        private static List<string> ClickAndCloseDialogs(Form pForm, Button pButton)
        {
            var varShown = new List<string>();
            // The timer is started before the click because a dialog opened modally keeps
            // PerformClick from returning until it is closed; the WinForms timer still ticks every
            // 100 ms inside the dialog's message loop and closes it.
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // Every visible open form other than pForm counts as a dialog; ToList takes a
                    // copy first because closing a form removes it from Application.OpenForms
                    // during the enumeration.
                    foreach (var varDialog in Application.OpenForms.Cast<Form>().Where(f => f != pForm && f.Visible).ToList())
                    {
                        varShown.Add(varDialog.Text);
                        varDialog.Close();
                    }
                };
                varTimer.Start();
                pButton.PerformClick();
                // Stops waiting once a dialog was caught or the form itself was hidden, as a
                // successful save does without any dialog; disposing the timer then stops further
                // ticks.
                UiThread.Until(() => varShown.Count > 0 || !pForm.Visible);
            }
            return varShown;
        }

        [Fact]
        public void ConfigurationIsKeptAndUsed()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                string varXmlA = NewFolder(), varXmlB = NewFolder();
                // A 2 MB file (2 × 1024 × 1024 bytes) in the second folder lets the final size
                // check tell which folder is measured, since the first folder stays empty.
                File.WriteAllBytes(Path.Combine(varXmlB, "nfe.xml"), new byte[2 * 1024 * 1024]);
                SetConfig(c => { c.DbaFileStore = "FOLDER"; c.DbaFileFolder = varXmlA; });

                // Built but never shown, the form already selects the tab named by the constructor
                // argument.
                using (var varForm = new frmConfig(frmConfig.enTabConfig.Database))
                {
                    Assert.Equal("tpDatabase", Get<TabControl>(varForm, "tcConfig").SelectedTab.Name);
                }
                using (var varForm = new frmConfig(frmConfig.enTabConfig.varTabConfig))
                {
                    varForm.Show();
                    TextBox varFolder = Get<TextBox>(varForm, "txDbaFileFolder");
                    // The folder box is filled asynchronously after Show, so the test waits until
                    // it holds the stored folder before changing anything.
                    UiThread.Until(() => varFolder.Text == varXmlA);
                    Assert.Equal("tpGeral", Get<TabControl>(varForm, "tcConfig").SelectedTab.Name);
                    Assert.Equal(0, Get<ComboBox>(varForm, "cbDocScanType").SelectedIndex);

                    // A folder that does not exist is refused and nothing is saved
                    varFolder.Text = Path.Combine(varXmlA, "missing");
                    // The refused save shows a dialog titled "Operação Cancelada", and the next
                    // line checks that the stored folder is still the first one.
                    Assert.Contains(ClickAndCloseDialogs(varForm, Get<Button>(varForm, "btSalvar")), t => t == "Operação Cancelada");
                    Assert.Equal(varXmlA, new clsDataConfig().funcGetItemByKey().DbaFileFolder);

                    varFolder.Text = varXmlB;
                    // Index 3 is stored as "EACH_6HOUR", as the assertion after the form closes
                    // checks.
                    Get<ComboBox>(varForm, "cbDocScanType").SelectedIndex = 3;
                    Get<CheckBox>(varForm, "chkParallel").Checked = true;
                    Get<NumericUpDown>(varForm, "nuThreads").Value = 4;
                    Get<Button>(varForm, "btSalvar").PerformClick();
                    // A save that succeeds sets DialogResult.OK; the test waits for it before the
                    // using block disposes the form.
                    UiThread.Until(() => varForm.DialogResult == DialogResult.OK);
                }

                Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                // The thread count comes back as the string "4".
                Assert.Equal(new[] { "EACH_6HOUR", "4", varXmlB }, new[] { varConfig.DocScanType, varConfig.ParallelThreads, varConfig.DbaFileFolder });
                Assert.True(varConfig.IsParallel());
                // The XML folder now measured with the data is the new one
                Assert.True(double.Parse(new clsBackupService().funcGetDbaSizeInMegaBytes(varConfig), System.Globalization.CultureInfo.InvariantCulture) >= 2);
                Directory.Delete(varXmlA, true);
                Directory.Delete(varXmlB, true);
            });
        }

        [Fact]
        public void TasksAreListedRunAndDeleted()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                var varData = new clsDataTaskAction();
                // Creates the recurring local database backup task, so together with the inserted
                // NSU task the list shows two items.
                Wait(new clsTaskScheduler().funcAddTaskToBackupLocalDbaAsync());
                // A second task due tomorrow, with NextRun in ISO 8601 with offset, gives the
                // delete checks something that is not the backup.
                varData.funcInsert(new TaskAction
                {
                    Action = "CONSULTA-NSU-FALTANTE", DocType = "NFe", DocKey = "7", Channel = "",
                    NextRun = DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:sszzz"),
                });
                string varBackupFile = Path.Combine(clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath("Backup", true)), "DorveMex.sqlite");
                // Any earlier backup file is removed so the existence check after the run proves
                // this run wrote it.
                if (File.Exists(varBackupFile)) File.Delete(varBackupFile);

                using (var varForm = new frmTaskManager(false))
                {
                    varForm.Show();
                    ListView varList = Get<ListView>(varForm, "lsvTask");
                    UiThread.Until(() => varList.Items.Count == 2);

                    // Running with an empty selection returns an error result instead of throwing.
                    Assert.Equal("Selecione uma tarefa.", Wait(varForm.funcRunNowAsync(new List<TaskAction>())).FirstErrorMessage());
                    TaskAction varBackup = varList.Items.Cast<ListViewItem>().Select(i => (TaskAction)i.Tag).Single(t => t.Action == "BACKUP");
                    Assert.True(Wait(varForm.funcRunNowAsync(new List<TaskAction> { varBackup })).ActionDone);
                    Assert.True(File.Exists(varBackupFile));
                    TaskAction varRun = varData.funcGetItemByKey("BACKUP", "LOCAL-DBA", "", "");
                    // After the run the stored task has LastRun today and NextRun more than 23
                    // hours ahead, that is, moved about a day on.
                    Assert.Equal(DateTime.Today, clsFunction.funcGetDateTime(varRun.LastRun).Date);
                    Assert.True(clsFunction.funcGetDateTime(varRun.NextRun) > DateTime.Now.AddHours(23));

                    TaskAction varNsu = varData.funcGetItemByKey("CONSULTA-NSU-FALTANTE", "NFe", "7", "");
                    // The running flag is set only on the object passed in and never stored, so
                    // the refusal is decided from the object given to funcDeleteAsync.
                    varNsu.Running = "X";
                    Assert.Contains("em execução", Wait(varForm.funcDeleteAsync(new List<TaskAction> { varNsu })).FirstErrorMessage());
                    varNsu.Running = "";
                    Assert.True(Wait(varForm.funcDeleteAsync(new List<TaskAction> { varNsu })).ActionDone);
                    // ContinueWith turns the reload into a Task<bool> that Wait can take; the
                    // continuation runs whether the reload succeeded or not, so only the next
                    // assertion would show a failure.
                    Wait(varForm.funcLoadViewAsync().ContinueWith(t => true));
                    // Only the backup task is left after the reload.
                    Assert.Equal(new[] { "BACKUP" }, varList.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                }
            });
        }

        [Fact]
        public void BackupCopiesTheDatabaseAndTheXmlFolderAndKeepsTheDate()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                // The XML folder holds one file under an NFe subfolder, so the backup's copy of
                // that tree can be checked path by path.
                string varXml = NewFolder(), varDestin = NewFolder();
                Directory.CreateDirectory(Path.Combine(varXml, "NFe"));
                File.WriteAllText(Path.Combine(varXml, "NFe", "35261111222333000181550010000045211482159379.xml"), "<nfeProc/>");
                SetConfig(c => { c.DbaFileStore = "FOLDER"; c.DbaFileFolder = varXml; });
                var varScheduler = new clsTaskScheduler();

                using (var varForm = new frmBackup())
                {
                    // A destination that does not exist is refused with a message about the backup
                    // folder.
                    Assert.Contains("pasta de backup", Wait(varForm.funcSaveAsync(true, Path.Combine(varDestin, "missing"))).FirstErrorMessage());
                    Assert.True(Wait(varForm.funcSaveAsync(true, varDestin)).ActionDone);
                    // Saving with true marks backup as active in the configuration and creates the
                    // user data backup task, which has not run yet.
                    Assert.Equal("X", new clsDataConfig().funcGetItemByKey().BackupActive);
                    Assert.True(clsFunction.IsEmpty(Wait(varScheduler.funcGetTaskToBackupSlfProfileUserDataAsync(false)).LastRun));

                    // Runs the user data backup directly rather than through the task manager;
                    // BackupFolder names the copy, a folder directly inside the destination.
                    clsReturn varReturn = Wait(new clsBackupService().funcRunBackupAsync(clsBackupService.consBackupUserData));
                    Assert.True(varReturn.ActionDone, varReturn.FirstErrorMessage());
                    string varCopy = varReturn.GetValue("BackupFolder");
                    Assert.Equal(varDestin, Path.GetDirectoryName(varCopy));
                    Assert.True(File.Exists(Path.Combine(varCopy, "DorveMex.sqlite")));
                    // The XML folder is copied under an XML subfolder of the copy, keeping its NFe
                    // layout.
                    Assert.True(File.Exists(Path.Combine(varCopy, "XML", "NFe", "35261111222333000181550010000045211482159379.xml")));
                    Assert.Equal(DateTime.Today, clsFunction.funcGetDateTime(Wait(varScheduler.funcGetTaskToBackupSlfProfileUserDataAsync(false)).LastRun).Date);

                    // Saved again, the task keeps it, and the screen shows the date of that backup
                    Assert.True(Wait(varForm.funcSaveAsync(true, varDestin)).ActionDone);
                    varForm.Show();
                    // The label is filled asynchronously after Show and starts with today's date
                    // in dd/MM/yyyy, the date of the backup just run, because saving again kept
                    // the task's LastRun.
                    UiThread.Until(() => Get<Label>(varForm, "lbLastRun").Text.StartsWith("Último backup: " + DateTime.Today.ToString("dd/MM/yyyy")));

                    // An unknown backup type returns an error result rather than throwing.
                    Assert.Contains("desconhecido", Wait(new clsBackupService().funcRunBackupAsync("OTHER")).FirstErrorMessage());
                    Assert.True(Wait(varForm.funcSaveAsync(false, varDestin)).ActionDone);
                    // After saving with false no task is found when asking with false, while
                    // asking with true still finds one, and its LastRun has been cleared.
                    Assert.Null(Wait(varScheduler.funcGetTaskToBackupSlfProfileUserDataAsync(false)));
                    Assert.True(clsFunction.IsEmpty(Wait(varScheduler.funcGetTaskToBackupSlfProfileUserDataAsync(true)).LastRun));
                }
                // Clears the stored backup folder so later tests do not point at the deleted
                // destination.
                new clsBackupService().funcSetBackupFolder(string.Empty);
                Directory.Delete(varXml, true);
                Directory.Delete(varDestin, true);
            });
        }

        [Fact]
        public void AutoStartEntryFollowsTheConfiguration()
        {
            // Runs on the test thread without UiThread.Run, since no form is involved, so the
            // calls below block on Result directly.
            TestDatabase.Use("SQLLITE");
            SetConfig(c => c.NotAutoStartup = "");
            clsReturn varReturn = clsManGeral.funcSetAutoStartupAsync().Result;
            Assert.True(varReturn.ActionDone);
            // With NotAutoStartup empty, the auto-start entry exists after the call.
            Assert.True(clsStartUpManager.HasAutoStartup());

            SetConfig(c => c.NotAutoStartup = "X");
            varReturn = clsManGeral.funcSetAutoStartupAsync().Result;
            // With "X" the result echoes the setting and the entry is gone.
            Assert.Equal("X", varReturn.GetValue("NotAutoStartup"));
            Assert.False(clsStartUpManager.HasAutoStartup());
        }
    }
}
