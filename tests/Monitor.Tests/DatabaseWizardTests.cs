/*
 * Drives the database wizard end to end against live MySQL and PostgreSQL servers reached through
 * the TestDatabase helper. The migration test seeds a SQLite database with a company, documents, a
 * task, a server configuration, stored files and an external system. It recreates the server
 * database, runs every task the wizard lists, switches over and checks that the data arrived, then
 * adds a document and migrates back. The step-3 test fills frmDatabaseStep03 on the UI thread,
 * first with a wrong password and then with the right one and the create option. Migrate,
 * ClickAndCloseDialogs, Field and Worker are the helpers both tests share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The database wizard: switching the program from SQLite to a server with its data and XML
    /// folders, and back, as clsDbaWizard does it.
    /// </summary>
    public class DatabaseWizardTests
    {
        private const string Cnpj = "11222333000181";

        [Theory]
        [InlineData("MYSQL")]
        [InlineData("POSTGRESQL")]
        public void MigratesToAServerAndBackSkippingDuplicates(string engine)
        {
            // Each test starts on the local engine, so the rows inserted next are the source that
            // the wizard's tasks copy.
            TestDatabase.Use("SQLLITE");
            new clsDataFilial().funcInsert(new Filial { CNPJ = Cnpj, Nome = "Comércio Ltda" });
            new clsDataDoc().funcInsert(new Document { Filial = Cnpj, Chave = "35200111222333000181550010000000011000000001", Model = "55" });
            new clsDataDoc().funcInsert(new Document { Filial = Cnpj, Chave = "35200111222333000181550010000000021000000002", Model = "55" });
            new clsDataTaskAction().funcInsert(new TaskAction { Action = "DOWNLOAD-XML", DocType = "NFE", DocKey = "35200111222333000181550010000000011000000001" });
            // The port comes from clsDataGeral.funcGetDbaPort for the engine, the same default
            // that step 3 prefills, and the password is kept only in its funcEncryptTextSymetric
            // form.
            new clsDataConfig().funcInsert(new Configuration
            {
                ID = clsFingerPrint.Value(),
                DbaServer = TestDatabase.Server,
                DbaPort = clsDataGeral.funcGetDbaPort(engine),
                DbaUserId = TestDatabase.User,
                DbaPassword = new clsSecurity().funcEncryptTextSymetric(TestDatabase.Password),
                DbaName = TestDatabase.Name
            });
            // This file lies outside every company folder, so the binary store must also carry
            // files known by a full path; funcIsExist with that same path checks it after the
            // switch.
            string driverFile = Path.Combine(Path.GetTempPath(), "cnh-migracao.pdf");
            File.WriteAllText(driverFile, "%PDF");
            new clsDataDocBinary().funcPut(driverFile); // a stored file of no company folder
            new data.fiscal.io.clsDataExtSyst().funcSaveAsync(new data.fiscal.io.ExtSyst { Name = "ERP Fiscal" }).Wait();
            // An XML placed in the company folder is expected on the server's binary store under
            // its bare file name.
            var companyFolder = new clsFileManager().funcGetFolderPath(Cnpj, true);
            File.WriteAllText(clsFunction.funcFixFilePath(companyFolder + "\\35200111222333000181550010000000011000000001-procNFe.xml"), "<nfeProc/>");

            // Dropping and then creating gives every run an empty server database, so a rerun does
            // not find the rows of an earlier one.
            TestDatabase.Drop(engine, TestDatabase.Name);
            using (var server = new clsDbaFactory().funcGetClass(engine, TestDatabase.ConnectionString(engine, ""), TestDatabase.Name))
            {
                TestDatabase.Check(server.funcCreateDataBaseAsync().Result);
            }

            // The task tags name the units of work, for example "TABLE-Filial" for a table and a
            // "FOLDER-" entry holding the CNPJ for the company's XML folder.
            var toServer = Migrate(engine);
            Assert.Contains("TABLE-Filial", toServer, StringComparer.OrdinalIgnoreCase);
            Assert.Contains(toServer, t => t.StartsWith("FOLDER-") && t.Contains(Cnpj));
            // Migration only copies; funcSwitchDatabaseAsync is what moves the program, after
            // which funcGetDbaType reports the server engine and every data class reads from the
            // server.
            Assert.True(new clsDbaWizard(Worker()).funcSwitchDatabaseAsync(engine, TestDatabase.Name).Result.ActionDone);

            Assert.Equal(engine, new clsDbaFactory().funcGetDbaType());
            Assert.Equal("Comércio Ltda", new clsDataFilial().funcGetItemByKey(Cnpj).Nome);
            Assert.Equal(2, new clsDataDoc().funcGetTotalAsync().Result);
            Assert.True(new clsDataDocBinary().funcIsExist("35200111222333000181550010000000011000000001-procNFe.xml"));
            Assert.True(new clsDataDocBinary().funcIsExist(driverFile));
            Assert.Equal("ERP Fiscal", new data.fiscal.io.clsDataExtSyst().funcGetListAsync().Result.Single().Name);
            // This third document exists only on the server, so migrating back must add it to the
            // SQLite file that still holds the first two.
            new clsDataDoc().funcInsert(new Document { Filial = Cnpj, Chave = "35200111222333000181550010000000031000000003", Model = "55" });

            // Going back into the SQLite file that kept the original rows: 3 documents, one
            // company and one DOWNLOAD-XML task show that rows already there are skipped rather
            // than added twice.
            Migrate("SQLLITE");
            new clsDbaWizard(Worker()).funcSetLocalDbaAsync().Wait();

            Assert.Equal("SQLLITE", new clsDbaFactory().funcGetDbaType());
            Assert.Equal(3, new clsDataDoc().funcGetTotalAsync().Result);
            Assert.Single(new clsDataFilial().funcGetList());
            Assert.Single(new clsDataTaskAction().funcGetList(), t => t.Action == "DOWNLOAD-XML");
        }

        [Theory]
        [InlineData("MYSQL", "Access denied")]
        [InlineData("POSTGRESQL", "password authentication failed")]
        public void Step3TestsTheConnectionAndCreatesTheDatabase(string engine, string engineError)
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                // Dropping the database first means only the create option can make it exist by
                // the end.
                TestDatabase.Drop(engine, "monitor_step3");
                using (var step = new frmDatabaseStep03())
                {
                    step.Show();
                    step.funcLoadDataAsync(engine);
                    Assert.Equal(clsDataGeral.funcGetDbaPort(engine), Field(step, "txDbaPort").Text);
                    Field(step, "txDbaServer").Text = TestDatabase.Server;
                    Field(step, "txDbaUserId").Text = TestDatabase.User;
                    Field(step, "txDbaName").Text = "monitor_step3";
                    Field(step, "txDbaPassword").Text = "wrong";

                    // The wrong password must surface the server's own authentication text, passed
                    // in per engine, and must leave btDbaTest without its "TESTED" tag.
                    var shown = ClickAndCloseDialogs(step);

                    Assert.Contains(shown, text => text.Contains(engineError));
                    Assert.NotEqual("TESTED", step.Controls.Find("btDbaTest", true)[0].Tag);

                    Field(step, "txDbaPassword").Text = TestDatabase.Password;
                    ((CheckBox)step.Controls.Find("ckDbaCreate", true)[0]).Checked = true;
                    // With the right password and ckDbaCreate checked, the second test click is
                    // expected to tag the button and create the database, which a fresh connection
                    // then finds.
                    ClickAndCloseDialogs(step);

                    Assert.Equal("TESTED", step.Controls.Find("btDbaTest", true)[0].Tag);
                    using (var server = new clsDbaFactory().funcGetClass(engine, TestDatabase.ConnectionString(engine, ""), "monitor_step3"))
                    {
                        Assert.True(server.funcIsDbaExistAsync().Result);
                    }
                }
            });
        }

        /// <summary>
        /// Find searches nested containers; a missing name gives an empty array, and [0] then
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static TextBox Field(Form form, string name) => (TextBox)form.Controls.Find(name, true)[0];

        /// <summary>
        /// Clicks "test connection"; the text of each dialog it opens (a message list's rows
        /// included) is kept, and the dialog closed once shown.
        /// </summary>
        private static List<string> ClickAndCloseDialogs(Form step)
        {
            var shown = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                // The click's dialogs are modal, so PerformClick returns only once they close;
                // these ticks run inside their message loops and close every visible form other
                // than the step.
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != step && f.Visible).ToList())
                    {
                        // Only sub-item 2 of each ListView row is kept; a dialog without a
                        // ListView adds an empty string.
                        shown.Add(string.Join("\n", dialog.Controls.OfType<ListView>().SelectMany(l => l.Items.Cast<ListViewItem>()).Select(i => i.SubItems[2].Text)));
                        dialog.Close();
                    }
                };
                // The timer must be running before the click, because the click blocks; leaving
                // the using block disposes it and stops it.
                timer.Start();
                ((Button)step.Controls.Find("btDbaTest", true)[0]).PerformClick();
            }
            return shown;
        }

        /// <summary>
        /// Lists the tasks into a throwaway ListView, takes each item's Tag as the task name, runs
        /// them all and fails with the first error message.
        /// </summary>
        private static string[] Migrate(string engine)
        {
            var wizard = new clsDbaWizard(Worker());
            using (var steps = new ListView())
            {
                Assert.True(wizard.funcLoadTasksAsync(steps, false).Result);
                var tasks = steps.Items.Cast<ListViewItem>().Select(i => (string)i.Tag).ToList();
                // Run off the thread that made the ListView, as the wizard runs it in its BackgroundWorker.
                var result = Task.Run(() => wizard.funcExecuteMigrationAsync(engine, TestDatabase.Name, tasks)).Result;
                Assert.False(result.HasError, result.FirstErrorMessage());
                return tasks.ToArray();
            }
        }

        /// <summary>
        /// Progress reporting is turned on so that a ReportProgress call made through this worker
        /// does not throw InvalidOperationException.
        /// </summary>
        private static BackgroundWorker Worker() => new BackgroundWorker { WorkerReportsProgress = true };
    }
}
