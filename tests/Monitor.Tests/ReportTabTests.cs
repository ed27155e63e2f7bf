/*
 * Each test builds a fresh SQLite database with a company, a feature row for the report and fiscal
 * XML files imported through clsXmlFactory. It then opens the report tab through clsTabManager
 * inside a shown window and reads its list control. The pending-transport test imports a CT-e
 * after the first load and reloads to see the carried NF-e drop out. The repeated test imports one
 * CT-e twice under different keys. The locked test loads no files. Every asynchronous call goes
 * through Wait, which reads Result only after UiThread.Until has seen the task complete.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using BrightIdeasSoftware;
using manager.fiscal.io;
using screen.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The report tabs with a screen of their own: NF-e waiting for their CT-e and NF-e carried by
    /// more than one CT-e, on documents of Data/Fiscal that the analyser marks as they come in.
    /// </summary>
    public class ReportTabTests
    {
        /// <summary>
        /// These are the keys the tests expect to find in list cells, exported lines and document
        /// lists.
        /// </summary>
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";

        /// <summary>
        /// Result is read only after IsCompleted, so it never blocks here; a faulted task rethrows
        /// its exception wrapped in an AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>A new database with the company, the report's feature and the files imported.</summary>
        private static Filial Prepare(string pFeatExtId, string pFeatType, params string[] pFileList)
        {
            // The database is selected first, because every clsData call below writes into it.
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            // FeatId and FeatExtId both take the report id; FeatType ("FREE" or "LOCKED") decides
            // whether the tab opens with data or with its offer.
            new clsDataFeature().funcInsert(new Feature { FeatId = pFeatExtId, FeatExtId = pFeatExtId, FeatDescTecn = "Relatório " + pFeatExtId, FeatType = pFeatType });
            new clsDataParameter().funcSet("BeginDate", "01/11/2026");
            new clsDataParameter().funcSet("EndDate", "31/12/2026");
            // Each file is read from the test company's data folder and imported as received XML.
            foreach (string varFile in pFileList) { Import(varFilial, File.ReadAllText(Path.Combine(TestCompany.DataFolder, varFile))); }
            return varFilial;
        }

        private static void Import(Filial pFilial, string pXmlText)
        {
            var varXml = new XmlDocument();
            varXml.LoadXml(pXmlText);
            // The factory returns the handler for this company, configuration and XML, and that
            // handler stores the document.
            new clsXmlFactory().funcGetClass(pFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
        }

        /// <summary>
        /// The report's tab as the main form opens it: made by the manager, its page added to the
        /// window's tabs and selected, loaded.
        /// </summary>
        private static Form Open(string pFeatExtId, out intDocTabData pTab)
        {
            var varTabs = new TabControl { Dock = DockStyle.Fill };
            var varWindow = new Form { Width = 1000, Height = 600 };
            varWindow.Controls.Add(varTabs);
            varWindow.Show();
            var varManager = new clsTabManager();
            // ContinueWith(t => true) turns the plain Task into a Task<bool> so that the generic
            // Wait can wait on it; the continuation runs whatever the outcome of AddAsync.
            Wait(varManager.AddAsync(pFeatExtId).ContinueWith(t => true));
            pTab = varManager.Get(pFeatExtId);
            varTabs.TabPages.Add(pTab.funcGetTabPage());
            // The tab page hosts the report form as its first control; the tests search that
            // form's controls.
            Form varForm = (Form)pTab.funcGetTabPage().Controls[0];
            // Waits until the title shows the "Relatório " description that Prepare inserted,
            // meaning the form has read its feature before data is loaded.
            UiThread.Until(() => varForm.Controls.Find("lbTitle01", true)[0].Text.StartsWith("Relatório "));
            var varFilter = new clsDataFilter();
            // The filter loads its own data before it is passed to the tab's load.
            Wait(varFilter.funcLoadDataAsync().ContinueWith(t => true));
            Assert.False(Wait(pTab.funcLoadDataAsync(varFilter)).HasError);
            return varForm;
        }

        [Fact]
        public void PendingTransportTabListsTheNFeWithHiredFreightUntilACTeCarriesThem() => UiThread.Run(() =>
        {
            Filial varFilial = Prepare(clsFeatureService.consReportDocNFePendCTe, "FREE", "01-nfe-recebida.xml", "02-nfe-emitida.xml");
            Form varForm = Open(clsFeatureService.consReportDocNFePendCTe, out intDocTabData varTab);
            ListView varRows = (ListView)varForm.Controls.Find("lsvTabDocNFePendCTe", true)[0];
            Assert.IsType<frmTabDocNFePendCTe>(varForm);
            // Column 12 holds "NFe-" plus the key; the texts are ordered before comparing so that
            // the load order does not matter.
            Assert.Equal(new[] { "NFe-" + KeyNFeIn, "NFe-" + KeyNFeOut }, varRows.Items.Cast<ListViewItem>().Select(r => r.SubItems[12].Text).OrderBy(r => r));
            Assert.All(varRows.Items.Cast<ListViewItem>(), r => Assert.StartsWith("Frete contratado", r.SubItems[11].Text));

            // The CT-e that carries the received NF-e takes it off the report.
            Import(varFilial, File.ReadAllText(Path.Combine(TestCompany.DataFolder, "04-cte.xml")));
            // Resetting marks the tab unloaded, so IsLoaded is false until the next load reads the
            // database again.
            varTab.funcResetLoadStatus();
            Assert.False(varTab.IsLoaded());
            var varFilter = new clsDataFilter();
            Wait(varFilter.funcLoadDataAsync().ContinueWith(t => true));
            Wait(varTab.funcLoadDataAsync(varFilter));
            Assert.True(varTab.IsLoaded());
            // Only the outgoing NF-e is left; with a single row, no ordering is needed.
            Assert.Equal(new[] { "NFe-" + KeyNFeOut }, varRows.Items.Cast<ListViewItem>().Select(r => r.SubItems[12].Text));

            varTab.funcSearchText("nada disso", false);
            // Filtering happens after funcSearchText returns, hence the waits: a text found in no
            // row empties the list, and a text found in the remaining row leaves one.
            UiThread.Until(() => varRows.Items.Count == 0);
            varTab.funcSearchText("1587 BETA", false);
            UiThread.Until(() => varRows.Items.Count == 1);

            string varCsv = Path.GetTempFileName();
            Assert.False(Wait(clsScreenGeral.funcExportToCsvAsync(varRows, null, varCsv)).HasError);
            Assert.Contains(KeyNFeOut, File.ReadAllLines(varCsv)[1]);
            // Only the outgoing NF-e comes back from funcGetDocListAsync, matching the filtered
            // list.
            Assert.Equal(new[] { KeyNFeOut }, Wait(varTab.funcGetDocListAsync(false, false, true)).Select(r => r.Chave));
        });

        [Fact]
        public void RepeatedInCTeTabListsTheNFeOfTwoCTeWithTheXmlCheckAndTransfersThePlaceholdersDocuments() => UiThread.Run(() =>
        {
            Filial varFilial = Prepare(clsFeatureService.consReportDocNFeRptInCTe, "FREE", "01-nfe-recebida.xml", "04-cte.xml");
            // A second CT-e for the same NF-e: the first one under another number and key.
            string varKey2 = KeyCTe.Substring(0, 25) + "0000102341" + KeyCTe.Substring(35, 8);
            // The first 25 characters and the eight after the replaced ten are kept (43
            // characters), and a new check digit is appended, so the changed key again has 44
            // digits with a matching last digit.
            varKey2 += ModulusEleven(varKey2);
            // The same file, with its key and nCT replaced, is imported again as a second CT-e
            // carrying the same NF-e.
            Import(varFilial, File.ReadAllText(Path.Combine(TestCompany.DataFolder, "04-cte.xml")).Replace(KeyCTe, varKey2).Replace("<nCT>10233</nCT>", "<nCT>10234</nCT>"));

            Form varForm = Open(clsFeatureService.consReportDocNFeRptInCTe, out intDocTabData varTab);
            var varRows = (ObjectListView)varForm.Controls.Find("lsvData", true)[0];
            // Single requires exactly one row: the NF-e that both CT-e carry.
            DocCTeDuplicado varRow = varRows.Objects.Cast<DocCTeDuplicado>().Single();
            Assert.Equal(KeyNFeIn, varRow.Chave);
            Assert.False(string.IsNullOrEmpty(varRow.Reason));
            Assert.Equal(1, varTab.funcGetTotalDocs());
            string varCsv = Path.GetTempFileName();
            Assert.False(Wait(clsScreenGeral.funcExportDocToExcelAsync<DocCTeDuplicado>(varRows, null, varCsv)).HasError);
            Assert.Contains(KeyNFeIn, File.ReadAllLines(varCsv)[1]);

            // The XML check keeps its finding for the column: an NF-e whose XML was never stored.
            Document varDoc = new clsDataDoc().funcGetItemByKey(varFilial.CNPJ, KeyNFeIn);
            var varValidator = new clsValidatorService();
            // A document whose XML was stored passes: no error and an empty description.
            Assert.False(Wait(varValidator.funcExecuteAsync(new List<Document> { varDoc })).HasError);
            Assert.Equal("", varValidator.funcGetDesc(varDoc));
            varDoc.Chave = KeyNFeOut;
            // The same document inserted under the outgoing key has no stored XML, so the check
            // fails with "XML não encontrado"; it is deleted afterwards so that the transfer step
            // can insert it again.
            new clsDataDoc().funcInsert(varDoc);
            Assert.True(Wait(varValidator.funcExecuteAsync(new List<Document> { varDoc })).HasError);
            Assert.Equal("XML não encontrado", varValidator.funcGetDesc(varDoc));
            new clsDataDoc().funcDelete(varDoc);

            // A document of the placeholder company goes to the company it names; one naming no
            // company of the installation stays.
            varDoc.Filial = clsDataGeral.funcGetFilialDummnyIdnt();
            varDoc.DestinID = TestCompany.Cnpj;
            new clsDataDoc().funcInsert(varDoc);
            // EmitID names no company of the installation, so this document must stay with the
            // placeholder.
            var varStranger = new Document { Filial = varDoc.Filial, Chave = KeyCTe, EmitID = "99999999000191" };
            new clsDataDoc().funcInsert(varStranger);
            // The result is keyed by the keys of the moved documents; only the outgoing NF-e is
            // among them.
            Dictionary<string, clsValue> varMoved = Wait(new clsManGeral().funcTransferFilialAsync(new List<Document> { varDoc, varStranger }));
            Assert.Equal(new[] { KeyNFeOut }, varMoved.Keys);
            Assert.NotNull(new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeOut));
            // The unmoved CT-e is still found under the placeholder company.
            Assert.NotNull(new clsDataDoc().funcGetItemByKey(clsDataGeral.funcGetFilialDummnyIdnt(), KeyCTe));
        });

        [Theory]
        [InlineData(clsFeatureService.consReportDocNFePendCTe)]
        [InlineData(clsFeatureService.consReportDocNFeRptInCTe)]
        public void ALockedReportShowsItsOfferAndStaysLocked(string pFeatExtId) => UiThread.Run(() =>
        {
            // The feature is "LOCKED" and no files are imported; the lock alone decides what the
            // tab shows.
            Prepare(pFeatExtId, "LOCKED");
            Form varForm = Open(pFeatExtId, out intDocTabData varTab);
            Assert.True(varTab.IsLocked());
            // The sales panel is shown and the close button hidden while the report is locked.
            Assert.True(varForm.Controls.Find("pnMarket", true)[0].Visible);
            Assert.False(varForm.Controls.Find("btClose", true)[0].Visible);
            Assert.Contains("Fale com um consultor", varForm.Controls.Find("lbTitle01", true)[0].Text);
        });

        /// <summary>
        /// Weights 2 to 9 are applied from the rightmost digit and cycle back to 2; the digit is 11
        /// minus the sum mod 11, with 10 and 11 becoming 0. For "12": 2*2 + 1*3 = 7, and 11 - 7 =
        /// 4. A sum of 22 gives 11 - 0 = 11, which becomes 0.
        /// </summary>
        private static int ModulusEleven(string pKey)
        {
            int varSum = 0, varWeight = 2;
            for (int i = pKey.Length - 1; i >= 0; i--)
            {
                varSum += (pKey[i] - '0') * varWeight;
                varWeight = varWeight == 9 ? 2 : varWeight + 1;
            }
            int varDigit = 11 - varSum % 11;
            return varDigit >= 10 ? 0 : varDigit;
        }
    }
}
