/*
 * Tests the document tabs through clsTabManager on data imported by Prepare: every "0*.xml" fiscal
 * file in name order, two feature rows of a chosen type, and a view date range kept as parameters.
 * Tabs are added by feature id or tab name, loaded with a clsDataFilter built by Filter, and read
 * back from their ListView. Filters, paging and grouping live in clsDataParameter, so a test sets
 * a parameter, reloads the tab and then clears the parameter again for the later checks. Wait
 * pumps the UI loop until a task completes, and WithDialog answers the first modal window an
 * action opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using screen.fiscal.io;
using screen.fiscal.io.SalesManager;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The documents tab and the tab manager, on the documents of Data/Fiscal imported into a new
    /// SQLite database.
    /// </summary>
    public class DocumentTabTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        /// <summary>
        /// Each of these ids is used as both FeatId and FeatExtId, so the same string opens the tab
        /// and finds it with Get.
        /// </summary>
        private const string FeatAll = "MON-FUNC-140";
        private const string FeatCanc = "MON-FUNC-200";

        /// <summary>Imports every fiscal file and writes the catalogue rows of the features.</summary>
        /// <summary>The test company with the fiscal files imported, its features and the view's dates.</summary>
        internal static void Prepare(string pFeatType = "FREE", string pDbaType = "SQLLITE")
        {
            TestDatabase.Use(pDbaType);
            Filial varFilial = TestCompany.Create(false);
            // Sorting fixes the import order by file name, since Directory.GetFiles returns files
            // in no guaranteed order.
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "0*.xml").OrderBy(f => f))
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(varFile);
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
            foreach (string varFeat in new[] { FeatAll, FeatCanc })
            {
                // pFeatType sets the plan of both features: "FREE" lists every document, while
                // "LOCKED" is tested further down.
                new clsDataFeature().funcInsert(new Feature { FeatId = varFeat, FeatExtId = varFeat, FeatDescTecn = "Feature " + varFeat, FeatType = pFeatType });
            }
            var varParam = new clsDataParameter();
            // The stored begin and end dates bound the documents that a tab lists.
            varParam.funcSet("BeginDate", "01/11/2026");
            varParam.funcSet("EndDate", "31/12/2026");
        }

        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        private static clsDataFilter Filter(params string[] pKeys)
        {
            var varFilter = new clsDataFilter();
            // The filter first loads its stored settings; ContinueWith(t => true) turns the plain
            // Task into a Task<bool> for Wait and does not rethrow a fault of the load.
            Wait(varFilter.funcLoadDataAsync().ContinueWith(t => true));
            varFilter.DocKeyList.AddRange(pKeys);
            return varFilter;
        }

        private static ListView Rows(intDocTabData pTab) => (ListView)pTab.funcGetTabPage().Controls["lsvDocs"];

        /// <summary>Runs the action while a timer answers the first modal window that opens.</summary>
        private static T WithDialog<T>(Func<Task<T>> pAction, Action<Form> pAnswer)
        {
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // The timer is stopped before the answer runs, so a window that closes slowly
                    // is not answered twice.
                    Form varDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (varDialog == null) { return; }
                    varTimer.Stop();
                    pAnswer(varDialog);
                };
                varTimer.Start();
                // The action starts after the timer, so its modal window is found by a tick that
                // runs inside that window's own message loop.
                return Wait(pAction());
            }
        }

        [Theory]
        [InlineData("SQLLITE")]
        [InlineData("MYSQL")]
        [InlineData("POSTGRESQL")]
        public void DocumentsTabListsTheFeaturesDocumentsInScopeAndRaisesTheirTotals(string pDbaType) => UiThread.Run(() =>
        {
            Prepare("FREE", pDbaType);
            var varManager = new clsTabManager();
            var varTotals = new List<EventTabManagerEventArgs>();
            varManager.EventTabManager += (s, e) => varTotals.Add(e);
            // As elsewhere, ContinueWith(t => true) lets Wait accept the plain Task that AddAsync
            // returns, and Get takes the same feature id.
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            intDocTabData varTab = varManager.Get(FeatAll);

            Assert.False(Wait(varTab.funcLoadDataAsync(Filter())).HasError);
            // Six documents are in scope under the FREE plan, and the last totals event carries
            // the same count and value as the tab.
            Assert.Equal(6, varTab.funcGetTotalDocs());
            Assert.Equal(varTab.funcGetTotalDocs(), varTotals.Last().TotalQuant);
            Assert.Equal(varTab.funcGetTotalValue(), varTotals.Last().TotalValue);

            // PageSize "2" caps the rows loaded, so the total drops to 2; the empty value removes
            // the cap.
            new clsDataParameter().funcSet("PageSize", "2");
            Wait(varTab.funcLoadDataAsync(Filter()));
            Assert.Equal(2, varTab.funcGetTotalDocs());

            new clsDataParameter().funcSet("PageSize", "");
            new clsDataParameter().funcSet("BeginDate", "01/12/2026");
            Wait(varTab.funcLoadDataAsync(Filter()));
            // Sub-item 11 holds the access key; after the begin date moves later, every remaining
            // key starts with "352612".
            Assert.All(Rows(varTab).Items.Cast<ListViewItem>(), r => Assert.StartsWith("352612", r.SubItems[11].Text));

            // The grouping chosen in the tree heads each group with its value and count.
            new clsDataParameter().funcSet("GroupByPartner", "X");
            Wait(varTab.funcLoadDataAsync(Filter()));
            // With GroupByPartner set, each group header is the partner's CNPJ and name followed
            // by its row count in parentheses.
            Assert.Contains("12345678000195 EMPRESA TESTE LTDA (2)", Rows(varTab).Groups.Cast<ListViewGroup>().Select(r => r.Header));
            new clsDataParameter().funcSet("GroupByPartner", "");

            // The document filter of the feature tree keeps the models checked there.
            var varTree = Wait(Filter().funcCreateAsync(new TreeView()));
            Assert.Contains(FeatCanc, varTree.Nodes["RootReports"].Nodes.Cast<TreeNode>().Select(r => r.Name));
            // The node's Name doubles as its parameter key; "X" checks the model 55 filter, so
            // only NFe rows remain, and funcResetFilterAsync clears it again.
            new clsDataParameter().funcSet(varTree.Nodes["RootFilterBy"].Nodes["FilterByDocFisc"].Nodes["FilterByDocFisc-55"].Name, "X");
            Wait(varTab.funcLoadDataAsync(Filter()));
            Assert.Equal(new[] { "NFe" }, Rows(varTab).Items.Cast<ListViewItem>().Select(r => r.Text).Distinct());
            Wait(Filter().funcResetFilterAsync(varTree).ContinueWith(t => true));

            // The audit filter counts the analyser's statuses of the documents in scope, and a
            // checked status keeps only the documents that carry it.
            new clsDataParameter().funcSet("BeginDate", "01/11/2026");
            // The audit node's children are named "FilterByAudit-" plus a status, and their text
            // gives the status and its count, here one cancellation.
            TreeNode varAudit = Wait(Filter().funcAddFilterByAuditAsync(new TreeNode { Name = "RootFilterByAudit" }));
            TreeNode varCancelled = varAudit.Nodes["FilterByAudit-" + clsAbsAnalizer.consEVENT_DOCUMENT_CANCL];
            Assert.Equal(clsAbsAnalizer.consEVENT_DOCUMENT_CANCL + " (1)", varCancelled.Text);
            // Checking the status works like the model filter, by setting the node's Name to "X",
            // and it leaves only KeyNFeOut.
            new clsDataParameter().funcSet(varCancelled.Name, "X");
            Wait(varTab.funcLoadDataAsync(Filter()));
            Assert.Equal(new[] { KeyNFeOut }, Rows(varTab).Items.Cast<ListViewItem>().Select(r => r.SubItems[11].Text));
            new clsDataParameter().funcSet(varCancelled.Name, "");

            // A report feature lists only the documents the analyser marked with its statuses: the
            // cancelled NF-e of 08-evento-nfe-cancelamento.xml.
            Wait(varManager.AddAsync(FeatCanc).ContinueWith(t => true));
            Wait(varManager.Get(FeatCanc).funcLoadDataAsync(Filter()));
            Assert.Equal(new[] { KeyNFeOut }, Rows(varManager.Get(FeatCanc)).Items.Cast<ListViewItem>().Select(r => r.SubItems[11].Text));
        });

        [Fact]
        public void TheFeatureTreeOpensTheListOfEveryStoredDocument() => UiThread.Run(() =>
        {
            Prepare();
            // A LOCKED feature still gets a node under RootReports, and that node is keyed by its
            // FeatExtId.
            new clsDataFeature().funcInsert(new Feature { FeatId = "F330", FeatExtId = clsFeatureService.consReportExpDueControl, FeatDescTecn = "Exportação indireta", FeatType = "LOCKED" });
            // As the main form: the tree made for the toolbar's filter; a report node's name opens its tab.
            TreeNodeCollection varReports = Wait(Filter().funcCreateAsync(new TreeView())).Nodes["RootReports"].Nodes;
            Assert.NotNull(varReports[clsFeatureService.consReportExpDueControl]);
            var varManager = new clsTabManager();
            // The node's Name is passed to AddAsync the way the main form opens a tab from the
            // tree.
            Wait(varManager.AddAsync(varReports[FeatAll].Name).ContinueWith(t => true));
            Wait(varManager.Get(FeatAll).funcLoadDataAsync(Filter()));
            Assert.Equal(6, varManager.Get(FeatAll).funcGetTotalDocs());
        });

        [Fact]
        public void OpenTabsComeBackSelectedAsBeforeAndAClosedTabDoesNot() => UiThread.Run(() =>
        {
            Prepare();
            var varFirst = new clsTabManager();
            Wait(varFirst.ListAsync());
            Wait(varFirst.AddAsync(FeatAll).ContinueWith(t => true));
            // A name that matches no feature adds no tab, so Get returns null for it.
            Wait(varFirst.AddAsync("TabNoSuchReport").ContinueWith(t => true));
            Wait(varFirst.AddAsync(FeatCanc).ContinueWith(t => true));
            Assert.Null(varFirst.Get("TabNoSuchReport"));
            // After the adds, the first tab added is the one selected, not the last.
            Assert.Equal(varFirst.Get(FeatAll), varFirst.Selected());
            // SelectAsync takes the tab name, which is "Tab" plus the feature id, while Get takes
            // the feature id alone.
            Wait(varFirst.SelectAsync("Tab" + FeatCanc).ContinueWith(t => true));

            var varSecond = new clsTabManager();
            // A new manager reads back the saved tabs in order, with FeatCanc still selected, so
            // open tabs and the selection outlive the manager that made them.
            Assert.Equal(new[] { "Tab" + FeatAll, "Tab" + FeatCanc }, Wait(varSecond.ListAsync()).Select(r => r.TabName));
            Assert.Equal("Tab" + FeatCanc, varSecond.Selected().TabName);
            // Removing the selected tab leaves nothing selected, and a third manager lists only
            // FeatAll.
            Wait(varSecond.RemoveAsync("Tab" + FeatCanc).ContinueWith(t => true));
            Assert.Null(varSecond.Selected());

            var varThird = new clsTabManager();
            Assert.Equal(new[] { "Tab" + FeatAll }, Wait(varThird.ListAsync()).Select(r => r.TabName));
        });

        [Fact]
        public void SearchTagNoteKeysExportAndViewerWorkOnTheListedDocuments() => UiThread.Run(() =>
        {
            Prepare();
            new clsDataTag().funcInsert(new Tag { Code = "T1", Nome = "Conferido", Color = "#00FF00" });
            var varManager = new clsTabManager();
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            intDocTabData varTab = varManager.Get(FeatAll);
            Wait(varTab.funcLoadDataAsync(Filter(KeyNFeIn)));
            Assert.Equal(1, varTab.funcGetTotalDocs());

            // funcSearchText filters the rows already loaded: words that match nothing give 0, a
            // number part plus a key prefix find the document, and an empty text restores the
            // list.
            varTab.funcSearchText("nada disso", false);
            Assert.Equal(0, varTab.funcGetTotalDocs());
            varTab.funcSearchText("4521 " + KeyNFeIn.Substring(0, 10), false);
            Assert.Equal(1, varTab.funcGetTotalDocs());
            varTab.funcSearchText("", false);

            // The tag code goes to the document's Tag, while sub-item 8 shows the tag's name.
            Assert.True(Wait(varTab.funcSetTagAsync("T1", false, false)));
            Assert.Equal("T1", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).Tag);
            Assert.Equal("Conferido", Rows(varTab).Items[0].SubItems[8].Text);

            // The note dialog's single TextBox receives the text and its Salvar button is clicked;
            // the note is saved to DocNote and shown in sub-item 13.
            Assert.True(WithDialog(() => varTab.funcSetDocNoteAsync(false, false), f =>
            {
                f.Controls.OfType<TextBox>().Single().Text = "Conferir o frete";
                f.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Salvar").PerformClick();
            }));
            Assert.Equal("Conferir o frete", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).DocNote);
            Assert.Equal("Conferir o frete", Rows(varTab).Items[0].SubItems[13].Text);

            // Closing the confirmation without answering makes the removal return false and keeps
            // the note.
            Assert.False(WithDialog(() => varTab.funcRemoveDocNoteAsync(false, false), f => f.Close()));
            Assert.Equal("Conferir o frete", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).DocNote);

            string varCsv = Path.GetTempFileName();
            var varProgress = new List<decimal>();
            // The CSV holds a header line and one row with the key in quotes, and the progress
            // callback ends at 100.
            Assert.False(Wait(clsScreenGeral.funcExportToCsvAsync(Rows(varTab), varProgress.Add, varCsv)).HasError);
            string[] varLines = File.ReadAllLines(varCsv);
            Assert.Equal(2, varLines.Length);
            Assert.Contains("\"" + KeyNFeIn + "\"", varLines[1]);
            Assert.Equal(100m, varProgress.Last());

            string varXmlText = null;
            // The viewer opens as a modal window; the TextBox on its second tab page holds the XML
            // text, which must contain the key.
            WithDialog(async () => { await clsMonGeral.funcDocViewerAsync(null, Wait(varTab.funcGetDocListAsync(false, false, true)), false, true); return true; },
                f => { varXmlText = f.Controls.OfType<TabControl>().Single().TabPages[1].Controls.OfType<TextBox>().Single().Text; f.Close(); });
            Assert.Contains(KeyNFeIn, varXmlText);
        });

        [Fact]
        public void WithTheSearchLockedTheFreePlanSearchesTheNumberOnly() => UiThread.Run(() =>
        {
            Prepare();
            var varManager = new clsTabManager();
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            intDocTabData varTab = varManager.Get(FeatAll);
            Wait(varTab.funcLoadDataAsync(Filter()));
            // The main form passes the gate's answer: true while the intelligent search is locked.
            Assert.Equal("LOCKED", Wait(new clsFeatureService().funcGetFeatTypeAsync(clsFeatureService.consSearchInteligent)));
            varTab.funcSearchText("4521", true);
            Assert.Equal(new[] { KeyNFeIn }, Rows(varTab).Items.Cast<ListViewItem>().Select(r => r.SubItems[11].Text));
            varTab.funcSearchText("ALFA", true);
            Assert.Equal(0, varTab.funcGetTotalDocs());
        });

        [Fact]
        public void ResetDocumentRemovesTheBookkeepingMarkWhenThePlanHoldsTheFiscalConnection() => UiThread.Run(() =>
        {
            Prepare();
            // A PAYED fiscal-connection feature and a booked status on KeyNFeIn are what make the
            // row menu offer "Reiniciar documento".
            new clsDataFeature().funcInsert(new Feature { FeatId = clsFeatureService.consFeatFiscalConnect, FeatExtId = clsFeatureService.consFeatFiscalConnect, FeatDescTecn = "Escrituração", FeatType = "PAYED" });
            new clsDataDocStatus().funcInsert(new DocStatus { Filial = TestCompany.Cnpj, Chave = KeyNFeIn, Status = clsAbsAnalizer.consDOC_FISCAL_BOOKED });
            var varManager = new clsTabManager();
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            var varTab = (clsTabDocData)varManager.Get(FeatAll);
            Wait(varTab.funcLoadDataAsync(Filter(KeyNFeIn)));

            Assert.Contains(Rows(varTab).ContextMenuStrip.Items.Cast<ToolStripItem>(), r => r.Text == "Reiniciar documento");
            // Answering the confirmation with Yes lets the reset delete the booked status row.
            Assert.True(WithDialog(() => varTab.funcResetFiscalAsync(false, false), f => f.DialogResult = DialogResult.Yes));
            Assert.Null(new clsDataDocStatus().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn, clsAbsAnalizer.consDOC_FISCAL_BOOKED));
        });

        [Fact]
        public void ALockedFeatureShowsFourDocumentsAndAnOfferThatUnlocksNothing() => UiThread.Run(() =>
        {
            Prepare("LOCKED");
            var varManager = new clsTabManager();
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            intDocTabData varTab = varManager.Get(FeatAll);
            Wait(varTab.funcLoadDataAsync(Filter()));

            // Under the LOCKED plan the tab holds only consLockedRows rows and shows the pnMarket
            // offer panel.
            Assert.True(varTab.IsLocked());
            Assert.Equal(clsTabDocData.consLockedRows, varTab.funcGetTotalDocs());
            Control varOffer = varTab.funcGetTabPage().Controls["pnMarket"];
            Assert.True(varOffer.Visible);

            Form varSales = null;
            // The sales button opens a modal frmSalesPayed02 that is closed at once; reloading
            // without a filter still gives consLockedRows, because closing the offer changed no
            // plan.
            WithDialog(() => { ((Button)varOffer.Controls["btSalesAction"]).PerformClick(); return Task.FromResult(true); }, f => { varSales = f; f.Close(); });
            UiThread.Until(() => varSales != null);
            Assert.IsType<frmSalesPayed02>(varSales);
            Wait(varTab.funcLoadDataAsync());
            Assert.Equal(clsTabDocData.consLockedRows, varTab.funcGetTotalDocs());
        });

        [Fact]
        public void NamedTabsListTheCompaniesPartnersTasksAuditGroupsNumberJumpsAndBatches() => UiThread.Run(() =>
        {
            Prepare();
            // A SENDER task on channel CH1 gives TabTools a row to list.
            new clsDataTaskAction().funcInsert(new TaskAction { Action = "SENDER", DocType = "NFe", DocKey = KeyNFeIn, Channel = "CH1", Filial = TestCompany.Cnpj });
            var varManager = new clsTabManager();
            // Adds the named tab, loads it with no filter, requires no error and returns the text
            // of one column of its lsvData list.
            string[] Column(string pTabName, int pColumn)
            {
                Wait(varManager.AddAsync(pTabName).ContinueWith(t => true));
                Assert.False(Wait(varManager.Get(pTabName).funcLoadDataAsync()).HasError);
                return ((ListView)varManager.Get(pTabName).funcGetTabPage().Controls["lsvData"]).Items.Cast<ListViewItem>().Select(r => r.SubItems[pColumn].Text).ToArray();
            }
            Assert.Equal(new[] { TestCompany.Cnpj }, Column("TabFilialManager", 0));
            Assert.Contains("BETA COMERCIO DE FERRAGENS LTDA", Column("TabPartner", 1));
            Assert.Contains("CH1", Column("TabTools", 2));
            // Searching the partner tab with two words leaves exactly one partner.
            varManager.Get("TabPartner").funcSearchText("BETA FERRAGENS", true);
            Assert.Equal(1, varManager.Get("TabPartner").funcGetTotalDocs());

            // The auditor groups the documents in scope by the analyser's status; the numbering
            // jumps are the own NF-e numbers missing between two stored ones.
            Assert.Contains(clsAbsAnalizer.consEVENT_DOCUMENT_CANCL, Column("TabAuditor", 0));
            // A copy of KeyNFeOut's row is stored as number 1590, with key characters 25–33
            // replaced by that number padded to nine digits, which opens a gap in the own NF-e
            // numbers.
            Document varNext = new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeOut);
            varNext.Chave = KeyNFeOut.Substring(0, 25) + "000001590" + KeyNFeOut.Substring(34);
            varNext.Num = "1590";
            new clsDataDoc().funcInsert(varNext);
            // TabDocJump shows the gap's first missing number in column 3 and how many numbers are
            // missing in column 5.
            Assert.Equal(new[] { "1588" }, Column("TabDocJump", 3));
            Assert.Equal(new[] { "2" }, Column("TabDocJump", 5));
            // The imported data holds no batches, so TabBatch lists nothing.
            Assert.Empty(Column("TabBatch", 0));
        });
    }
}
