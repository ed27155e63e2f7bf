namespace Monitor
{
    partial class frmDatabaseStep03
    {
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txDbaName;
        private System.Windows.Forms.Label lbDbaName;
        private System.Windows.Forms.Button btDbaTest;
        private System.Windows.Forms.Label lbDbaPort;
        private System.Windows.Forms.TextBox txDbaPassword;
        private System.Windows.Forms.TextBox txDbaUserId;
        private System.Windows.Forms.TextBox txDbaPort;
        private System.Windows.Forms.TextBox txDbaServer;
        private System.Windows.Forms.Label lbFtp_Password;
        private System.Windows.Forms.Label lbFtp_UserId;
        private System.Windows.Forms.Label lbDbaServer;
        private System.Windows.Forms.Label lbInstruction;
        private System.Windows.Forms.Label lbDbaNote02;
        private System.Windows.Forms.Label lbDbaNote01;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txDbaConStr;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox ckDbaRecreate;
        private System.Windows.Forms.TextBox txDbaService;
        private System.Windows.Forms.Label lbDbaService;
        private System.Windows.Forms.CheckBox ckDbaCreate;

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDatabaseStep03));
            this.panel1 = new System.Windows.Forms.Panel();
            this.txDbaService = new System.Windows.Forms.TextBox();
            this.lbDbaService = new System.Windows.Forms.Label();
            this.ckDbaCreate = new System.Windows.Forms.CheckBox();
            this.ckDbaRecreate = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txDbaConStr = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbDbaNote02 = new System.Windows.Forms.Label();
            this.lbDbaNote01 = new System.Windows.Forms.Label();
            this.lbInstruction = new System.Windows.Forms.Label();
            this.txDbaName = new System.Windows.Forms.TextBox();
            this.lbDbaName = new System.Windows.Forms.Label();
            this.btDbaTest = new System.Windows.Forms.Button();
            this.lbDbaPort = new System.Windows.Forms.Label();
            this.txDbaPassword = new System.Windows.Forms.TextBox();
            this.txDbaUserId = new System.Windows.Forms.TextBox();
            this.txDbaPort = new System.Windows.Forms.TextBox();
            this.txDbaServer = new System.Windows.Forms.TextBox();
            this.lbFtp_Password = new System.Windows.Forms.Label();
            this.lbFtp_UserId = new System.Windows.Forms.Label();
            this.lbDbaServer = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lbTitle = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.txDbaService);
            this.panel1.Controls.Add(this.lbDbaService);
            this.panel1.Controls.Add(this.ckDbaCreate);
            this.panel1.Controls.Add(this.ckDbaRecreate);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.txDbaConStr);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.lbDbaNote02);
            this.panel1.Controls.Add(this.lbDbaNote01);
            this.panel1.Controls.Add(this.lbInstruction);
            this.panel1.Controls.Add(this.txDbaName);
            this.panel1.Controls.Add(this.lbDbaName);
            this.panel1.Controls.Add(this.btDbaTest);
            this.panel1.Controls.Add(this.lbDbaPort);
            this.panel1.Controls.Add(this.txDbaPassword);
            this.panel1.Controls.Add(this.txDbaUserId);
            this.panel1.Controls.Add(this.txDbaPort);
            this.panel1.Controls.Add(this.txDbaServer);
            this.panel1.Controls.Add(this.lbFtp_Password);
            this.panel1.Controls.Add(this.lbFtp_UserId);
            this.panel1.Controls.Add(this.lbDbaServer);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label13);
            this.panel1.Controls.Add(this.lbTitle);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Font = new System.Drawing.Font("Tahoma", 9F);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(641, 430);
            this.panel1.TabIndex = 83;
            // 
            // txDbaService
            // 
            this.txDbaService.Location = new System.Drawing.Point(399, 132);
            this.txDbaService.Name = "txDbaService";
            this.txDbaService.Size = new System.Drawing.Size(111, 22);
            this.txDbaService.TabIndex = 5;
            this.txDbaService.Tag = "";
            // 
            // lbDbaService
            // 
            this.lbDbaService.AutoSize = true;
            this.lbDbaService.Location = new System.Drawing.Point(361, 135);
            this.lbDbaService.Name = "lbDbaService";
            this.lbDbaService.Size = new System.Drawing.Size(34, 14);
            this.lbDbaService.TabIndex = 207;
            this.lbDbaService.Tag = "";
            this.lbDbaService.Text = "SID :";
            // 
            // ckDbaCreate
            // 
            this.ckDbaCreate.AutoSize = true;
            this.ckDbaCreate.Checked = true;
            this.ckDbaCreate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckDbaCreate.Location = new System.Drawing.Point(22, 208);
            this.ckDbaCreate.Name = "ckDbaCreate";
            this.ckDbaCreate.Size = new System.Drawing.Size(281, 18);
            this.ckDbaCreate.TabIndex = 8;
            this.ckDbaCreate.Text = "Criar banco de dados caso o mesmo não exista";
            this.ckDbaCreate.UseVisualStyleBackColor = true;
            // 
            // ckDbaRecreate
            // 
            this.ckDbaRecreate.AutoSize = true;
            this.ckDbaRecreate.Checked = true;
            this.ckDbaRecreate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckDbaRecreate.Location = new System.Drawing.Point(22, 232);
            this.ckDbaRecreate.Name = "ckDbaRecreate";
            this.ckDbaRecreate.Size = new System.Drawing.Size(294, 18);
            this.ckDbaRecreate.TabIndex = 9;
            this.ckDbaRecreate.Text = "Recriar o banco de dados caso o mesmo já exista";
            this.ckDbaRecreate.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(20, 166);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(190, 14);
            this.label8.TabIndex = 203;
            this.label8.Tag = "";
            this.label8.Text = "(Opcional) Parâmetros adicionais :";
            // 
            // txDbaConStr
            // 
            this.txDbaConStr.Location = new System.Drawing.Point(216, 162);
            this.txDbaConStr.Name = "txDbaConStr";
            this.txDbaConStr.Size = new System.Drawing.Size(352, 22);
            this.txDbaConStr.TabIndex = 6;
            this.txDbaConStr.Tag = "";
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label4.Location = new System.Drawing.Point(10, 325);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(620, 2);
            this.label4.TabIndex = 198;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label2.Location = new System.Drawing.Point(12, 197);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(620, 2);
            this.label2.TabIndex = 197;
            // 
            // lbDbaNote02
            // 
            this.lbDbaNote02.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lbDbaNote02.BackColor = System.Drawing.Color.White;
            this.lbDbaNote02.Font = new System.Drawing.Font("Tahoma", 8.5F);
            this.lbDbaNote02.ForeColor = System.Drawing.Color.Blue;
            this.lbDbaNote02.Location = new System.Drawing.Point(19, 288);
            this.lbDbaNote02.Name = "lbDbaNote02";
            this.lbDbaNote02.Size = new System.Drawing.Size(596, 22);
            this.lbDbaNote02.TabIndex = 194;
            this.lbDbaNote02.Text = "Nota 02 : O usuário de acesso ao banco de dados precisa de permissão para criar s" +
    "chema de dados.";
            this.lbDbaNote02.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbDbaNote01
            // 
            this.lbDbaNote01.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lbDbaNote01.BackColor = System.Drawing.Color.White;
            this.lbDbaNote01.Font = new System.Drawing.Font("Tahoma", 8.5F);
            this.lbDbaNote01.ForeColor = System.Drawing.Color.Blue;
            this.lbDbaNote01.Location = new System.Drawing.Point(19, 265);
            this.lbDbaNote01.Name = "lbDbaNote01";
            this.lbDbaNote01.Size = new System.Drawing.Size(596, 22);
            this.lbDbaNote01.TabIndex = 193;
            this.lbDbaNote01.Text = "Nota 01 : O usuário de acesso ao banco de dados precisa de permissão para criar, " +
    "alterar e excluir tabelas.";
            this.lbDbaNote01.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbInstruction
            // 
            this.lbInstruction.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lbInstruction.Location = new System.Drawing.Point(7, 35);
            this.lbInstruction.Name = "lbInstruction";
            this.lbInstruction.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.lbInstruction.Size = new System.Drawing.Size(620, 25);
            this.lbInstruction.TabIndex = 192;
            this.lbInstruction.Text = "Informe os parâmetros de conexão com banco de dados conforme instalação realizada" +
    ".";
            this.lbInstruction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txDbaName
            // 
            this.txDbaName.Location = new System.Drawing.Point(126, 132);
            this.txDbaName.Name = "txDbaName";
            this.txDbaName.Size = new System.Drawing.Size(209, 22);
            this.txDbaName.TabIndex = 4;
            this.txDbaName.Tag = "";
            // 
            // lbDbaName
            // 
            this.lbDbaName.AutoSize = true;
            this.lbDbaName.Location = new System.Drawing.Point(19, 135);
            this.lbDbaName.Name = "lbDbaName";
            this.lbDbaName.Size = new System.Drawing.Size(103, 14);
            this.lbDbaName.TabIndex = 156;
            this.lbDbaName.Tag = "";
            this.lbDbaName.Text = "Banco de Dados :";
            // 
            // btDbaTest
            // 
            this.btDbaTest.Location = new System.Drawing.Point(442, 208);
            this.btDbaTest.Name = "btDbaTest";
            this.btDbaTest.Size = new System.Drawing.Size(126, 31);
            this.btDbaTest.TabIndex = 7;
            this.btDbaTest.Tag = "";
            this.btDbaTest.Text = "&Testar conexão ...";
            this.btDbaTest.UseVisualStyleBackColor = true;
            this.btDbaTest.Click += new System.EventHandler(this.btDbaTest_Click);
            // 
            // lbDbaPort
            // 
            this.lbDbaPort.AutoSize = true;
            this.lbDbaPort.Location = new System.Drawing.Point(351, 71);
            this.lbDbaPort.Name = "lbDbaPort";
            this.lbDbaPort.Size = new System.Drawing.Size(44, 14);
            this.lbDbaPort.TabIndex = 153;
            this.lbDbaPort.Tag = "";
            this.lbDbaPort.Text = "Porta :";
            // 
            // txDbaPassword
            // 
            this.txDbaPassword.Location = new System.Drawing.Point(399, 100);
            this.txDbaPassword.Name = "txDbaPassword";
            this.txDbaPassword.PasswordChar = '*';
            this.txDbaPassword.Size = new System.Drawing.Size(169, 22);
            this.txDbaPassword.TabIndex = 3;
            this.txDbaPassword.Tag = "";
            // 
            // txDbaUserId
            // 
            this.txDbaUserId.Location = new System.Drawing.Point(126, 100);
            this.txDbaUserId.Name = "txDbaUserId";
            this.txDbaUserId.Size = new System.Drawing.Size(209, 22);
            this.txDbaUserId.TabIndex = 2;
            this.txDbaUserId.Tag = "";
            // 
            // txDbaPort
            // 
            this.txDbaPort.Location = new System.Drawing.Point(399, 68);
            this.txDbaPort.Name = "txDbaPort";
            this.txDbaPort.Size = new System.Drawing.Size(75, 22);
            this.txDbaPort.TabIndex = 1;
            this.txDbaPort.Tag = "";
            this.txDbaPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txDbaServer
            // 
            this.txDbaServer.Location = new System.Drawing.Point(126, 68);
            this.txDbaServer.Name = "txDbaServer";
            this.txDbaServer.Size = new System.Drawing.Size(209, 22);
            this.txDbaServer.TabIndex = 146;
            this.txDbaServer.Tag = "";
            // 
            // lbFtp_Password
            // 
            this.lbFtp_Password.AutoSize = true;
            this.lbFtp_Password.Location = new System.Drawing.Point(346, 103);
            this.lbFtp_Password.Name = "lbFtp_Password";
            this.lbFtp_Password.Size = new System.Drawing.Size(49, 14);
            this.lbFtp_Password.TabIndex = 152;
            this.lbFtp_Password.Tag = "";
            this.lbFtp_Password.Text = "Senha :";
            // 
            // lbFtp_UserId
            // 
            this.lbFtp_UserId.AutoSize = true;
            this.lbFtp_UserId.Location = new System.Drawing.Point(68, 103);
            this.lbFtp_UserId.Name = "lbFtp_UserId";
            this.lbFtp_UserId.Size = new System.Drawing.Size(54, 14);
            this.lbFtp_UserId.TabIndex = 151;
            this.lbFtp_UserId.Tag = "";
            this.lbFtp_UserId.Text = "Usuário :";
            // 
            // lbDbaServer
            // 
            this.lbDbaServer.AutoSize = true;
            this.lbDbaServer.Location = new System.Drawing.Point(63, 71);
            this.lbDbaServer.Name = "lbDbaServer";
            this.lbDbaServer.Size = new System.Drawing.Size(59, 14);
            this.lbDbaServer.TabIndex = 0;
            this.lbDbaServer.Tag = "";
            this.lbDbaServer.Text = "Servidor :";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label3.Location = new System.Drawing.Point(10, 30);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(620, 2);
            this.label3.TabIndex = 103;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label13.ForeColor = System.Drawing.Color.Blue;
            this.label13.Location = new System.Drawing.Point(71, 8);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(0, 14);
            this.label13.TabIndex = 90;
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lbTitle.ForeColor = System.Drawing.Color.Blue;
            this.lbTitle.Location = new System.Drawing.Point(5, 8);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(460, 14);
            this.lbTitle.TabIndex = 89;
            this.lbTitle.Text = "Passo 03) Conexão com o software de banco de dados [ ##DBADESC## ]";
            // 
            // frmDatabaseStep03
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(641, 430);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmDatabaseStep03";
            this.Text = "frmStartupStep01";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
