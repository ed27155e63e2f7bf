namespace Monitor
{
    partial class frmPanelInvoiceIssued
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
            this.picInvoiceIssued = new System.Windows.Forms.PictureBox();
            this.btnViewInvoices = new System.Windows.Forms.Button();
            this.lbMessage = new System.Windows.Forms.Label();
            this.lbMessageBold = new System.Windows.Forms.Label();
            this.btClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picInvoiceIssued)).BeginInit();
            this.SuspendLayout();
            // 
            // picInvoiceIssued
            // 
            this.picInvoiceIssued.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.picInvoiceIssued.Image = Resources.order_info_outline24x24;
            this.picInvoiceIssued.Location = new System.Drawing.Point(16, 12);
            this.picInvoiceIssued.Name = "picInvoiceIssued";
            this.picInvoiceIssued.Size = new System.Drawing.Size(20, 20);
            this.picInvoiceIssued.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picInvoiceIssued.TabIndex = 104;
            this.picInvoiceIssued.TabStop = false;
            // 
            // btnViewInvoices
            // 
            this.btnViewInvoices.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnViewInvoices.BackColor = System.Drawing.Color.White;
            this.btnViewInvoices.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.btnViewInvoices.FlatAppearance.BorderSize = 0;
            this.btnViewInvoices.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnViewInvoices.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.btnViewInvoices.Location = new System.Drawing.Point(628, 8);
            this.btnViewInvoices.Name = "btnViewInvoices";
            this.btnViewInvoices.Size = new System.Drawing.Size(100, 29);
            this.btnViewInvoices.TabIndex = 108;
            this.btnViewInvoices.Text = "Ver Faturas";
            this.btnViewInvoices.UseVisualStyleBackColor = false;
            this.btnViewInvoices.Click += new System.EventHandler(this.btnViewInvoices_Click);
            // 
            // lbMessage
            // 
            this.lbMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lbMessage.AutoSize = true;
            this.lbMessage.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lbMessage.ForeColor = System.Drawing.Color.FromArgb(1, 67, 97);
            this.lbMessage.Location = new System.Drawing.Point(166, 15);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(365, 13);
            this.lbMessage.TabIndex = 110;
            this.lbMessage.Text = "suas faturas foram emitidas e estão disponíveis para consulta.";
            // 
            // lbMessageBold
            // 
            this.lbMessageBold.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lbMessageBold.AutoSize = true;
            this.lbMessageBold.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lbMessageBold.ForeColor = System.Drawing.Color.FromArgb(1, 67, 97);
            this.lbMessageBold.Location = new System.Drawing.Point(49, 15);
            this.lbMessageBold.Name = "lbMessageBold";
            this.lbMessageBold.Size = new System.Drawing.Size(121, 13);
            this.lbMessageBold.TabIndex = 109;
            this.lbMessageBold.Text = "Faturas Emitidas,";
            // 
            // btClose
            // 
            this.btClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Font = new System.Drawing.Font("Tahoma", 6F);
            this.btClose.Location = new System.Drawing.Point(754, 13);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(17, 19);
            this.btClose.TabIndex = 255;
            this.btClose.Text = "X";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // frmPanelInvoiceIssued
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(229, 246, 253);
            this.ClientSize = new System.Drawing.Size(776, 44);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.lbMessageBold);
            this.Controls.Add(this.btnViewInvoices);
            this.Controls.Add(this.picInvoiceIssued);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmPanelInvoiceIssued";
            this.Text = "frmPanelUserStatus";
            this.Load += new System.EventHandler(this.frmPanelInvoiceIssued_Load);
            this.Leave += new System.EventHandler(this.frmPanelInvoiceIssued_Leave);
            ((System.ComponentModel.ISupportInitialize)(this.picInvoiceIssued)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox picInvoiceIssued;
        private System.Windows.Forms.Button btnViewInvoices;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Label lbMessageBold;
        private System.Windows.Forms.Button btClose;
    }
}
