namespace Monitor.DriverManager
{
    partial class frmTruckManager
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTruckManager));
            this.btConfirmar = new System.Windows.Forms.Button();
            this.btCancelar = new System.Windows.Forms.Button();
            this.toolbarTruckSearch = new System.Windows.Forms.ToolStrip();
            this.tstSearchLabel = new System.Windows.Forms.ToolStripLabel();
            this.tstSearchText = new System.Windows.Forms.ToolStripTextBox();
            this.lsvData = new BrightIdeasSoftware.FastObjectListView();
            this.olvSelect = new BrightIdeasSoftware.OLVColumn();
            this.olvTransp = new BrightIdeasSoftware.OLVColumn();
            this.olvPlaca = new BrightIdeasSoftware.OLVColumn();
            this.olvModel = new BrightIdeasSoftware.OLVColumn();
            this.imageList01 = new System.Windows.Forms.ImageList(this.components);
            this.columnButtonRenderer1 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer2 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer3 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.toolbarTruck = new System.Windows.Forms.ToolStrip();
            this.btNovo = new System.Windows.Forms.ToolStripButton();
            this.btEditar = new System.Windows.Forms.ToolStripButton();
            this.btExcluir = new System.Windows.Forms.ToolStripButton();
            this.toolbarTruckSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).BeginInit();
            this.toolbarTruck.SuspendLayout();
            this.SuspendLayout();
            // 
            // btConfirmar
            // 
            this.btConfirmar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btConfirmar.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btConfirmar.Location = new System.Drawing.Point(639, 300);
            this.btConfirmar.Name = "btConfirmar";
            this.btConfirmar.Size = new System.Drawing.Size(90, 34);
            this.btConfirmar.TabIndex = 23;
            this.btConfirmar.Text = "&Confirmar";
            this.btConfirmar.UseVisualStyleBackColor = true;
            this.btConfirmar.Click += new System.EventHandler(this.btConfirmar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Location = new System.Drawing.Point(535, 300);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new System.Drawing.Size(90, 34);
            this.btCancelar.TabIndex = 24;
            this.btCancelar.Text = "&Cancelar";
            this.btCancelar.UseVisualStyleBackColor = true;
            this.btCancelar.Click += new System.EventHandler(this.btCancelar_Click);
            // 
            // toolbarTruckSearch
            // 
            this.toolbarTruckSearch.Dock = System.Windows.Forms.DockStyle.None;
            this.toolbarTruckSearch.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.toolbarTruckSearch.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbarTruckSearch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tstSearchLabel,
            this.tstSearchText});
            this.toolbarTruckSearch.Location = new System.Drawing.Point(8, 302);
            this.toolbarTruckSearch.Name = "toolbarTruckSearch";
            this.toolbarTruckSearch.Padding = new System.Windows.Forms.Padding(6, 3, 2, 2);
            this.toolbarTruckSearch.Size = new System.Drawing.Size(261, 28);
            this.toolbarTruckSearch.TabIndex = 137;
            this.toolbarTruckSearch.Text = "toolStrip1";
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
            this.tstSearchText.TextChanged += new System.EventHandler(this.tstSearchText_TextChanged);
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add(this.olvSelect);
            this.lsvData.AllColumns.Add(this.olvTransp);
            this.lsvData.AllColumns.Add(this.olvPlaca);
            this.lsvData.AllColumns.Add(this.olvModel);
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.CheckBoxes = true;
            this.lsvData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvSelect,
            this.olvTransp,
            this.olvPlaca,
            this.olvModel});
            this.lsvData.Cursor = System.Windows.Forms.Cursors.Default;
            this.lsvData.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.Location = new System.Drawing.Point(8, 28);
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
            this.lsvData.Size = new System.Drawing.Size(720, 266);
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
            // olvTransp
            // 
            this.olvTransp.AspectName = "Transportadora";
            this.olvTransp.Text = "Transportadora";
            this.olvTransp.Width = 376;
            // 
            // olvPlaca
            // 
            this.olvPlaca.AspectName = "Placa";
            this.olvPlaca.Text = "Placa";
            this.olvPlaca.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvPlaca.Width = 140;
            // 
            // olvModel
            // 
            this.olvModel.AspectName = "Modelo";
            this.olvModel.Text = "Modelo";
            this.olvModel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvModel.Width = 140;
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
            // toolbarTruck
            // 
            this.toolbarTruck.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolbarTruck.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNovo,
            this.btEditar,
            this.btExcluir});
            this.toolbarTruck.Location = new System.Drawing.Point(0, 0);
            this.toolbarTruck.Name = "toolbarTruck";
            this.toolbarTruck.Padding = new System.Windows.Forms.Padding(2);
            this.toolbarTruck.Size = new System.Drawing.Size(737, 27);
            this.toolbarTruck.TabIndex = 141;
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
            // frmTruckManager
            // 
            this.AcceptButton = this.btConfirmar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(737, 341);
            this.Controls.Add(this.toolbarTruck);
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.toolbarTruckSearch);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btConfirmar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTruckManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Caminhão - Controle de Processos";
            this.Load += new System.EventHandler(this.frmTruckManager_Load);
            this.Leave += new System.EventHandler(this.frmTruckManager_Leave);
            this.toolbarTruckSearch.ResumeLayout(false);
            this.toolbarTruckSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).EndInit();
            this.toolbarTruck.ResumeLayout(false);
            this.toolbarTruck.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btConfirmar;
        private System.Windows.Forms.Button btCancelar;
        private System.Windows.Forms.ToolStrip toolbarTruckSearch;
        private System.Windows.Forms.ToolStripLabel tstSearchLabel;
        private System.Windows.Forms.ToolStripTextBox tstSearchText;
        private BrightIdeasSoftware.FastObjectListView lsvData;
        private BrightIdeasSoftware.OLVColumn olvSelect;
        private BrightIdeasSoftware.OLVColumn olvPlaca;
        private BrightIdeasSoftware.OLVColumn olvTransp;
        private System.Windows.Forms.ImageList imageList01;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer1;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer2;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer3;
        private System.Windows.Forms.ToolStrip toolbarTruck;
        private System.Windows.Forms.ToolStripButton btNovo;
        private System.Windows.Forms.ToolStripButton btEditar;
        private System.Windows.Forms.ToolStripButton btExcluir;
        private BrightIdeasSoftware.OLVColumn olvModel;
    }
}
