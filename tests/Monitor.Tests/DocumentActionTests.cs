/*
 * Runs the main form's document actions on the UI thread, against a local SefazServer that serves
 * files from the test data folder. Prepare creates a fresh SQLite database with the test company
 * and imports the chosen fiscal XMLs through the program's own clsXmlFactory. Data builds the
 * clsEventData that an action menu would build, and Execute runs clsEvtService while a timer
 * confirms the frmEventConfirm it opens. The tests cover the access-key form, downloads and
 * manifestations with their recorded protocols, the message numbers for bad selections, status
 * queries and the counters of a scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Stubs.Sefaz;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's document actions: the access-key filter (frmDocKey), the events of a
    /// selection and the status queries (clsEvtService) against the SEFAZ stand-in.
    /// </summary>
    public class DocumentActionTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeyMDFe = "35261134567890000130580010000007811258369142";

        /// <summary>
        /// Each file is read from TestCompany.DataFolder and saved with funcSaveXmlObj, so the
        /// documents go into the database just as an import would put them.
        /// </summary>
        private static Filial Prepare(bool pWithCertificate, params string[] pFiles)
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(pWithCertificate);
            foreach (string varFile in pFiles)
            {
                var varXml = clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, varFile));
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
            return varFilial;
        }

        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        /// <summary>
        /// UiThread.Until runs until the task has completed, so reading Result afterwards does not
        /// block the UI thread.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        private static clsEventData Data(Filial pFilial, string pEvtType, params Document[] pDocs)
        {
            // Agent "Manual" and the event type are the two values a menu action sets; the company
            // and the documents are added next.
            var varData = new clsEventData { Agent = "Manual", EvtUserType = pEvtType };
            var varView = new FilialView();
            // The PropertyInfo objects belong to Filial, so SetValue needs FilialView to be a
            // Filial; every property is copied, not only the keys.
            foreach (var varProperty in typeof(Filial).GetProperties()) varProperty.SetValue(varView, varProperty.GetValue(pFilial));
            varData.FilialList.Add(varView);
            varData.DocList.AddRange(pDocs);
            return varData;
        }

        /// <summary>Runs the service while a timer confirms the event form and closes it once sent.</summary>
        private static clsReturn Execute(clsEventData pData)
        {
            // The first tick that finds the confirm form clicks "&Confirmar" once, and varClicked
            // stops a second click; later ticks close the form unless the data was cancelled.
            bool varClicked = false;
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    frmEventConfirm varForm = Application.OpenForms.OfType<frmEventConfirm>().FirstOrDefault();
                    if (varForm == null) return;
                    if (!varClicked) { varClicked = true; varForm.Controls.OfType<Button>().First(r => r.Text == "&Confirmar").PerformClick(); }
                    else if (!pData.Cancel) varForm.Close();
                };
                varTimer.Start();
                return Wait(new clsEvtService().funcExecuteAsync(null, pData));
            }
        }

        [Fact]
        public void AccessKeysTypedOrPastedFilterTheDocuments() => UiThread.Run(() =>
        {
            // Four imported files give the access-key form documents to find.
            Filial varFilial = Prepare(false, "01-nfe-recebida.xml", "02-nfe-emitida.xml", "04-cte.xml", "05-mdfe.xml");
            using (var varForm = new frmDocKey(varFilial))
            {
                varForm.Show();
                var varText = (TextBox)varForm.Controls.Find("txDocKey", true)[0];
                var varList = (ListView)varForm.Controls.Find("lstDocs", true)[0];

                // Typed: a key is listed with what the database holds of it; a short text is not a key
                varText.Text = KeyNFeIn;
                ((Button)varForm.Controls.Find("btEnter", true)[0]).PerformClick();
                // "3526" is too short to be a key, so it is not added, and the list keeps only the
                // typed KeyNFeIn row with its database status in sub-item 3.
                varText.Text = "3526";
                ((Button)varForm.Controls.Find("btEnter", true)[0]).PerformClick();
                Assert.Equal("Documento e XML na base de dados...", Assert.Single(varList.Items.Cast<ListViewItem>()).SubItems[3].Text);

                // Pasted (Ctrl+V): one key a line
                Clipboard.SetText(KeyNFeOut + Environment.NewLine + "no key");
                // OnKeyDown is protected, so it is invoked by reflection with Ctrl+V, the way a
                // real paste reaches the text box; the clipboard's second line holds no key and is
                // dropped.
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(varText, new object[] { new KeyEventArgs(Keys.Control | Keys.V) });

                ((Button)varForm.Controls.Find("btFiltrar", true)[0]).PerformClick();
                // UserAction is how the caller learns which button ended the form, and
                // funcGetDocKeyList gives the keys in the order they were entered, typed first and
                // then pasted.
                Assert.Equal("FILTER_BY_KEY", varForm.UserAction);
                List<string> varKeys = varForm.funcGetDocKeyList();
                Assert.Equal(new[] { KeyNFeIn, KeyNFeOut }, varKeys);

                // The main form adds them to its filter: the documents listed are those keys'
                var varFilter = new clsDataFilter();
                // DocKeyList limits the listing to those keys; the result is sorted before
                // comparing because the query's order is not part of the check.
                varFilter.DocKeyList.AddRange(varKeys);
                Assert.Equal(new[] { KeyNFeIn, KeyNFeOut }, Wait(new clsDataDoc().funcGetListByFilterAsync(varFilter, null, 0)).Select(r => r.Chave).OrderBy(r => r));
            }
        });

        [Fact]
        public void EachManifestationAndTheDownloadOfASelectionAreSentToTheSefaz() => UiThread.Run(() =>
        {
            // The company gets a certificate and only the CT-e is imported, so KeyNFeIn is not yet
            // kept locally.
            Filial varFilial = Prepare(true, "04-cte.xml");
            var varServer = new SefazServer(TestCompany.DataFolder);
            varServer.Start();
            using (varServer)
            {
                // PointServices sends the company's SEFAZ endpoints to the local server's BaseUrl.
                TestCompany.PointServices(varServer.BaseUrl);
                var varService = new clsEvtService();

                // Download: a key not yet kept; the Ciência goes before it (the SEFAZ has the company's already: a warning)
                Document varNFe = clsFunction.funcGetDataFromKey(varFilial, KeyNFeIn);
                Assert.True(varService.IsToDown(varNFe));
                clsEventData varData = Data(varFilial, "DOWNLOAD", varNFe);
                Assert.False(Execute(varData).UserCancel);
                Assert.Equal(new[] { "210210", "959595" }, varData.EvtList.Select(r => r.tpEvento));
                // After the download, HasXml "X" and IsToDown false show that the XML is stored
                // and the key is no longer offered for download.
                Assert.Equal("X", Doc(KeyNFeIn).HasXml);
                Assert.False(varService.IsToDown(Doc(KeyNFeIn)));

                // The manifestations of the menu, each sent and recorded with its protocol
                var varCodes = new clsDFeCodes();
                foreach (string varCode in new[] { varCodes.GetNFeConfirm(), varCodes.GetNFeUnknow(), varCodes.GetNFeDisagree() })
                {
                    // TypeList maps "NFe" to the code, as the menu does; each event is then stored
                    // with the server's cStat "135", and funcGetItemByChaveTpEvento finds it by
                    // key and event type.
                    varData = Data(varFilial, varCode, Doc(KeyNFeIn));
                    varData.TypeList.Add("NFe", varCode);
                    Execute(varData);
                    Assert.Equal(varCode, Assert.Single(varData.EvtList).tpEvento);
                    Assert.Equal("135", new clsDataEvent().funcGetItemByChaveTpEvento(KeyNFeIn, varCode).cStat);
                }
                // GetEventDesc takes the model "55" and an event code and gives the wording shown
                // for each manifestation.
                Assert.Equal(new[] { "Confirmação da Operação", "Desconhecimento da Operação", "Operação não Realizada" },
                    new[] { "210200", "210220", "210240" }.Select(r => varCodes.GetEventDesc("55", r)));

                // Errors: nothing selected; an event with no template (no form opens); a company not selected
                clsReturn varReturn = Execute(Data(varFilial, varCodes.GetNFeConfirm()));
                Assert.Equal(new[] { "W", "001" }, new[] { varReturn.Messages[0].Type, varReturn.Messages[0].Number });
                // With no template for this CT-e event, no confirm form opens, so the timer never
                // clicks; the result is message 005 and an empty EvtList.
                varData = Data(varFilial, varCodes.GetCTeDisagreeCanc(), Doc(KeyCTe));
                Assert.Equal("005", Execute(varData).FirstclsMessage().Number);
                Assert.Empty(varData.EvtList);
                // Only the in-memory copy gets the other CNPJ, which matches no company in
                // FilialList and yields message 002.
                Document varOther = Doc(KeyCTe);
                varOther.Filial = "99999999000191";
                Assert.Equal("002", Execute(Data(varFilial, varCodes.GetNFeAcknow(), varOther)).FirstclsMessage().Number);
            }
        });

        [Fact]
        public void StatusQueriesAskTheSefazForEachDocumentAndScansCountWhatIsNew() => UiThread.Run(() =>
        {
            Filial varFilial = Prepare(true, "02-nfe-emitida.xml");
            var varServer = new SefazServer(TestCompany.DataFolder);
            varServer.Start();
            using (varServer)
            {
                TestCompany.PointServices(varServer.BaseUrl);

                // Simple: the SEFAZ holds a cancellation of 02; a document older than six months is left to the full query
                Document varOld = Doc(KeyNFeOut);
                // The date is changed on an in-memory copy only, so the same key is sent once as a
                // recent document and once as an old one.
                varOld.DtEmi = DateTime.Today.AddMonths(-7).ToString("yyyy.MM.dd");
                clsReturn varReturn = Execute(Data(varFilial, clsEvtService.consStatusSimple, Doc(KeyNFeOut), varOld));
                // One message per document in selection order: "101" for the recent copy and "003"
                // for the old one, which the simple query leaves alone.
                Assert.Equal(new[] { "101", "003" }, varReturn.Messages.Select(r => r.Number));
                // The cancellation the server holds is written to the stored row as Canceled "X".
                Assert.Equal("X", Doc(KeyNFeOut).Canceled);

                // Full: any date
                varReturn = Execute(Data(varFilial, clsEvtService.consStatusFull, varOld));
                // The full query has no date limit, so the seven-month-old copy also gets its
                // "101".
                Assert.Equal("101", Assert.Single(varReturn.Messages).Number);

                // The counters of a scan: the new documents and events it brought
                clsReturn varScan = Wait(new clsDocScanFactory().funcGetClass("55", varFilial).funcExecuteAsync());
                srv.fiscal.io.clsDFeObjects varObjects = new clsDFeCodes().funcGetDFeObjects(varScan);
                Assert.Equal(new long[] { 1, 1, 2, 1, 1, 6 }, new[] { varObjects.NFeDocInb, varObjects.NFeDocOut, varObjects.NFeEventInb, varObjects.NFeEventOut, varObjects.NFCeDocOut, varObjects.TotalObjects });
                Assert.Null(new clsDFeCodes().funcGetDFeObjects(null));
            }
        });
    }
}
