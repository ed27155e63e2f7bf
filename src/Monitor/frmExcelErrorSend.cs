/*
 * Lets the user email the auditor's groups, where each group is an analysis with its document
 * count. The constructor fills in the recipients, a default subject, a list view of the groups and
 * a plain-text body listing them. On send, the recipients are checked first. If the box is ticked,
 * the list view is then written to a CSV file in a new temp folder and attached, and
 * clsEmailService sends the HTML-encoded body. The temp folder is removed whatever the outcome,
 * and the dialog closes with OK only after a successful send.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Envia por e-mail os grupos do auditor (a análise e quantos documentos a têm), no corpo e
    /// numa planilha em anexo (o CSV que o Excel abre, como as exportações das abas), através de
    /// clsEmailService.
    /// </summary>
    public class frmExcelErrorSend : Form
    {
        /// <summary>
        /// Never null after the constructor: a null argument becomes an empty list, which leaves
        /// the list view empty and the body with only its heading.
        /// </summary>
        private readonly List<DocAuditGroup> _GroupList;
        private TextBox txtTo;
        private TextBox txtCc;
        private TextBox txtSubject;
        private TextBox txtBody;
        private ListView lsvGroups;
        private CheckBox chkExcel;
        private Label lblStatus;
        private Button btnSend;
        private Button btnCancel;

        /// <param name="pGroupList">os grupos enviados</param>
        /// <param name="pMailTo">destinatários já preenchidos (separados por ";"), ou null</param>
        /// <param name="pAttachExcel">se a planilha vai em anexo</param>
        public frmExcelErrorSend(List<DocAuditGroup> pGroupList, string pMailTo, bool pAttachExcel)
        {
            InitializeComponent();
            _GroupList = pGroupList ?? new List<DocAuditGroup>();
            txtTo.Text = clsFunction.funcGetValue(pMailTo);
            chkExcel.Checked = pAttachExcel;
            txtSubject.Text = "Auditoria de documentos fiscais";
            foreach (DocAuditGroup varGroup in _GroupList)
            {
                // The columns follow InitializeComponent's order, analysis then count, and the CSV
                // attachment is exported from this list view, so it carries the same two columns.
                lsvGroups.Items.Add(new ListViewItem(new[] { clsFunction.funcGetValue(varGroup.Status), varGroup.Quant.ToString() }));
            }
            txtBody.Text = "Documentos por análise:" + Environment.NewLine +
                string.Join(Environment.NewLine, _GroupList.Select(r => $"{r.Status}: {r.Quant}"));
        }

        private async void btnSend_Click(object sender, EventArgs e)
        {
            List<string> varToList = frmDocSend.funcGetMailList(txtTo.Text);
            List<string> varCcList = frmDocSend.funcGetMailList(txtCc.Text);
            // To and Cc are checked together and only the first bad address is kept, so the
            // warning names one address even when several are wrong.
            string varInvalid = varToList.Concat(varCcList).FirstOrDefault(r => !clsFunction.funcIsValidEmail(r));
            if (varToList.Count == 0 || varInvalid != null)
            {
                MessageBox.Show(this, varToList.Count == 0 ? "Informe o e-mail do destinatário." : "E-mail inválido: " + varInvalid, "Envio da Auditoria", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            btnSend.Enabled = false;
            Cursor = Cursors.WaitCursor;
            lblStatus.Text = "Enviando o e-mail ...";
            // Each send gets its own GUID-named folder, so repeated sends do not share the file
            // auditoria.csv.
            string varFolder = Path.Combine(Path.GetTempPath(), "AuditSend_" + Guid.NewGuid().ToString("N"));
            clsReturn varclsReturn = new clsReturn();
            try
            {
                List<string> varAttachList = new List<string>();
                if (chkExcel.Checked)
                {
                    Directory.CreateDirectory(varFolder);
                    string varFile = Path.Combine(varFolder, "auditoria.csv");
                    varclsReturn = await screen.fiscal.io.clsScreenGeral.funcExportToCsvAsync(lsvGroups, null, varFile);
                    varAttachList.Add(varFile);
                }
                // A failed export stops here, so the email is not sent without the attachment that
                // was asked for.
                if (!varclsReturn.HasError)
                {
                    Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
                    // Encoding first keeps any markup typed in the body as plain text, and the
                    // line breaks become <br> after encoding so those tags are not escaped.
                    string varBody = "<p>" + System.Net.WebUtility.HtmlEncode(txtBody.Text).Replace("\n", "<br>") + "</p>";
                    varclsReturn = await new clsEmailService(clsWebProxy.funcGetLimiProxy()).funcSendEmailAsync(varToList, varCcList, varclsConfig?.UserEmail, txtSubject.Text, varBody, varAttachList);
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro ao preparar a planilha", ex));
            }
            finally
            {
                // This runs only after the awaited send has finished, so the attachment is deleted
                // once it is no longer needed, and the UI is restored even when an exception was
                // caught.
                if (Directory.Exists(varFolder)) Directory.Delete(varFolder, true);
                Cursor = Cursors.Default;
                btnSend.Enabled = true;
                lblStatus.Text = string.Empty;
            }

            if (varclsReturn.HasError)
            {
                // TExpection can be null, in which case only the first message's text is shown.
                MessageBox.Show(this, varclsReturn.FirstErrorMessage() + Environment.NewLine + varclsReturn.FirstclsMessage().TExpection?.Message, "Envio da Auditoria", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show(this, "E-mail enviado com sucesso.", "Envio da Auditoria", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            Label lblTo = new Label { Text = "Para", Location = new Point(12, 15), AutoSize = true };
            Label lblCc = new Label { Text = "Cc", Location = new Point(12, 43), AutoSize = true };
            Label lblSubject = new Label { Text = "Assunto", Location = new Point(12, 71), AutoSize = true };
            Label lblBody = new Label { Text = "Mensagem", Location = new Point(12, 99), AutoSize = true };
            Label lblGroups = new Label { Text = "Análises", Location = new Point(12, 207), AutoSize = true };
            this.txtTo = new TextBox { Location = new Point(90, 12), Size = new Size(410, 20) };
            this.txtCc = new TextBox { Location = new Point(90, 40), Size = new Size(410, 20) };
            this.txtSubject = new TextBox { Location = new Point(90, 68), Size = new Size(410, 20) };
            this.txtBody = new TextBox { Location = new Point(90, 96), Size = new Size(410, 100), Multiline = true, ScrollBars = ScrollBars.Vertical };
            this.lsvGroups = new ListView { Location = new Point(90, 204), Size = new Size(410, 120), View = View.Details, FullRowSelect = true };
            this.lsvGroups.Columns.Add("Análise", 300);
            this.lsvGroups.Columns.Add("Documentos", 90);
            this.chkExcel = new CheckBox { Text = "Anexar planilha (Excel)", Location = new Point(90, 332), AutoSize = true };
            this.lblStatus = new Label { Location = new Point(12, 368), Size = new Size(240, 20) };
            this.btnSend = new Button { Text = "Enviar", Location = new Point(344, 364), Size = new Size(75, 25) };
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            this.btnCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(425, 364), Size = new Size(75, 25) };
            this.SuspendLayout();
            this.AcceptButton = this.btnSend;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(514, 400);
            this.Controls.AddRange(new Control[] { lblTo, this.txtTo, lblCc, this.txtCc, lblSubject, this.txtSubject, lblBody, this.txtBody, lblGroups, this.lsvGroups, this.chkExcel, this.lblStatus, this.btnSend, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExcelErrorSend";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Enviar auditoria por e-mail";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
