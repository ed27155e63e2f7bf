namespace Monitor.DRASATOR
{
    partial class frmDocPortaria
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDocPortaria));
            this.btCancelar = new System.Windows.Forms.Button();
            this.toolbarTruckSearch = new System.Windows.Forms.ToolStrip();
            this.tstSearchLabel = new System.Windows.Forms.ToolStripLabel();
            this.tstSearchText = new System.Windows.Forms.ToolStripTextBox();
            this.lsvData = new BrightIdeasSoftware.FastObjectListView();
            this.olvNum = new BrightIdeasSoftware.OLVColumn();
            this.olvParceiro = new BrightIdeasSoftware.OLVColumn();
            this.olvChave = new BrightIdeasSoftware.OLVColumn();
            this.imageList01 = new System.Windows.Forms.ImageList(this.components);
            this.columnButtonRenderer1 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer2 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.columnButtonRenderer3 = new BrightIdeasSoftware.ColumnButtonRenderer();
            this.copyKeys = new System.Windows.Forms.Button();
            this.btImprimir = new System.Windows.Forms.Button();
            this.btDeleteSubproc = new System.Windows.Forms.Button();
            this.toolbarTruckSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancelar
            // 
            this.btCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancelar.Location = new System.Drawing.Point(807, 299);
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
            this.lsvData.AllColumns.Add(this.olvNum);
            this.lsvData.AllColumns.Add(this.olvParceiro);
            this.lsvData.AllColumns.Add(this.olvChave);
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvNum,
            this.olvParceiro,
            this.olvChave});
            this.lsvData.Cursor = System.Windows.Forms.Cursors.Default;
            this.lsvData.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.Location = new System.Drawing.Point(6, 6);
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
            this.lsvData.Size = new System.Drawing.Size(890, 285);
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
            // 
            // olvNum
            // 
            this.olvNum.AspectName = "Num";
            this.olvNum.Text = "Número";
            this.olvNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvNum.Width = 80;
            // 
            // olvParceiro
            // 
            this.olvParceiro.AspectName = "Parceiro";
            this.olvParceiro.Text = "Parceiro";
            this.olvParceiro.Width = 341;
            // 
            // olvChave
            // 
            this.olvChave.AspectName = "Chave";
            this.olvChave.Text = "Chave";
            this.olvChave.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvChave.Width = 441;
            // 
            // imageList01
            // 
            this.imageList01.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList01.ImageStream")));
            this.imageList01.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList01.Images.SetKeyName(0, "image_default.jpg");
            // 
            // columnButtonRenderer1
            // 
            this.columnButtonRenderer1.ButtonPadding = new System.Drawing.Size(10, 10);
            // 
            // columnButtonRenderer2
            // 
            this.columnButtonRenderer2.ButtonPadding = new System.Drawing.Size(10, 10);
            // 
            // columnButtonRenderer3
            // 
            this.columnButtonRenderer3.ButtonPadding = new System.Drawing.Size(10, 10);
            // 
            // copyKeys
            // 
            this.copyKeys.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.copyKeys.Location = new System.Drawing.Point(675, 299);
            this.copyKeys.Name = "copyKeys";
            this.copyKeys.Size = new System.Drawing.Size(126, 34);
            this.copyKeys.TabIndex = 139;
            this.copyKeys.Text = "Copiar chaves";
            this.copyKeys.UseVisualStyleBackColor = true;
            this.copyKeys.Click += new System.EventHandler(this.copyKeys_Click);
            // 
            // btImprimir
            // 
            this.btImprimir.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btImprimir.Image = Resources.image_printer;
            this.btImprimir.Location = new System.Drawing.Point(570, 299);
            this.btImprimir.Name = "btImprimir";
            this.btImprimir.Size = new System.Drawing.Size(99, 34);
            this.btImprimir.TabIndex = 140;
            this.btImprimir.Text = "Minuta de Despacho";
            this.btImprimir.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btImprimir.UseVisualStyleBackColor = true;
            this.btImprimir.Visible = false;
            this.btImprimir.Click += new System.EventHandler(this.btImprimir_Click);
            // 
            // btDeleteSubproc
            // 
            this.btDeleteSubproc.Image = Resources.image_delete_object;
            this.btDeleteSubproc.Location = new System.Drawing.Point(467, 299);
            this.btDeleteSubproc.Name = "btDeleteSubproc";
            this.btDeleteSubproc.Size = new System.Drawing.Size(99, 34);
            this.btDeleteSubproc.TabIndex = 141;
            this.btDeleteSubproc.Text = "Excluir";
            this.btDeleteSubproc.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btDeleteSubproc.UseVisualStyleBackColor = true;
            this.btDeleteSubproc.Click += new System.EventHandler(this.btDeleteSubproc_Click);
            // 
            // frmDocPortaria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btCancelar;
            this.ClientSize = new System.Drawing.Size(904, 340);
            this.Controls.Add(this.btDeleteSubproc);
            this.Controls.Add(this.btImprimir);
            this.Controls.Add(this.copyKeys);
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.toolbarTruckSearch);
            this.Controls.Add(this.btCancelar);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDocPortaria";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Notas relacionadas - Controle de Processos";
            this.Load += new System.EventHandler(this.frmDocPortaria_Load);
            this.toolbarTruckSearch.ResumeLayout(false);
            this.toolbarTruckSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btCancelar;
        private System.Windows.Forms.ToolStrip toolbarTruckSearch;
        private System.Windows.Forms.ToolStripLabel tstSearchLabel;
        private System.Windows.Forms.ToolStripTextBox tstSearchText;
        private BrightIdeasSoftware.FastObjectListView lsvData;
        private BrightIdeasSoftware.OLVColumn olvParceiro;
        private System.Windows.Forms.ImageList imageList01;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer1;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer2;
        private BrightIdeasSoftware.ColumnButtonRenderer columnButtonRenderer3;
        private BrightIdeasSoftware.OLVColumn olvChave;
        private BrightIdeasSoftware.OLVColumn olvNum;
        private System.Windows.Forms.Button copyKeys;
        private System.Windows.Forms.Button btImprimir;
        private System.Windows.Forms.Button btDeleteSubproc;
    }
}
