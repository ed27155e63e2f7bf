/*
 * Tests that fiscal XML files from TestCompany.DataFolder are imported into the SQLite database,
 * and that scans, NSU queries, downloads, status queries and events go through a local SefazServer
 * to the stored documents, events, statuses and company NSUs. Import and Doc are the shared
 * helpers: Import reads a file and saves it through the class that clsXmlFactory picks for it, and
 * Doc reads back the stored Document by company CNPJ and key. Each test first selects SQLite and
 * creates the company, then imports files or starts the server, and only then asserts on stored
 * rows. Server tests wrap the server in using, and StartSefaz points the services at it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Stubs.Sefaz;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The fiscal documents of Data/Fiscal: imported from files, and fetched, queried, downloaded
    /// and answered with events through the SEFAZ stand-in on loopback.
    /// </summary>
    public class FiscalTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyNFCe = "35261212345678000195650010000304121193847565";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeyMDFe = "35261134567890000130580010000007811258369142";
        private const string KeyResNFe = "35261245678901000175550020000090331846291054";

        /// <summary>
        /// Returns null instead of a result when clsXmlFactory has no class for the XML, so callers
        /// must expect null for non-fiscal files.
        /// </summary>
        private static clsReturn Import(Filial pFilial, string pFile)
        {
            XmlDocument varXml = clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, pFile));
            // The class is chosen from the XML content together with the company and the stored
            // configuration, so different files reach different readers.
            intXmlObject varClass = new clsXmlFactory().funcGetClass(pFilial, new clsDataConfig().funcGetItemByKey(), varXml, false);
            // The null-conditional keeps a file with no reading class from throwing; the
            // not-fiscal.xml assertion depends on this null.
            return varClass?.funcSaveXmlObj(varXml, null, string.Empty, true);
        }

        /// <summary>
        /// Lookups are scoped to TestCompany.Cnpj, and a key that was never stored gives null, as
        /// the NSU test asserts.
        /// </summary>
        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        private static SefazServer StartSefaz(string pFolder = null)
        {
            // The folder defaults to the same DataFolder the imports use, so the server answers
            // with the same documents the tests import.
            var varServer = new SefazServer(pFolder ?? TestCompany.DataFolder);
            varServer.Start();
            // Services are pointed at the server's BaseUrl only after Start, so every later
            // request in the test reaches this server.
            TestCompany.PointServices(varServer.BaseUrl);
            return varServer;
        }

        [Fact]
        public void ImportingFiscalFilesStoresDocumentsPartiesEventsAndXml()
        {
            // Every test selects SQLite before creating the company, so rows from one test are
            // read back only through this database.
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);

            // Names are sorted ordinally, so the numbered files go in by prefix: 01 and 02 before
            // the 07 event that refers to them. not-fiscal.xml is left out because Import returns
            // null for it, and reading HasError would then throw.
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "*.xml").Select(Path.GetFileName).Where(f => f != "not-fiscal.xml").OrderBy(f => f))
            {
                clsReturn varReturn = Import(varFilial, varFile);
                // The file name goes into the message, so a failure shows which import broke.
                Assert.False(varReturn.HasError, varFile + ": " + varReturn.FirstErrorMessage());
            }

            Document varNFe = Doc(KeyNFeIn);
            // The four fields are compared as one array, so a mismatch shows them together: model,
            // emitter, taker, and the flag that the XML is stored.
            Assert.Equal(new[] { "55", "11222333000181", TestCompany.Cnpj, "X" }, new[] { varNFe.Model, varNFe.EmitID, varNFe.TomaID, varNFe.HasXml });
            // The value is stored as text with a comma decimal separator, not as a number.
            Assert.Equal("3000,00", varNFe.Valor);
            Assert.Equal("65", Doc(KeyNFCe).Model);
            Assert.Equal("58", Doc(KeyMDFe).Model);
            Assert.Equal(TestCompany.Cnpj, Doc(KeyCTe).TomaID);
            // The summary file gives a document row without the full XML, so HasXml stays empty.
            Assert.True(string.IsNullOrEmpty(Doc(KeyResNFe).HasXml));
            Assert.NotNull(new clsDataPartner().funcGetItemByKey("11222333000181"));

            // The cancellation event cancels the document it names; the others are stored as events
            Assert.Equal(new[] { "X", "101" }, new[] { Doc(KeyNFeOut).Canceled, Doc(KeyNFeOut).cStat });
            // A later correction of the cancelled NF-e leaves it cancelled
            XmlDocument varCCe = clsXmlHandler.funcGetStr(File.ReadAllText(Path.Combine(TestCompany.DataFolder, "07-evento-nfe-cce.xml")).Replace(KeyNFeIn, KeyNFeOut));
            // The correction file is rewritten to name KeyNFeOut, which the earlier import
            // cancelled. A null configuration is passed here, where Import passes the stored one.
            new clsXmlFactory().funcGetClass(varFilial, null, varCCe, false).funcSaveXmlObj(varCCe, null, string.Empty, true);
            // Canceled and cStat 101 survive the later correction.
            Assert.Equal(new[] { "X", "101" }, new[] { Doc(KeyNFeOut).Canceled, Doc(KeyNFeOut).cStat });
            // The correction for KeyNFeIn from the sorted import is still stored under type
            // 110110.
            Assert.NotNull(new clsDataEvent().funcGetItemByChaveTpEvento(KeyNFeIn, "110110"));
            // An event that cancels an earlier event stays marked when a later event comes
            XmlDocument varEventCancel = clsXmlHandler.funcGetStr(File.ReadAllText(Path.Combine(TestCompany.DataFolder, "07-evento-nfe-cce.xml")).Replace("110110", "110001"));
            // The same correction file, retyped from 110110 to 110001, is saved for KeyNFeIn to
            // set its HasCancelEvent flag.
            new clsXmlFactory().funcGetClass(varFilial, null, varEventCancel, false).funcSaveXmlObj(varEventCancel, null, string.Empty, true);
            Assert.Equal("X", Doc(KeyNFeIn).HasCancelEvent);
            // Re-importing the original 110110 correction after the 110001 event must not clear
            // the flag.
            Import(varFilial, "07-evento-nfe-cce.xml");
            Assert.Equal("X", Doc(KeyNFeIn).HasCancelEvent);
            // The CT-e event of type 610110 is stored against the CT-e key.
            Assert.NotNull(new clsDataEvent().funcGetItemByChaveTpEvento(KeyCTe, "610110"));
            // The CT-e is linked as referring to the NF-e, which the analyser test relies on for
            // its transport check.
            Assert.Contains(new clsDataDocLink().funcGetListRefKey(KeyNFeIn), r => r.DocKey == KeyCTe);
            // funcXmlExist is asked for KeyNFeIn through a class built from file 01, after that
            // file was imported.
            Assert.True(new clsXmlFactory().funcGetClass(varFilial, null, clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml")), false).funcXmlExist(KeyNFeIn));

            // A file that is no fiscal document has no class to read it
            Assert.Null(Import(varFilial, "not-fiscal.xml"));
        }

        [Fact]
        public void AnalyserMarksTransportPendingUntilACTeCarriesTheNFe()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            var varStatus = new clsDataDocStatus();

            Import(varFilial, "01-nfe-recebida.xml");
            // Importing the received NF-e alone leaves it with a transport-pending status.
            Assert.NotNull(varStatus.funcGetItemByKeyStat(KeyNFeIn, clsAbsAnalizer.consNFE_TRANSPORT_PENDEN));

            Import(varFilial, "04-cte.xml");
            // Importing the CT-e that carries the NF-e removes the pending status, and with one
            // CT-e the NF-e is not yet flagged as repeated.
            Assert.Null(varStatus.funcGetItemByKeyStat(KeyNFeIn, clsAbsAnalizer.consNFE_TRANSPORT_PENDEN));
            Assert.Null(varStatus.funcGetItemByKeyStat(KeyNFeIn, clsAbsAnalizer.consNFE_REPEATED_IN_CTES));
            // Freight by the sender (modFrete 0) but a CT-e taken by the recipient
            Assert.NotNull(varStatus.funcGetItemByKeyStat(KeyCTe, clsAbsAnalizer.consCTE_NFE_MODFRETE_ERR));

            // A second CT-e carrying the same NF-e
            string varSecondCTe = File.ReadAllText(Path.Combine(TestCompany.DataFolder, "04-cte.xml")).Replace(KeyCTe, KeyCTe.Substring(0, 43) + "9").Replace("<nCT>10233</nCT>", "<nCT>10234</nCT>");
            XmlDocument varXml = clsXmlHandler.funcGetStr(varSecondCTe);
            new clsXmlFactory().funcGetClass(varFilial, null, varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            // With two CT-es carrying KeyNFeIn, the repeated-in-CT-es status is set.
            Assert.NotNull(varStatus.funcGetItemByKeyStat(KeyNFeIn, clsAbsAnalizer.consNFE_REPEATED_IN_CTES));
        }

        [Fact]
        public void DistributionFetchesEachFamilyAndSavesTheLastNsu()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create();
            using (StartSefaz())
            {
                var varProgress = new List<EventStatusProcessEventArgs>();
                // One scan is run per family, 55, 57 and 58, each through its own class from the
                // factory.
                foreach (string varModel in new[] { "55", "57", "58" })
                {
                    intDocScan varScan = new clsDocScanFactory().funcGetClass(varModel, varFilial);
                    // The progress event is attached by name through reflection on the runtime
                    // type of varScan, and every argument is collected.
                    varScan.GetType().GetEvent("EventStatusProcess").AddEventHandler(varScan, new EventStatusProcessHandler((s, e) => varProgress.Add(e)));
                    // .Result blocks until the asynchronous scan ends, so the following scan and
                    // asserts see its saved rows.
                    clsReturn varReturn = varScan.funcExecuteAsync().Result;
                    Assert.False(varReturn.HasError, varModel + ": " + varReturn.FirstErrorMessage());
                }

                Filial varSaved = new clsDataFilial().funcGetItemByKey(TestCompany.Cnpj);
                // The company row is re-read from the database, so the asserted NSUs are those
                // persisted: 7 for NF-e, 2 for CT-e and 1 for MDF-e.
                Assert.Equal(new[] { "7", "2", "1" }, new[] { varSaved.NSUNFe, varSaved.NSUCTe, varSaved.NSUMDFe });
                Assert.Equal(new[] { "X", "X", "X" }, new[] { Doc(KeyNFeIn).HasXml, Doc(KeyCTe).HasXml, Doc(KeyMDFe).HasXml });
                // The emitted NF-e keeps the NSU under which it arrived, 2.
                Assert.Equal("2", Doc(KeyNFeOut).NSUGov);
                // At least one progress report must show both the last loaded NSU and the maximum
                // at the SEFAZ as 7.
                Assert.Contains(varProgress, e => e.NSU_LastLoad == 7 && e.NSU_MaxInGov == 7);
                // NSU 4 is the summary 06, which does not name its recipient, so it never came: it is scheduled
                Assert.Equal(new[] { "4" }, new clsDataTaskAction().funcGetList().Where(r => r.Action == "CONSULTA-NSU-FALTANTE").Select(r => r.DocKey));

                // A second scan finds nothing new and keeps the NSU
                Assert.Equal("137", new clsDocScanFactory().funcGetClass("55", varSaved).funcExecuteAsync().Result.Messages.First().Number);
            }
        }

        [Fact]
        public void RowsMarkedForTheVendorApiGoThroughIt()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create();
            using (StartSefaz())
            using (var varApi = new Stubs.VendorApi.VendorApiServer())
            {
                varApi.Start();
                // Both the authentication URL and the API base URL go to the vendor server before
                // the service rows are switched.
                clsFunction.funcSetRegisterValue("ApiAuthUrl", varApi.BaseUrl);
                clsFunction.funcSetRegisterValue("ApiUrlBase", varApi.BaseUrl);
                var varServices = new clsDataWebService();
                // Only rows of environment 1 whose WBSIDN is CTeDistribuicaoDFe are marked with
                // BYWAPI "X", so the 57 scan goes through the API while other families keep their
                // direct requests.
                foreach (var varRow in varServices.funcGetListByWbsEnv("1").Where(r => r.WBSIDN == "CTeDistribuicaoDFe"))
                {
                    varRow.BYWAPI = "X";
                    varServices.funcUpdate(varRow);
                }

                clsReturn varReturn = new clsDocScanFactory().funcGetClass("57", varFilial).funcExecuteAsync().Result;
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                Assert.Equal("X", Doc(KeyCTe).HasXml);
                // The vendor server must have recorded posts under "dfe", which shows the CT-e
                // came through it.
                Assert.NotEmpty(varApi.Posts("dfe"));

                // Without the API the row's request is refused, not sent to the SEFAZ directly
                clsFunction.funcSetRegisterValue("ApiAuthUrl", "http://127.0.0.1:1/");
                // The rows are still marked, so a CT-e query for NSU 1 with an unreachable
                // authentication URL must end in an error.
                varReturn = new clsNSUScanFactory().funcGetClass("CTe", varFilial, "1").funcExecuteAsync().Result;
                Assert.True(varReturn.HasError);
            }
            // The registry values are cleared after both servers are disposed, so later tests do
            // not carry the API URLs.
            clsFunction.funcSetRegisterValue("ApiAuthUrl", string.Empty);
            clsFunction.funcSetRegisterValue("ApiUrlBase", string.Empty);
        }

        [Fact]
        public void OneNsuIsQueried()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create();
            using (StartSefaz())
            {
                // Querying only NSU 2 stores the emitted NF-e with that NSU and leaves KeyNFeIn
                // unfetched.
                clsReturn varReturn = new clsNSUScanFactory().funcGetClass("NFe", varFilial, "2").funcExecuteAsync().Result;
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                Assert.Equal("2", Doc(KeyNFeOut).NSUGov);
                Assert.Null(Doc(KeyNFeIn));

                // An NSU with nothing behind it, 99, ends in a warning rather than an error.
                Assert.True(new clsNSUScanFactory().funcGetClass("NFe", varFilial, "99").funcExecuteAsync().Result.HasWarning);
            }
        }

        [Fact]
        public void DownloadByKeyAndProtocolStatus()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create();
            // The summary and the emitted NF-e are stored before the server starts; the received
            // NF-e is not imported here.
            Import(varFilial, "06-resnfe.xml");
            Import(varFilial, "02-nfe-emitida.xml");
            using (StartSefaz())
            {
                // The summary's full XML is not at the SEFAZ; the NF-e of file 01 is
                Event varDownload = new clsEventTemplate().Get(varFilial, Doc(KeyResNFe), clsEventTemplate.enEvent.DownloadXml);
                // A download for the summary key ends in a warning.
                Assert.True(new clsDocEventFactory().funcGetClass("55", varFilial, varDownload).funcExecuteAsync().Result.HasWarning);

                // KeyNFeIn was never imported, so its Document is built from the key alone.
                Document varNFe = clsFunction.funcGetDataFromKey(varFilial, KeyNFeIn);
                varDownload = new clsEventTemplate().Get(varFilial, varNFe, clsEventTemplate.enEvent.DownloadXml);
                clsReturn varReturn = new clsDocEventFactory().funcGetClass("55", varFilial, varDownload).funcExecuteAsync().Result;
                Assert.False(varReturn.HasError || varReturn.HasWarning, varReturn.FirstErrorMessage() + varReturn.FirstWarningMessage());
                Assert.Equal("X", Doc(KeyNFeIn).HasXml);
                // A successful download is recorded as an event of type 959595 with cStat 135.
                Assert.Equal("135", new clsDataEvent().funcGetItemByChaveTpEvento(KeyNFeIn, "959595").cStat);

                // The SEFAZ holds a cancellation of file 02
                Document varOut = Doc(KeyNFeOut);
                // The status query's first message carries the SEFAZ status 101, which also marks
                // the stored NF-e cancelled and saves its protocol.
                varReturn = new clsDocStatusFactory().funcGetClass("55", varFilial, varOut).funcExecuteAsync().Result;
                Assert.Equal("101", varReturn.Messages.First().Number);
                Assert.Equal("X", Doc(KeyNFeOut).Canceled);
                Assert.Equal("135260002013377", Doc(KeyNFeOut).Protc);

                // A rejection: the key is not at the SEFAZ
                Document varUnknown = clsFunction.funcGetDataFromKey(varFilial, KeyNFeOut.Substring(0, 35) + "000000000");
                // The key keeps its first 35 characters and ends in nine zeros, still 44 long, so
                // it is a key the server does not hold.
                varReturn = new clsDocStatusFactory().funcGetClass("55", varFilial, varUnknown).funcExecuteAsync().Result;
                // The rejection arrives as a warning, type W, with number 217, not as an error.
                Assert.Equal(new[] { "W", "217" }, new[] { varReturn.Messages.First().Type, varReturn.Messages.First().Number });
            }
        }

        [Fact]
        public void ManifestationAndCTeDisagreementAreSignedSentAndRecorded()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create();
            Import(varFilial, "01-nfe-recebida.xml");
            Import(varFilial, "04-cte.xml");
            using (StartSefaz())
            {
                // Each of the three manifestation types is sent in turn for the same NF-e.
                foreach (var varType in new[] { clsEventTemplate.enEvent.ConfirmacaoOperacao, clsEventTemplate.enEvent.OperacaoDesconhecida, clsEventTemplate.enEvent.OperacaoNaoRealizada })
                {
                    Event varEvent = new clsEventTemplate().Get(varFilial, Doc(KeyNFeIn), varType);
                    clsReturn varReturn = new clsDocEventFactory().funcGetClass("55", varFilial, varEvent).funcExecuteAsync().Result;
                    // The first two messages must be 128 then 135, in that order.
                    Assert.Equal(new[] { "128", "135" }, varReturn.Messages.Take(2).Select(r => r.Number));
                    // The stored event is looked up by the tpEvento the template set, so each type
                    // is checked on its own row.
                    Event varStored = new clsDataEvent().funcGetItemByChaveTpEvento(KeyNFeIn, varEvent.tpEvento);
                    Assert.Equal("135", varStored.cStat);
                    Assert.False(string.IsNullOrEmpty(varStored.Protc));
                }

                // The SEFAZ holds the company's Ciência already (file 10): refused as a duplicate
                Event varAgain = new clsEventTemplate().Get(varFilial, Doc(KeyNFeIn), clsEventTemplate.enEvent.CienciaOperacao);
                // A Ciência already held at the SEFAZ ends in a warning.
                Assert.True(new clsDocEventFactory().funcGetClass("55", varFilial, varAgain).funcExecuteAsync().Result.HasWarning);

                Event varDisagree = new clsEventTemplate().Get(varFilial, Doc(KeyCTe), clsEventTemplate.enEvent.ServicoEmDesacordo);
                varDisagree.xJust = "Servico prestado em desacordo com o contratado";
                // Sequence 02 is needed because sequence 01 of this event is already at the
                // server.
                varDisagree.nSeqEvento = "02"; // the first one is at the SEFAZ already (file 09)
                // The disagreement goes through the model 57 class, not the NF-e one.
                clsReturn varCTeReturn = new clsDocEventFactory().funcGetClass("57", varFilial, varDisagree).funcExecuteAsync().Result;
                Assert.False(varCTeReturn.HasError || varCTeReturn.HasWarning, varCTeReturn.FirstErrorMessage() + varCTeReturn.FirstWarningMessage());
                // It is stored under type 610110 with cStat 135.
                Assert.Equal("135", new clsDataEvent().funcGetItemByChaveTpEvento(KeyCTe, "610110").cStat);
            }
        }

        [Fact]
        public void ServicesRefuseWithoutCertificateOrServiceRow()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            Import(varFilial, "01-nfe-recebida.xml");
            using (StartSefaz())
            {
                // A company whose CNPJ has no certificate under it in the stores
                var varNoCertificate = new Filial { CNPJ = "11222333000181", Nome = "SEM CERTIFICADO", Estado = "35" };
                // The scan must fail with an error that names Certificado.
                clsReturn varReturn = new clsDocScanFactory().funcGetClass("55", varNoCertificate).funcExecuteAsync().Result;
                Assert.Contains(varReturn.Messages, r => r.Type == "E" && r.Message.Contains("Certificado"));
                Event varEvent = new clsEventTemplate().Get(varNoCertificate, Doc(KeyNFeIn), clsEventTemplate.enEvent.CienciaOperacao);
                // Sending an event for the company without a certificate must also end in an
                // error.
                Assert.True(new clsDocEventFactory().funcGetClass("55", varNoCertificate, varEvent).funcExecuteAsync().Result.HasError);

                // The certificate serial is set on the in-memory company only, so the next failure
                // can come from the missing service row alone.
                varFilial.Certificado = TestCompany.CertificateSerial();
                var varServices = new clsDataWebService();
                // Every environment-1 NfeConsultaProtocolo row is deleted, leaving the status
                // query with no service to call.
                varServices.funcGetListByWbsEnv("1").Where(r => r.WBSIDN == "NfeConsultaProtocolo").ToList().ForEach(r => varServices.funcDelete(r));
                varReturn = new clsDocStatusFactory().funcGetClass("55", varFilial, Doc(KeyNFeIn)).funcExecuteAsync().Result;
                // The error message names the missing service.
                Assert.Contains(varReturn.Messages, r => r.Type == "E" && r.Message.Contains("NfeConsultaProtocolo"));
            }
        }

        [Fact]
        public void CertificatesOfTheStoresAreListedWithTheirHolder()
        {
            // CertificateSerial is called before the store is listed; the serial it returns is
            // used to find the certificate.
            TestCompany.CertificateSerial();
            List<Certificate> varList = clsSingleCertificates.Instance.funcGetList(true);
            // Single requires exactly one certificate with that serial in the list.
            Certificate varCertificate = varList.Single(r => r.SerialNumber == TestCompany.CertificateSerial());
            // The holder is a company, so CPF is empty and CNPJ is the test company's.
            Assert.Equal((TestCompany.Cnpj, ""), (varCertificate.CNPJ, varCertificate.CPF));
            Assert.Equal(ETipoCertificado.A1, varCertificate.Tipo);
            Assert.False(varCertificate.Expirado);
        }
    }
}
