/*
 * UI tests for the driver and truck screens, each run on a UI thread. The managers list and filter
 * rows and open the create and edit forms from their toolstrip buttons, while the tests read and
 * fill private controls by reflection. Every modal window an action opens, such as the editor, the
 * open-file dialog or a message box, is worked by Click. Click polls the topmost modal every 100
 * ms, runs the given steps in order, and collects each message box's text, so the tests compare
 * exact messages. After each action the database is read back, and the tests wait until the list
 * shows the expected row count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrightIdeasSoftware;
using data.fiscal;
using data.fiscal.io;
using manager.fiscal.io;
using Monitor.DriverManager;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The drivers and trucks of the process control: frmDriverManager / frmTruckManager list,
    /// search, create, edit and delete them through frmDriverCreate / frmTruckCreate, a driver's
    /// files are kept in DocBinary, and a driver or truck a sub-process uses is not deleted.
    /// </summary>
    public class DriverTruckTests
    {
        /// <summary>
        /// Holds the files the open-file dialog picks; Prepare rewrites them at the start of each
        /// test.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "driver_tests");

        /// <summary>
        /// Reads a private instance field by name; a name that is not found makes GetValue throw,
        /// since GetField returns null.
        /// </summary>
        private static T Find<T>(Form pForm, string pName) where T : class =>
            (T)pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);

        /// <summary>
        /// Pumps the UI thread until the task ends, so window messages keep being handled before
        /// Result is read.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// Yields every control below pControl, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control pControl) => pControl.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Message boxes are recognised by their form type name alone.
        /// </summary>
        private static bool IsMessage(Form pForm) => pForm.GetType().Name == "MessageBoxForm";

        /// <summary>
        /// Runs the click while a timer works the modal windows it opens: each step is tried on the
        /// topmost one until it says it is done. The messages shown are gathered ("caption: text").
        /// </summary>
        private static List<string> Click(Action pClick, params Func<Form, List<string>, bool>[] pSteps)
        {
            var varShown = new List<string>();
            int varStep = 0;
            // Once 60 seconds have passed, each tick closes the topmost modal, so a step that
            // never matches cannot hang the test.
            DateTime varLimit = DateTime.Now.AddSeconds(60);
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // The last visible modal among the open forms is treated as the topmost one.
                    Form varTop = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    if (varTop != null && DateTime.Now > varLimit)
                        varTop.Close();
                    else if (varTop != null && varStep < pSteps.Length && pSteps[varStep](varTop, varShown))
                        varStep++;
                };
                varTimer.Start();
                // The timer is started first because the click may open a modal that blocks here
                // until the steps close it.
                pClick();
                // Returns only when every step has run and no visible modal is left.
                UiThread.Until(() => varStep == pSteps.Length && !Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal));
            }
            return varShown;
        }

        /// <summary>A step that answers a message box.</summary>
        private static Func<Form, List<string>, bool> Answer(DialogResult pAnswer = DialogResult.OK) => (f, pShown) =>
        {
            // Any other window is left for a later tick. The text comes from the private
            // msgbox_text field and is stored as caption: text.
            if (!IsMessage(f)) return false;
            pShown.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            f.DialogResult = pAnswer;
            f.Close();
            return true;
        };

        /// <summary>A step that picks the file in the open-file dialog.</summary>
        private static Func<Form, List<string>, bool> Pick(string pFile) => (f, pShown) =>
        {
            // Any modal that is neither a message box nor the driver editor is taken as the file
            // dialog. The full path goes into its editable combo box, matched by exact type so
            // subclasses are skipped.
            if (IsMessage(f) || f is frmDriverCreate) return false;
            All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(Folder, pFile);
            Button varOpen = All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open");
            // Open is clicked through BeginInvoke, so this tick returns before the dialog closes.
            f.BeginInvoke((Action)varOpen.PerformClick);
            return true;
        };

        /// <summary>A step on the (loaded) editor window: the work, then a click on one of its buttons.</summary>
        private static Func<Form, List<string>, bool> On<TForm>(Func<TForm, bool> pReady, Action<TForm> pWork, string pButton) where TForm : Form => (f, pShown) =>
        {
            // pReady lets the step wait until the form shows the expected state, such as a picked
            // file in the documents label.
            if (!(f is TForm varForm) || !pReady(varForm)) return false;
            pWork(varForm);
            // The click is queued, so the tick ends before the button's handler runs and perhaps
            // opens another modal.
            f.BeginInvoke((Action)Find<Button>(f, pButton).PerformClick);
            return true;
        };

        private static void Fill(frmDriverCreate pForm, string pNome, string pCPF, string pDate)
        {
            Find<TextBox>(pForm, "txNome").Text = pNome;
            Find<MaskedTextBox>(pForm, "txCPF").Text = pCPF;
            Find<MaskedTextBox>(pForm, "txDtCnhExpire").Text = pDate;
            // The checked box is what makes a saved driver show S in IsAuthorized.
            Find<CheckBox>(pForm, "ckSim").Checked = true;
        }

        private static string Docs(frmDriverCreate pForm) => Find<Label>(pForm, "lbDocs").Text;

        /// <summary>
        /// The checked rows are the ones the edit, delete and confirm buttons act on.
        /// </summary>
        private static void Check(ObjectListView pList, params object[] pRows) => pList.CheckedObjects = pRows.ToList();

        private static T Row<T>(ObjectListView pList, Func<T, bool> pWhich) => pList.Objects.Cast<T>().Single(pWhich);

        private static ToolStripItem Tool(Form pForm, string pName) => All(pForm).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Name == pName);

        private static void Prepare()
        {
            TestDatabase.Use("SQLLITE");
            Directory.CreateDirectory(Folder);
            // No image files: Mono's file dialog makes thumbnails of the images it lists on a thread that
            // waits on the dialog while holding a lock that an Open clicked meanwhile waits for
            foreach (string varFile in new[] { "cnh.pdf", "rg.pdf", "nova.pdf" })
                File.WriteAllText(Path.Combine(Folder, varFile), "conteudo de " + varFile);
        }

        [Fact]
        public void DriverManagerCreatesSearchesEditsAndDeletesDriversWithTheirFiles() => UiThread.Run(() =>
        {
            Prepare();
            var varDataDriver = new clsDataDriver();
            var varBinary = new clsDataDocBinary();
            // This driver is tied to a sub-process below, so the delete at the end must keep it.
            Wait(varDataDriver.funcInsertAsync(new Driver { CPF = "98765432100", Nome = "Maria Souza", DtCnhExpire = "01/01/2031", IsAuthorized = "S" }));
            Wait(new clsDataSubProc().funcInsertAsync(new SubProc { procID = "1", stepDriver = "98765432100", stepTruck = "XYZ9876" }));
            using (var varManager = new frmDriverManager(true))
            {
                varManager.Show();
                var varList = Find<FastObjectListView>(varManager, "lsvData");
                UiThread.Until(() => varList.Items.Count == 1);

                // A new driver with two files
                List<string> varShown = Click(Tool(varManager, "btNovo").PerformClick,
                    On<frmDriverCreate>(f => true, f => Fill(f, "João da Silva", "12345678901", "31/12/2030"), "btnAnexo"),
                    Pick("cnh.pdf"),
                    On<frmDriverCreate>(f => Docs(f).Contains("cnh.pdf"), f => { }, "btnAnexo"),
                    Pick("rg.pdf"),
                    On<frmDriverCreate>(f => Docs(f).Contains("rg.pdf"), f => { }, "btConfirmar"),
                    Answer());
                // The only message is the success box, and Anexo lists the files in the order
                // picked, each followed by a semicolon.
                Assert.Equal("Operação Concluída: Motorista cadastrado com sucesso!", varShown.Single());
                Driver varSaved = Wait(varDataDriver.funcGetItemByKeyAsync("12345678901"));
                Assert.Equal(new[] { "João da Silva", "31/12/2030", "S", "cnh.pdf;rg.pdf;" }, new[] { varSaved.Nome, varSaved.DtCnhExpire, varSaved.IsAuthorized, varSaved.Anexo });
                // The file content is stored in DocBinary under its bare file name.
                Assert.Equal("conteudo de rg.pdf", System.Text.Encoding.UTF8.GetString(varBinary.funcGet("rg.pdf").ToArray()));
                UiThread.Until(() => varList.Items.Count == 2);
                // The list shows the CPF masked: 12345678901 becomes 123.456.789-01.
                Assert.Equal("123.456.789-01", varList.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "João da Silva").SubItems[2].Text);

                // The search keeps the rows that hold the text
                Find<ToolStripTextBox>(varManager, "tstSearchText").Text = "souza";
                // The search ignores case, so souza keeps one row.
                Assert.Equal("Maria Souza", varList.FilteredObjects.Cast<Driver>().Single().Nome);
                Find<ToolStripTextBox>(varManager, "tstSearchText").Text = "";

                // Edit: new files replace the old ones once the user agrees
                Check(varList, Row<Driver>(varList, r => r.CPF == "12345678901"));
                // The editor must open with the CPF read-only. Pressing attach asks whether to
                // replace the files, and Yes leads to the file dialog.
                varShown = Click(Tool(varManager, "btEditar").PerformClick,
                    On<frmDriverCreate>(f => Docs(f).Contains("rg.pdf") && Find<MaskedTextBox>(f, "txCPF").ReadOnly, f => Find<TextBox>(f, "txNome").Text = "João Pedro", "btnAnexo"),
                    Answer(DialogResult.Yes),
                    Pick("nova.pdf"),
                    On<frmDriverCreate>(f => Docs(f).Contains("nova.pdf"), f => { }, "btConfirmar"),
                    Answer());
                Assert.Equal("Operação Concluída: Motorista atualizado com sucesso!", varShown.Last());
                varSaved = Wait(varDataDriver.funcGetItemByKeyAsync("12345678901"));
                Assert.Equal(new[] { "João Pedro", "nova.pdf;" }, new[] { varSaved.Nome, varSaved.Anexo });
                // After the replacement the old file is gone from DocBinary.
                Assert.False(varBinary.funcIsExist("cnh.pdf"));

                // Read-only view: its files are written back to the profile's temporary folder
                UiThread.Until(() => varList.Items.Count == 2);
                Check(varList, Row<Driver>(varList, r => r.CPF == "12345678901"));
                // The list's protected OnDoubleClick is invoked to open the read-only view, where
                // Confirm is disabled and the show-documents button is visible.
                Click(() => typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(varList, new object[] { EventArgs.Empty }),
                    On<frmDriverCreate>(f => Find<Button>(f, "btnShowDocs").Visible && !Find<Button>(f, "btConfirmar").Enabled, f => Find<Button>(f, "btnShowDocs").PerformClick(), "btCancelar"));
                // The written copy is named from the CPF, the name without spaces, a 1 and the
                // file name, under the Temp\\Motorista folder.
                string varTemp = Path.Combine(clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath("Temp\\\\Motorista")), "12345678901_JoãoPedro_1_nova.pdf");
                UiThread.Until(() => File.Exists(varTemp));
                Assert.Equal("conteudo de nova.pdf", File.ReadAllText(varTemp));

                // Delete: the driver a sub-process uses stays
                Check(varList, varList.Objects.Cast<object>().ToArray());
                // Delete asks for confirmation, answered Yes, and then one message box reports the
                // result.
                varShown = Click(Tool(varManager, "btExcluir").PerformClick, Answer(DialogResult.Yes), Answer());
                Assert.Equal("Operação Cancelada: O motorista ( (Maria Souza - 98765432100) ) não foi excluído, pois já está vinculado a um subprocesso.", varShown.Last());
                Assert.Equal("Maria Souza", Wait(varDataDriver.funcGetListAsync()).Single().Nome);
                // The other driver was deleted together with its file in DocBinary.
                Assert.False(varBinary.funcIsExist("nova.pdf"));
                UiThread.Until(() => varList.Items.Count == 1);
            }
        });

        [Fact]
        public void DriverFormRefusesMissingDataAnInvalidCpfAnExpiredLicenceAndATakenCpf() => UiThread.Run(() =>
        {
            Prepare();
            Wait(new clsDataDriver().funcInsertAsync(new Driver { CPF = "98765432100", Nome = "Maria Souza", IsAuthorized = "S" }));
            using (var varForm = new frmDriverCreate())
            {
                varForm.Show();
                // Empty name, short CPF and a date 31 days back must all be listed in one message
                // box. The date is formatted invariantly as dd/MM/yyyy.
                Fill(varForm, "", "123456", DateTime.Today.AddDays(-31).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                string varShown = Click(Find<Button>(varForm, "btConfirmar").PerformClick, Answer()).Single();
                Assert.Contains("O Nome não foi preenchido!", varShown);
                Assert.Contains("O CPF não está no formato ###.###.###-##!", varShown);
                Assert.Contains("A Data de Validade da CNH Vencida ou Inválida.", varShown);

                Fill(varForm, "Outra Maria", "98765432100", DateTime.Today.AddDays(-29).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                // The second message names only the taken CPF, so a date 29 days back is not
                // refused.
                Assert.Equal("Operação Cancelada: Este CPF já está vinculado a outro motorista no sistema.", Click(Find<Button>(varForm, "btConfirmar").PerformClick, Answer()).Single());
                // The refused driver was not saved.
                Assert.Equal("Maria Souza", Wait(new clsDataDriver().funcGetListAsync()).Single().Nome);
            }
        });

        [Fact]
        public void TruckManagerCreatesSearchesEditsAndDeletesTrucks() => UiThread.Run(() =>
        {
            Prepare();
            var varDataTruck = new clsDataTruck();
            Wait(varDataTruck.funcInsertAsync(new Truck { Placa = "XYZ9876", Modelo = "Volvo FH", Transportadora = "Rápido Sul" }));
            Wait(new clsDataSubProc().funcInsertAsync(new SubProc { procID = "1", stepTruck = "XYZ9876" }));
            using (var varManager = new frmTruckManager(true))
            {
                varManager.Show();
                var varList = Find<FastObjectListView>(varManager, "lsvData");
                UiThread.Until(() => varList.Items.Count == 1);

                List<string> varShown = Click(Tool(varManager, "btNovo").PerformClick,
                    On<frmTruckCreate>(f => true, f => { }, "btConfirmar"),
                    Answer(),
                    On<frmTruckCreate>(f => true, f => { Find<TextBox>(f, "txPlaca").Text = "xyz-9876"; Find<TextBox>(f, "txModel").Text = "Scania"; Find<TextBox>(f, "txTransp").Text = "Trans Norte"; }, "btConfirmar"),
                    Answer(),
                    On<frmTruckCreate>(f => true, f => Find<TextBox>(f, "txPlaca").Text = "abc-1d23", "btConfirmar"),
                    Answer());
                // The first Confirm on an empty form is refused. xyz-9876 is refused as taken,
                // since it equals the stored XYZ9876 once upper-cased and without the dash.
                // abc-1d23 is then saved as ABC1D23, with the model and carrier typed earlier
                // still in the form.
                Assert.Contains("A Placa não foi preenchida!", varShown[0]);
                Assert.Equal(new[] { "Operação Cancelada: Esta Placa já está vinculada a outro caminhão no sistema.", "Operação Concluída: Caminhão cadastrado com sucesso!" }, varShown.Skip(1));
                Assert.Equal("Trans Norte", Wait(varDataTruck.funcGetItemByKeyAsync("ABC1D23")).Transportadora);
                UiThread.Until(() => varList.Items.Count == 2);

                Find<ToolStripTextBox>(varManager, "tstSearchText").Text = "scania";
                // The search also matches the model, ignoring case.
                Assert.Equal("ABC1D23", varList.FilteredObjects.Cast<Truck>().Single().Placa);
                Find<ToolStripTextBox>(varManager, "tstSearchText").Text = "";

                Check(varList, Row<Truck>(varList, r => r.Placa == "ABC1D23"));
                // The editor must open with the plate read-only and the stored model shown.
                varShown = Click(Tool(varManager, "btEditar").PerformClick,
                    On<frmTruckCreate>(f => Find<TextBox>(f, "txModel").Text == "Scania" && Find<TextBox>(f, "txPlaca").ReadOnly, f => Find<TextBox>(f, "txModel").Text = "Scania R450", "btConfirmar"),
                    Answer());
                Assert.Equal("Operação Concluída: Caminhão atualizado com sucesso!", varShown.Single());
                Assert.Equal("Scania R450", Wait(varDataTruck.funcGetItemByKeyAsync("ABC1D23")).Modelo);

                UiThread.Until(() => varList.Items.Count == 2);
                Check(varList, varList.Objects.Cast<object>().ToArray());
                varShown = Click(Tool(varManager, "btExcluir").PerformClick, Answer(DialogResult.Yes), Answer());
                // The truck tied to a sub-process stays, and the other one is deleted.
                Assert.Equal("Operação Cancelada: O caminhão ( (XYZ9876) ) não foi excluído, pois já está vinculado a um subprocesso.", varShown.Last());
                Assert.Equal("XYZ9876", Wait(varDataTruck.funcGetListAsync()).Single().Placa);
            }
        });

        [Fact]
        public void SelectionHandsTheChosenDriverAndTruckOnAndRefusesAnUnauthorisedOrExpiredDriver() => UiThread.Run(() =>
        {
            Prepare();
            var varDataDriver = new clsDataDriver();
            Wait(varDataDriver.funcInsertAsync(new Driver { CPF = "11111111111", Nome = "Bloqueado", DtCnhExpire = "01/01/2031", IsAuthorized = "N" }));
            Wait(varDataDriver.funcInsertAsync(new Driver { CPF = "22222222222", Nome = "Vencido", DtCnhExpire = "01/01/2020", IsAuthorized = "S" }));
            Wait(varDataDriver.funcInsertAsync(new Driver { CPF = "33333333333", Nome = "Valido", DtCnhExpire = "01/01/2031", IsAuthorized = "S" }));
            Wait(new clsDataTruck().funcInsertAsync(new Truck { Placa = "ABC1D23", Modelo = "Scania" }));
            // With false the manager is used for picking. Confirm checks the chosen driver and
            // closes with OK only when the driver is accepted.
            using (var varManager = new frmDriverManager(false))
            {
                varManager.Show();
                var varList = Find<FastObjectListView>(varManager, "lsvData");
                UiThread.Until(() => varList.Items.Count == 3);
                var varShown = new List<string>();
                foreach (string varNome in new[] { "Bloqueado", "Vencido" })
                {
                    Check(varList, Row<Driver>(varList, r => r.Nome == varNome));
                    varShown.AddRange(Click(Find<Button>(varManager, "btConfirmar").PerformClick, Answer()));
                    // A refused driver leaves DialogResult at None, so the window stays open for
                    // another choice.
                    Assert.Equal(DialogResult.None, varManager.DialogResult);
                }
                Assert.Equal(new[] { "Operação Cancelada: Motorista selecionado não autorizado.", "Operação Cancelada: Carteira de Motorista Vencida. Favor atualizar." }, varShown);

                Check(varList, Row<Driver>(varList, r => r.Nome == "Valido"));
                Find<Button>(varManager, "btConfirmar").PerformClick();
                Assert.Equal(DialogResult.OK, varManager.DialogResult);
                // funcGetDriver returns the row that was checked when Confirm was pressed.
                Assert.Equal("33333333333", varManager.funcGetDriver().CPF);
            }
            using (var varManager = new frmTruckManager(false))
            {
                varManager.Show();
                var varList = Find<FastObjectListView>(varManager, "lsvData");
                UiThread.Until(() => varList.Items.Count == 1);
                Check(varList, varList.Objects.Cast<object>().Single());
                Find<Button>(varManager, "btConfirmar").PerformClick();
                // A plain truck is handed on by funcGetTruck after Confirm.
                Assert.Equal("ABC1D23", varManager.funcGetTruck().Placa);
            }
        });
    }
}
