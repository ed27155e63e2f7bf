namespace Monitor.TabData.TabStorage
{
    partial class frmTabStorage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTabStorage));
            this.lbStorageTitle01 = new System.Windows.Forms.Label();
            this.btPurchase = new System.Windows.Forms.Button();
            this.pnDbaSizePlan = new System.Windows.Forms.Panel();
            this.pnDbaSizeReal = new System.Windows.Forms.Panel();
            this.lsvData = new BrightIdeasSoftware.FastObjectListView();
            this.olvCateSize = new BrightIdeasSoftware.OLVColumn();
            this.olvCatePerc = new BrightIdeasSoftware.OLVColumn();
            this.olvCatLock = new BrightIdeasSoftware.OLVColumn();
            this.olvCatIdent = new BrightIdeasSoftware.OLVColumn();
            this.olvCategory = new BrightIdeasSoftware.OLVColumn();
            this.olvCateDesc = new BrightIdeasSoftware.OLVColumn();
            this.ImageListDocs = new System.Windows.Forms.ImageList(this.components);
            this.btRelease = new System.Windows.Forms.Button();
            this.pnStorage01 = new System.Windows.Forms.Panel();
            this.picStorage = new System.Windows.Forms.PictureBox();
            this.lbStorageTitle06 = new System.Windows.Forms.Label();
            this.lbStorageTitle05 = new System.Windows.Forms.Label();
            this.lbSep01 = new System.Windows.Forms.Label();
            this.pnStorage02 = new System.Windows.Forms.Panel();
            this.lbStorageTitle04 = new System.Windows.Forms.Label();
            this.lbStorageTitle03 = new System.Windows.Forms.Label();
            this.lbStoragePlan = new System.Windows.Forms.Label();
            this.lbStorageBalc = new System.Windows.Forms.Label();
            this.lbStorageReal = new System.Windows.Forms.Label();
            this.lbStorageTitle02 = new System.Windows.Forms.Label();
            this.lbStorageTitle07 = new System.Windows.Forms.Label();
            this.lkbHelp = new System.Windows.Forms.LinkLabel();
            this.pnDbaSizePlan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).BeginInit();
            this.pnStorage01.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picStorage)).BeginInit();
            this.pnStorage02.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbStorageTitle01
            // 
            this.lbStorageTitle01.AutoSize = true;
            this.lbStorageTitle01.Font = new System.Drawing.Font("Tahoma", 12.75F);
            this.lbStorageTitle01.Location = new System.Drawing.Point(4, 7);
            this.lbStorageTitle01.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle01.Name = "lbStorageTitle01";
            this.lbStorageTitle01.Size = new System.Drawing.Size(287, 21);
            this.lbStorageTitle01.TabIndex = 0;
            this.lbStorageTitle01.Text = "Gestão de Armazenamento de Dados";
            // 
            // btPurchase
            // 
            this.btPurchase.BackColor = System.Drawing.Color.Green;
            this.btPurchase.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.btPurchase.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPurchase.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btPurchase.ForeColor = System.Drawing.Color.White;
            this.btPurchase.Location = new System.Drawing.Point(10, 68);
            this.btPurchase.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btPurchase.Name = "btPurchase";
            this.btPurchase.Size = new System.Drawing.Size(223, 30);
            this.btPurchase.TabIndex = 10;
            this.btPurchase.Text = "Falar com um consultor";
            this.btPurchase.UseVisualStyleBackColor = false;
            this.btPurchase.Click += new System.EventHandler(this.btPurchase_Click);
            // 
            // pnDbaSizePlan
            // 
            this.pnDbaSizePlan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnDbaSizePlan.BackColor = System.Drawing.Color.FromArgb(217, 217, 217);
            this.pnDbaSizePlan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnDbaSizePlan.Controls.Add(this.pnDbaSizeReal);
            this.pnDbaSizePlan.Location = new System.Drawing.Point(18, 36);
            this.pnDbaSizePlan.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pnDbaSizePlan.Name = "pnDbaSizePlan";
            this.pnDbaSizePlan.Size = new System.Drawing.Size(734, 30);
            this.pnDbaSizePlan.TabIndex = 21;
            // 
            // pnDbaSizeReal
            // 
            this.pnDbaSizeReal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnDbaSizeReal.BackColor = System.Drawing.Color.DodgerBlue;
            this.pnDbaSizeReal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnDbaSizeReal.Location = new System.Drawing.Point(1, 1);
            this.pnDbaSizeReal.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pnDbaSizeReal.Name = "pnDbaSizeReal";
            this.pnDbaSizeReal.Size = new System.Drawing.Size(401, 26);
            this.pnDbaSizeReal.TabIndex = 0;
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add(this.olvCateSize);
            this.lsvData.AllColumns.Add(this.olvCatePerc);
            this.lsvData.AllColumns.Add(this.olvCatLock);
            this.lsvData.AllColumns.Add(this.olvCatIdent);
            this.lsvData.AllColumns.Add(this.olvCategory);
            this.lsvData.AllColumns.Add(this.olvCateDesc);
            this.lsvData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvCateSize,
            this.olvCatePerc,
            this.olvCatLock,
            this.olvCategory,
            this.olvCateDesc});
            this.lsvData.CopySelectionOnControlC = false;
            this.lsvData.CopySelectionOnControlCUsesDragSource = false;
            this.lsvData.Cursor = System.Windows.Forms.Cursors.Default;
            this.lsvData.EmptyListMsg = "";
            this.lsvData.EmptyListMsgFont = new System.Drawing.Font("Verdana", 8.25F);
            this.lsvData.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.IncludeColumnHeadersInCopy = true;
            this.lsvData.Location = new System.Drawing.Point(9, 359);
            this.lsvData.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.lsvData.MenuLabelColumns = "Colunas";
            this.lsvData.MenuLabelGroupBy = "Agrupar por '{0}'";
            this.lsvData.MenuLabelLockGroupingOn = "Fixar  grupo em '{0}'";
            this.lsvData.MenuLabelSelectColumns = "Selecionar colunas...";
            this.lsvData.MenuLabelSortAscending = "Ordenar crescente por '{0}'";
            this.lsvData.MenuLabelSortDescending = "Ordenar decrescente por '{0}'";
            this.lsvData.MenuLabelTurnOffGroups = "Desativar agrupamento";
            this.lsvData.MenuLabelUnlockGroupingOn = "Desafixar grupo em '{0}'";
            this.lsvData.MenuLabelUnsort = "Remover ordenação";
            this.lsvData.Name = "lsvData";
            this.lsvData.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.ModelDialog;
            this.lsvData.ShowCommandMenuOnRightClick = true;
            this.lsvData.ShowGroups = false;
            this.lsvData.ShowImagesOnSubItems = true;
            this.lsvData.ShowItemCountOnGroups = true;
            this.lsvData.Size = new System.Drawing.Size(773, 85);
            this.lsvData.SmallImageList = this.ImageListDocs;
            this.lsvData.SortGroupItemsByPrimaryColumn = false;
            this.lsvData.SpaceBetweenGroups = 5;
            this.lsvData.TabIndex = 0;
            this.lsvData.TintSortColumn = true;
            this.lsvData.UseCellFormatEvents = true;
            this.lsvData.UseCompatibleStateImageBehavior = false;
            this.lsvData.UseFilterIndicator = true;
            this.lsvData.UseFiltering = true;
            this.lsvData.UseHotControls = false;
            this.lsvData.UseHyperlinks = true;
            this.lsvData.View = System.Windows.Forms.View.Details;
            this.lsvData.VirtualMode = true;
            this.lsvData.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lsvData_ColumnWidthChanged);
            this.lsvData.HandleDestroyed += new System.EventHandler(this.lsvData_HandleDestroyed);
            // 
            // olvCateSize
            // 
            this.olvCateSize.AspectName = "CateSize";
            this.olvCateSize.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCateSize.Text = "Espaço(MB)";
            this.olvCateSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvCateSize.ToolTipText = "Espaço utilizado em MegaBytes";
            this.olvCateSize.Width = 100;
            // 
            // olvCatePerc
            // 
            this.olvCatePerc.AspectName = "CatePerc";
            this.olvCatePerc.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCatePerc.Text = "%";
            this.olvCatePerc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // olvCatLock
            // 
            this.olvCatLock.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCatLock.Text = "";
            this.olvCatLock.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.olvCatLock.Width = 20;
            // 
            // olvCatIdent
            // 
            this.olvCatIdent.AspectName = "CatIdent";
            this.olvCatIdent.DisplayIndex = 2;
            this.olvCatIdent.IsVisible = false;
            this.olvCatIdent.MaximumWidth = 0;
            this.olvCatIdent.MinimumWidth = 0;
            this.olvCatIdent.Text = "CatIdent";
            this.olvCatIdent.Width = 0;
            // 
            // olvCategory
            // 
            this.olvCategory.AspectName = "Category";
            this.olvCategory.Text = "Categoria";
            this.olvCategory.Width = 158;
            // 
            // olvCateDesc
            // 
            this.olvCateDesc.AspectName = "CateDesc";
            this.olvCateDesc.FillsFreeSpace = true;
            this.olvCateDesc.Text = "Descrição";
            this.olvCateDesc.Width = 350;
            // 
            // ImageListDocs
            // 
            this.ImageListDocs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListDocs.ImageStream")));
            this.ImageListDocs.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageListDocs.Images.SetKeyName(0, "image_locker_16_16.png");
            // 
            // btRelease
            // 
            this.btRelease.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btRelease.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btRelease.Location = new System.Drawing.Point(575, 68);
            this.btRelease.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btRelease.Name = "btRelease";
            this.btRelease.Size = new System.Drawing.Size(144, 30);
            this.btRelease.TabIndex = 22;
            this.btRelease.Text = "Liberar espaço";
            this.btRelease.UseVisualStyleBackColor = true;
            this.btRelease.Click += new System.EventHandler(this.btRelease_Click);
            // 
            // pnStorage01
            // 
            this.pnStorage01.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnStorage01.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnStorage01.Controls.Add(this.picStorage);
            this.pnStorage01.Controls.Add(this.lbStorageTitle06);
            this.pnStorage01.Controls.Add(this.lbStorageTitle05);
            this.pnStorage01.Controls.Add(this.lbSep01);
            this.pnStorage01.Controls.Add(this.pnStorage02);
            this.pnStorage01.Controls.Add(this.lbStoragePlan);
            this.pnStorage01.Controls.Add(this.lbStorageBalc);
            this.pnStorage01.Controls.Add(this.lbStorageReal);
            this.pnStorage01.Controls.Add(this.lbStorageTitle02);
            this.pnStorage01.Controls.Add(this.pnDbaSizePlan);
            this.pnStorage01.Location = new System.Drawing.Point(9, 38);
            this.pnStorage01.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pnStorage01.Name = "pnStorage01";
            this.pnStorage01.Size = new System.Drawing.Size(773, 287);
            this.pnStorage01.TabIndex = 23;
            // 
            // picStorage
            // 
            this.picStorage.ErrorImage = null;
            this.picStorage.Image = Resources.info_orange_outline24x24;
            this.picStorage.InitialImage = null;
            this.picStorage.Location = new System.Drawing.Point(20, 245);
            this.picStorage.Name = "picStorage";
            this.picStorage.Size = new System.Drawing.Size(20, 20);
            this.picStorage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picStorage.TabIndex = 28;
            this.picStorage.TabStop = false;
            // 
            // lbStorageTitle06
            // 
            this.lbStorageTitle06.AutoSize = true;
            this.lbStorageTitle06.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle06.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbStorageTitle06.Location = new System.Drawing.Point(51, 259);
            this.lbStorageTitle06.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle06.Name = "lbStorageTitle06";
            this.lbStorageTitle06.Size = new System.Drawing.Size(670, 13);
            this.lbStorageTitle06.TabIndex = 24;
            this.lbStorageTitle06.Text = "Manter esse histórico completo evita multas, autuações e inconsistências em fiscalizações em andamento e futuras.";
            // 
            // lbStorageTitle05
            // 
            this.lbStorageTitle05.AutoSize = true;
            this.lbStorageTitle05.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle05.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbStorageTitle05.Location = new System.Drawing.Point(51, 238);
            this.lbStorageTitle05.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle05.Name = "lbStorageTitle05";
            this.lbStorageTitle05.Size = new System.Drawing.Size(628, 13);
            this.lbStorageTitle05.TabIndex = 23;
            this.lbStorageTitle05.Text = "A legislação exige que documentos fiscais e XMLs sejam armazenados por no mínimo 11 anos. ";
            // 
            // lbSep01
            // 
            this.lbSep01.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbSep01.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.lbSep01.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSep01.Location = new System.Drawing.Point(18, 227);
            this.lbSep01.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbSep01.Name = "lbSep01";
            this.lbSep01.Size = new System.Drawing.Size(734, 1);
            this.lbSep01.TabIndex = 27;
            // 
            // pnStorage02
            // 
            this.pnStorage02.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnStorage02.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.pnStorage02.Controls.Add(this.lbStorageTitle04);
            this.pnStorage02.Controls.Add(this.btRelease);
            this.pnStorage02.Controls.Add(this.lbStorageTitle03);
            this.pnStorage02.Controls.Add(this.btPurchase);
            this.pnStorage02.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.pnStorage02.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pnStorage02.Location = new System.Drawing.Point(18, 108);
            this.pnStorage02.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pnStorage02.Name = "pnStorage02";
            this.pnStorage02.Size = new System.Drawing.Size(734, 109);
            this.pnStorage02.TabIndex = 26;
            // 
            // lbStorageTitle04
            // 
            this.lbStorageTitle04.AutoSize = true;
            this.lbStorageTitle04.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle04.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbStorageTitle04.Location = new System.Drawing.Point(10, 32);
            this.lbStorageTitle04.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle04.Name = "lbStorageTitle04";
            this.lbStorageTitle04.Size = new System.Drawing.Size(645, 13);
            this.lbStorageTitle04.TabIndex = 3;
            this.lbStorageTitle04.Text = "Amplie o armazenamento do seu plano e mantenha o histórico fiscal completo, com buscas automáticas ativas.";
            // 
            // lbStorageTitle03
            // 
            this.lbStorageTitle03.AutoSize = true;
            this.lbStorageTitle03.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle03.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbStorageTitle03.Location = new System.Drawing.Point(10, 9);
            this.lbStorageTitle03.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle03.Name = "lbStorageTitle03";
            this.lbStorageTitle03.Size = new System.Drawing.Size(132, 13);
            this.lbStorageTitle03.TabIndex = 2;
            this.lbStorageTitle03.Text = "Precisa de espaço?";
            // 
            // lbStoragePlan
            // 
            this.lbStoragePlan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbStoragePlan.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStoragePlan.Location = new System.Drawing.Point(451, 14);
            this.lbStoragePlan.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStoragePlan.Name = "lbStoragePlan";
            this.lbStoragePlan.Size = new System.Drawing.Size(302, 16);
            this.lbStoragePlan.TabIndex = 25;
            this.lbStoragePlan.Text = "1204 MB";
            this.lbStoragePlan.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbStorageBalc
            // 
            this.lbStorageBalc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbStorageBalc.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageBalc.Location = new System.Drawing.Point(451, 72);
            this.lbStorageBalc.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageBalc.Name = "lbStorageBalc";
            this.lbStorageBalc.Size = new System.Drawing.Size(302, 16);
            this.lbStorageBalc.TabIndex = 24;
            this.lbStorageBalc.Text = "500 MB disponíveis";
            this.lbStorageBalc.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbStorageReal
            // 
            this.lbStorageReal.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageReal.Location = new System.Drawing.Point(17, 72);
            this.lbStorageReal.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageReal.Name = "lbStorageReal";
            this.lbStorageReal.Size = new System.Drawing.Size(362, 16);
            this.lbStorageReal.TabIndex = 23;
            this.lbStorageReal.Text = "500 MB utilizados";
            this.lbStorageReal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbStorageTitle02
            // 
            this.lbStorageTitle02.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle02.Location = new System.Drawing.Point(17, 14);
            this.lbStorageTitle02.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle02.Name = "lbStorageTitle02";
            this.lbStorageTitle02.Size = new System.Drawing.Size(362, 14);
            this.lbStorageTitle02.TabIndex = 22;
            this.lbStorageTitle02.Text = "Armazenamento total";
            this.lbStorageTitle02.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbStorageTitle07
            // 
            this.lbStorageTitle07.AutoSize = true;
            this.lbStorageTitle07.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStorageTitle07.Location = new System.Drawing.Point(9, 336);
            this.lbStorageTitle07.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStorageTitle07.Name = "lbStorageTitle07";
            this.lbStorageTitle07.Size = new System.Drawing.Size(282, 14);
            this.lbStorageTitle07.TabIndex = 29;
            this.lbStorageTitle07.Text = "Estimativa de espaço ocupado por categoria:";
            // 
            // lkbHelp
            // 
            this.lkbHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lkbHelp.AutoSize = true;
            this.lkbHelp.BackColor = System.Drawing.Color.Transparent;
            this.lkbHelp.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lkbHelp.Location = new System.Drawing.Point(712, 11);
            this.lkbHelp.Name = "lkbHelp";
            this.lkbHelp.Size = new System.Drawing.Size(70, 13);
            this.lkbHelp.TabIndex = 259;
            this.lkbHelp.TabStop = true;
            this.lkbHelp.Text = "Saiba mais";
            this.lkbHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lkbHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lkbHelp_LinkClicked);
            // 
            // frmTabStorage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(794, 459);
            this.Controls.Add(this.lkbHelp);
            this.Controls.Add(this.lbStorageTitle07);
            this.Controls.Add(this.pnStorage01);
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.lbStorageTitle01);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "frmTabStorage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Gerenciamento de Armazenamento";
            this.Load += new System.EventHandler(this.frmTabStorage_Load);
            this.Shown += new System.EventHandler(this.frmTabStorage_Shown);
            this.ResizeEnd += new System.EventHandler(this.frmTabStorage_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.frmTabStorage_SizeChanged);
            this.pnDbaSizePlan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lsvData)).EndInit();
            this.pnStorage01.ResumeLayout(false);
            this.pnStorage01.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picStorage)).EndInit();
            this.pnStorage02.ResumeLayout(false);
            this.pnStorage02.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbStorageTitle01;
        private System.Windows.Forms.Button btPurchase;
        private System.Windows.Forms.Panel pnDbaSizePlan;
        private System.Windows.Forms.Panel pnDbaSizeReal;
        private BrightIdeasSoftware.FastObjectListView lsvData;
        private BrightIdeasSoftware.OLVColumn olvCatIdent;
        private BrightIdeasSoftware.OLVColumn olvCategory;
        private BrightIdeasSoftware.OLVColumn olvCateDesc;
        private BrightIdeasSoftware.OLVColumn olvCateSize;
        private BrightIdeasSoftware.OLVColumn olvCatePerc;
        private System.Windows.Forms.Button btRelease;
        private System.Windows.Forms.ImageList ImageListDocs;
        private BrightIdeasSoftware.OLVColumn olvCatLock;
        private System.Windows.Forms.Panel pnStorage01;
        private System.Windows.Forms.Label lbStorageTitle02;
        private System.Windows.Forms.Label lbStorageReal;
        private System.Windows.Forms.Label lbStoragePlan;
        private System.Windows.Forms.Label lbStorageBalc;
        private System.Windows.Forms.Panel pnStorage02;
        private System.Windows.Forms.Label lbStorageTitle03;
        private System.Windows.Forms.Label lbStorageTitle04;
        private System.Windows.Forms.PictureBox picStorage;
        private System.Windows.Forms.Label lbStorageTitle06;
        private System.Windows.Forms.Label lbStorageTitle05;
        private System.Windows.Forms.Label lbSep01;
        private System.Windows.Forms.Label lbStorageTitle07;
        private System.Windows.Forms.LinkLabel lkbHelp;
    }
}
