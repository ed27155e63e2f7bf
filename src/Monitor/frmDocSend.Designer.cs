namespace Monitor
{
    partial class frmDocSend
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTo = new System.Windows.Forms.Label();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.lblCc = new System.Windows.Forms.Label();
            this.txtCc = new System.Windows.Forms.TextBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.lblBody = new System.Windows.Forms.Label();
            this.txtBody = new System.Windows.Forms.TextBox();
            this.lblDocs = new System.Windows.Forms.Label();
            this.lsvDocs = new System.Windows.Forms.ListView();
            this.colChave = new System.Windows.Forms.ColumnHeader();
            this.colNum = new System.Windows.Forms.ColumnHeader();
            this.colEmit = new System.Windows.Forms.ColumnHeader();
            this.chkXml = new System.Windows.Forms.CheckBox();
            this.chkPdf = new System.Windows.Forms.CheckBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblTo
            //
            this.lblTo.AutoSize = true;
            this.lblTo.Location = new System.Drawing.Point(12, 15);
            this.lblTo.Name = "lblTo";
            this.lblTo.Text = "Para:";
            //
            // txtTo
            //
            this.txtTo.Location = new System.Drawing.Point(90, 12);
            this.txtTo.Name = "txtTo";
            this.txtTo.Size = new System.Drawing.Size(490, 20);
            this.txtTo.TabIndex = 0;
            //
            // lblCc
            //
            this.lblCc.AutoSize = true;
            this.lblCc.Location = new System.Drawing.Point(12, 41);
            this.lblCc.Name = "lblCc";
            this.lblCc.Text = "Cópia:";
            //
            // txtCc
            //
            this.txtCc.Location = new System.Drawing.Point(90, 38);
            this.txtCc.Name = "txtCc";
            this.txtCc.Size = new System.Drawing.Size(490, 20);
            this.txtCc.TabIndex = 1;
            //
            // lblSubject
            //
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(12, 67);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Text = "Assunto:";
            //
            // txtSubject
            //
            this.txtSubject.Location = new System.Drawing.Point(90, 64);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(490, 20);
            this.txtSubject.TabIndex = 2;
            //
            // lblBody
            //
            this.lblBody.AutoSize = true;
            this.lblBody.Location = new System.Drawing.Point(12, 93);
            this.lblBody.Name = "lblBody";
            this.lblBody.Text = "Mensagem:";
            //
            // txtBody
            //
            this.txtBody.Location = new System.Drawing.Point(90, 90);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtBody.Size = new System.Drawing.Size(490, 80);
            this.txtBody.TabIndex = 3;
            //
            // lblDocs
            //
            this.lblDocs.AutoSize = true;
            this.lblDocs.Location = new System.Drawing.Point(12, 180);
            this.lblDocs.Name = "lblDocs";
            this.lblDocs.Text = "Documentos:";
            //
            // lsvDocs
            //
            this.lsvDocs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colChave, this.colNum, this.colEmit });
            this.lsvDocs.FullRowSelect = true;
            this.lsvDocs.HideSelection = false;
            this.lsvDocs.Location = new System.Drawing.Point(12, 198);
            this.lsvDocs.Name = "lsvDocs";
            this.lsvDocs.Size = new System.Drawing.Size(568, 150);
            this.lsvDocs.TabIndex = 4;
            this.lsvDocs.View = System.Windows.Forms.View.Details;
            this.colChave.Text = "Chave de acesso";
            this.colChave.Width = 315;
            this.colNum.Text = "Número/Série";
            this.colNum.Width = 85;
            this.colEmit.Text = "Emitente";
            this.colEmit.Width = 160;
            //
            // chkXml
            //
            this.chkXml.AutoSize = true;
            this.chkXml.Checked = true;
            this.chkXml.Location = new System.Drawing.Point(12, 358);
            this.chkXml.Name = "chkXml";
            this.chkXml.TabIndex = 5;
            this.chkXml.Text = "Anexar XML";
            //
            // chkPdf
            //
            this.chkPdf.AutoSize = true;
            this.chkPdf.Location = new System.Drawing.Point(120, 358);
            this.chkPdf.Name = "chkPdf";
            this.chkPdf.TabIndex = 6;
            this.chkPdf.Text = "Anexar PDF";
            //
            // lblStatus
            //
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 392);
            this.lblStatus.Name = "lblStatus";
            //
            // btnSend
            //
            this.btnSend.Location = new System.Drawing.Point(424, 386);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 25);
            this.btnSend.TabIndex = 7;
            this.btnSend.Text = "Enviar";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(505, 386);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // frmDocSend
            //
            this.AcceptButton = this.btnSend;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(592, 423);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblTo, this.txtTo, this.lblCc, this.txtCc, this.lblSubject, this.txtSubject, this.lblBody, this.txtBody, this.lblDocs, this.lsvDocs, this.chkXml, this.chkPdf, this.lblStatus, this.btnSend, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDocSend";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enviar Documentos por E-mail";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.TextBox txtTo;
        private System.Windows.Forms.Label lblCc;
        private System.Windows.Forms.TextBox txtCc;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label lblBody;
        private System.Windows.Forms.TextBox txtBody;
        private System.Windows.Forms.Label lblDocs;
        private System.Windows.Forms.ListView lsvDocs;
        private System.Windows.Forms.ColumnHeader colChave;
        private System.Windows.Forms.ColumnHeader colNum;
        private System.Windows.Forms.ColumnHeader colEmit;
        private System.Windows.Forms.CheckBox chkXml;
        private System.Windows.Forms.CheckBox chkPdf;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;
    }
}
