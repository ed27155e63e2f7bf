using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs.Sefaz;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's processing batches: the XML still missing is downloaded from the SEFAZ
    /// stand-in in batches (clsBatchScanService, clsBatchService, as the "syncbatch" command runs
    /// them), and the documents are rebuilt from their stored XML (clsRebuildService, "docreload").
    /// </summary>
    public class BatchTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeySummary = "35261245678901000175550020000090331846291054";

        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        private static void Import(Filial pFilial, string pFile)
        {
            var varXml = clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, pFile));
            new clsXmlFactory().funcGetClass(pFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
        }

        private static List<BatchHead> Batches() => Wait(new clsDataBatchHead().funcGetListAsync());

        [Fact]
        public void PendingXmlIsDownloadedFromTheSefazInBatches() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(true);
            Import(varFilial, "06-resnfe.xml");                      // a summary: the SEFAZ has no more of it
            new clsDataDoc().funcInsert(clsFunction.funcGetDataFromKey(varFilial, KeyNFeIn));
            new clsDataDoc().funcInsert(clsFunction.funcGetDataFromKey(varFilial, KeyCTe));
            Document varCanceled = clsFunction.funcGetDataFromKey(varFilial, KeyNFeOut);
            varCanceled.Canceled = "X";                                // cancelled: no XML to give
            new clsDataDoc().funcInsert(varCanceled);
            var varOther = new Filial { CNPJ = "11222333000181", Nome = "SEM CERTIFICADO", Estado = "35" };
            new clsDataFilial().funcInsert(varOther);
            new clsDataDoc().funcInsert(clsFunction.funcGetDataFromKey(varOther, KeyCTe));

            var varServer = new SefazServer(TestCompany.DataFolder);
            varServer.Start();
            using (varServer)
            {
                TestCompany.PointServices(varServer.BaseUrl);

                // One batch of the company's three pending documents; two come down, the summary stays pending.
                // The company without a certificate gets no batch, with a warning.
                clsReturn varReturn = Wait(new clsBatchScanService().funcSyncAsync(clsBatchScanService.enBatchType.Web));
                Assert.Contains(varReturn.Messages, r => r.Type == "W" && r.Number == "001" && r.Message.Contains("11222333000181"));
                BatchHead varBatch = Assert.Single(Batches());
                Assert.Equal(new[] { "WEB-000001", "1" }, new[] { varBatch.BthId, varBatch.BthItems });
                Assert.Equal(new[] { "X", "X", "" }, new[] { KeyNFeIn, KeyCTe, KeySummary }.Select(r => Doc(r).HasXml ?? ""));
                Assert.Equal(3, Wait(new clsDataBatchItem().funcGetListAsync(varBatch.BthId)).Count);
                Assert.True(clsFunction.funcIsShowBatchStatus());

                // A second pass makes no new batch for documents already in one; the batch is 2/3 done.
                Wait(new clsBatchScanService().funcSyncAsync(clsBatchScanService.enBatchType.Web));
                Assert.Single(Batches());
                clsReturn varPerc = Wait(new clsBatchService().funcDefinePercAsync(varBatch.BthId, false));
                Assert.Equal("66", varPerc.GetValue("BthPerc"));

                // Once the summary's XML is there, the "syncbatch" command: the count reaches 0, then the batch goes.
                Document varSummary = Doc(KeySummary);
                varSummary.HasXml = "X";
                new clsDataDoc().funcUpdate(varSummary);
                for (int varPass = 0; varPass < 2; varPass++)
                {
                    foreach (BatchHead varBatchHead in Batches())
                    {
                        Wait(new clsBatchService().funcDefinePercAsync(varBatchHead.BthId, false));
                        if (clsFunction.funcConvStrToLong(varBatchHead.BthItems) <= 0) Wait(new clsDataBatchHead().funcDeleteAsync(varBatchHead));
                    }
                }
                Assert.Empty(Batches());
                Assert.False(clsFunction.funcIsShowBatchStatus());

                // Errors: an unknown batch
                Assert.Equal("001", Wait(new clsBatchService().funcDefinePercAsync("WEB-999999", false)).FirstclsMessage().Number);
            }
        });

        [Fact]
        public void LicencePassMakesABatchOfAStoredSummaryAndDownloadsItsXml() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(true);
            // A summary-only NF-e (resNFe) of the received NF-e 01, which the SEFAZ holds whole
            var varXml = clsXmlHandler.funcGetStr(File.ReadAllText(Path.Combine(TestCompany.DataFolder, "06-resnfe.xml")).Replace(KeySummary, KeyNFeIn));
            new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            Assert.Equal("", Doc(KeyNFeIn).HasXml ?? "");

            var varServer = new SefazServer(TestCompany.DataFolder);
            varServer.Start();
            using (varServer)
            {
                TestCompany.PointServices(varServer.BaseUrl);
                Wait(new clsApiManager().funcLicenseSyncDataAsync());
                BatchHead varBatch = Assert.Single(Batches());
                Assert.Equal(new[] { "WEB-000001", "0" }, new[] { varBatch.BthId, varBatch.BthItems });
                Assert.Equal("X", Doc(KeyNFeIn).HasXml);
            }
        });

        [Fact]
        public void DocumentsAreRebuiltFromTheirStoredXmlWithTheirEventsWhenAsked() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            Import(varFilial, "02-nfe-emitida.xml");
            Import(varFilial, "08-evento-nfe-cancelamento.xml");
            new clsDataDoc().funcInsert(clsFunction.funcGetDataFromKey(varFilial, KeyNFeIn));   // no XML kept

            Document varDoc = Doc(KeyNFeOut);
            Assert.Equal("X", varDoc.Canceled);
            varDoc.EmitNome = "";
            varDoc.Canceled = "";
            new clsDataDoc().funcUpdate(varDoc);

            var varMessages = new List<string>();
            var varService = new clsRebuildService();
            varService.EventLongRunner += (s, e) => varMessages.Add(e.RetMessage);

            // Documents only: the issuer's name comes back from the XML, the cancellation does not
            clsReturn varReturn = Wait(varService.funcReloadDocsAsync(new List<Document> { Doc(KeyNFeOut) }, false));
            Assert.False(varReturn.HasError);
            Assert.Equal("EMPRESA TESTE LTDA", Doc(KeyNFeOut).EmitNome);
            Assert.Equal("", Doc(KeyNFeOut).Canceled ?? "");
            Assert.Equal(new[] { "Reprocessando documento 1 de 1 ...", null }, varMessages);

            // With the events ("docreloadevt"): the stored cancellation marks it again
            varReturn = Wait(varService.funcReloadDocsAsync(new List<Document> { Doc(KeyNFeOut) }, true));
            Assert.Equal("1 documento(s) reprocessado(s).", varReturn.FirstMessage());
            Assert.Equal("X", Doc(KeyNFeOut).Canceled);

            // Errors: a document with no stored XML, a company not recorded, a stored XML that is gone
            Document varGone = Doc(KeyNFeOut);
            varGone.Chave = KeyCTe;
            Document varUnknown = Doc(KeyNFeOut);
            varUnknown.Filial = "99999999000191";
            varReturn = Wait(varService.funcReloadDocsAsync(new List<Document> { Doc(KeyNFeIn), varUnknown, varGone }, false));
            Assert.Equal(new[] { "002", "001", "003" }, varReturn.Messages.Select(r => r.Number));
        });
    }
}
