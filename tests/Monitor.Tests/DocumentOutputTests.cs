/*
 * Checks the output actions of the document list: printing through clsPrinterService, e-mail
 * through frmDocSend with the message read back from an IMAP mailbox, and importing XML and zip
 * files through frmDocUpload. Prepare resets to SQLite with the test company and, if asked,
 * imports every "0*.xml" file of the data folder. The form tests reach controls through their
 * private fields by reflection (Find). Click presses a button while a timer works each modal
 * window it opens with one step function, collecting the message-box texts; Answer and Pick are
 * the two kinds of step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's document actions: printing (clsPrinterService), e-mail (frmDocSend through
    /// the loopback postfix, read back by IMAP) and the upload of XML and zip files (frmDocUpload).
    /// </summary>
    public class DocumentOutputTests
    {
        private const string KeyNFe = "35261111222333000181550010000045211482159379";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";
        private const string KeySummary = "35261245678901000175550020000090331846291054";
        /// <summary>The tests' own address: postfix delivers monitor+docio to monitor's mailbox.</summary>
        private const string MailTo = "monitor+docio@localhost.localdomain";

        /// <summary>
        /// The Where(f =&gt; pImport) filter drops every file when pImport is false, leaving only
        /// the company.
        /// </summary>
        private static void Prepare(bool pImport)
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "0*.xml").Where(f => pImport))
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(varFile);
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
        }

        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        /// <summary>
        /// Reads a private instance field of the form by name; a wrong name gives a null FieldInfo,
        /// and GetValue then throws NullReferenceException.
        /// </summary>
        private static T Find<T>(Form pForm, string pName) => (T)pForm.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);

        /// <summary>
        /// Lists every descendant control depth-first, each before its children, because dialog
        /// controls sit inside nested panels.
        /// </summary>
        private static IEnumerable<Control> All(Control pControl) => pControl.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Clicks the button while a timer works the modal windows it opens, one step each; gives the texts of the message boxes.</summary>
        private static List<string> Click(Form pForm, string pButton, params Func<Form, bool>[] pSteps)
        {
            var varShown = new List<string>();
            int varStep = 0;
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    // Only the last visible modal form in OpenForms is worked, which is the
                    // innermost of any nested dialogs.
                    Form varTop = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    if (varTop == null || varStep >= pSteps.Length) return;
                    // The message text is read from the private msgbox_text field of
                    // MessageBoxForm before the step runs, so a step that closes the box does not
                    // lose it.
                    if (varTop.GetType().Name == "MessageBoxForm")
                        varShown.Add((string)varTop.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(varTop));
                    // A step that returns false is tried again on the next tick with whatever
                    // window is then on top; this is how Pick waits past a message box.
                    if (pSteps[varStep](varTop)) varStep++;
                };
                varTimer.Start();
                Find<Button>(pForm, pButton).PerformClick();
                // Returns only when every step has run and no modal window is left, so the
                // button's work is over; the timer is disposed afterwards.
                UiThread.Until(() => varStep == pSteps.Length && !Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal));
            }
            return varShown;
        }

        /// <summary>
        /// Closes a message box and reports the step done; any other window returns false and is
        /// left for a later tick.
        /// </summary>
        private static bool Answer(Form pForm)
        {
            if (pForm.GetType().Name != "MessageBoxForm") return false;
            pForm.Close();
            return true;
        }

        /// <summary>A step that picks the file in the open-file dialog.</summary>
        private static Func<Form, bool> Pick(string pFile) => f =>
        {
            if (f.GetType().Name == "MessageBoxForm") return false;
            // The file name goes into the dialog's editable ComboBox of the exact ComboBox type
            // with DropDown style, which tells it apart from the dialog's other combo boxes.
            All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = pFile;
            // BeginInvoke queues the Open click, so it runs after this Tick handler has returned
            // rather than inside it.
            f.BeginInvoke((Action)All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick);
            return true;
        };

        [Fact]
        public void PrintingFollowsEachDocumentToThePrintCall()
        {
            Prepare(true);
            var varService = new srv.fiscal.io.clsPrinterService();
            var varProgress = new List<string>();
            varService.EventLongRunner += (s, e) => varProgress.Add(e.RetMessage);
            // Three documents: the imported NF-e, the summary that has no stored XML, and a
            // Document never stored whose key differs from KeyNFe at characters 20–21 and whose
            // Model is "99".
            var varDocs = new List<Document> { Doc(KeyNFe), Doc(KeySummary), new Document { Filial = TestCompany.Cnpj, Chave = KeyNFe.Substring(0, 20) + "99" + KeyNFe.Substring(22), Model = "99" } };
            clsReturn varReturn = varService.funcSendDocsAsync(varDocs).Result;

            // One progress line per document, numbered out of 3, followed by a final null message.
            Assert.Equal(new[] { "Imprimindo documento 1 de 3 ...", "Imprimindo documento 2 de 3 ...", "Imprimindo documento 3 de 3 ...", null }, varProgress);
            Assert.True(varReturn.HasError);
            // The summary has no XML and model 99 has no printed form
            Assert.Contains(varReturn.Messages, m => m.Message == $"Documento {KeySummary}: XML não encontrado.");
            Assert.Contains(varReturn.Messages, m => m.Message.EndsWith("modelo sem impressão."));
            // The NF-e's DANFE reached System.Drawing.Printing, which has no printer under Mono here
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
            {
                clsMessage varPrint = varReturn.Messages.Single(m => m.Message.StartsWith($"Documento {KeyNFe}: erro na impressão."));
                Assert.Contains("System.Drawing.Printing.PrintDocument.Print", varPrint.TExpection.StackTrace);
            }
        }

        [Fact]
        public void EmailSendsTheDocumentsXmlAndPdf() => UiThread.Run(() =>
        {
            Prepare(true);
            // The SMTP settings are written to the register so the form sends to the local server
            // on port 25, and they are cleared after the form so later tests do not inherit them.
            clsFunction.funcSetRegisterValue("MailSmtpHost", "localhost");
            clsFunction.funcSetRegisterValue("MailSmtpPort", "25");
            // A GUID in the subject makes this message the only match in a mailbox that earlier
            // runs share.
            string varSubject = "Documentos " + Guid.NewGuid().ToString("N");
            using (var varForm = new frmDocSend(new List<Document> { Doc(KeyNFe), Doc(KeyCTe), Doc(KeySummary) }, null, true))
            {
                varForm.Show();
                // No recipient, a wrong one, no attachment: each stops before sending
                Assert.Equal(new[] { "Informe o e-mail do destinatário." }, Click(varForm, "btnSend", Answer));
                // Two addresses separated by "; ": the message names only the invalid one.
                Find<TextBox>(varForm, "txtTo").Text = MailTo + "; errado@";
                Assert.Equal(new[] { "E-mail inválido: errado@" }, Click(varForm, "btnSend", Answer));
                Find<TextBox>(varForm, "txtTo").Text = MailTo;
                Find<CheckBox>(varForm, "chkXml").Checked = Find<CheckBox>(varForm, "chkPdf").Checked = false;
                Assert.Equal(new[] { "Escolha ao menos um anexo: XML ou PDF." }, Click(varForm, "btnSend", Answer));

                Find<CheckBox>(varForm, "chkXml").Checked = Find<CheckBox>(varForm, "chkPdf").Checked = true;
                Find<TextBox>(varForm, "txtSubject").Text = varSubject;
                // The success message also names the summary, whose attachments were skipped
                // because it has no stored XML.
                Assert.Equal(new[] { "E-mail enviado com sucesso." + Environment.NewLine + "Sem XML guardado, não foram anexados: " + KeySummary }, Click(varForm, "btnSend", Answer));
                Assert.Equal(DialogResult.OK, varForm.DialogResult);
            }
            clsFunction.funcSetRegisterValue("MailSmtpHost", string.Empty);
            clsFunction.funcSetRegisterValue("MailSmtpPort", string.Empty);

            // The mailbox is read over IMAP on the loopback, port 143, through the program's own
            // clsEmailFactory.
            var varMailbox = new Channel { Email_Protocol = "IMAP", Email_ServerIn = "127.0.0.1", Email_PortIn = "143", Email_UserId = "monitor", Email_Password = "monitor", Email_MailBox = "INBOX" };
            var varImap = new clsEmailFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varMailbox, new clsTraceService());
            clsMailInfo varMail = null;
            // Polls until the message arrives; the assignment inside the lambda keeps the match,
            // and SingleOrDefault throws if two messages share the subject.
            UiThread.Until(() => (varMail = varImap.funcGetMailList().SingleOrDefault(m => m.Email.Subject == varSubject)) != null);
            // The message is deleted before the checks, so a failed assertion does not leave it in
            // the shared mailbox.
            varImap.funcDeleteEmail(varMail);
            // Names are sorted before comparing: a PDF and an XML for the NF-e and for the CT-e,
            // and nothing for the summary.
            Assert.Equal(new[] { KeyNFe + ".pdf", KeyNFe + ".xml", KeyCTe + ".pdf", KeyCTe + ".xml" }, varMail.Email.Attachments.Select(a => a.FileName).OrderBy(n => n));
        });

        [Fact]
        public void UploadImportsXmlAndZipFiles() => UiThread.Run(() =>
        {
            Prepare(false);
            string varFolder = Path.Combine(Path.GetTempPath(), "docio_upload");
            // The folder is emptied first because File.Copy without overwrite throws when a file
            // from an earlier run is still there.
            if (Directory.Exists(varFolder)) Directory.Delete(varFolder, true);
            Directory.CreateDirectory(varFolder);
            string varXml = Path.Combine(varFolder, "nfe.xml"), varZip = Path.Combine(varFolder, "lote.zip");
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), varXml);
            // The zip holds the CT-e, the MDF-e and a non-fiscal XML; passing true to AddEntry
            // makes the archive close the source streams when it is disposed.
            using (var varArchive = SharpCompress.Archives.Zip.ZipArchive.Create())
            {
                foreach (string varName in new[] { "04-cte.xml", "05-mdfe.xml", "not-fiscal.xml" })
                    varArchive.AddEntry(varName, File.OpenRead(Path.Combine(TestCompany.DataFolder, varName)), true);
                using (FileStream varOut = File.Create(varZip))
                    varArchive.SaveTo(varOut, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.Deflate));
            }

            using (var varForm = new frmDocUpload())
            {
                varForm.Show();
                // Import with no files added shows a prompt and does nothing else.
                Assert.Equal(new[] { "Adicione os arquivos XML ou ZIP a importar." }, Click(varForm, "btnImport", Answer));
                // Each Add click opens the file dialog, and Pick fills in one file.
                Click(varForm, "btnAdd", Pick(varXml));
                Click(varForm, "btnAdd", Pick(varZip));
                Find<Button>(varForm, "btnImport").PerformClick();
                // The import has no modal step, so the test waits for the status text, which ends
                // in "com erro." once the run is over.
                UiThread.Until(() => Find<Label>(varForm, "lblStatus").Text.EndsWith("com erro."));
                // Two imported (the NF-e and the CT-e from the zip) and two errors (the MDF-e and
                // the non-fiscal file).
                Assert.Equal("2 XML importado(s), 2 com erro.", Find<Label>(varForm, "lblStatus").Text);
                // The MDF-e names no company of the Monitor (warning 888): nothing stored
                Assert.Equal(new[] { "nfe.xml: Importado (1 XML)", "lote.zip: 1 importado(s); 05-mdfe.xml: Documento de MDFe não pertence a nenhuma empresa cadastrada no Monitor. not-fiscal.xml: conteúdo inválido." },
                    Find<ListView>(varForm, "lsvFiles").Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text));
            }
            // The stored documents' HasXml marks confirm that the XML itself was saved, not only
            // the rows.
            Assert.All(new[] { KeyNFe, KeyCTe }, k => Assert.Equal("X", Doc(k).HasXml));
            // The folder stays: Mono's file dialog opens the next time in the last folder it used
        });

        [Fact]
        public void UploadListsASummaryThatStoredNothingWithItsMessage() => UiThread.Run(() =>
        {
            Prepare(false);
            string varXml = Path.Combine(Path.GetTempPath(), "docio_resnfe.xml");
            // A fixed temp path is copied with overwrite true, so reruns replace the earlier copy.
            File.Copy(Path.Combine(TestCompany.DataFolder, "06-resnfe.xml"), varXml, true);
            using (var varForm = new frmDocUpload())
            {
                varForm.Show();
                Click(varForm, "btnAdd", Pick(varXml));
                Find<Button>(varForm, "btnImport").PerformClick();
                // The status ends in "com erro." even when the only file is the one that failed.
                UiThread.Until(() => Find<Label>(varForm, "lblStatus").Text.EndsWith("com erro."));
                // The issuer is not a company of the Monitor: warning 888, nothing stored
                Assert.Equal("docio_resnfe.xml: Resumo de NFe não pertence a nenhuma empresa cadastrada no Monitor.", Find<ListView>(varForm, "lsvFiles").Items[0].SubItems[1].Text);
            }
        });
    }
}
