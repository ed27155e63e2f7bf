/*
 * Drives the administration screens on the UI thread against a SQLite database: the database
 * manager, the LocalDB migration screen, the fiscal-server setting, the access profiles, the SQL
 * editor and the change manager. These screens build their controls in code without names, so the
 * tests reach them through their private fields with Field and read labels and buttons directly.
 * Async calls are awaited with the pumping Wait overloads, so screen updates queued to the UI
 * thread still run. Each test leaves the database changed, and the later steps inside a test
 * depend on the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using data.fiscal.io;
using manager.fiscal.io;
using screen.fiscal.io;
using srv.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's administration: the database manager and the LocalDB optimisation, the
    /// fiscal server, the access profiles, the structure changes and the SQL editor (SQLite).
    /// </summary>
    public class DatabaseAdminTests
    {
        /// <summary>
        /// Pumps the UI thread until the task ends, then reads Result, which throws if the task
        /// faulted.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// Calling Wait after completion never blocks; it only rethrows a fault.
        /// </summary>
        private static void Wait(Task pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            pTask.Wait();
        }

        /// <summary>The private field of a screen built in code (its controls carry no Name).</summary>
        private static T Field<T>(Form pForm, string pName) => (T)pForm.GetType().GetField(pName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm);

        [Fact]
        public void DbaManagerBringsTheProgramBackToLocalSqliteAndTheServerWizardFollowsThePlan() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            // Shown first, then pumped until the type label names SQLite, since the screen loads
            // its data after it appears.
            var varForm = new frmDbaManager(false);
            varForm.Show();
            UiThread.Until(() => Field<Label>(varForm, "lbDbaType").Text.Contains("SQLite"));
            Assert.False(Field<Button>(varForm, "btWizard").Enabled); // no plan holds the server database
            // The local button is off because SQLite is already in use. Asking for it anyway
            // returns an error containing 'já usa'.
            Assert.False(Field<Button>(varForm, "btLocal").Enabled);
            Assert.Contains("já usa", Wait(varForm.funcSetLocalDbaAsync()).FirstErrorMessage());
            Assert.False(Wait(varForm.funcShrinkAsync()).HasError);

            // Adding the multi-user feature row makes the server database available. After a
            // reload the wizard button turns on.
            new clsDataFeature().funcInsert(new Feature { FeatId = clsFeatureService.consFeatMultiUserDatabase, FeatExtId = clsFeatureService.consFeatMultiUserDatabase, FeatDescTecn = "Banco multiusuário", FeatType = "FREE" });
            Wait(varForm.funcLoadDataAsync());
            Assert.True(Field<Button>(varForm, "btWizard").Enabled);

            // A server engine set (unreachable here): "Banco local" brings the program back to SQLite
            TestDatabase.Point("MYSQL", "monitor_gone", "Server=127.0.0.1;Port=9;Database=monitor_gone;Uid=monitor;Pwd=monitor;Connect Timeout=2");
            // The connection set above cannot be reached, so the load reports the database as
            // inaccessible, switches the wizard off and the local button on.
            Wait(varForm.funcLoadDataAsync());
            Assert.StartsWith("Banco de dados inacessível", Field<Label>(varForm, "lbStatus").Text);
            Assert.False(Field<Button>(varForm, "btWizard").Enabled);
            Assert.True(Field<Button>(varForm, "btLocal").Enabled);
            // Going local sets the type back to SQLLITE and clears the connection string.
            Assert.True(Wait(varForm.funcSetLocalDbaAsync()).ActionDone);
            Assert.Equal("SQLLITE", new clsDbaFactory().funcGetDbaType());
            Assert.Equal("", new clsDbaFactory().funcGetDbaCStr());
            varForm.Close();

            // The LocalDB optimisation stops with its error where there is no SQL Server class
            var varMigration = new frmLocalMigration();
            // The screen starts its work once shown. The test pumps until it reports an error,
            // then checks that nothing was migrated and the engine is still SQLite.
            varMigration.Show();
            UiThread.Until(() => varMigration.IsDbaHasError());
            Assert.False(varMigration.IsDbaMigrated());
            Assert.Contains("não está disponível", Field<Label>(varMigration, "lbStatus").Text);
            Assert.Equal("SQLLITE", new clsDbaFactory().funcGetDbaType());
            varMigration.Close();

            // One machine serves the others: a workstation leaves its fiscal work to the server
            var varWorkProc = new clsWorkProcService();
            // The local fiscal flag is false while no server is named, true once another machine
            // is the server, and false again when this machine is named.
            Assert.False(Wait(varWorkProc.funcHasFiscalLocalAsync()));
            Wait(varWorkProc.funcSetFiscalServerAsync("OUTRO-PC"));
            Assert.True(Wait(varWorkProc.funcHasFiscalServerAsync()) && !Wait(varWorkProc.funcIsFiscalServerAsync()));
            Assert.True(Wait(varWorkProc.funcHasFiscalLocalAsync()));
            Wait(varWorkProc.funcSetFiscalServerAsync(Environment.MachineName));
            Assert.False(Wait(varWorkProc.funcHasFiscalLocalAsync()));
        });

        [Fact]
        public void AccessProfilesRefuseAUserWithoutTheRight() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            // With no profile stored, every right is granted. The asserts further down show this
            // ends once a profile exists.
            Assert.True(Wait(clsScreenGeral.funcHasAccessAsync("SERVER-MANAGER", true))); // no profile yet: every right

            var varForm = new frmAuthManager();
            varForm.Show();
            Application.DoEvents();
            Field<TextBox>(varForm, "txtName").Text = "Gestores";
            // Users are entered one per line, and funcGetUserList later splits them back in the
            // same order.
            Field<TextBox>(varForm, "txtUsers").Text = Environment.UserName + Environment.NewLine + "maria";
            CheckedListBox varObjects = Field<CheckedListBox>(varForm, "clbObjects");
            varObjects.SetItemChecked(varObjects.Items.IndexOf("DFE-EXPORT-EXCEL"), true);
            varObjects.SetItemChecked(varObjects.Items.IndexOf("TAG-MANAGER"), true); // a right the main form checks
            // The click returns before the async save ends, so the test waits on the status label
            // text instead.
            Field<Button>(varForm, "btSave").PerformClick(); // the user would lose the profiles' manager
            UiThread.Until(() => Field<Label>(varForm, "lbStatus").Text.Contains("perderia"));
            // With the manager's own right checked, the same save goes through.
            varObjects.SetItemChecked(varObjects.Items.IndexOf(frmAuthManager.consAuthManager), true);
            Field<Button>(varForm, "btSave").PerformClick();
            UiThread.Until(() => Field<Label>(varForm, "lbStatus").Text.Contains("salvo"));

            AuthProfile varGestores = Wait(new clsDataAuthProfile().funcGetListAsync()).Single();
            Assert.Equal(new[] { Environment.UserName, "maria" }, clsDataAuthProfile.funcGetUserList(varGestores));
            // The current user now holds the checked rights but not SERVER-MANAGER, which the
            // profile lacks. 'joao' is in no profile yet, so he has nothing.
            Assert.True(Wait(clsScreenGeral.funcHasAccessAsync("DFE-EXPORT-EXCEL", "EXECUTE", false)));
            Assert.True(Wait(clsScreenGeral.funcHasAccessAsync("TAG-MANAGER")));
            Assert.False(Wait(clsScreenGeral.funcHasAccessAsync("SERVER-MANAGER", false)));
            Assert.False(Wait(new clsDataAuthProfile().funcHasAccessAsync("joao", "DFE-EXPORT-EXCEL", "EXECUTE")));

            // Checks on save: a missing name is refused, and so is 'GESTORES', which matches the
            // stored 'Gestores' when case is ignored.
            Assert.Contains("nome do perfil", Wait(varForm.funcSaveAsync(new AuthProfile { ProfileUsers = "joao" })).FirstErrorMessage());
            Assert.Contains("Já existe", Wait(varForm.funcSaveAsync(new AuthProfile { ProfileName = "GESTORES" })).FirstErrorMessage());
            // ProfileObjects holds object:right pairs. Granting EXECUTE does not grant VIEW.
            Assert.True(Wait(varForm.funcSaveAsync(new AuthProfile { ProfileName = "Servidor", ProfileUsers = "joao", ProfileObjects = "SERVER-MANAGER:EXECUTE" })).ActionDone);
            Assert.True(Wait(new clsDataAuthProfile().funcHasAccessAsync("joao", "SERVER-MANAGER", "EXECUTE")));
            Assert.False(Wait(new clsDataAuthProfile().funcHasAccessAsync("joao", "SERVER-MANAGER", "VIEW")));
            // Deleting the only profile that gives the current user the manager's right is
            // refused.
            Assert.Contains("perderia", Wait(varForm.funcDeleteAsync(varGestores)).FirstErrorMessage());

            // Without the manager's right, no change is taken
            varGestores.ProfileObjects = "DFE-EXPORT-EXCEL";
            // Written through the data class, which skips the screen's check, so the current user
            // loses the manager's right.
            Wait(new clsDataAuthProfile().funcUpdateAsync(varGestores));
            Assert.Contains("não tem acesso", Wait(varForm.funcSaveAsync(new AuthProfile { ProfileName = "Novo", ProfileUsers = Environment.UserName, ProfileObjects = frmAuthManager.consAuthManager })).FirstErrorMessage());
            // The refused save left exactly the two profiles stored before it.
            Assert.Equal(2, Wait(new clsDataAuthProfile().funcGetListAsync()).Count);
            varForm.Close();
        });

        [Fact]
        public void SqlEditorRunsTheSqlTypedInAndTheChangeManagerRebuildsTheStructure() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            var varEditor = new frmSqlEditor();
            varEditor.Show();
            TextBox varSql = Field<TextBox>(varEditor, "txtSql");
            Label varStatus = Field<Label>(varEditor, "lbStatus");
            // The insert is typed into the editor and run by its button, so the Truck table must
            // already exist in the schema.
            varSql.Text = "INSERT INTO Truck (Placa, Modelo) VALUES ('ABC1D23', 'FH 540')";
            Field<Button>(varEditor, "btExecute").PerformClick();
            // The click does not wait for the run, so the test pumps until the status reports one
            // affected row.
            UiThread.Until(() => varStatus.Text.Contains("1 linha(s) afetada(s)"));
            Assert.Equal("FH 540", Wait(new clsDataTruck().funcGetItemByKeyAsync("ABC1D23")).Modelo);

            Assert.True(Wait(varEditor.funcExecuteSqlAsync("select Placa, Modelo from Truck")).ActionDone);
            // A select fills the grid with a DataTable whose first row holds the inserted values
            // in column order.
            DataTable varTable = (DataTable)Field<DataGridView>(varEditor, "dgvResult").DataSource;
            Assert.Equal(new object[] { "ABC1D23", "FH 540" }, varTable.Rows[0].ItemArray);
            // Blank SQL is refused with a 'Digite' message. An unknown table returns an error, and
            // the status then starts with 'Erro:'.
            Assert.Contains("Digite", Wait(varEditor.funcExecuteSqlAsync("  ")).FirstErrorMessage());
            Assert.True(Wait(varEditor.funcExecuteSqlAsync("SELECT * FROM NoTable")).HasError);
            Assert.StartsWith("Erro:", varStatus.Text);
            // Dropping AuthProfile succeeds and leaves that table missing for the change manager
            // below.
            Assert.False(Wait(varEditor.funcExecuteSqlAsync("DROP TABLE AuthProfile")).HasError);
            varEditor.Close();

            var varChanges = new frmChangeManager(null);
            varChanges.Show();
            // The change manager's table list lacks AuthProfile before the changes are applied,
            // then includes it afterwards, rebuilt with no rows.
            Assert.DoesNotContain("AuthProfile", Wait(varChanges.funcLoadTablesAsync()), StringComparer.OrdinalIgnoreCase);
            Assert.False(Wait(varChanges.funcApplyChangesAsync()).HasError);
            Assert.Contains("AuthProfile", Wait(varChanges.funcLoadTablesAsync()), StringComparer.OrdinalIgnoreCase);
            Assert.Empty(Wait(new clsDataAuthProfile().funcGetListAsync()));
            varChanges.Close();
        });
    }
}
