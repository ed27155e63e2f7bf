namespace monitor
{
    partial class frmProcess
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProcess));
            this.trvObjects = new System.Windows.Forms.TreeView();
            this.contMenuObject = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmProcessNew = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmProcessEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmProcessDel = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmFilialAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmFilialEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmFilialDel = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmStepNew = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmStepEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmStepDel = new System.Windows.Forms.ToolStripMenuItem();
            this.ImageListObject = new System.Windows.Forms.ImageList(this.components);
            this.toolbarAuth = new System.Windows.Forms.ToolStrip();
            this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSupport = new System.Windows.Forms.ToolStripButton();
            this.pnForm = new System.Windows.Forms.Panel();
            this.pnToolBar = new System.Windows.Forms.Panel();
            this.pnContent = new System.Windows.Forms.Panel();
            this.pnTitleBar = new System.Windows.Forms.Panel();
            this.picTitleBar = new System.Windows.Forms.PictureBox();
            this.btClose = new System.Windows.Forms.Button();
            this.lbTitleBar = new System.Windows.Forms.Label();
            this.contMenuObject.SuspendLayout();
            this.toolbarAuth.SuspendLayout();
            this.pnForm.SuspendLayout();
            this.pnToolBar.SuspendLayout();
            this.pnContent.SuspendLayout();
            this.pnTitleBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTitleBar)).BeginInit();
            this.SuspendLayout();
            // 
            // trvObjects
            // 
            this.trvObjects.ContextMenuStrip = this.contMenuObject;
            this.trvObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trvObjects.ImageIndex = 0;
            this.trvObjects.ImageList = this.ImageListObject;
            this.trvObjects.Location = new System.Drawing.Point(0, 0);
            this.trvObjects.Name = "trvObjects";
            this.trvObjects.SelectedImageIndex = 0;
            this.trvObjects.Size = new System.Drawing.Size(689, 441);
            this.trvObjects.TabIndex = 9;
            this.trvObjects.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvObjects_NodeMouseClick);
            // 
            // contMenuObject
            // 
            this.contMenuObject.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmProcessNew,
            this.tsmProcessEdit,
            this.tsmProcessDel,
            this.tsmFilialAdd,
            this.tsmFilialEdit,
            this.tsmFilialDel,
            this.tsmStepNew,
            this.tsmStepEdit,
            this.tsmStepDel});
            this.contMenuObject.Name = "contMenuObject";
            this.contMenuObject.Size = new System.Drawing.Size(163, 202);
            // 
            // tsmProcessNew
            // 
            this.tsmProcessNew.Image = global::Monitor.Resources.image_add_object;
            this.tsmProcessNew.Name = "tsmProcessNew";
            this.tsmProcessNew.Size = new System.Drawing.Size(162, 22);
            this.tsmProcessNew.Text = "Novo Processo";
            this.tsmProcessNew.Click += new System.EventHandler(this.tsmProcessNew_Click);
            // 
            // tsmProcessEdit
            // 
            this.tsmProcessEdit.Image = global::Monitor.Resources.image_edit_object;
            this.tsmProcessEdit.Name = "tsmProcessEdit";
            this.tsmProcessEdit.Size = new System.Drawing.Size(162, 22);
            this.tsmProcessEdit.Text = "Editar Processo";
            this.tsmProcessEdit.Click += new System.EventHandler(this.tsmProcessEdit_Click);
            // 
            // tsmProcessDel
            // 
            this.tsmProcessDel.Image = global::Monitor.Resources.image_delete_object;
            this.tsmProcessDel.Name = "tsmProcessDel";
            this.tsmProcessDel.Size = new System.Drawing.Size(162, 22);
            this.tsmProcessDel.Text = "Excluir Processo";
            this.tsmProcessDel.Click += new System.EventHandler(this.tsmProcessDelete_Click);
            // 
            // tsmFilialAdd
            // 
            this.tsmFilialAdd.Image = global::Monitor.Resources.image_add_object;
            this.tsmFilialAdd.Name = "tsmFilialAdd";
            this.tsmFilialAdd.Size = new System.Drawing.Size(162, 22);
            this.tsmFilialAdd.Text = "Vincular Filiais";
            this.tsmFilialAdd.Click += new System.EventHandler(this.tsmFilialNew_Click);
            // 
            // tsmFilialEdit
            // 
            this.tsmFilialEdit.Image = global::Monitor.Resources.image_edit_object;
            this.tsmFilialEdit.Name = "tsmFilialEdit";
            this.tsmFilialEdit.Size = new System.Drawing.Size(162, 22);
            this.tsmFilialEdit.Text = "Editar Filiais";
            this.tsmFilialEdit.Click += new System.EventHandler(this.tsmFilialEdit_Click);
            // 
            // tsmFilialDel
            // 
            this.tsmFilialDel.Image = global::Monitor.Resources.image_delete_object;
            this.tsmFilialDel.Name = "tsmFilialDel";
            this.tsmFilialDel.Size = new System.Drawing.Size(162, 22);
            this.tsmFilialDel.Text = "Excluir Filial";
            this.tsmFilialDel.Click += new System.EventHandler(this.tsmFilialDelete_Click);
            // 
            // tsmStepNew
            // 
            this.tsmStepNew.Image = global::Monitor.Resources.image_add_object;
            this.tsmStepNew.Name = "tsmStepNew";
            this.tsmStepNew.Size = new System.Drawing.Size(162, 22);
            this.tsmStepNew.Text = "Adicionar Etapas";
            this.tsmStepNew.Click += new System.EventHandler(this.tsmStepNew_Click);
            // 
            // tsmStepEdit
            // 
            this.tsmStepEdit.Image = global::Monitor.Resources.image_edit_object;
            this.tsmStepEdit.Name = "tsmStepEdit";
            this.tsmStepEdit.Size = new System.Drawing.Size(162, 22);
            this.tsmStepEdit.Text = "Editar Etapa";
            this.tsmStepEdit.Click += new System.EventHandler(this.tsmStepEdit_Click);
            // 
            // tsmStepDel
            // 
            this.tsmStepDel.Image = global::Monitor.Resources.image_delete_object;
            this.tsmStepDel.Name = "tsmStepDel";
            this.tsmStepDel.Size = new System.Drawing.Size(162, 22);
            this.tsmStepDel.Text = "Excluir Etapa";
            this.tsmStepDel.Click += new System.EventHandler(this.tsmStepDelete_Click);
            // 
            // ImageListObject
            // 
            this.ImageListObject.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListObject.ImageStream")));
            this.ImageListObject.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageListObject.Images.SetKeyName(0, "image_default.jpg");
            // 
            // toolbarAuth
            // 
            this.toolbarAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolbarAuth.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.toolbarAuth.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbRefresh,
            this.toolStripSeparator2,
            this.tsbSupport});
            this.toolbarAuth.Location = new System.Drawing.Point(0, 0);
            this.toolbarAuth.Name = "toolbarAuth";
            this.toolbarAuth.Padding = new System.Windows.Forms.Padding(2);
            this.toolbarAuth.Size = new System.Drawing.Size(700, 25);
            this.toolbarAuth.TabIndex = 8;
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRefresh.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.tsbRefresh.Image = global::Monitor.Resources.image_refresh;
            this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(23, 18);
            this.tsbRefresh.Text = "Atualizar Tela";
            this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 21);
            // 
            // tsbSupport
            // 
            this.tsbSupport.Image = global::Monitor.Resources.image_support;
            this.tsbSupport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSupport.Name = "tsbSupport";
            this.tsbSupport.Size = new System.Drawing.Size(72, 18);
            this.tsbSupport.Text = "Suporte";
            this.tsbSupport.Click += new System.EventHandler(this.tsbSupport_Click);
            // 
            // pnForm
            // 
            this.pnForm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnForm.Controls.Add(this.pnToolBar);
            this.pnForm.Controls.Add(this.pnContent);
            this.pnForm.Controls.Add(this.pnTitleBar);
            this.pnForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnForm.Location = new System.Drawing.Point(0, 0);
            this.pnForm.Name = "pnForm";
            this.pnForm.Size = new System.Drawing.Size(703, 510);
            this.pnForm.TabIndex = 10;
            // 
            // pnToolBar
            // 
            this.pnToolBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnToolBar.BackColor = System.Drawing.SystemColors.Control;
            this.pnToolBar.Controls.Add(this.toolbarAuth);
            this.pnToolBar.Location = new System.Drawing.Point(1, 34);
            this.pnToolBar.Name = "pnToolBar";
            this.pnToolBar.Size = new System.Drawing.Size(700, 25);
            this.pnToolBar.TabIndex = 9;
            // 
            // pnContent
            // 
            this.pnContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnContent.Controls.Add(this.trvObjects);
            this.pnContent.Location = new System.Drawing.Point(6, 61);
            this.pnContent.Name = "pnContent";
            this.pnContent.Size = new System.Drawing.Size(689, 441);
            this.pnContent.TabIndex = 8;
            // 
            // pnTitleBar
            // 
            this.pnTitleBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnTitleBar.BackColor = System.Drawing.Color.White;
            this.pnTitleBar.Controls.Add(this.picTitleBar);
            this.pnTitleBar.Controls.Add(this.btClose);
            this.pnTitleBar.Controls.Add(this.lbTitleBar);
            this.pnTitleBar.Location = new System.Drawing.Point(0, 0);
            this.pnTitleBar.Name = "pnTitleBar";
            this.pnTitleBar.Size = new System.Drawing.Size(702, 31);
            this.pnTitleBar.TabIndex = 2;
            // 
            // picTitleBar
            // 
            this.picTitleBar.Image = global::Monitor.Resources.image_favicon;
            this.picTitleBar.Location = new System.Drawing.Point(7, 3);
            this.picTitleBar.Name = "picTitleBar";
            this.picTitleBar.Size = new System.Drawing.Size(27, 23);
            this.picTitleBar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picTitleBar.TabIndex = 3;
            this.picTitleBar.TabStop = false;
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose.Image = global::Monitor.Resources.image_screen_close;
            this.btClose.Location = new System.Drawing.Point(672, 2);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(26, 24);
            this.btClose.TabIndex = 1;
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // lbTitleBar
            // 
            this.lbTitleBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTitleBar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitleBar.Location = new System.Drawing.Point(40, 5);
            this.lbTitleBar.Name = "lbTitleBar";
            this.lbTitleBar.Size = new System.Drawing.Size(628, 20);
            this.lbTitleBar.TabIndex = 0;
            this.lbTitleBar.Text = "Cadastro de Processo - Controle de Processos";
            this.lbTitleBar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbTitleBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbTitleBar_MouseDown);
            // 
            // frmProcess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(703, 510);
            this.Controls.Add(this.pnForm);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmProcess";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Processo - Controle de Processos";
            this.Load += new System.EventHandler(this.frmProcess_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.frmTemplate_HelpRequested);
            this.contMenuObject.ResumeLayout(false);
            this.toolbarAuth.ResumeLayout(false);
            this.toolbarAuth.PerformLayout();
            this.pnForm.ResumeLayout(false);
            this.pnToolBar.ResumeLayout(false);
            this.pnToolBar.PerformLayout();
            this.pnContent.ResumeLayout(false);
            this.pnTitleBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTitleBar)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ImageList ImageListObject;
        private System.Windows.Forms.ToolStrip toolbarAuth;
        private System.Windows.Forms.ToolStripButton tsbRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbSupport;
        private System.Windows.Forms.ContextMenuStrip contMenuObject;
        private System.Windows.Forms.ToolStripMenuItem tsmProcessNew;
        private System.Windows.Forms.ToolStripMenuItem tsmProcessEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmProcessDel;
        private System.Windows.Forms.ToolStripMenuItem tsmFilialAdd;
        private System.Windows.Forms.ToolStripMenuItem tsmFilialEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmFilialDel;
        private System.Windows.Forms.ToolStripMenuItem tsmStepNew;
        private System.Windows.Forms.ToolStripMenuItem tsmStepEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmStepDel;
        private System.Windows.Forms.TreeView trvObjects;
        private System.Windows.Forms.Panel pnForm;
        private System.Windows.Forms.Panel pnContent;
        private System.Windows.Forms.Panel pnTitleBar;
        private System.Windows.Forms.PictureBox picTitleBar;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Label lbTitleBar;
        private System.Windows.Forms.Panel pnToolBar;
    }
}
