namespace manager.fiscal.io
{
    partial class frmTruckCreate
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTruckCreate));
            this.btConfirmar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.imageList01 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.txTransp = new System.Windows.Forms.TextBox();
            this.txPlaca = new System.Windows.Forms.TextBox();
            this.lbModel = new System.Windows.Forms.Label();
            this.lbPlaca = new System.Windows.Forms.Label();
            this.txModel = new System.Windows.Forms.TextBox();
            this.lbTransp = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btConfirmar
            // 
            this.btConfirmar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btConfirmar.Location = new System.Drawing.Point(502, 173);
            this.btConfirmar.Name = "btConfirmar";
            this.btConfirmar.Size = new System.Drawing.Size(90, 34);
            this.btConfirmar.TabIndex = 3;
            this.btConfirmar.Text = "&Salvar";
            this.btConfirmar.UseVisualStyleBackColor = true;
            this.btConfirmar.Click += new System.EventHandler(this.btConfirmar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Location = new System.Drawing.Point(7, 173);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(90, 34);
            this.btCancelar.TabIndex = 4;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label3.Location = new System.Drawing.Point(7, 163);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(585, 3);
            this.label3.TabIndex = 136;
            // 
            // imageList01
            // 
            this.imageList01.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList01.ImageStream")));
            this.imageList01.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList01.Images.SetKeyName(0, "image_default.jpg");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.txTransp);
            this.panel1.Controls.Add(this.txPlaca);
            this.panel1.Controls.Add(this.lbModel);
            this.panel1.Controls.Add(this.lbPlaca);
            this.panel1.Controls.Add(this.txModel);
            this.panel1.Controls.Add(this.lbTransp);
            this.panel1.Location = new System.Drawing.Point(7, 7);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(585, 149);
            this.panel1.TabIndex = 138;
            // 
            // txTransp
            // 
            this.txTransp.Location = new System.Drawing.Point(121, 59);
            this.txTransp.MaxLength = 150;
            this.txTransp.Name = "txTransp";
            this.txTransp.Size = new System.Drawing.Size(448, 21);
            this.txTransp.TabIndex = 1;
            // 
            // txPlaca
            // 
            this.txPlaca.Location = new System.Drawing.Point(121, 21);
            this.txPlaca.MaxLength = 20;
            this.txPlaca.Name = "txPlaca";
            this.txPlaca.Size = new System.Drawing.Size(156, 21);
            this.txPlaca.TabIndex = 0;
            // 
            // lbModel
            // 
            this.lbModel.AutoSize = true;
            this.lbModel.Location = new System.Drawing.Point(59, 101);
            this.lbModel.Name = "lbModel";
            this.lbModel.Size = new System.Drawing.Size(56, 13);
            this.lbModel.TabIndex = 5;
            this.lbModel.Text = "Modelo :";
            // 
            // lbPlaca
            // 
            this.lbPlaca.AutoSize = true;
            this.lbPlaca.Location = new System.Drawing.Point(69, 24);
            this.lbPlaca.Name = "lbPlaca";
            this.lbPlaca.Size = new System.Drawing.Size(46, 13);
            this.lbPlaca.TabIndex = 2;
            this.lbPlaca.Text = "Placa :";
            // 
            // txModel
            // 
            this.txModel.Location = new System.Drawing.Point(121, 98);
            this.txModel.MaxLength = 200;
            this.txModel.Name = "txModel";
            this.txModel.Size = new System.Drawing.Size(448, 21);
            this.txModel.TabIndex = 2;
            // 
            // lbTransp
            // 
            this.lbTransp.AutoSize = true;
            this.lbTransp.Location = new System.Drawing.Point(12, 62);
            this.lbTransp.Name = "lbTransp";
            this.lbTransp.Size = new System.Drawing.Size(103, 13);
            this.lbTransp.TabIndex = 0;
            this.lbTransp.Text = "Transportadora :";
            // 
            // frmTruckCreate
            // 
            this.AcceptButton = this.btConfirmar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(599, 213);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConfirmar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTruckCreate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Caminhão - Controle de Processos";
            this.Load += new System.EventHandler(this.frmTruckCreate_Load);
            this.Shown += new System.EventHandler(this.frmTruckCreate_Shown);
            this.Leave += new System.EventHandler(this.frmTruckCreate_Leave);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button btConfirmar;
        private System.Windows.Forms.Button btCancelar;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ImageList imageList01;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txModel;
        private System.Windows.Forms.Label lbTransp;
        private System.Windows.Forms.Label lbModel;
        private System.Windows.Forms.Label lbPlaca;
        private System.Windows.Forms.TextBox txTransp;
        private System.Windows.Forms.TextBox txPlaca;
    }
}
