namespace Monitor {

    partial class frmSalesAction_bkp {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSalesAction_bkp));
            this.PanelLeft = new System.Windows.Forms.Panel();
            this.picRocket = new System.Windows.Forms.PictureBox();
            this.btCallPrice = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lbTitleDefault = new System.Windows.Forms.Label();
            this.PanelRight = new System.Windows.Forms.Panel();
            this.btClose = new System.Windows.Forms.Button();
            this.btPlan03 = new System.Windows.Forms.Button();
            this.lbPlans = new System.Windows.Forms.Label();
            this.btPlan02 = new System.Windows.Forms.Button();
            this.lbDescFunc = new System.Windows.Forms.Label();
            this.btPlan01 = new System.Windows.Forms.Button();
            this.lbLongText = new System.Windows.Forms.Label();
            this.btTrialActivation = new System.Windows.Forms.Button();
            this.lbTrialActivation01 = new System.Windows.Forms.Label();
            this.lbTrialActivation02 = new System.Windows.Forms.Label();
            this.PanelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picRocket)).BeginInit();
            this.PanelRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelLeft
            // 
            this.PanelLeft.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.PanelLeft.BackColor = System.Drawing.Color.White;
            this.PanelLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelLeft.Controls.Add(this.picRocket);
            this.PanelLeft.Controls.Add(this.btCallPrice);
            this.PanelLeft.Controls.Add(this.label1);
            this.PanelLeft.Controls.Add(this.lbTitleDefault);
            this.PanelLeft.Location = new System.Drawing.Point(96, 49);
            this.PanelLeft.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.PanelLeft.Name = "PanelLeft";
            this.PanelLeft.Size = new System.Drawing.Size(371, 364);
            this.PanelLeft.TabIndex = 93;
            // 
            // picRocket
            // 
            this.picRocket.Image = global::Monitor.Resources.image_rocket_original;
            this.picRocket.Location = new System.Drawing.Point(282, 278);
            this.picRocket.Name = "picRocket";
            this.picRocket.Size = new System.Drawing.Size(47, 47);
            this.picRocket.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picRocket.TabIndex = 6;
            this.picRocket.TabStop = false;
            this.picRocket.Click += new System.EventHandler(this.picRocket_Click);
            // 
            // btCallPrice
            // 
            this.btCallPrice.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btCallPrice.BackColor = System.Drawing.SystemColors.Highlight;
            this.btCallPrice.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.btCallPrice.ForeColor = System.Drawing.Color.White;
            this.btCallPrice.Location = new System.Drawing.Point(86, 278);
            this.btCallPrice.Name = "btCallPrice";
            this.btCallPrice.Size = new System.Drawing.Size(189, 45);
            this.btCallPrice.TabIndex = 5;
            this.btCallPrice.Text = "Conheça os planos";
            this.btCallPrice.UseVisualStyleBackColor = false;
            this.btCallPrice.Click += new System.EventHandler(this.btCallPrice_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F);
            this.label1.ForeColor = System.Drawing.Color.Gray;
            this.label1.Location = new System.Drawing.Point(48, 101);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(275, 112);
            this.label1.TabIndex = 4;
            this.label1.Text = "Cada plano possui uma lista de funcionalidades adicionais e suporte técnico especial";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbTitleDefault
            // 
            this.lbTitleDefault.Font = new System.Drawing.Font("Tahoma", 15F);
            this.lbTitleDefault.ForeColor = System.Drawing.Color.Gray;
            this.lbTitleDefault.Location = new System.Drawing.Point(48, 24);
            this.lbTitleDefault.Margin = new System.Windows.Forms.Padding(0);
            this.lbTitleDefault.Name = "lbTitleDefault";
            this.lbTitleDefault.Size = new System.Drawing.Size(275, 67);
            this.lbTitleDefault.TabIndex = 3;
            this.lbTitleDefault.Text = "Economize tempo e ganhe produtividade";
            this.lbTitleDefault.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PanelRight
            // 
            this.PanelRight.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.PanelRight.BackColor = System.Drawing.SystemColors.Highlight;
            this.PanelRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelRight.Controls.Add(this.btClose);
            this.PanelRight.Controls.Add(this.btPlan03);
            this.PanelRight.Controls.Add(this.lbPlans);
            this.PanelRight.Controls.Add(this.btPlan02);
            this.PanelRight.Controls.Add(this.lbDescFunc);
            this.PanelRight.Controls.Add(this.btPlan01);
            this.PanelRight.Controls.Add(this.lbLongText);
            this.PanelRight.Location = new System.Drawing.Point(466, 49);
            this.PanelRight.Name = "PanelRight";
            this.PanelRight.Size = new System.Drawing.Size(398, 364);
            this.PanelRight.TabIndex = 92;
            // 
            // btClose
            // 
            this.btClose.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btClose.BackColor = System.Drawing.Color.White;
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.btClose.ForeColor = System.Drawing.Color.Black;
            this.btClose.Location = new System.Drawing.Point(1, 1);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(34, 30);
            this.btClose.TabIndex = 98;
            this.btClose.Text = "X";
            this.btClose.UseVisualStyleBackColor = false;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btPlan03
            // 
            this.btPlan03.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btPlan03.BackColor = System.Drawing.Color.Orange;
            this.btPlan03.FlatAppearance.BorderSize = 10;
            this.btPlan03.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.btPlan03.ForeColor = System.Drawing.Color.White;
            this.btPlan03.Location = new System.Drawing.Point(273, 280);
            this.btPlan03.Name = "btPlan03";
            this.btPlan03.Size = new System.Drawing.Size(105, 43);
            this.btPlan03.TabIndex = 99;
            this.btPlan03.Text = "OURO";
            this.btPlan03.UseVisualStyleBackColor = false;
            this.btPlan03.Click += new System.EventHandler(this.btPlan03_Click);
            // 
            // lbPlans
            // 
            this.lbPlans.Font = new System.Drawing.Font("Tahoma", 12F);
            this.lbPlans.ForeColor = System.Drawing.Color.White;
            this.lbPlans.Location = new System.Drawing.Point(5, 235);
            this.lbPlans.Margin = new System.Windows.Forms.Padding(0);
            this.lbPlans.Name = "lbPlans";
            this.lbPlans.Size = new System.Drawing.Size(389, 38);
            this.lbPlans.TabIndex = 102;
            this.lbPlans.Text = "Disponível nos planos ";
            this.lbPlans.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btPlan02
            // 
            this.btPlan02.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btPlan02.BackColor = System.Drawing.Color.Orange;
            this.btPlan02.FlatAppearance.BorderSize = 10;
            this.btPlan02.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.btPlan02.ForeColor = System.Drawing.Color.White;
            this.btPlan02.Location = new System.Drawing.Point(149, 280);
            this.btPlan02.Name = "btPlan02";
            this.btPlan02.Size = new System.Drawing.Size(105, 43);
            this.btPlan02.TabIndex = 98;
            this.btPlan02.Text = "PRATA";
            this.btPlan02.UseVisualStyleBackColor = false;
            this.btPlan02.Click += new System.EventHandler(this.btPlan02_Click);
            // 
            // lbDescFunc
            // 
            this.lbDescFunc.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lbDescFunc.ForeColor = System.Drawing.Color.White;
            this.lbDescFunc.Location = new System.Drawing.Point(54, 24);
            this.lbDescFunc.Margin = new System.Windows.Forms.Padding(0);
            this.lbDescFunc.Name = "lbDescFunc";
            this.lbDescFunc.Size = new System.Drawing.Size(303, 67);
            this.lbDescFunc.TabIndex = 101;
            this.lbDescFunc.Text = "Visualizar documentos por EMPRESA";
            this.lbDescFunc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btPlan01
            // 
            this.btPlan01.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btPlan01.BackColor = System.Drawing.Color.Orange;
            this.btPlan01.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.btPlan01.ForeColor = System.Drawing.Color.White;
            this.btPlan01.Location = new System.Drawing.Point(25, 280);
            this.btPlan01.Name = "btPlan01";
            this.btPlan01.Size = new System.Drawing.Size(105, 43);
            this.btPlan01.TabIndex = 97;
            this.btPlan01.Text = "BRONZE";
            this.btPlan01.UseVisualStyleBackColor = false;
            this.btPlan01.Click += new System.EventHandler(this.btPlan01_Click);
            // 
            // lbLongText
            // 
            this.lbLongText.Font = new System.Drawing.Font("Tahoma", 12F);
            this.lbLongText.ForeColor = System.Drawing.Color.White;
            this.lbLongText.Location = new System.Drawing.Point(48, 101);
            this.lbLongText.Margin = new System.Windows.Forms.Padding(0);
            this.lbLongText.Name = "lbLongText";
            this.lbLongText.Size = new System.Drawing.Size(303, 112);
            this.lbLongText.TabIndex = 101;
            this.lbLongText.Text = "Faça seu trabalho render mais rápido agrupando todos os documentos por empresa no monitor.";
            this.lbLongText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btTrialActivation
            // 
            this.btTrialActivation.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btTrialActivation.BackColor = System.Drawing.Color.LimeGreen;
            this.btTrialActivation.Font = new System.Drawing.Font("Tahoma", 12F);
            this.btTrialActivation.ForeColor = System.Drawing.Color.Black;
            this.btTrialActivation.Location = new System.Drawing.Point(266, 393);
            this.btTrialActivation.Name = "btTrialActivation";
            this.btTrialActivation.Size = new System.Drawing.Size(403, 42);
            this.btTrialActivation.TabIndex = 7;
            this.btTrialActivation.Text = "Clique aqui e experimente grátis por 15 dias";
            this.btTrialActivation.UseVisualStyleBackColor = false;
            this.btTrialActivation.Click += new System.EventHandler(this.btTrialActivation_Click);
            // 
            // lbTrialActivation01
            // 
            this.lbTrialActivation01.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbTrialActivation01.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbTrialActivation01.ForeColor = System.Drawing.Color.Black;
            this.lbTrialActivation01.Location = new System.Drawing.Point(266, 439);
            this.lbTrialActivation01.Margin = new System.Windows.Forms.Padding(0);
            this.lbTrialActivation01.Name = "lbTrialActivation01";
            this.lbTrialActivation01.Size = new System.Drawing.Size(403, 23);
            this.lbTrialActivation01.TabIndex = 103;
            this.lbTrialActivation01.Text = "A ativação é imediata.";
            this.lbTrialActivation01.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbTrialActivation02
            // 
            this.lbTrialActivation02.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lbTrialActivation02.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lbTrialActivation02.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lbTrialActivation02.Location = new System.Drawing.Point(221, 463);
            this.lbTrialActivation02.Margin = new System.Windows.Forms.Padding(0);
            this.lbTrialActivation02.Name = "lbTrialActivation02";
            this.lbTrialActivation02.Size = new System.Drawing.Size(493, 23);
            this.lbTrialActivation02.TabIndex = 104;
            this.lbTrialActivation02.Text = "Importante: As funcionalidades gratuitas sempre continuarão gratuitas.";
            this.lbTrialActivation02.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmSalesAction_bkp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(960, 491);
            this.Controls.Add(this.lbTrialActivation02);
            this.Controls.Add(this.lbTrialActivation01);
            this.Controls.Add(this.btTrialActivation);
            this.Controls.Add(this.PanelLeft);
            this.Controls.Add(this.PanelRight);
            this.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSalesAction_bkp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Zalsaria - Conheça os planos opcionais";
            this.Click += new System.EventHandler(this.frmSalesAction_bkp_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSalesAction_bkp_KeyDown);
            this.PanelLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picRocket)).EndInit();
            this.PanelRight.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel PanelLeft;
        private System.Windows.Forms.PictureBox picRocket;
        private System.Windows.Forms.Button btCallPrice;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbTitleDefault;
        private System.Windows.Forms.Panel PanelRight;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btPlan03;
        private System.Windows.Forms.Label lbPlans;
        private System.Windows.Forms.Button btPlan02;
        private System.Windows.Forms.Label lbDescFunc;
        private System.Windows.Forms.Button btPlan01;
        private System.Windows.Forms.Label lbLongText;
        private System.Windows.Forms.Button btTrialActivation;
        private System.Windows.Forms.Label lbTrialActivation01;
        private System.Windows.Forms.Label lbTrialActivation02;

    }

}
