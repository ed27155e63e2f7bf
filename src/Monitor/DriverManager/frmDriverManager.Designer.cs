namespace Monitor.DriverManager
{
    partial class frmDriverManager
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDriverManager));
            this.btConfirmar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.toolbarDriverSearch = new System.Windows.Forms.ToolStrip();
            this.tstSearchLabel = new System.Windows.Forms.ToolStripLabel();
            this.tstSearchText = new System.Windows.Forms.ToolStripTextBox();
            this.lsvData = new BrightIdeasSoftware.FastObjectListView();
            this.olvSelect = new BrightIdeasSoftware.OLVColumn();
            this.olvName = new BrightIdeasSoftware.OLVColumn();
            this.olvCpf = new BrightIdeasSoftware.OLVColumn();
            this.olvIsAuthorized = new BrightIdeasSoftware.OLVColumn();
            this.imageList01 = new System.Windows.Forms.ImageList( this.components );
            this.columnButtonRenderer1 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer2 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer3 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.toolbarDriver = new System.Windows.Forms.ToolStrip();
            this.btNovo = new System.Windows.Forms.ToolStripButton();
            this.btEditar = new System.Windows.Forms.ToolStripButton();
            this.btExcluir = new System.Windows.Forms.ToolStripButton();
            this.olvCnhDtExpire = new BrightIdeasSoftware.OLVColumn();
            this.toolbarDriverSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).BeginInit();
            this.toolbarDriver.SuspendLayout();
            this.SuspendLayout();
            // 
            // btConfirmar
            // 
            this.btConfirmar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btConfirmar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btConfirmar.Location = new System.Drawing.Point(633, 299);
            this.btConfirmar.Name = "btConfirmar";
            this.btConfirmar.Size = new System.Drawing.Size(90, 34);
            this.btConfirmar.TabIndex = 23;
            this.btConfirmar.Text = "&Confirmar";
            this.btConfirmar.UseVisualStyleBackColor = true;
            this.btConfirmar.Click += new System.EventHandler( this.btConfirmar_Click );
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Location = new System.Drawing.Point(529, 299);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(90, 34);
            this.btCancelar.TabIndex = 24;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler( this.btCancelar_Click );
            // 
            // toolbarDriverSearch
            // 
            this.toolbarDriverSearch.Dock = System.Windows.Forms.DockStyle.None;
            this.toolbarDriverSearch.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.toolbarDriverSearch.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbarDriverSearch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tstSearchLabel,
            this.tstSearchText});
            this.toolbarDriverSearch.Location = new System.Drawing.Point(8, 302);
            this.toolbarDriverSearch.Name = "toolbarDriverSearch";
            this.toolbarDriverSearch.Padding = new System.Windows.Forms.Padding(6, 3, 2, 2);
            this.toolbarDriverSearch.Size = new System.Drawing.Size(261, 28);
            this.toolbarDriverSearch.TabIndex = 137;
            this.toolbarDriverSearch.Text = "toolStrip1";
            // 
            // tstSearchLabel
            // 
            this.tstSearchLabel.Name = "tstSearchLabel";
            this.tstSearchLabel.Size = new System.Drawing.Size(49, 20);
            this.tstSearchLabel.Text = "Filtrar :";
            // 
            // tstSearchText
            // 
            this.tstSearchText.BackColor = System.Drawing.SystemColors.Info;
            this.tstSearchText.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.tstSearchText.Name = "tstSearchText";
            this.tstSearchText.Size = new System.Drawing.Size(200, 23);
            this.tstSearchText.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tstSearchText.TextChanged += new System.EventHandler( this.tstSearchText_TextChanged );
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add( this.olvSelect );
            this.lsvData.AllColumns.Add( this.olvName );
            this.lsvData.AllColumns.Add( this.olvCpf );
            this.lsvData.AllColumns.Add( this.olvCnhDtExpire );
            this.lsvData.AllColumns.Add( this.olvIsAuthorized );
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.CheckBoxes = true;
            this.lsvData.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.olvSelect,
            this.olvName,
            this.olvCpf,
            this.olvCnhDtExpire,
            this.olvIsAuthorized} );
            this.lsvData.Cursor = System.Windows.Forms.Cursors.Default;
            this.lsvData.Font = new System.Drawing.Font( "Verdana", 8.25F );
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.Location = new System.Drawing.Point( 8, 28 );
            this.lsvData.MenuLabelColumns = "Colunas";
            this.lsvData.MenuLabelGroupBy = "Agrupar por \'{0}\'";
            this.lsvData.MenuLabelLockGroupingOn = "Fixar  grupo em \'{0}\'";
            this.lsvData.MenuLabelSelectColumns = "Selecionar colunas...";
            this.lsvData.MenuLabelSortAscending = "Ordenar crescente por \'{0}\'";
            this.lsvData.MenuLabelSortDescending = "Ordenar decrescente por \'{0}\'";
            this.lsvData.MenuLabelTurnOffGroups = "Desativar agrupamento";
            this.lsvData.MenuLabelUnlockGroupingOn = "Desafixar grupo em \'{0}\'";
            this.lsvData.MenuLabelUnsort = "Remover ordenação";
            this.lsvData.MultiSelect = false;
            this.lsvData.Name = "lsvData";
            this.lsvData.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.ModelDialog;
            this.lsvData.SelectedBackColor = System.Drawing.Color.LightBlue;
            this.lsvData.SelectedForeColor = System.Drawing.Color.Black;
            this.lsvData.ShowCommandMenuOnRightClick = true;
            this.lsvData.ShowGroups = false;
            this.lsvData.ShowImagesOnSubItems = true;
            this.lsvData.ShowItemCountOnGroups = true;
            this.lsvData.Size = new System.Drawing.Size( 715, 263 );
            this.lsvData.SmallImageList = this.imageList01;
            this.lsvData.SortGroupItemsByPrimaryColumn = false;
            this.lsvData.SpaceBetweenGroups = 5;
            this.lsvData.TabIndex = 138;
            this.lsvData.TintSortColumn = true;
            this.lsvData.UseCellFormatEvents = true;
            this.lsvData.UseCompatibleStateImageBehavior = false;
            this.lsvData.UseFilterIndicator = true;
            this.lsvData.UseFiltering = true;
            this.lsvData.UseHotControls = false;
            this.lsvData.UseHyperlinks = true;
            this.lsvData.View = System.Windows.Forms.View.Details;
            this.lsvData.VirtualMode = true;
            this.lsvData.ColumnReordered += new System.Windows.Forms.ColumnReorderedEventHandler(this.ObjListView_ColumnReordered);
            this.lsvData.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.ObjListView_ColumnWidthChanged);
            this.lsvData.DoubleClick += new System.EventHandler(this.lsvData_DoubleClick);
            // 
            // olvSelect
            // 
            this.olvSelect.CellVerticalAlignment = new System.Nullable<System.Drawing.StringAlignment>(System.Drawing.StringAlignment.Center);
            this.olvSelect.Groupable = false;
            this.olvSelect.Text = "";
            this.olvSelect.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvSelect.Width = 33;
            // 
            // olvName
            // 
            this.olvName.AspectName = "Nome";
            this.olvName.Text = "Nome";
            this.olvName.Width = 310;
            // 
            // olvCpf
            // 
            this.olvCpf.AspectName = "CPF";
            this.olvCpf.Text = "CPF";
            this.olvCpf.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCpf.Width = 160;
            // 
            // olvIsAuthorized
            // 
            this.olvIsAuthorized.AspectName = "IsAuthorized";
            this.olvIsAuthorized.Text = "Autorizado";
            this.olvIsAuthorized.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvIsAuthorized.Width = 88;
            // 
            // imageList01
            // 
            this.imageList01.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList01.ImageStream")));
            this.imageList01.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList01.Images.SetKeyName(0, "image_default.jpg");
            // 
            // columnButtonRenderer1
            // 
            this.columnButtonRenderer1.ButtonPadding = new System.Nullable<System.Drawing.Size>(new System.Drawing.Size(10, 10));
            // 
            // columnButtonRenderer2
            // 
            this.columnButtonRenderer2.ButtonPadding = new System.Nullable<System.Drawing.Size>(new System.Drawing.Size(10, 10));
            // 
            // columnButtonRenderer3
            // 
            this.columnButtonRenderer3.ButtonPadding = new System.Nullable<System.Drawing.Size>(new System.Drawing.Size(10, 10));
            // 
            // toolbarDriver
            // 
            this.toolbarDriver.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolbarDriver.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNovo,
            this.btEditar,
            this.btExcluir});
            this.toolbarDriver.Location = new System.Drawing.Point(0, 0);
            this.toolbarDriver.Name = "toolbarDriver";
            this.toolbarDriver.Padding = new System.Windows.Forms.Padding(2);
            this.toolbarDriver.Size = new System.Drawing.Size(731, 27);
            this.toolbarDriver.TabIndex = 141;
            // 
            // btNovo
            // 
            this.btNovo.Image = global::Monitor.Resources.image_add_object;
            this.btNovo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNovo.Name = "btNovo";
            this.btNovo.Size = new System.Drawing.Size(80, 20);
            this.btNovo.Text = "Adicionar";
            this.btNovo.Click += new System.EventHandler(this.btNovo_Click);
            // 
            // btEditar
            // 
            this.btEditar.Image = global::Monitor.Resources.image_edit_object;
            this.btEditar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btEditar.Name = "btEditar";
            this.btEditar.Size = new System.Drawing.Size(60, 20);
            this.btEditar.Text = "Editar";
            this.btEditar.Click += new System.EventHandler(this.btEditar_Click);
            // 
            // btExcluir
            // 
            this.btExcluir.Image = global::Monitor.Resources.image_delete_object;
            this.btExcluir.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btExcluir.Name = "btExcluir";
            this.btExcluir.Size = new System.Drawing.Size(65, 20);
            this.btExcluir.Text = "Excluir";
            this.btExcluir.Click += new System.EventHandler(this.btExcluir_Click);
            // 
            // olvCnhDtExpire
            // 
            this.olvCnhDtExpire.AspectName = "DtCnhExpire";
            this.olvCnhDtExpire.Text = "CNH";
            this.olvCnhDtExpire.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCnhDtExpire.Width = 95;
            // 
            // frmDriverManager
            // 
            this.AcceptButton = this.btConfirmar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size( 731, 342 );
            this.Controls.Add(this.toolbarDriver);
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.toolbarDriverSearch);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConfirmar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDriverManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Motorista - Controle de Processos";
            this.Load += new System.EventHandler(this.frmDriverManager_Load);
            this.Leave += new System.EventHandler(this.frmDriverManager_Leave);
            this.toolbarDriverSearch.ResumeLayout(false);
            this.toolbarDriverSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).EndInit();
            this.toolbarDriver.ResumeLayout(false);
            this.toolbarDriver.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btConfirmar;
        private System.Windows.Forms.Button btCancelar;
        private System.Windows.Forms.ToolStrip toolbarDriverSearch;
        private System.Windows.Forms.ToolStripLabel tstSearchLabel;
        private System.Windows.Forms.ToolStripTextBox tstSearchText;
        private BrightIdeasSoftware.FastObjectListView lsvData;
        private BrightIdeasSoftware.OLVColumn olvSelect;
        private BrightIdeasSoftware.OLVColumn olvCpf;
        private BrightIdeasSoftware.OLVColumn olvName;
        private System.Windows.Forms.ImageList imageList01;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer1;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer2;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer3;
        private System.Windows.Forms.ToolStrip toolbarDriver;
        private System.Windows.Forms.ToolStripButton btNovo;
        private System.Windows.Forms.ToolStripButton btEditar;
        private System.Windows.Forms.ToolStripButton btExcluir;
        private BrightIdeasSoftware.OLVColumn olvIsAuthorized;
        private BrightIdeasSoftware.OLVColumn olvCnhDtExpire;
    }
}
