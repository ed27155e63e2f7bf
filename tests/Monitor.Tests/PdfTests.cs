/*
 * Checks that each fiscal document model and its events, once imported from the sample XML files,
 * prints to a PDF whose text holds the key and the expected names and totals. ImportAll fills a
 * fresh SQLite database with the sample files and two made-up events. Pdf then gets the PDF class
 * that the factory chooses for a model and for the document or event kind. PdfText reads the file
 * back to plain text with single spaces. The tests also cover downloading, previews and reports
 * shown in modal windows, failure when a key has no stored XML, and the dispatch sheet.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The printed forms (DANFE, DANFE NFC-e, DACTE, DAMDFE and the events) of the documents of
    /// Data/Fiscal, made through the PDF factory and read back from the PDF files.
    /// </summary>
    public class PdfTests
    {
        private const string KeyNFe = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyNFCe = "35261212345678000195650010000304121193847565";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeyMDFe = "35261134567890000130580010000007811258369142";

        /// <summary>The NFC-e and the MDF-e have no event among the samples: a cancellation of the NFC-e (made from 08) and a closing of the MDF-e.</summary>
        private static string NFCeCancellation() =>
            Regex.Replace(File.ReadAllText(Path.Combine(TestCompany.DataFolder, "08-evento-nfe-cancelamento.xml")), @"\s*<(CNPJDest|emailDest)>[^<]*</\1>", string.Empty)
                .Replace(KeyNFeOut, KeyNFCe).Replace("135260002013377", "135260002207815").Replace("135260002018846", "135260002301122");

        /// <summary>
        /// Closing event for the MDF-e key, joined into a verbatim string. The key appears in the
        /// Id ("ID110112" + key + "01") and in both chMDFe elements. With tpEvento 110112 and
        /// nSeqEvento 1, it is printed under the key KeyMDFe + "-110112-1". The return part carries
        /// cStat 135.
        /// </summary>
        private const string MDFeClosing = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<procEventoMDFe xmlns=""http://www.portalfiscal.inf.br/mdfe"" versao=""3.00"">
  <eventoMDFe versao=""3.00"">
    <infEvento Id=""ID110112" + KeyMDFe + @"01"">
      <cOrgao>35</cOrgao><tpAmb>1</tpAmb><CNPJ>34567890000130</CNPJ><chMDFe>" + KeyMDFe + @"</chMDFe>
      <dhEvento>2026-11-10T19:00:00-03:00</dhEvento><tpEvento>110112</tpEvento><nSeqEvento>1</nSeqEvento>
      <detEvento versaoEvento=""3.00"">
        <evEncMDFe><descEvento>Encerramento</descEvento><nProt>935260000088127</nProt><dtEnc>2026-11-10</dtEnc><cUF>35</cUF><cMun>3550308</cMun></evEncMDFe>
      </detEvento>
    </infEvento>
  </eventoMDFe>
  <retEventoMDFe versao=""3.00"">
    <infEvento Id=""ID935260000091234"">
      <tpAmb>1</tpAmb><verAplic>SVRS</verAplic><cOrgao>35</cOrgao><cStat>135</cStat><xMotivo>Evento registrado e vinculado a MDF-e</xMotivo>
      <chMDFe>" + KeyMDFe + @"</chMDFe><tpEvento>110112</tpEvento><xEvento>Encerramento</xEvento><nSeqEvento>1</nSeqEvento>
      <dhRegEvento>2026-11-10T19:00:04-03:00</dhRegEvento><nProt>935260000091234</nProt>
    </infEvento>
  </retEventoMDFe>
</procEventoMDFe>";

        /// <summary>
        /// Every import must succeed, so the fixture tests fail at once with the first error
        /// message when a sample stops importing.
        /// </summary>
        private static Filial ImportAll()
        {
            // Each call starts from the SQLite test database with the test company, so the printed
            // data come only from these files.
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            // Every sample XML except not-fiscal.xml is read, sorted by file name so the import
            // order is the same on every run. The NFC-e cancellation and the MDF-e closing are
            // appended after them.
            var varTexts = Directory.GetFiles(TestCompany.DataFolder, "*.xml").Where(f => Path.GetFileName(f) != "not-fiscal.xml").OrderBy(f => f).Select(File.ReadAllText)
                .Concat(new[] { NFCeCancellation(), MDFeClosing });
            foreach (string varText in varTexts)
            {
                XmlDocument varXml = clsXmlHandler.funcGetStr(varText);
                // The XML factory picks the class for the document or event from its content, and
                // that class stores it under the company.
                clsReturn varReturn = new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
            }
            return varFilial;
        }

        /// <summary>
        /// The XML-side class is built first for the model and kind. The PDF factory then wraps it,
        /// so each case of the tests gets a printer reading the same stored data.
        /// </summary>
        private static intPdfObject Pdf(Filial pFilial, string pModel, bool pEvent)
        {
            var varXml = new clsXmlFactory();
            Configuration varConfig = new clsDataConfig().funcGetItemByKey();
            return pEvent
                ? new clsPdfFactory().funcGetEventClass(pFilial, varXml.funcGetEventClass(pFilial, varConfig, pModel, false), pModel)
                : new clsPdfFactory().funcGetDocClass(pFilial, varXml.funcGetDocClass(pFilial, varConfig, pModel, false), pModel);
        }

        /// <summary>The text of a PDF: by pdftotext when it is installed, else from the page's uncompressed content stream.</summary>
        private static string PdfText(string pFile)
        {
            // The file must start with the PDF 1.4 header before any text is read from it.
            Assert.StartsWith("%PDF-1.4", File.ReadAllText(pFile));
            string varText;
            try
            {
                // pdftotext writes to standard output because of the "-" argument. Its output is
                // read as UTF-8 and a non-zero exit fails the test. When the tool is not
                // installed, Process.Start throws Win32Exception and the fallback below is used.
                var varInfo = new ProcessStartInfo("pdftotext", "\"" + pFile + "\" -") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
                using (var varProcess = Process.Start(varInfo))
                {
                    varText = varProcess.StandardOutput.ReadToEnd();
                    varProcess.WaitForExit();
                    Assert.Equal(0, varProcess.ExitCode);
                }
            }
            catch (Win32Exception)
            {
                // Each run of text is a literal string shown with Tj, WinAnsi with octal escapes outside ASCII
                string varRaw = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pFile));
                // Each "(...) Tj" operand becomes one line. Inside it, a three-digit octal escape
                // becomes that character, so "\101" gives 'A' (65). Any other escaped character
                // stands for itself, so "\(" gives "(".
                varText = string.Join("\n", Regex.Matches(varRaw, @"\(((?:\\.|[^\\)])*)\) Tj").Cast<Match>().Select(m =>
                    Regex.Replace(m.Groups[1].Value, @"\\([0-7]{3}|.)", e => e.Groups[1].Value.Length == 3 ? ((char)Convert.ToInt32(e.Groups[1].Value, 8)).ToString() : e.Groups[1].Value)));
            }
            // Line breaks and runs of spaces collapse to one space, so expected texts made of
            // several words match wherever the page split them.
            return Regex.Replace(varText, @"\s+", " ");
        }

        [Fact]
        public void DocumentsAndEventsOfEachModelArePrintedWithTheirKeyAndParties()
        {
            Filial varFilial = ImportAll();
            // Each case gives the model, whether it is an event, the key to print, the PDF class
            // the factory must choose and the texts that must appear on the form. The NFC-e and
            // MDF-e event keys match the two events appended in ImportAll.
            var varCases = new (string Model, bool Event, string Key, Type Class, string[] Texts)[]
            {
                ("55", false, KeyNFe, typeof(clsPDFNFeDoc), new[] { "DANFE", "ALFA DISTRIBUIDORA DE FIXADORES LTDA", "EMPRESA TESTE LTDA", "4521", "R$ 3.000,00" }),
                ("65", false, KeyNFCe, typeof(clsPDFNFCeDoc), new[] { "DANFE NFC-e", "EMPRESA TESTE LTDA", "CONSUMIDOR TESTE DA SILVA", "30412", "R$ 30,00" }),
                ("57", false, KeyCTe, typeof(clsPDFCTeDoc), new[] { "DACTE", "GAMA TRANSPORTES RODOVIARIOS LTDA", "ALFA DISTRIBUIDORA DE FIXADORES LTDA", "EMPRESA TESTE LTDA", "10233", "R$ 285,00" }),
                ("58", false, KeyMDFe, typeof(clsPDFMDFeDoc), new[] { "DAMDFE", "GAMA TRANSPORTES RODOVIARIOS LTDA", "EMPRESA TESTE LTDA", "JOSE CARLOS PEREIRA", "781", "R$ 3.000,00" }),
                ("55", true, KeyNFe + "-110110-1", typeof(clsPDFNFeEven), new[] { "Carta de Correcao", "Lote de fabricacao L2026-1104", "ALFA DISTRIBUIDORA DE FIXADORES LTDA", "EMPRESA TESTE LTDA" }),
                ("65", true, KeyNFCe + "-110111-1", typeof(clsPDFNFCeEven), new[] { "Cancelamento", "135260002301122", "EMPRESA TESTE LTDA", "CONSUMIDOR TESTE DA SILVA" }),
                ("57", true, KeyCTe + "-610110-1", typeof(clsPDFCTeEven), new[] { "Prestacao do Servico em Desacordo", "GAMA TRANSPORTES RODOVIARIOS LTDA", "EMPRESA TESTE LTDA" }),
                ("58", true, KeyMDFe + "-110112-1", typeof(clsPDFMDFeEven), new[] { "Encerramento", "GAMA TRANSPORTES RODOVIARIOS LTDA", "EMPRESA TESTE LTDA" }),
            };

            foreach (var varCase in varCases)
            {
                intPdfObject varPdf = Pdf(varFilial, varCase.Model, varCase.Event);
                Assert.IsType(varCase.Class, varPdf);

                // A PDF already there is returned as it is, so one left by an earlier run goes first
                string varPath = varPdf.funcGetFilePath(varCase.Key);
                File.Delete(varPath);
                // funcGenerate returns the same path that funcGetFilePath computed beforehand.
                // That path is a folder named by the company's CNPJ holding "<key>.pdf".
                Assert.Equal(varPath, varPdf.funcGenerate(varCase.Key));
                Assert.True(varPdf.funcPdfExist(varCase.Key));
                Assert.Equal(varCase.Key + ".pdf", Path.GetFileName(varPath));
                Assert.Equal(TestCompany.Cnpj, Path.GetFileName(Path.GetDirectoryName(varPath)));

                string varText = PdfText(varPath);
                // For the document cases Substring leaves the key whole. For event keys it drops
                // the "-110110-1" style suffix, so the 44-character key itself must be printed.
                Assert.Contains(varCase.Key.Substring(0, 44), varText);
                foreach (string varExpected in varCase.Texts) Assert.Contains(varExpected, varText);
            }

            // Download copies the printed form out under the key
            string varFolder = Path.Combine(Path.GetTempPath(), "monitor-pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varFolder);
            Assert.False(Pdf(varFilial, "57", false).funcDownload(KeyCTe, varFolder).HasError);
            Assert.Contains(KeyCTe, PdfText(Path.Combine(varFolder, KeyCTe + ".pdf")));
            Directory.Delete(varFolder, true);
        }

        [Fact]
        public void PreviewAndReportShowTheDocumentInAWindow()
        {
            UiThread.Run(() =>
            {
                Filial varFilial = ImportAll();

                Pdf(varFilial, "55", false).funcPreview(KeyNFe);
                // Exactly one visible window may carry the NF-e key in its title, and Single fails
                // on none or on several.
                Form varWindow = Application.OpenForms.Cast<Form>().Single(f => f.Visible && f.Text.Contains(KeyNFe));
                Assert.StartsWith("DANFE", varWindow.Text);
                varWindow.Close();

                // The report's Show() waits for its window, as a modal preview does
                foreach (Action varShow in new Action[] { () => Pdf(varFilial, "57", false).funcGetReport(KeyCTe).Show(), () => Pdf(varFilial, "58", true).funcPreview(KeyMDFe + "-110112-1", true) })
                {
                    string varShown = null;
                    // The WinForms timer ticks on this thread while Show() or the modal preview
                    // runs its own message loop. Every 200 ms it records the title of each visible
                    // modal form and closes it, which lets the blocking call return.
                    using (var varTimer = new Timer { Interval = 200 })
                    {
                        varTimer.Tick += (s, e) =>
                        {
                            foreach (Form varForm in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                            {
                                varShown = varForm.Text;
                                varForm.Close();
                            }
                        };
                        varTimer.Start();
                        varShow();
                    }
                    // A null title means no modal window ever opened during the call.
                    Assert.NotNull(varShown);
                }
                // After both calls no visible window for the CT-e or MDF-e key stays open.
                Assert.False(Application.OpenForms.Cast<Form>().Any(f => f.Visible && (f.Text.Contains(KeyCTe) || f.Text.Contains(KeyMDFe))));
            });
        }

        [Fact]
        public void DocumentWhoseXmlIsMissingIsNotPrinted()
        {
            Filial varFilial = ImportAll();
            // The last case is a CT-e event with sequence 9. The imported CT-e event uses
            // "-610110-1", so no event was stored under this key.
            foreach (var varCase in new[] { ("55", false, KeyNFe), ("65", false, KeyNFCe), ("57", false, KeyCTe), ("58", false, KeyMDFe), ("57", true, KeyCTe + "-610110-9") })
            {
                // A key of that model that no file was stored under
                string varKey = varCase.Item2 ? varCase.Item3 : varCase.Item3.Substring(0, 34) + "999999999" + varCase.Item3.Substring(43);
                intPdfObject varPdf = Pdf(varFilial, varCase.Item1, varCase.Item2);
                Exception varError = Record.Exception(() => varPdf.funcGenerate(varKey));

                Assert.NotNull(varError);
                // A failed generation leaves no PDF under the key.
                Assert.False(varPdf.funcPdfExist(varKey));
                // The NFC-e DANFE of the first commit gives null for a missing file and fails on it; the others name the file
                if (varCase.Item1 != "65") Assert.IsType<FileNotFoundException>(varError);
            }
        }

        [Fact]
        public void DispatchSheetListsTheSubProcessDocumentsAndItsCarrier()
        {
            UiThread.Run(() =>
            {
                Filial varFilial = ImportAll();
                // Both NF-e documents are loaded from the imported data; the first one is also
                // passed as the main document.
                var varData = new clsDataDoc();
                Document varNFe = varData.funcGetItemByKey(varFilial.CNPJ, KeyNFe);
                var varDocs = new System.Collections.Generic.List<Document> { varNFe, varData.funcGetItemByKey(varFilial.CNPJ, KeyNFeOut) };
                var varSubProc = new data.fiscal.io.SubProc { procID = "P1", SubProcID = "7", Filial = varFilial.CNPJ, stepDriver = "JOAO DA SILVA", stepTruck = "ABC1D23" };

                // Without a CT-e, the carrier is the one named in the NF-e's transport group
                clsReturn varReturn = new srv.fiscal.io.clsPDFMinutaDespacho().funcGetReportAsync(varNFe, varNFe, varDocs, varSubProc).Result;
                string varShown = null;
                using (var varTimer = new Timer { Interval = 200 })
                {
                    varTimer.Tick += (s, e) =>
                    {
                        foreach (Form varForm in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                        {
                            // The preview form's first control's first child holds a private _Page
                            // field. Its Lines each have a Label and a Text, joined as "Label
                            // Text" after the window title, so "Motorista" and the driver's name
                            // form one line to match.
                            Control varPaper = varForm.Controls[0].Controls[0];
                            object varPage = varPaper.GetType().GetField("_Page", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(varPaper);
                            varShown = varForm.Text + "\n" + string.Join("\n", ((System.Collections.IEnumerable)varPage.GetType().GetProperty("Lines").GetValue(varPage)).Cast<object>()
                                .Select(l => l.GetType().GetProperty("Label").GetValue(l) + " " + l.GetType().GetProperty("Text").GetValue(l)));
                            varForm.Close();
                        }
                    };
                    varTimer.Start();
                    ((FastReport.Report)varReturn.GetObject("Report")).Show();
                }
                foreach (string varExpected in new[] { "MINUTA DE DESPACHO", "Motorista JOAO DA SILVA", "Veículo ABC1D23", "Transportadora GAMA TRANSPORTES RODOVIARIOS LTDA", KeyNFe, KeyNFeOut })
                    Assert.Contains(varExpected, varShown);

                // No documents, no sheet
                Assert.True(new srv.fiscal.io.clsPDFMinutaDespacho().funcGetReportAsync(null, null, new System.Collections.Generic.List<Document>(), varSubProc).Result.HasError);
            });
        }
    }
}
