namespace Monitor
{
    partial class frmDocUpload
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
            this.lblInfo = new System.Windows.Forms.Label();
            this.lsvFiles = new System.Windows.Forms.ListView();
            this.colFile = new System.Windows.Forms.ColumnHeader();
            this.colResult = new System.Windows.Forms.ColumnHeader();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.ofdFiles = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            //
            // lblInfo
            //
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Text = "Arquivos XML de documentos e eventos, ou arquivos ZIP com XML:";
            //
            // lsvFiles
            //
            this.lsvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colFile, this.colResult });
            this.lsvFiles.FullRowSelect = true;
            this.lsvFiles.HideSelection = false;
            this.lsvFiles.Location = new System.Drawing.Point(12, 32);
            this.lsvFiles.Name = "lsvFiles";
            this.lsvFiles.Size = new System.Drawing.Size(568, 260);
            this.lsvFiles.TabIndex = 0;
            this.lsvFiles.View = System.Windows.Forms.View.Details;
            this.colFile.Text = "Arquivo";
            this.colFile.Width = 250;
            this.colResult.Text = "Situação";
            this.colResult.Width = 310;
            //
            // lblStatus
            //
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 305);
            this.lblStatus.Name = "lblStatus";
            //
            // btnAdd
            //
            this.btnAdd.Location = new System.Drawing.Point(262, 300);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(140, 25);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Adicionar arquivos...";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            //
            // btnImport
            //
            this.btnImport.Location = new System.Drawing.Point(408, 300);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(85, 25);
            this.btnImport.TabIndex = 2;
            this.btnImport.Text = "Importar";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            //
            // btnClose
            //
            this.btnClose.Location = new System.Drawing.Point(499, 300);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(81, 25);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Fechar";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            //
            // ofdFiles
            //
            this.ofdFiles.Filter = "XML e ZIP (*.xml;*.zip)|*.xml;*.zip|Todos os arquivos (*.*)|*.*";
            this.ofdFiles.Multiselect = true;
            this.ofdFiles.Title = "Importar documentos";
            //
            // frmDocUpload
            //
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(592, 337);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblInfo, this.lsvFiles, this.lblStatus, this.btnAdd, this.btnImport, this.btnClose });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDocUpload";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Importar Documentos (XML e ZIP)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.ListView lsvFiles;
        private System.Windows.Forms.ColumnHeader colFile;
        private System.Windows.Forms.ColumnHeader colResult;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.OpenFileDialog ofdFiles;
    }
}
