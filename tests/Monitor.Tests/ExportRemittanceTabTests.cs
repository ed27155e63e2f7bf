/*
 * Opens the export remittance report through clsTabManager inside a shown tab control and checks
 * what it lists and how its toolbar acts. Prepare fills a new SQLite database with two received
 * remittances, the company's export NF-e and, optionally, a DU-E with its endorsement. It also
 * sets the feature type that decides whether the report is locked, so Open must run after it. The
 * helpers read the tree's rows, private fields and private handlers by reflection, and Wait keeps
 * UiThread.Until running until a task ends. One test imports its remittances from XML instead, and
 * one runs the portal sync against ComexPortalServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrightIdeasSoftware;
using data.fiscal.io;
using screen.fiscal.io;
using Stubs.ComexPortal;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The export remittance report (MON-FUNC-330) opened by the tab manager on remittance NF-e,
    /// export NF-e, DU-E and endorsements stored in a new SQLite database, and its sync with the
    /// Portal Único stand-in.
    /// </summary>
    public class ExportRemittanceTabTests
    {
        private const string Feat = clsFeatureService.consReportExpDueControl;
        private const string Producer = "11222333000181";
        /// <summary>
        /// Keys are joined from fixed parts and the producer's number; characters 25 to 33 of each
        /// become the document number, so KeyRem1 is number 000000001.
        /// </summary>
        private static readonly string KeyRem1 = "352611" + Producer + "55001000000001100000001" + "9";
        private static readonly string KeyRem2 = "352611" + Producer + "55001000000002100000002" + "8";
        private static readonly string KeyExp = "352611" + TestCompany.Cnpj + "55001000000003100000003" + "7";
        private const string DueNum = "26BR0000000011";

        /// <summary>
        /// Waits through UiThread.Until instead of blocking on Result, so by the time Result is
        /// read the task has already finished.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// GetAwaiter().GetResult() rethrows a failed task's own exception rather than wrapping it
        /// in an AggregateException.
        /// </summary>
        private static void Wait(Task pTask) { UiThread.Until(() => pTask.IsCompleted); pTask.GetAwaiter().GetResult(); }

        /// <summary>
        /// Two remittances the company received from the producer (one 30 days old, one 200 days old
        /// and not exported) and the company's export NF-e; with pWithDue, the DU-E exporting 60 of
        /// the first remittance's 100 KG and its endorsement.
        /// </summary>
        private static Filial Prepare(string pFeatType, bool pWithDue)
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(true);
            new clsDataFeature().funcInsert(new Feature { FeatId = Feat, FeatExtId = Feat, FeatDescTecn = "Exportação indireta", FeatType = pFeatType });
            new clsDataParameter().funcSet("BeginDate", DateTime.Today.AddDays(-300).ToString("dd/MM/yyyy"));
            new clsDataParameter().funcSet("EndDate", DateTime.Today.ToString("dd/MM/yyyy"));
            new clsDataParameter().funcSet("TabExpIndRem-ViewType", "Exporter");
            // Stores a document header and its single item; the issue date is pDays before today,
            // and the number is taken from the key.
            void Doc(string pKey, string pEmit, string pDest, int pDays, string pCfop, string pValor, decimal pQuant, decimal pPrice)
            {
                new clsDataDoc().funcInsert(new Document { Filial = TestCompany.Cnpj, Chave = pKey, Model = "55", Num = pKey.Substring(25, 9), Serie = "1", EmitID = pEmit, EmitNome = "ALFA PRODUTORA", DestinID = pDest, DestinNome = "BUYER INC", CFOPList = pCfop, Valor = pValor, HasXml = "X", DtEmi = DateTime.Today.AddDays(-pDays).ToString("yyyy.MM.dd") });
                var varItem = new DocItem { Chave = pKey, nItem = "1", cProd = "P1", xProd = "SOJA EM GRAOS", NCM = "12019000", CFOP = pCfop, uTrib = "KG", qTrib = pQuant.ToString(), vUnTrib = pPrice.ToString() };
                // The item is written with DocItem's generic insert SQL, waited on through
                // UiThread.Until.
                Wait(clsSingleTDataBase.Instance().funcExecuteAsync(new clsDataDocItem().funcGetInsertSql(typeof(DocItem)), varItem));
            }
            // The first remittance, 100 KG at 10: the DU-E below exports and endorses 60 of it,
            // leaving 40.
            Doc(KeyRem1, Producer, TestCompany.Cnpj, 30, "5501", "1000,00", 100, 10);
            // 200 days old and never exported, this remittance ends in ERROR.
            Doc(KeyRem2, Producer, TestCompany.Cnpj, 200, "6501", "50,00", 10, 5);
            // Issued by the company itself with an empty recipient id; this is the export NF-e the
            // DU-E item points to.
            Doc(KeyExp, TestCompany.Cnpj, "", 20, "7501", "600,00", 60, 10);
            if (pWithDue)
            {
                // Header, item and remittance link share the company and the DU-E number; the item
                // links KeyExp, and the remittance link ties 60 of KeyRem1 item 1 to DU-E item 1.
                Wait(new clsDataDueHeader().funcSaveAsync(new DueHeader { Filial = TestCompany.Cnpj, Num = DueNum, Chave = "26BR00000000110", Status = "AVERBADA", Canal = "Verde", PaisDestName = "ESTADOS UNIDOS", ViaTransCode = "01", DataDue = DateTime.Today.AddDays(-15).ToString("yyyy-MM-dd") }));
                Wait(new clsDataDueItem().funcSaveListAsync(TestCompany.Cnpj, DueNum, new List<DueItem> { new DueItem { Filial = TestCompany.Cnpj, Num = DueNum, Item = "1", ExpNFe = KeyExp, ExpNFeItem = "1" } }));
                Wait(new clsDataDueItemRem().funcSaveListAsync(TestCompany.Cnpj, DueNum, new List<DueItemRem> { new DueItemRem { Filial = TestCompany.Cnpj, Num = DueNum, Item = "1", RemNFe = KeyRem1, RemNFeItem = "1", RemNFeItemQuant = "60" } }));
                // The endorsement event on KeyRem1 supplies the endorsed quantity of 60.
                new clsDataEvent790700().funcInsert(new Event790700 { Chave = KeyRem1, tpEvento = "790700", nSeqEvento = "1", nDue = DueNum, nItem = "1", nItemDue = "1", qItem = "60", dtAverbacao = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd") });
            }
            return varFilial;
        }

        /// <summary>The report made by the tab manager, shown and loaded in the toolbar's scope.</summary>
        private static frmTabExpIndRem Open()
        {
            var varManager = new clsTabManager();
            Wait(varManager.AddAsync(Feat));
            var varTab = Assert.IsType<frmTabExpIndRem>(varManager.Get(Feat));
            // As in the main form: the tab's page in a tab control of a shown window.
            var varHost = new Form { ClientSize = new System.Drawing.Size(1200, 600) };
            var varPages = new TabControl { Dock = DockStyle.Fill };
            varPages.TabPages.Add(varTab.funcGetTabPage());
            varHost.Controls.Add(varPages);
            varHost.Show();
            // Loading goes through the intDocTabData interface, and it must report no error before
            // any test reads rows.
            Assert.False(Wait(((intDocTabData)varTab).funcLoadDataAsync()).HasError);
            return varTab;
        }

        private static TreeListView List(Form pForm) => (TreeListView)pForm.Controls["lsvData"];
        private static List<clsOlvIndRem> Rows(Form pForm) => List(pForm).Items.Cast<OLVListItem>().Select(r => (clsOlvIndRem)r.RowObject).ToList();
        /// <summary>
        /// Reads a private instance field of the report; if no field has that name, GetField
        /// returns null and the call throws, failing the test.
        /// </summary>
        private static T Field<T>(Form pForm, string pName) => (T)typeof(frmTabExpIndRem).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);
        /// <summary>
        /// Invokes a private event handler with the form itself as the sender.
        /// </summary>
        private static void Call(Form pForm, string pHandler, object pArgs) => typeof(frmTabExpIndRem).GetMethod(pHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pForm, new[] { pForm, pArgs });

        [Fact]
        public void TheReportListsRemittancesWithTheirDueAndEndorsementsAndItsChoicesFilterAndRecount() => UiThread.Run(() =>
        {
            Prepare("FREE", true);
            frmTabExpIndRem varTab = Open();
            // Before expanding, only the two remittance heads are rows, KeyRem1 first.
            Assert.Equal(new[] { KeyRem1, KeyRem2 }, Rows(varTab).Select(r => r.Chave));
            Assert.False(varTab.IsLocked());

            // The first call expands every head, so Rows then includes items, DU-E rows and
            // endorsements; the next call collapses back to the two heads.
            varTab.funcColapseExpand();
            List<clsOlvIndRem> varRows = Rows(varTab);
            clsOlvIndRem varHead = varRows[0], varItem = varRows[1];
            Assert.Equal("WARNING", varHead.Status);
            // The bounds allow one day of slack in the day count of the 30-day-old remittance.
            Assert.InRange(varHead.DtTotDays, 149, 150);
            // Received 100, exported 60, endorsed 60, and 100 - 60 = 40 still outstanding.
            Assert.Equal(new decimal?[] { 100, 60, 60, 40 }, new[] { varItem.QtRem, varItem.QtExport, varItem.QtAverb, varItem.QtDif02 });
            Assert.Contains(varRows, r => r.RegType == "EXP-DOC-HEAD" && r.DueNum == DueNum && r.DueCanal == "Verde" && r.ViaTrans == "01" && r.Descript == "BUYER INC");
            Assert.Contains(varRows, r => r.RegType == "AVERB-ITEM" && r.QtAverb == 60);
            Assert.Equal("ERROR", varRows.Single(r => r.Chave == KeyRem2 && r.RegType == "REM-DOC-HEAD").Status);
            varTab.funcColapseExpand();
            Assert.Equal(2, List(varTab).Items.Count);

            // The error button hides the remittances in error; the header check box checks every row.
            Field<ToolStripButton>(varTab, "tsbError").PerformClick();
            Assert.Equal(new[] { KeyRem1 }, Rows(varTab).Select(r => r.Chave));
            Field<ToolStripButton>(varTab, "tsbError").PerformClick();
            // OnColumnClick is protected, so it is raised by reflection on column 0, where the
            // header check box sits.
            typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(List(varTab), new object[] { new ColumnClickEventArgs(0) });
            Assert.All(List(varTab).Items.Cast<ListViewItem>(), r => Assert.Equal(System.Drawing.Color.LightBlue, r.BackColor));

            // Values in R$: the remittance totals its items, and the choice is kept.
            Field<ToolStripComboBox>(varTab, "tscUnitType").SelectedIndex = 1;
            // The reload is asynchronous, so the test waits until the first row shows 1000.
            UiThread.Until(() => Rows(varTab).FirstOrDefault()?.QtRem == 1000m);
            Assert.Equal("ValorRemessa", Field<OLVColumn>(varTab, "olvQtRem").Text);
            Assert.Equal("Value", new clsDataParameter().funcGet("TabExpIndRem-UnitType"));

            // By producer the company issued no remittance; the DU-E documents button is the exporter's.
            Field<ToolStripComboBox>(varTab, "tscViewType").SelectedIndex = 0;
            UiThread.Until(() => List(varTab).Items.Count == 0);
            Assert.False(Field<ToolStripButton>(varTab, "tsbDocs").Visible);
            // A load with an empty filter must still succeed in this view.
            Assert.False(Wait(varTab.funcLoadDataAsync(new clsDataFilter())).HasError);
        });

        [Fact]
        public void TheStatusesComeFromTheItemsOfTheImportedRemittances() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            new clsDataFeature().funcInsert(new Feature { FeatId = Feat, FeatExtId = Feat, FeatDescTecn = "Exportação indireta", FeatType = "FREE" });
            new clsDataParameter().funcSet("BeginDate", DateTime.Today.AddDays(-300).ToString("dd/MM/yyyy"));
            new clsDataParameter().funcSet("EndDate", DateTime.Today.ToString("dd/MM/yyyy"));
            // 02-nfe-emitida.xml as remittances the company issued (one item of 50 at 98,00): in time, past the deadline, endorsed whole.
            string varText = File.ReadAllText(Path.Combine(TestCompany.DataFolder, "02-nfe-emitida.xml")).Replace("<CFOP>6102</CFOP>", "<CFOP>6501</CFOP>");
            int[] varDays = { 30, 200, 11 };
            // Replaces the last character of the file's key with the index, giving three distinct
            // keys.
            string Key(int pIndex) => "3526121234567800019555001000001587173051846" + pIndex;
            for (int i = 0; i < varDays.Length; i++)
            {
                var varXml = new System.Xml.XmlDocument();
                // Each copy gets its own key and an issue date 30, 200 or 11 days back, keeping
                // the original time.
                varXml.LoadXml(varText.Replace("35261212345678000195550010000015871730518465", Key(i)).Replace("2026-12-01T10:20", DateTime.Today.AddDays(-varDays[i]).ToString("yyyy-MM-dd") + "T10:20"));
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty);
            }
            // Endorses all 50 of the third copy, which is what makes it SUCCESS.
            new clsDataEvent790700().funcInsert(new Event790700 { Chave = Key(2), tpEvento = "790700", nSeqEvento = "1", nDue = DueNum, nItem = "1", nItemDue = "1", qItem = "50", dtAverbacao = DateTime.Today.ToString("yyyy-MM-dd") });

            frmTabExpIndRem varTab = Open();
            Assert.Equal(new[] { "WARNING", "ERROR", "SUCCESS" }, Enumerable.Range(0, 3).Select(i => Rows(varTab).Single(r => r.Chave == Key(i)).Status));
            clsOlvIndRem varItem = Rows(varTab).Single(r => r.Chave == Key(0)).Children.Single();
            // Nothing is endorsed on the first copy, so all 50 remain.
            Assert.Equal(new decimal?[] { 50, 0, 50 }, new[] { varItem.QtRem, varItem.QtAverb, varItem.QtDif02 });
        });

        [Fact]
        public void TheTreeGoesToACsvFileAndARowOpensItsDocument() => UiThread.Run(() =>
        {
            Prepare("FREE", true);
            frmTabExpIndRem varTab = Open();
            string varCsv = Path.GetTempFileName();
            Assert.False(Wait(clsScreenGeral.funcExportDocTreeToExcelAsync<clsOlvIndRem>(List(varTab), 5, varCsv)).HasError);
            string varText = File.ReadAllText(varCsv);
            Assert.Contains("\"NFe 000000001-001\"", varText);
            // A child's label is written indented, as the four leading spaces before the export
            // NF-e show.
            Assert.Contains("\"    NFe 000000003-001\"", varText);
            Assert.Contains("\"" + DueNum + "\"", varText);

            Form varViewer = null;
            // The hyperlink opens the document viewer modally; a timer polling every 100 ms takes
            // the visible modal form and closes it, so the handler returns.
            using (var varTimer = new Timer { Interval = 100 })
            {
                // The timer stops only once a form is found, so empty ticks before the viewer
                // appears keep polling.
                varTimer.Tick += (s, e) => { varViewer = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal); varViewer?.Close(); if (varViewer != null) varTimer.Stop(); };
                varTimer.Start();
                // A click in the document-number column of the first row, KeyRem1's head.
                var varArgs = new HyperlinkClickedEventArgs { Model = Rows(varTab)[0], ColumnIndex = Field<OLVColumn>(varTab, "olvDocNum").Index };
                Call(varTab, "lsvData_HyperlinkClicked", varArgs);
                UiThread.Until(() => varViewer != null);
            }
            Assert.IsType<frmDocViewer>(varViewer);
        });

        [Fact]
        public void TheSyncStoresWhatThePortalAnswersAndARefusedCertificateStopsIt() => UiThread.Run(() =>
        {
            // No DU-E is stored here, so any DU-E seen later came from the sync.
            Prepare("FREE", false);
            using (var varPortal = new ComexPortalServer())
            {
                varPortal.Start();
                // Points the API address at the local server before the report is opened.
                clsFunction.funcSetRegisterValue("ComexApiUrl", varPortal.BaseUrl);
                // The portal's answer: a DU-E exporting KeyExp item 1 with 40 of KeyRem1 item 1,
                // and one dossier.
                varPortal.Dues.Add(new ComexPortalServer.DueRecord
                {
                    Number = DueNum, Key = "26BR00000000110", Declarant = TestCompany.Cnpj, Situation = "AVERBADA", Channel = "Verde", Country = "CHINA", Way = "01",
                    Registered = "2026-01-10", Endorsed = "2026-01-20", Dossiers = 1,
                    Items = { new ComexPortalServer.DueItemRecord { Number = "1", ExportKey = KeyExp, ExportItem = "1", Remittances = { new ComexPortalServer.Remittance { Key = KeyRem1, Item = "1", Quantity = 40 } } } }
                });
                frmTabExpIndRem varTab = Open();
                var varSync = Field<ToolStripButton>(varTab, "tsbSync");

                // The company's certificate is not enabled on the portal: the refusal is shown and nothing is stored.
                string varMessage = null;
                using (var varTimer = new Timer { Interval = 100 })
                {
                    // Records the title of the first visible modal form and closes it; ticks
                    // before it appears return early.
                    varTimer.Tick += (s, e) => { Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(r => r.Visible && r.Modal); if (f == null) return; varMessage = f.Text; f.Close(); };
                    varTimer.Start();
                    varSync.PerformClick();
                    // Waits for both the message and the sync button's return to enabled, which
                    // marks the end of the run.
                    UiThread.Until(() => varMessage != null && varSync.Enabled);
                }
                Assert.Equal("Erro", varMessage);
                // Only the authentication call was made, so the refusal stopped the sync before
                // any DU-E query.
                Assert.Equal(new[] { "POST portal/api/autenticar" }, varPortal.Calls);
                Assert.Null(Wait(new clsDataDueHeader().funcGetItemByKeyAsync(TestCompany.Cnpj, DueNum)));

                // Enabling the company on the portal lets the second run pass authentication.
                varPortal.Companies.Add(TestCompany.Cnpj);
                varSync.PerformClick();
                // Waits until a row with the DU-E number appears two levels below a remittance.
                UiThread.Until(() => varSync.Enabled && Rows(varTab).Any(r => r.Children.Any(c => c.Children.Any(d => d.DueNum == DueNum))));
                DueHeader varDue = Wait(new clsDataDueHeader().funcGetItemByKeyAsync(TestCompany.Cnpj, DueNum));
                // The values come from the portal record, and HasDossie is X because the record
                // has one dossier.
                Assert.Equal(new[] { "AVERBADA", "Verde", "CHINA", "X" }, new[] { varDue.Status, varDue.Canal, varDue.PaisDestName, varDue.HasDossie });
                // The stored link takes the portal's quantity of 40.
                Assert.Equal("40", Wait(new clsDataDueItemRem().funcGetListByKeyAsync(TestCompany.Cnpj, DueNum)).Single().RemNFeItemQuant);
                // KeyRem2 is queried as well, although the portal has nothing for it.
                Assert.Contains(varPortal.Calls, r => r.StartsWith("GET due/api/ext/due?nota-fiscal=" + KeyRem2));
            }
        });

        [Fact]
        public void ALockedReportShowsTheOfferAndStaysLocked() => UiThread.Run(() =>
        {
            // The LOCKED feature type with full data shows how much the locked report still
            // displays.
            Prepare("LOCKED", true);
            frmTabExpIndRem varTab = Open();
            Assert.True(varTab.IsLocked());
            Assert.True(Field<Control>(varTab, "pnMarket").Visible);
            Assert.False(Field<ToolStrip>(varTab, "tspTaskMenu").Enabled);
            Assert.False(Field<Control>(varTab, "btClose").Visible);
            Assert.Contains("Fale com um consultor", Field<Label>(varTab, "lbTitle01").Text);
            Assert.True(Field<Button>(varTab, "btSalesContact").Visible);
            // Loading while locked still succeeds and leaves the lock in place.
            Assert.False(Wait(((intDocTabData)varTab).funcLoadDataAsync()).HasError);
            Assert.True(varTab.IsLocked());
            // At most four rows are shown while the report is locked.
            Assert.True(Rows(varTab).Count <= 4);
        });
    }
}
