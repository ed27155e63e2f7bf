/*
 * Works the company screens and data classes against a new SQLite database. frmFilial is filled
 * and saved through reflection on its private fields, and a delete runs the same three calls the
 * main form runs. clsFilialManager is built on a hand-made window to check how it fills, orders,
 * checks and filters the tree and the combo. Save clicks the form's save button with a timer ready
 * to record and close any modal window the click opens, so an empty result means the company was
 * saved without a message. Asynchronous data calls are awaited through UiThread.Until, so the UI
 * thread keeps pumping messages while they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using manager.fiscal.io;
using srv.fiscal.io;
using Stubs.VendorApi;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The companies as the main form works them: frmFilial adds, edits and saves a copy,
    /// clsDataFilial, clsDataTaskAction and clsInstallFilialService delete, and clsFilialManager
    /// fills the tree and the collapsed panel's combo, on a new SQLite database.
    /// </summary>
    public class CompanyTests
    {
        /// <summary>
        /// CnpjB passes the form's checks, and its digits sort before CnpjC's, which the order
        /// assertions rely on.
        /// </summary>
        private const string CnpjB = "11222333000181";
        private const string CnpjC = "98765432000198";
        /// <summary>
        /// Registry values pointed at the local API server during the plan test and emptied
        /// afterwards.
        /// </summary>
        private static readonly string[] ApiSettings = { "ApiAuthUrl", "ApiUrl", "ApiUrlPublic", "ApiUrlBase" };

        /// <summary>
        /// Reads a private field by name. Unlike the helper in ChannelScreenTests, it has no search
        /// of the control tree, so a wrong name throws.
        /// </summary>
        private static T Find<T>(Form pForm, string pName) => (T)pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);

        /// <summary>
        /// Pumps the UI thread until the task finishes, so continuations that need this thread can
        /// run, then returns the result; a faulted task throws from Result.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// Wraps a plain Task in a Task&lt;bool&gt; whose continuation calls Wait, so a fault in
        /// the original comes back out when Result is read.
        /// </summary>
        private static void Wait(Task pTask) => Wait(pTask.ContinueWith(t => { t.Wait(); return true; }));

        /// <summary>Opens the dialog, fills it and saves; the captions of the windows it opened on top (closed at once).</summary>
        private static List<string> Save(frmFilial pForm, Action<frmFilial> pFill)
        {
            var varShown = new List<string>();
            pForm.Show();
            // Filling starts only after the form has set varLoaded.
            UiThread.Until(() => Find<bool>(pForm, "varLoaded"));
            pFill(pForm);
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // ToList copies the list because closing a window changes OpenForms; the
                    // company form itself is skipped.
                    foreach (Form varDialog in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && f != pForm).ToList())
                    {
                        // The limit screen is recorded as LIMIT whatever its caption; any other
                        // window is recorded by its caption.
                        varShown.Add(varDialog is screen.fiscal.io.frmLimitReached ? "LIMIT" : varDialog.Text);
                        varDialog.Close();
                    }
                };
                varTimer.Start();
                Find<Button>(pForm, "btSalvar").PerformClick();
                // Stops when the form has disposed itself after saving or a window has opened on
                // top, whichever comes first.
                UiThread.Until(() => pForm.IsDisposed || varShown.Count > 0);
            }
            // A refused save leaves the form open, so it is closed here.
            if (!pForm.IsDisposed) { pForm.Close(); }
            return varShown;
        }

        private static void Type(frmFilial pForm, string pCnpj, string pNome)
        {
            Find<TextBox>(pForm, "txCNPJ").Text = pCnpj;
            Find<TextBox>(pForm, "txNome").Text = pNome;
            Find<ComboBox>(pForm, "cbEstado").SelectedValue = "35";
        }

        [Fact]
        public void AddsEditsCopiesAndDeletesACompany()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                // Returns the certificate serial that the saved company is expected to carry.
                string varSerial = TestCompany.CertificateSerial();
                var varData = new clsDataFilial();

                // Add: the certificate of the stores with the CNPJ typed is proposed
                Assert.Empty(Save(new frmFilial(null), f =>
                {
                    Type(f, "12.345.678/0001-95", "EMPRESA TESTE LTDA");
                    // The Leave handler is invoked through reflection because the test never moves
                    // focus; it proposes the certificate matching the typed CNPJ.
                    typeof(frmFilial).GetMethod("txCNPJ_Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
                    Find<CheckBox>(f, "ckNFeDownAuto").Checked = true;
                }));
                Filial varSaved = varData.funcGetItemByKey(TestCompany.Cnpj);
                // The formatted CNPJ typed above is found under TestCompany.Cnpj. The expected
                // values also include Environment 1, store name My, and X for the ticked automatic
                // download.
                Assert.Equal(new[] { "EMPRESA TESTE LTDA", "35", "1", varSerial, "My", "X" }, new[] { varSaved.Nome, varSaved.Estado, varSaved.Environment, varSaved.Certificado, varSaved.StoreName, varSaved.NFeDownAuto });

                // Edit: the stored values come back, the CNPJ can't change
                FilialView varView = Wait(varData.funcGetItemByKeyAsync(TestCompany.Cnpj));
                // NSUNFe is written straight to the database, so the save below shows the form
                // keeps a value it does not display.
                varView.NSUNFe = "000000000000042";
                varData.funcUpdate(varView);
                // Opened on an existing view, the form is in edit mode, with the CNPJ read-only
                // and the stored certificate selected.
                Assert.Empty(Save(new frmFilial(varView), f =>
                {
                    Assert.True(Find<TextBox>(f, "txCNPJ").ReadOnly);
                    Assert.Equal(varSerial, Find<ComboBox>(f, "cbCertificado").SelectedValue);
                    Find<TextBox>(f, "txNome").Text = "EMPRESA TESTE MATRIZ";
                    Find<CheckBox>(f, "ckDisableAutoScan").Checked = true;
                }));
                varSaved = varData.funcGetItemByKey(TestCompany.Cnpj);
                Assert.Equal(new[] { "EMPRESA TESTE MATRIZ", "X", "000000000000042" }, new[] { varSaved.Nome, varSaved.DisableAutoScan, varSaved.NSUNFe });

                // Copy: a new company with the settings, without the CNPJ and the scan progress
                FilialView varCopy = varData.funcCopyFilial(Wait(varData.funcGetItemByKeyAsync(TestCompany.Cnpj)));
                // funcCopyFilial blanks the CNPJ to an empty string and NSUNFe to null, but keeps
                // settings such as DisableAutoScan.
                Assert.Equal(new[] { "", null, "X" }, new[] { varCopy.CNPJ, varCopy.NSUNFe, varCopy.DisableAutoScan });
                // With these arguments the copy opens with an editable CNPJ box, as the first
                // assertion checks.
                Assert.Empty(Save(new frmFilial(varCopy, null, false), f =>
                {
                    Assert.False(Find<TextBox>(f, "txCNPJ").ReadOnly);
                    Find<TextBox>(f, "txCNPJ").Text = "12345678000276";
                }));
                varSaved = varData.funcGetItemByKey("12345678000276");
                Assert.Equal(new[] { "EMPRESA TESTE MATRIZ", "X", varSerial, null }, new[] { varSaved.Nome, varSaved.DisableAutoScan, varSaved.Certificado, varSaved.NSUNFe });
                // Saving the copy leaves the source company's scan progress untouched.
                Assert.Equal("000000000000042", varData.funcGetItemByKey(TestCompany.Cnpj).NSUNFe);

                // Delete, as the main form does: the row, its tasks, its links and its selection
                new clsDataChannelFilial().funcInsert(new ChannelFilial { ChannelId = "1", FilialId = "12345678000276" });
                // A channel link, a task and an ActFilial selection are recorded first, so the
                // delete can be seen to clear each of them.
                new clsDataTaskAction().funcInsert(new TaskAction { Action = "SCAN", DocType = "NFe", DocKey = "", Channel = "", Filial = "12345678000276" });
                new clsDataParameter().funcSet("ActFilial-12345678000276", "X");
                FilialView varDelete = Wait(varData.funcGetItemByKeyAsync("12345678000276"));
                // The order is the company row, then its task actions, then
                // clsInstallFilialService, whose result must carry no error.
                Wait(varData.funcDeleteAsync(varDelete));
                Wait(new clsDataTaskAction().funcDeleteByFilialAsync(varDelete.CNPJ));
                Assert.False(Wait(new clsInstallFilialService().funcDeleteAsync(varDelete)).HasError);
                Assert.Equal(new[] { TestCompany.Cnpj }, Wait(varData.funcGetListAsync(true)).Select(r => r.CNPJ));
                Assert.Empty(new clsDataTaskAction().funcGetList());
                Assert.Empty(new clsDataChannelFilial().funcGetListByFilial("12345678000276"));
                // After the delete, funcGet gives an empty string for the removed selection
                // parameter.
                Assert.Equal("", new clsDataParameter().funcGet("ActFilial-12345678000276"));
            });
        }

        [Fact]
        public void ProposesNoCertificateWithTheCnpjEmpty()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                // A certificate is prepared, but no CNPJ is typed for it to match.
                TestCompany.CertificateSerial();
                var varForm = new frmFilial(null);
                varForm.Show();
                UiThread.Until(() => Find<bool>(varForm, "varLoaded"));
                typeof(frmFilial).GetMethod("txCNPJ_Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(varForm, new object[] { null, EventArgs.Empty });
                // With the CNPJ empty, the combo stays on its first entry.
                Assert.Equal(0, Find<ComboBox>(varForm, "cbCertificado").SelectedIndex);
                varForm.Close();
            });
        }

        [Fact]
        public void RefusesAWrongCheckDigitAMissingNameAndACompanyAlreadyRecorded()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                TestCompany.Create(false);
                // The cases are CnpjB with its last digit changed, the CPF saved below with its
                // last digit changed, a blank name with a valid CNPJ, and the CNPJ already
                // recorded.
                foreach (var varCase in new[] { ("11222333000182", "EMPRESA B"), ("52998224726", "PESSOA"), (CnpjB, " "), (TestCompany.Cnpj, "OUTRA") })
                {
                    // Each refusal opens exactly one window, captioned Operação Cancelada.
                    Assert.Equal(new[] { "Operação Cancelada" }, Save(new frmFilial(null), f => Type(f, varCase.Item1, varCase.Item2)));
                }
                // Only the setup company remains, and the refused duplicate did not change its
                // name.
                Assert.Equal(new[] { TestCompany.Cnpj }, new clsDataFilial().funcGetList().Select(r => r.CNPJ));
                Assert.Equal("EMPRESA TESTE LTDA", new clsDataFilial().funcGetList().Single().Nome);
                // a CPF with its right digits is a company too
                Assert.Empty(Save(new frmFilial(null), f => Type(f, "529.982.247-25", "PESSOA FISICA")));
                // The CPF is stored as bare digits, without its punctuation.
                Assert.NotNull(new clsDataFilial().funcGetItemByKey("52998224725"));
            });
        }

        [Fact]
        public void PlansLimitRefusesANewCompanyAndLocksTheOnesBeyondIt()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                // The installation sync needs a configuration row, whose ID comes from
                // clsFingerPrint.Value.
                new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserEmail = "fiscal@empresa.test" });
                var varServer = new VendorApiServer();
                varServer.Start();
                try
                {
                    // Every API setting points at the local server; the finally block empties them
                    // even when an assertion fails.
                    foreach (string varSetting in ApiSettings) { clsFunction.funcSetRegisterValue(varSetting, varServer.BaseUrl); }
                    Assert.False(new clsInstallationService().funcSync().HasError);
                    // Sets the server-side balance for open companies on this installation, using
                    // the InstallId the configuration carries after the sync.
                    varServer.SetBalance(new clsDataConfig().funcGetItemByKey().InstallId, clsBalanceService.consMetFilialOpen, 1, 0);

                    // the plan holds one company: the first is saved, the second (also as a copy) shows the limit screen
                    Assert.Empty(Save(new frmFilial(null), f => Type(f, CnpjB, "EMPRESA B")));
                    // The second new company is refused with the limit screen and not saved.
                    Assert.Equal(new[] { "LIMIT" }, Save(new frmFilial(null), f => Type(f, CnpjC, "EMPRESA C")));
                    FilialView varCopy = new clsDataFilial().funcCopyFilial(Wait(new clsDataFilial().funcGetItemByKeyAsync(CnpjB)));
                    // A copy of CnpjB given CnpjC counts as a new company and is refused the same
                    // way.
                    Assert.Equal(new[] { "LIMIT" }, Save(new frmFilial(varCopy, null, false), f => Find<TextBox>(f, "txCNPJ").Text = CnpjC));
                    Assert.Single(new clsDataFilial().funcGetList());

                    // a company recorded beyond the plan is a locked node, after the open one, and the sort is off
                    new clsDataFilial().funcInsert(new Filial { CNPJ = TestCompany.Cnpj, Nome = "A PRIMEIRA", Estado = "35" });
                    // The direct insert above skips the form's limit check, leaving one company
                    // beyond the plan for the manager to load.
                    var (varManager, varTree, varHost) = Manager();
                    clsReturn varReturn = Wait(varManager.funcLoadAsync(false));
                    // Object in the load result is true here, with a company beyond the plan, and
                    // false in the tree test, which has none.
                    Assert.True((bool)varReturn.GetObject("Object"));
                    // The all node comes first, then the open company, and the locked one last
                    // with OPEN-LOCKED in its name, although A PRIMEIRA would come first by name.
                    Assert.Equal(new[] { clsFilialManager.consNodeAll, "FILIAL-" + CnpjB, "FILIAL-OPEN-LOCKED-" + TestCompany.Cnpj }, varTree.Nodes.Cast<TreeNode>().Select(r => r.Name));
                    Assert.True(new clsDataFilial().funcGetItemByKey(CnpjB).funcIsOpen());
                    Assert.False(new clsDataFilial().funcGetItemByKey(TestCompany.Cnpj).funcIsOpen());
                    Wait(varManager.funcSetNodeCheckBoxAsync(true));
                    // Checking all leaves the locked node unchecked.
                    Assert.False(varTree.Nodes[2].Checked);
                    varHost.Dispose();
                }
                finally
                {
                    varServer.Dispose();
                    foreach (string varSetting in ApiSettings) { clsFunction.funcSetRegisterValue(varSetting, string.Empty); }
                }
            });
        }

        /// <summary>The manager on a window with the tree, and the combo and filter button in a tool strip.</summary>
        private static (clsFilialManager, TreeView, Form) Manager()
        {
            // A plain form holding the tree, filled to its area, and a tool strip with the combo
            // and filter button that clsFilialManager drives.
            var varHost = new Form();
            var varTree = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill };
            var varCombo = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            var varFilter = new ToolStripButton("Filtro");
            var varStrip = new ToolStrip();
            varStrip.Items.AddRange(new ToolStripItem[] { varCombo, varFilter });
            varHost.Controls.AddRange(new Control[] { varTree, varStrip });
            // Shown so the controls have their handles before the manager works them.
            varHost.Show();
            // The caller disposes the host form when it is done.
            return (new clsFilialManager(varTree, varCombo, varFilter), varTree, varHost);
        }

        [Fact]
        public void TreeShowsSortsChecksAndFiltersTheCompanies()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                var varData = new clsDataFilial();
                varData.funcInsert(new Filial { CNPJ = CnpjC, Nome = "ALFA", Estado = "35" });
                varData.funcInsert(new Filial { CNPJ = CnpjB, Nome = "BETA", Estado = "35" });
                var varParam = new clsDataParameter();
                var (varManager, varTree, varHost) = Manager();
                ComboBox varCombo = varHost.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripComboBox>().Single().ComboBox;
                ToolStripButton varFilter = varHost.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Single();
                // Tags hold each node's key: consNodeAll for the first node, a CNPJ for the
                // others.
                Func<string[]> varShown = () => varTree.Nodes.Cast<TreeNode>().Select(r => r.Tag.ToString()).ToArray();

                // by name, by CNPJ, by CNPJ descending; the combo lists the same nodes
                Assert.False((bool)Wait(varManager.funcLoadAsync(false)).GetObject("Object"));
                // The default order is by name, so ALFA with CnpjC comes before BETA with CnpjB.
                Assert.Equal(new[] { clsFilialManager.consNodeAll, CnpjC, CnpjB }, varShown());
                // Node text is the name followed by the formatted CNPJ in brackets.
                Assert.Equal("ALFA (98.765.432/0001-98)", varTree.Nodes[1].Text);
                // After a load the first company node is selected, not the all node.
                Assert.Same(varTree.Nodes[1], varTree.SelectedNode);
                varParam.funcSet("FILIAL_ORDERBY_IDENT", "X");
                // FILIAL_ORDERBY_IDENT orders by CNPJ, so CnpjB comes first; passing CnpjC's view
                // keeps it selected in both the tree and the combo.
                Wait(varManager.funcLoadAsync(true, Wait(varData.funcGetItemByKeyAsync(CnpjC))));
                Assert.Equal(new[] { clsFilialManager.consNodeAll, CnpjB, CnpjC }, varShown());
                Assert.Equal(CnpjC, varTree.SelectedNode.Tag);
                Assert.Equal(CnpjC, varCombo.SelectedValue);
                varParam.funcSet("FILIAL_ORDERBY_DESCT", "X");
                // FILIAL_ORDERBY_DESCT reverses the CNPJ order.
                Wait(varManager.funcLoadAsync());
                Assert.Equal(new[] { clsFilialManager.consNodeAll, CnpjC, CnpjB }, varShown());
                // The combo holds one clsObjectType per tree node, in the same order, with the
                // node's tag as its Value.
                Assert.Equal(varShown(), varCombo.Items.Cast<clsObjectType>().Select(r => r.Value));

                // check boxes: all, then none; the choice is kept in the parameters
                Assert.Same(varTree.Nodes[0], varManager.funcGetNodeSelectAll());
                // Checking all ticks every node and stores X under ActFilial- plus the CNPJ;
                // unchecking stores an empty value.
                Wait(varManager.funcSetNodeCheckBoxAsync(true));
                Assert.All(varTree.Nodes.Cast<TreeNode>(), r => Assert.True(r.Checked));
                Assert.Equal("X", varParam.funcGet("ActFilial-" + CnpjB));
                Wait(varManager.funcSetNodeCheckBoxAsync(false));
                Assert.Equal("", varParam.funcGet("ActFilial-" + CnpjB));

                // the filter shows only the checked companies
                varParam.funcSet("ActFilial-" + CnpjB, "X");
                // Filter X checks the filter button, and the next load lists only companies whose
                // ActFilial is X, here CnpjB, shown ticked.
                Wait(varManager.funcDefineFilterListAsync("X"));
                Assert.True(varFilter.Checked);
                Wait(varManager.funcLoadAsync());
                Assert.Equal(new[] { clsFilialManager.consNodeAll, CnpjB }, varShown());
                Assert.True(varTree.Nodes[1].Checked);
                Wait(varManager.funcDefineFilterListAsync(""));
                Wait(varManager.funcLoadAsync());
                // An empty filter brings back the all node and both companies.
                Assert.Equal(3, varTree.Nodes.Count);

                // a company added elsewhere comes in on refresh; a scan's data is rewritten
                varData.funcInsert(new Filial { CNPJ = TestCompany.Cnpj, Nome = "GAMA", Estado = "35" });
                // Refresh picks up the company inserted directly and places it by the current
                // descending CNPJ order.
                Wait(varManager.funcRefreshAsync(false));
                Assert.Equal(new[] { clsFilialManager.consNodeAll, CnpjC, TestCompany.Cnpj, CnpjB }, varShown());
                Filial varGama = varData.funcGetItemByKey(TestCompany.Cnpj);
                varGama.LastScanNFe = "2026-11-20T10:00:00-03:00";
                varData.funcUpdate(varGama);
                // Refreshing with true rewrites the node data, so the new LastScanNFe shows in the
                // tooltip of the GAMA node.
                Wait(varManager.funcRefreshAsync(true));
                Assert.Contains("2026-11-20T10:00:00-03:00", varTree.Nodes[2].ToolTipText);
                varHost.Dispose();
            });
        }
    }
}
