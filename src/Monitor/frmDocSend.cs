/*
 * Collects addresses and attachment choices for the documents passed in, copies each document's
 * stored XML and a generated PDF into a temporary folder, and sends them in one e-mail. The
 * constructor fills the list and the fields. btnSend_Click checks the addresses and choices, runs
 * funcGetAttachList on a worker thread, calls clsEmailService, and then deletes the temporary
 * folder whether or not the send worked. Documents without a stored XML are skipped, and their
 * keys are named in a warning when the send succeeds. Only a successful send closes the form with
 * OK; an error leaves it open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Envia por e-mail os documentos selecionados, com o XML guardado e o PDF de cada um em
    /// anexo, através de clsEmailService.
    /// </summary>
    public partial class frmDocSend : Form
    {
        /// <summary>
        /// Shared by the constructor, which lists it, and funcGetAttachList, which reads it on a
        /// worker thread; it is the caller's list, held as given.
        /// </summary>
        private readonly List<Document> _DocList;

        /// <param name="pDocList">os documentos enviados</param>
        /// <param name="pMailTo">destinatários já preenchidos (separados por ";"), ou null</param>
        /// <param name="pAttachPdf">se o PDF vai em anexo, além do XML</param>
        public frmDocSend(List<Document> pDocList, string pMailTo, bool pAttachPdf)
        {
            InitializeComponent();
            _DocList = pDocList;
            txtTo.Text = clsFunction.funcGetValue(pMailTo);
            chkPdf.Checked = pAttachPdf;
            txtSubject.Text = "Documentos fiscais";
            foreach (Document varDoc in _DocList)
            {
                // One row per document: key, label and issuer name. The rows are for display only,
                // and the send works from _DocList.
                lsvDocs.Items.Add(new ListViewItem(new[] { varDoc.Chave, clsEvtFormHelper.funcGetDocLabel(varDoc), clsFunction.funcGetValue(varDoc.EmitNome) }));
            }
            lblDocs.Text = $"Documentos ({_DocList.Count}):";
        }

        /// <summary>The addresses of a To/Cc box, split by ';' or ','.</summary>
        internal static List<string> funcGetMailList(string pText)
        {
            return clsFunction.funcGetValue(pText).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(r => clsFunction.funcFixEmail(r)).Where(r => r.Length > 0).ToList();
        }

        private async void btnSend_Click(object sender, EventArgs e)
        {
            List<string> varToList = funcGetMailList(txtTo.Text);
            List<string> varCcList = funcGetMailList(txtCc.Text);
            // The first address in To or Cc that fails validation, or null if all pass; Cc may be
            // empty, but To needs at least one address.
            string varInvalid = varToList.Concat(varCcList).FirstOrDefault(r => !clsFunction.funcIsValidEmail(r));
            if (varToList.Count == 0 || varInvalid != null)
            {
                MessageBox.Show(this, varToList.Count == 0 ? "Informe o e-mail do destinatário." : "E-mail inválido: " + varInvalid, "Envio de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!chkXml.Checked && !chkPdf.Checked)
            {
                MessageBox.Show(this, "Escolha ao menos um anexo: XML ou PDF.", "Envio de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The button stays disabled until the finally block, so a second click cannot start
            // another send while this one is awaited.
            btnSend.Enabled = false;
            Cursor = Cursors.WaitCursor;
            lblStatus.Text = "Preparando os anexos ...";
            // The checkbox states are read here, on the UI thread, because funcGetAttachList runs
            // inside Task.Run and must not touch the controls.
            bool varXml = chkXml.Checked, varPdf = chkPdf.Checked;
            // A fresh folder per send, so files named by key cannot collide with another send's
            // files; the finally block deletes it and everything in it.
            string varFolder = Path.Combine(Path.GetTempPath(), "DocSend_" + Guid.NewGuid().ToString("N"));
            clsReturn varclsReturn = new clsReturn();
            try
            {
                List<string> varMissing = new List<string>();
                // The worker fills varMissing, and this method reads it only after the await, so
                // the two threads never use the list at the same time.
                List<string> varAttachList = await Task.Run(() => funcGetAttachList(varFolder, varXml, varPdf, varMissing));
                // With no attachment at all, nothing is sent and the click ends as an error.
                if (varAttachList.Count == 0)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Nenhum documento selecionado tem XML guardado."));
                }
                else
                {
                    lblStatus.Text = "Enviando o e-mail ...";
                    Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
                    // The typed text is HTML-encoded before line breaks become <br>, so "a<b", a
                    // new line, then "c" becomes "<p>a&lt;b<br>c</p>".
                    string varBody = "<p>" + System.Net.WebUtility.HtmlEncode(txtBody.Text).Replace("\n", "<br>") + "</p>";
                    // The sender is the configured UserEmail, or null when no configuration is
                    // found; the service's result replaces varclsReturn.
                    varclsReturn = await new clsEmailService(clsWebProxy.funcGetLimiProxy()).funcSendEmailAsync(varToList, varCcList, varclsConfig?.UserEmail, txtSubject.Text, varBody, varAttachList);
                    // The skipped keys are reported only when the e-mail went out.
                    if (!varclsReturn.HasError && varMissing.Count > 0)
                    {
                        varclsReturn.AddMessage(new clsMessage("W", "0000", "Sem XML guardado, não foram anexados: " + string.Join(", ", varMissing)));
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro ao preparar os anexos", ex));
            }
            finally
            {
                // The send has already been awaited by this point, so the attachment copies are no
                // longer needed.
                if (Directory.Exists(varFolder)) Directory.Delete(varFolder, true);
                Cursor = Cursors.Default;
                btnSend.Enabled = true;
                lblStatus.Text = string.Empty;
            }

            // On error the form stays open with the fields as typed, so the user can correct them
            // and send again.
            if (varclsReturn.HasError)
            {
                MessageBox.Show(this, varclsReturn.FirstErrorMessage() + Environment.NewLine + varclsReturn.FirstclsMessage().TExpection?.Message, "Envio de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string varMess = "E-mail enviado com sucesso.";
            if (varclsReturn.HasWarning) varMess += Environment.NewLine + varclsReturn.FirstWarningMessage();
            MessageBox.Show(this, varMess, "Envio de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Only a successful send returns OK to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Copia o XML guardado de cada documento como "chave.xml" e gera o seu PDF; os documentos
        /// sem XML guardado ficam em pMissing.
        /// </summary>
        private List<string> funcGetAttachList(string pFolder, bool pXml, bool pPdf, List<string> pMissing)
        {
            List<string> varAttachList = new List<string>();
            // Configuration and event data are loaded once here and used for every document.
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            clsEventData varclsEvtData = new clsEventData();
            Directory.CreateDirectory(pFolder);
            foreach (Document varDoc in _DocList)
            {
                Filial varFilial = clsEvtFormHelper.funcGetFilial(varclsEvtData, varDoc);
                // When the document has no model, funcGetDFeModel takes it from the key.
                string varModel = clsFunction.IsEmpty(varDoc.Model) ? clsFunction.funcGetDFeModel(varDoc.Chave) : varDoc.Model;
                // Without a Filial there is no XML object, so the document counts as missing.
                intXmlObject varXmlObject = varFilial == null ? null : new clsXmlFactory().funcGetDocClass(varFilial, varclsConfig, varModel, false);
                string varXmlPath = varXmlObject?.funcGetBinaryFile(varDoc.Chave);
                // A document with no stored XML file gets neither attachment, even when only the
                // PDF was chosen, because the PDF factory takes the same XML object.
                if (clsFunction.IsEmpty(varXmlPath) || !File.Exists(varXmlPath))
                {
                    pMissing.Add(varDoc.Chave);
                    continue;
                }
                if (pXml)
                {
                    string varTarget = Path.Combine(pFolder, varDoc.Chave + ".xml");
                    // Overwrite is on, so a key listed twice is copied once to the same name, and
                    // that path is added twice.
                    File.Copy(varXmlPath, varTarget, true);
                    varAttachList.Add(varTarget);
                }
                intPdfObject varPdfObject = pPdf ? new clsPdfFactory().funcGetDocClass(varFilial, varXmlObject, varModel) : null;
                if (varPdfObject != null)
                {
                    string varTarget = Path.Combine(pFolder, varDoc.Chave + ".pdf");
                    // funcGenerate returns the PDF as a file path, and the file is copied under
                    // the key's name, so the XML and PDF of one document share a base name.
                    File.Copy(varPdfObject.funcGenerate(varDoc.Chave), varTarget, true);
                    varAttachList.Add(varTarget);
                }
            }
            return varAttachList;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without sending; the temporary folder exists only inside btnSend_Click.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
