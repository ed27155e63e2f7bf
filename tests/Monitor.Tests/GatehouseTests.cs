/*
 * Drives the gatehouse screens on a UI thread. Prepare seeds a SQLite database with two imported
 * NF-e, a tag, a two-step outgoing process, two drivers, a truck, today's date range and the
 * gatehouse feature. The tests then register passages through frmRegister and read them back
 * through the TabPortaria tab and frmDocPortaria. Finally they check the stored sub-process rows.
 * Asynchronous calls are awaited with Wait, controls are found by name with Control, and timers
 * answer the dialogs that open modally while a button's click runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using BrightIdeasSoftware;
using data.fiscal;
using data.fiscal.io;
using Monitor.DRASATOR;
using Monitor.DRASATOR.Register;
using screen.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The gatehouse: a passage registered at a process's steps, the tab's tree of sub-processes,
    /// the documents of a passage and the export.
    /// </summary>
    public class GatehouseTests
    {
        /// <summary>
        /// Keys of the two NF-e that Prepare imports, and the CPF and plate of the authorised
        /// driver and of the truck that Prepare registers.
        /// </summary>
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string Cpf = "27418596391";
        private const string Plate = "ABC1D23";

        /// <summary>
        /// Waits through UiThread.Until instead of reading Result at once; Result is read only
        /// after the task has completed.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// Finds a control by name anywhere under the parent; Single throws when no control or
        /// several carry the name, and the cast throws when its type differs.
        /// </summary>
        private static T Control<T>(Control pParent, string pName) where T : Control => (T)pParent.Controls.Find(pName, true).Single();

        /// <summary>A company with two NF-e, a process of two steps (the first asks for the truck and tags), a driver and a truck.</summary>
        private static void Prepare()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            // Both NF-e are imported so that registrations can name their keys.
            foreach (string varFile in new[] { "01-nfe-recebida.xml", "02-nfe-emitida.xml" })
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, varFile));
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
            // PT is the code that the first step's stepTag puts on a document registered at that
            // step.
            new clsDataTag().funcInsert(new Tag { Code = "PT", Nome = "Na portaria", Color = "#FFFF00" });
            var varProcess = new Processes { ProcName = "Recebimento", ProcInOut = "OUT" };
            // The filial link and both steps take varProcess.ProcID after this insert has
            // completed.
            Wait(new clsDataProcesses().funcInsertAsync(varProcess));
            Wait(new clsDataProcFilial().funcInsertAsync(new ProcFilial { ProcID = varProcess.ProcID, pFilial = TestCompany.Cnpj }));
            // The first step requires a truck and sets tag PT; the second leaves both driver and
            // truck optional.
            Wait(new clsDataProcStep().funcInsertAsync(new ProcStep { ProcID = varProcess.ProcID, stepName = "Entrada", stepActive = "true", stepReqTruck = "true", stepDriverOpt = "true", stepTag = "PT" }));
            Wait(new clsDataProcStep().funcInsertAsync(new ProcStep { ProcID = varProcess.ProcID, stepName = "Saída", stepActive = "true", stepDriverOpt = "true", stepTruckOpt = "true" }));
            Wait(new clsDataDriver().funcInsertAsync(new Driver { CPF = Cpf, Nome = "JOSE CARLOS PEREIRA", IsAuthorized = "S", DtCnhExpire = "31/12/2030" }));
            // A driver with IsAuthorized N gives the refusal case of the first test.
            Wait(new clsDataDriver().funcInsertAsync(new Driver { CPF = "11144477735", Nome = "SEM AUTORIZACAO", IsAuthorized = "N" }));
            Wait(new clsDataTruck().funcInsertAsync(new Truck { Placa = Plate, Modelo = "VW 24.280", Transportadora = "GAMA TRANSPORTES" }));
            // Today as both begin and end date, in dd/MM/yyyy form.
            new clsDataParameter().funcSet("BeginDate", DateTime.Today.ToString("dd/MM/yyyy"));
            new clsDataParameter().funcSet("EndDate", DateTime.Today.ToString("dd/MM/yyyy"));
            // The feature is stored as PAYED; the locking test changes it to LOCKED.
            new clsDataFeature().funcInsert(new Feature { FeatId = clsFeatureService.consFeatPortaria, FeatExtId = clsFeatureService.consFeatPortaria, FeatDescTecn = "Portaria", FeatType = "PAYED" });
        }

        /// <summary>Shows the registration dialog, waits for its lists and registers what the fields hold.</summary>
        private static string Register(frmRegister pForm, string pDriver, string pTruck, params string[] pKeys)
        {
            pForm.Show();
            // The step combo filling up shows that the dialog's lists have loaded; the fields are
            // set only after that.
            UiThread.Until(() => Control<ComboBox>(pForm, "cbStep").Items.Count > 0);
            // A null argument leaves a field as it was, while an empty string clears it; this
            // matters because one dialog is reused across several calls.
            if (pDriver != null) { Control<TextBox>(pForm, "txDriver").Text = pDriver; }
            if (pTruck != null) { Control<TextBox>(pForm, "txTruck").Text = pTruck; }
            if (pKeys.Length > 0) { Control<TextBox>(pForm, "txKeys").Lines = pKeys; }
            // Returns the text that funcRegisterAsync gives; the tests read null as a successful
            // registration.
            return Wait(pForm.funcRegisterAsync());
        }

        /// <summary>
        /// Builds a window with a tab control, has clsTabManager add and return the TabPortaria
        /// tab, and loads a filter and then the tab's data. It returns the tab together with its
        /// window so the caller can close the window.
        /// </summary>
        private static (intDocTabData Tab, Form Window) OpenTab()
        {
            var varTabs = new TabControl { Dock = DockStyle.Fill };
            var varWindow = new Form { Width = 1100, Height = 500 };
            varWindow.Controls.Add(varTabs);
            varWindow.Show();
            var varManager = new clsTabManager();
            // ContinueWith(t => true) turns the call into a Task<bool> that completes even if
            // AddAsync fails, so Wait can be used on it.
            Wait(varManager.AddAsync("TabPortaria").ContinueWith(t => true));
            intDocTabData varTab = varManager.Get("TabPortaria");
            varTabs.TabPages.Add(varTab.funcGetTabPage());
            var varFilter = new clsDataFilter();
            Wait(varFilter.funcLoadDataAsync().ContinueWith(t => true));
            clsReturn varLoad = Wait(varTab.funcLoadDataAsync(varFilter));
            // When the load fails, the message shows the first message's exception, if there is
            // one.
            Assert.False(varLoad.HasError, varLoad.Messages.FirstOrDefault()?.TExpection?.ToString());
            return (varTab, varWindow);
        }

        /// <summary>
        /// The tab is cast to Form to reach its lsvData tree; only the rows the current filter
        /// leaves are read, as clsOlvPortaria.
        /// </summary>
        private static frmTabPortaria.clsOlvPortaria[] Rows(intDocTabData pTab) => Control<TreeListView>((Form)pTab, "lsvData").FilteredObjects.Cast<frmTabPortaria.clsOlvPortaria>().ToArray();

        [Fact]
        public void APassageIsRegisteredAtEachStepAndTheTabShowsItUnderItsFilters() => UiThread.Run(() =>
        {
            Prepare();
            using (var varForm = new frmRegister(null))
            {
                // Refusals come before success: first the missing truck, then the unauthorised
                // driver, then a key whose last character is replaced with 0 and so is not stored.
                Assert.Equal("A etapa exige o caminhão.", Register(varForm, Cpf, "", KeyNFeIn));
                Assert.Equal("Motorista não autorizado: SEM AUTORIZACAO", Register(varForm, "11144477735", Plate, KeyNFeIn));
                Assert.StartsWith("Documento não encontrado", Register(varForm, Cpf, Plate, KeyNFeIn.Substring(0, 43) + "0"));
                // The registration succeeds, and the document then carries the first step's tag.
                Assert.Null(Register(varForm, Cpf, Plate, KeyNFeIn));
            }
            Assert.Equal("PT", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).Tag);

            var (varTab, varWindow) = OpenTab();
            frmTabPortaria.clsOlvPortaria varRow = Rows(varTab).Single();
            // The one row shows the process, its current step, one document, the partner, the
            // driver, the truck and an empty finished mark.
            Assert.Equal(new[] { "Recebimento", "Entrada", "1", "ALFA DISTRIBUIDORA DE FIXADORES LTDA", Cpf, Plate, "" },
                new[] { varRow.Process, varRow.step, varRow.docs, varRow.Parceiro, varRow.Driver, varRow.Truck, varRow.SubProcFinished });
            // The passage's document list holds only the registered NF-e.
            Assert.Equal(new[] { KeyNFeIn }, Wait(varTab.funcGetDocListAsync(false, false, true)).Select(r => r.Chave));

            // The row's continue button registers the next step of the same sub-process, which finishes it.
            Form varDialog = null;
            // The timer looks for the visible frmRegister that the row's button opens and clicks
            // Save once its step combo is at index 1, the second step; it stops itself first, so
            // Save is clicked only once.
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    varDialog = Application.OpenForms.OfType<frmRegister>().FirstOrDefault(f => f.Visible);
                    if (varDialog == null || Control<ComboBox>(varDialog, "cbStep").SelectedIndex != 1) { return; }
                    varTimer.Stop();
                    Control<Button>(varDialog, "btSave").PerformClick();
                };
                varTimer.Start();
                // The tab's non-public button handler is called by reflection with the row as the
                // clicked model.
                typeof(frmTabPortaria).GetMethod("lsvData_ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(varTab, new object[] { null, new CellClickEventArgs { Model = varRow } });
                // The wait ends when the top row holds both steps as children.
                UiThread.Until(() => Rows(varTab).FirstOrDefault()?.Children.Count == 2);
            }
            varRow = Rows(varTab).Single();
            // The top row now shows the last step and the sub-process marked finished, with both
            // steps under it in order.
            Assert.Equal(new[] { "Saída", "X" }, new[] { varRow.step, varRow.SubProcFinished });
            Assert.Equal(new[] { "Entrada", "Saída" }, varRow.Children.Select(r => r.step));

            // A second passage that only started; the filters keep the rows of their choice.
            using (var varForm = new frmRegister(null)) { Assert.Null(Register(varForm, "", Plate, KeyNFeOut)); }
            // Reloads with today's range so that the second passage, registered with an empty
            // driver, appears as well.
            Wait(varTab.funcLoadDataAsync(new clsDataFilter { BeginDate = DateTime.Today.ToString("dd/MM/yyyy"), EndDate = DateTime.Today.ToString("dd/MM/yyyy") }));
            Assert.Equal(2, Rows(varTab).Length);
            ToolStripComboBox varStep = (ToolStripComboBox)Control<ToolStrip>((Form)varTab, "toolStrip1").Items["stepComboBox"];
            // Choosing Entrada in the step filter keeps only the passage still at its first step,
            // which is not finished.
            varStep.SelectedItem = "Entrada";
            UiThread.Until(() => Rows(varTab).Length == 1);
            Assert.Equal("", Rows(varTab).Single().SubProcFinished);

            string varCsv = Path.GetTempFileName();
            // The tab's tree is exported to a temporary file, and the file's text must name the
            // process.
            Assert.False(Wait(clsScreenGeral.funcExportDocTreeToExcelAsync<frmTabPortaria.clsOlvPortaria>(Control<TreeListView>((Form)varTab, "lsvData"), 1, varCsv)).HasError);
            Assert.Contains("Recebimento", File.ReadAllText(varCsv));
            varWindow.Close();
        });

        [Fact]
        public void ATabKeptFromAPaidTimeIsLockedWhenTheGatehouseIsLocked() => UiThread.Run(() =>
        {
            Prepare();
            // The feature becomes LOCKED, and TabManagerList names TabPortaria, so ListAsync
            // returns that tab as a kept one.
            new clsDataFeature().funcUpdate(new Feature { FeatId = clsFeatureService.consFeatPortaria, FeatExtId = clsFeatureService.consFeatPortaria, FeatDescTecn = "Portaria", FeatType = "LOCKED" });
            new clsDataParameter().funcSet("TabManagerList", "TabPortaria");
            intDocTabData varTab = Wait(new clsTabManager().ListAsync()).Single();
            Wait(varTab.funcLoadDataAsync(new clsDataFilter { BeginDate = DateTime.Today.ToString("dd/MM/yyyy"), EndDate = DateTime.Today.ToString("dd/MM/yyyy") }));
            // The tab reports itself locked once its data is loaded.
            Assert.True(varTab.IsLocked());
            Assert.False(Control<ToolStrip>((Form)varTab, "toolStrip1").Enabled); // "Novo Registro"
        });

        [Fact]
        public void APassagesDocumentsAreListedAndTheSubProcessIsDeletedWithThem() => UiThread.Run(() =>
        {
            Prepare();
            // One registration naming both NF-e gives one sub-process step with two documents.
            using (var varForm = new frmRegister(null)) { Assert.Null(Register(varForm, Cpf, Plate, KeyNFeIn, KeyNFeOut)); }
            // Empty strings are passed as the date range; Single requires exactly one stored step.
            SubProcStep varStep = Wait(new clsDataSubProcStep().funcGetListByDateAsync("", "")).Single();

            // The documents window is opened with the step's ID and the sub-process's ID.
            using (var varDocs = new frmDocPortaria(varStep.SubProcStepID, varStep.SubProcID))
            {
                varDocs.Show();
                ObjectListView varList = Control<ObjectListView>(varDocs, "lsvData");
                UiThread.Until(() => varList.Objects.Cast<object>().Count() == 2);
                // An outgoing process prints the dispatch sheet of the passage's documents.
                Assert.True(Control<Button>(varDocs, "btImprimir").Visible);
                var varShown = new System.Collections.Generic.List<string>();
                // While the buttons run, the timer records the type name of each visible modal
                // form and then accepts it, or closes it when it has no accept button, so the
                // dialogs opened by print and delete cannot hold the test.
                using (var varTimer = new Timer { Interval = 100 })
                {
                    varTimer.Tick += (s, e) =>
                    {
                        Form varBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                        if (varBox == null) { return; }
                        varShown.Add(varBox.GetType().Name);
                        if (varBox.AcceptButton is Button varAccept) { varAccept.PerformClick(); } else { varBox.Close(); }
                    };
                    varTimer.Start();
                    Control<Button>(varDocs, "btImprimir").PerformClick();
                    // Printing must open exactly one modal form before delete is clicked.
                    UiThread.Until(() => varShown.Count == 1);
                    Control<Button>(varDocs, "btDeleteSubproc").PerformClick();
                    // The wait ends when the window reports the sub-process deleted.
                    UiThread.Until(() => varDocs.funcGetIsDeleted());
                }
                Assert.Equal("PreviewWindow", varShown[0]);
            }
            // After the delete, the sub-process can no longer be found and no document links
            // remain for its step.
            Assert.Null(Wait(new clsDataSubProc().funcGetItemByKeyAsync(varStep.SubProcID)));
            Assert.Empty(Wait(new clsDataSubProcDfe().funcGetListBySubProcStepAsync(varStep.SubProcStepID)));
        });
    }
}
