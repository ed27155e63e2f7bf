/*
 * Exercises clsExportService the way the main form calls it, and the mail sending of
 * frmExcelErrorSend. Export subscribes to the progress event before calling funcSendDocsAsync and
 * blocks on its result. Error asserts that a result failed and returns its first error. The export
 * test imports the 0*.xml files, writes XML and PDF under placeholder folders, then NOTFIS and
 * CONEMB files, then checks each refusal. The mail test clicks Enviar through Send, which catches
 * the message box, and reads the delivered mail back over IMAP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using srv.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's export (clsExportService, as funcExportDocsAsync calls it with the folder
    /// frmDynFolder gives): the documents' XML and PDF into dynamic folders, and the EDI files;
    /// and the auditor's groups mailed by frmExcelErrorSend (the mail test needs the loopback
    /// postfix's certificate trusted in Mono's store of the HOME the tests run with).
    /// </summary>
    public class ExportServiceTests
    {
        private const string KeyNFe = "35261111222333000181550010000045211482159379";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeySummary = "35261245678901000175550020000090331846291054";

        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        private static clsReturn Export(List<Document> pDocs, string pFolder, enExportScreen pScreen, List<string> pProgress = null)
        {
            var varService = new clsExportService();
            // pProgress may be null, so messages are recorded only when a list is passed.
            varService.EventLongRunner += (s, e) => pProgress?.Add(e.RetMessage);
            return varService.funcSendDocsAsync(pDocs, new clsExportData { DFeFolder = pFolder, Screen = pScreen }).Result;
        }

        private static string Error(clsReturn pReturn)
        {
            Assert.True(pReturn.HasError);
            return pReturn.FirstErrorMessage();
        }

        [Fact]
        public void ExportWritesXmlPdfAndEdiFiles()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "0*.xml"))
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(varFile);
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
            string varRoot = Path.Combine(Path.GetTempPath(), "export_service");
            // The folder is emptied first, so the file count below sees only this run's output.
            if (Directory.Exists(varRoot)) Directory.Delete(varRoot, true);
            Directory.CreateDirectory(varRoot);
            var varDocs = new List<Document> { Doc(KeyNFe), Doc(KeyCTe), Doc(KeySummary) };

            // XML and PDF, one folder per company and model; the summary has no XML
            var varProgress = new List<string>();
            // #CNPJ# and #MODELO# are filled in per document, giving one folder per company and
            // model.
            clsReturn varReturn = Export(varDocs, varRoot + "/#CNPJ#/#MODELO#", enExportScreen.ALL, varProgress);
            Assert.False(varReturn.HasError, varReturn.FirstMessage());
            // Two of the three documents are exported, and the summary's key is named as having no
            // stored XML.
            Assert.Equal($"2 documento(s) exportado(s) para {varRoot}/#CNPJ#/#MODELO#." + Environment.NewLine + "Sem XML guardado, não foram exportados: " + KeySummary, varReturn.FirstMessage());
            // One message per document, then null once the export ends.
            Assert.Equal(new[] { "Exportando documento 1 de 3 ...", "Exportando documento 2 de 3 ...", "Exportando documento 3 de 3 ...", null }, varProgress);
            foreach (var varCase in new[] { (KeyNFe, "NFe"), (KeyCTe, "CTe") })
            {
                string varFolder = Path.Combine(varRoot, TestCompany.Cnpj, varCase.Item2);
                Assert.Contains(varCase.Item1, File.ReadAllText(Path.Combine(varFolder, varCase.Item1 + ".xml")));
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(varFolder, varCase.Item1 + ".pdf")));
            }
            // Two documents, each with XML and PDF, give 4 files; the summary writes none.
            Assert.Equal(4, Directory.GetFiles(varRoot, "*", SearchOption.AllDirectories).Length);

            // EDI: NOTFIS with the NF-e (both, the summary's data is in the database), CONEMB with the CT-e
            foreach (var varCase in new[] { (enExportScreen.NOTIFS, "NOTFIS", "000,310,311,312,313,311,312,313,318", "313", KeyNFe),
                                            (enExportScreen.CONEMB, "CONEMB", "000,320,321,322,323", "322", KeyCTe) })
            {
                string varFolder = Path.Combine(varRoot, "edi");
                Directory.CreateDirectory(varFolder);
                varReturn = Export(varDocs, varFolder, varCase.Item1);
                Assert.False(varReturn.HasError, varReturn.FirstMessage());
                string varFile = Directory.GetFiles(varFolder, varCase.Item2 + "_" + TestCompany.Cnpj + "_*.txt").Single();
                // The message ends with the path of the written file.
                Assert.EndsWith(varFile, varReturn.FirstMessage());
                string[] varLines = File.ReadAllLines(varFile);
                // Compares each line's first three characters, its record code, in order; the
                // NOTFIS run 311 to 313 appears twice, once per NF-e.
                Assert.Equal(varCase.Item3, string.Join(",", varLines.Select(l => l.Substring(0, 3))));
                // Every record is exactly 120 characters long.
                Assert.All(varLines, l => Assert.Equal(120, l.Length));
                Assert.Contains(varLines, l => l.StartsWith(varCase.Item4) && l.Contains(varCase.Item5));
            }

            // The checks: no folder, a folder that does not exist, no CT-e for CONEMB, no XML at all
            Assert.Equal("Informe a pasta de destino da exportação.", Error(Export(varDocs, " ", enExportScreen.ALL)));
            // The missing folder is named up to the first placeholder.
            Assert.Equal($"A pasta {varRoot}/nada não existe.", Error(Export(varDocs, varRoot + "/nada/#ANO#", enExportScreen.ALL)));
            Assert.Equal("Nenhum CTe selecionado para geração do arquivo EDI CONEMB.", Error(Export(new List<Document> { Doc(KeyNFe) }, varRoot, enExportScreen.CONEMB)));
            Assert.Equal("Nenhum documento selecionado tem XML guardado.", Error(Export(new List<Document> { Doc(KeySummary) }, varRoot, enExportScreen.ALL)));
            Directory.Delete(varRoot, true);
        }

        /// <summary>Clicks Enviar and closes the message box it shows; gives its text.</summary>
        private static string Send(Form pForm)
        {
            string varShown = null;
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // Looks for the last visible form whose type is named MessageBoxForm and reads
                    // its text from the private msgbox_text field.
                    Form varBox = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                    // Only the first box is recorded; later ticks leave the captured text alone.
                    if (varBox == null || varShown != null) return;
                    varShown = (string)varBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(varBox);
                    varBox.Close();
                };
                varTimer.Start();
                ((Button)pForm.GetType().GetField("btnSend", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm)).PerformClick();
                // Waits until a text is captured and no modal form is visible, so the next call
                // starts with none open.
                UiThread.Until(() => varShown != null && !Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal));
            }
            return varShown;
        }

        [Fact]
        public void AuditGroupsAreMailedWithTheSpreadsheet() => UiThread.Run(() =>
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            clsFunction.funcSetRegisterValue("MailSmtpHost", "localhost");
            clsFunction.funcSetRegisterValue("MailSmtpPort", "25");
            // A fresh subject lets the mailbox search find exactly this message.
            string varSubject = "Auditoria " + Guid.NewGuid().ToString("N");
            var varGroups = new List<DocAuditGroup> { new DocAuditGroup { Status = "Sem XML", Quant = 3 }, new DocAuditGroup { Status = "Cancelado", Quant = 1 } };
            using (var varForm = new frmExcelErrorSend(varGroups, null, true))
            {
                varForm.Show();
                // With no recipient, Enviar refuses before sending anything.
                Assert.Equal("Informe o e-mail do destinatário.", Send(varForm));
                // The first text box holds the recipient and the third the subject.
                varForm.Controls.OfType<TextBox>().First().Text = "monitor+export@localhost.localdomain";
                varForm.Controls.OfType<TextBox>().ElementAt(2).Text = varSubject;
                Assert.Equal("E-mail enviado com sucesso.", Send(varForm));
            }
            // Resets the SMTP settings set above.
            clsFunction.funcSetRegisterValue("MailSmtpHost", string.Empty);
            clsFunction.funcSetRegisterValue("MailSmtpPort", string.Empty);

            var varMailbox = new Channel { Email_Protocol = "IMAP", Email_ServerIn = "127.0.0.1", Email_PortIn = "143", Email_UserId = "monitor", Email_Password = "monitor", Email_MailBox = "INBOX" };
            var varImap = new clsEmailFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varMailbox, new clsTraceService());
            clsMailInfo varMail = null;
            // Polls the INBOX until the mail with this subject arrives; SingleOrDefault throws if
            // two mails share the subject.
            UiThread.Until(() => (varMail = varImap.funcGetMailList().SingleOrDefault(m => m.Email.Subject == varSubject)) != null);
            // The mail is deleted before the checks, so a failed assertion leaves no copy in the
            // mailbox.
            varImap.funcDeleteEmail(varMail);
            var varSheet = varMail.Email.Attachments.Single();
            Assert.Equal("auditoria.csv", varSheet.FileName);
            // A header line, then one line per group, each value quoted and separated by
            // semicolons.
            Assert.Equal(new[] { "\"Análise\";\"Documentos\"", "\"Sem XML\";\"3\"", "\"Cancelado\";\"1\"" },
                new StreamReader(varSheet.GetMemoryStream()).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        });
    }
}
