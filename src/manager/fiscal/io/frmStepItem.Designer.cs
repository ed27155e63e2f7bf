namespace manager.fiscal.io
{
    partial class frmStepItem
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStepItem));
            this.btSalvar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.imageList01 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lbName = new System.Windows.Forms.Label();
            this.checkActive = new System.Windows.Forms.CheckBox();
            this.lbActive = new System.Windows.Forms.Label();
            this.btNewTag = new System.Windows.Forms.Button();
            this.dropdownTag = new System.Windows.Forms.ComboBox();
            this.checkReqDriver = new System.Windows.Forms.CheckBox();
            this.checkReqTruck = new System.Windows.Forms.CheckBox();
            this.checkStatusQuery = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lbReqDriver = new System.Windows.Forms.Label();
            this.lbReqTruck = new System.Windows.Forms.Label();
            this.lbStatusQuery = new System.Windows.Forms.Label();
            this.lbStatusSave = new System.Windows.Forms.Label();
            this.checkTruckOpt = new System.Windows.Forms.CheckBox();
            this.lbTruckOpt = new System.Windows.Forms.Label();
            this.checkDriverOpt = new System.Windows.Forms.CheckBox();
            this.lbDriverOpt = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btSalvar
            // 
            this.btSalvar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSalvar.Location = new System.Drawing.Point(435, 216);
            this.btSalvar.Name = "btSalvar";
            this.btSalvar.Size = new System.Drawing.Size(110, 35);
            this.btSalvar.TabIndex = 9;
            this.btSalvar.Text = "&Confirmar";
            this.btSalvar.UseVisualStyleBackColor = true;
            this.btSalvar.Click += new System.EventHandler(this.btSalvar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancelar.Location = new System.Drawing.Point(6, 216);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(110, 35);
            this.btCancelar.TabIndex = 10;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label3.Location = new System.Drawing.Point(7, 206);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(538, 3);
            this.label3.TabIndex = 136;
            // 
            // imageList01
            // 
            this.imageList01.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList01.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList01.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.checkDriverOpt);
            this.panel1.Controls.Add(this.lbDriverOpt);
            this.panel1.Controls.Add(this.checkTruckOpt);
            this.panel1.Controls.Add(this.lbTruckOpt);
            this.panel1.Controls.Add(this.txtName);
            this.panel1.Controls.Add(this.lbName);
            this.panel1.Controls.Add(this.checkActive);
            this.panel1.Controls.Add(this.lbActive);
            this.panel1.Controls.Add(this.btNewTag);
            this.panel1.Controls.Add(this.dropdownTag);
            this.panel1.Controls.Add(this.checkReqDriver);
            this.panel1.Controls.Add(this.checkReqTruck);
            this.panel1.Controls.Add(this.checkStatusQuery);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.lbReqDriver);
            this.panel1.Controls.Add(this.lbReqTruck);
            this.panel1.Controls.Add(this.lbStatusQuery);
            this.panel1.Controls.Add(this.lbStatusSave);
            this.panel1.Location = new System.Drawing.Point(7, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(538, 195);
            this.panel1.TabIndex = 137;
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(74, 14);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(342, 21);
            this.txtName.TabIndex = 0;
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.Location = new System.Drawing.Point(10, 18);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(45, 13);
            this.lbName.TabIndex = 257;
            this.lbName.Tag = "";
            this.lbName.Text = "Nome:";
            this.lbName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkActive
            // 
            this.checkActive.AutoSize = true;
            this.checkActive.Checked = true;
            this.checkActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkActive.Location = new System.Drawing.Point(225, 49);
            this.checkActive.Name = "checkActive";
            this.checkActive.Size = new System.Drawing.Size(15, 14);
            this.checkActive.TabIndex = 1;
            this.checkActive.UseVisualStyleBackColor = true;
            // 
            // lbActive
            // 
            this.lbActive.AutoSize = true;
            this.lbActive.Location = new System.Drawing.Point(10, 47);
            this.lbActive.Name = "lbActive";
            this.lbActive.Size = new System.Drawing.Size(41, 13);
            this.lbActive.TabIndex = 255;
            this.lbActive.Tag = "";
            this.lbActive.Text = "Ativo:";
            this.lbActive.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btNewTag
            // 
            this.btNewTag.Location = new System.Drawing.Point(427, 154);
            this.btNewTag.Name = "btNewTag";
            this.btNewTag.Size = new System.Drawing.Size(88, 23);
            this.btNewTag.TabIndex = 8;
            this.btNewTag.Text = "Criar Nova ...";
            this.btNewTag.UseVisualStyleBackColor = true;
            this.btNewTag.Click += new System.EventHandler(this.btNewTag_Click);
            // 
            // dropdownTag
            // 
            this.dropdownTag.FormattingEnabled = true;
            this.dropdownTag.Location = new System.Drawing.Point(74, 155);
            this.dropdownTag.Name = "dropdownTag";
            this.dropdownTag.Size = new System.Drawing.Size(342, 21);
            this.dropdownTag.TabIndex = 7;
            this.dropdownTag.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dropdownTag_KeyPress);
            // 
            // checkReqDriver
            // 
            this.checkReqDriver.AutoSize = true;
            this.checkReqDriver.Location = new System.Drawing.Point(225, 127);
            this.checkReqDriver.Name = "checkReqDriver";
            this.checkReqDriver.Size = new System.Drawing.Size(15, 14);
            this.checkReqDriver.TabIndex = 5;
            this.checkReqDriver.UseVisualStyleBackColor = true;
            // 
            // checkReqTruck
            // 
            this.checkReqTruck.AutoSize = true;
            this.checkReqTruck.Location = new System.Drawing.Point(225, 99);
            this.checkReqTruck.Name = "checkReqTruck";
            this.checkReqTruck.Size = new System.Drawing.Size(15, 14);
            this.checkReqTruck.TabIndex = 3;
            this.checkReqTruck.UseVisualStyleBackColor = true;
            // 
            // checkStatusQuery
            // 
            this.checkStatusQuery.AutoSize = true;
            this.checkStatusQuery.Location = new System.Drawing.Point(225, 75);
            this.checkStatusQuery.Name = "checkStatusQuery";
            this.checkStatusQuery.Size = new System.Drawing.Size(15, 14);
            this.checkStatusQuery.TabIndex = 2;
            this.checkStatusQuery.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 158);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 13);
            this.label7.TabIndex = 247;
            this.label7.Tag = "";
            this.label7.Text = "Etiqueta:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbReqDriver
            // 
            this.lbReqDriver.AutoSize = true;
            this.lbReqDriver.Location = new System.Drawing.Point(10, 129);
            this.lbReqDriver.Name = "lbReqDriver";
            this.lbReqDriver.Size = new System.Drawing.Size(114, 13);
            this.lbReqDriver.TabIndex = 246;
            this.lbReqDriver.Tag = "";
            this.lbReqDriver.Text = "Solicitar Motorista:";
            this.lbReqDriver.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbReqTruck
            // 
            this.lbReqTruck.AutoSize = true;
            this.lbReqTruck.Location = new System.Drawing.Point(10, 100);
            this.lbReqTruck.Name = "lbReqTruck";
            this.lbReqTruck.Size = new System.Drawing.Size(120, 13);
            this.lbReqTruck.TabIndex = 245;
            this.lbReqTruck.Tag = "";
            this.lbReqTruck.Text = "Solicitar Caminhão:";
            this.lbReqTruck.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbStatusQuery
            // 
            this.lbStatusQuery.AutoSize = true;
            this.lbStatusQuery.Location = new System.Drawing.Point(10, 74);
            this.lbStatusQuery.Name = "lbStatusQuery";
            this.lbStatusQuery.Size = new System.Drawing.Size(102, 13);
            this.lbStatusQuery.TabIndex = 243;
            this.lbStatusQuery.Tag = "";
            this.lbStatusQuery.Text = "Consulta Status:";
            this.lbStatusQuery.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbStatusSave
            // 
            this.lbStatusSave.Location = new System.Drawing.Point(10, 210);
            this.lbStatusSave.Name = "lbStatusSave";
            this.lbStatusSave.Size = new System.Drawing.Size(518, 13);
            this.lbStatusSave.TabIndex = 240;
            this.lbStatusSave.Tag = "";
            this.lbStatusSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbStatusSave.Visible = false;
            // 
            // checkTruckOpt
            // 
            this.checkTruckOpt.AutoSize = true;
            this.checkTruckOpt.Location = new System.Drawing.Point(398, 99);
            this.checkTruckOpt.Name = "checkTruckOpt";
            this.checkTruckOpt.Size = new System.Drawing.Size(15, 14);
            this.checkTruckOpt.TabIndex = 4;
            this.checkTruckOpt.UseVisualStyleBackColor = true;
            // 
            // lbTruckOpt
            // 
            this.lbTruckOpt.AutoSize = true;
            this.lbTruckOpt.Location = new System.Drawing.Point(325, 100);
            this.lbTruckOpt.Name = "lbTruckOpt";
            this.lbTruckOpt.Size = new System.Drawing.Size(65, 13);
            this.lbTruckOpt.TabIndex = 259;
            this.lbTruckOpt.Tag = "";
            this.lbTruckOpt.Text = "Opcional :";
            this.lbTruckOpt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkDriverOpt
            // 
            this.checkDriverOpt.AutoSize = true;
            this.checkDriverOpt.Location = new System.Drawing.Point(398, 128);
            this.checkDriverOpt.Name = "checkDriverOpt";
            this.checkDriverOpt.Size = new System.Drawing.Size(15, 14);
            this.checkDriverOpt.TabIndex = 6;
            this.checkDriverOpt.UseVisualStyleBackColor = true;
            // 
            // lbDriverOpt
            // 
            this.lbDriverOpt.AutoSize = true;
            this.lbDriverOpt.Location = new System.Drawing.Point(325, 129);
            this.lbDriverOpt.Name = "lbDriverOpt";
            this.lbDriverOpt.Size = new System.Drawing.Size(65, 13);
            this.lbDriverOpt.TabIndex = 261;
            this.lbDriverOpt.Tag = "";
            this.lbDriverOpt.Text = "Opcional :";
            this.lbDriverOpt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // frmStepItem
            // 
            this.AcceptButton = this.btSalvar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(553, 258);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btSalvar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmStepItem";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Seleção de Etapas";
            this.Load += new System.EventHandler(this.frmProcStepItem_Load);
            this.Shown += new System.EventHandler(this.frmStepItem_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btSalvar;
        private System.Windows.Forms.Button btCancelar;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ImageList imageList01;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbStatusSave;
        private System.Windows.Forms.Label lbReqDriver;
        private System.Windows.Forms.Label lbReqTruck;
        private System.Windows.Forms.Label lbStatusQuery;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox checkReqDriver;
        private System.Windows.Forms.CheckBox checkReqTruck;
        private System.Windows.Forms.CheckBox checkStatusQuery;
        private System.Windows.Forms.Button btNewTag;
        private System.Windows.Forms.ComboBox dropdownTag;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.CheckBox checkActive;
        private System.Windows.Forms.Label lbActive;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.CheckBox checkDriverOpt;
        private System.Windows.Forms.Label lbDriverOpt;
        private System.Windows.Forms.CheckBox checkTruckOpt;
        private System.Windows.Forms.Label lbTruckOpt;
    }
}
