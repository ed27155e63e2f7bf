using System;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;

namespace Monitor
{
    public partial class frmTabExpIndRem
    {
        /// <summary>
        /// The report's toolbar (view, unit, status filters, the portal's sync and the DU-E
        /// documents), its tree of rows, the progress panel and the offer panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuDocs = new ContextMenuStrip(this.components);
            this.ImageListDocs = new ImageList(this.components);
            this.lsvData = new TreeListView();
            this.olvDocNum = new OLVColumn();
            this.olvDescript = new OLVColumn();
            this.olvIdentity = new OLVColumn();
            this.olvTag = new OLVColumn();
            this.olvDtEmit = new OLVColumn();
            this.olvDtEnd = new OLVColumn();
            this.olvDays = new OLVColumn();
            this.olvProduct = new OLVColumn();
            this.olvUnit = new OLVColumn();
            this.olvQtRem = new OLVColumn();
            this.olvQtExport = new OLVColumn();
            this.olvQtAverb = new OLVColumn();
            this.olvQtDif01 = new OLVColumn();
            this.olvQtDif02 = new OLVColumn();
            this.olvQtDif03 = new OLVColumn();
            this.olvNCM = new OLVColumn();
            this.olvCFOP = new OLVColumn();
            this.olvDueItem = new OLVColumn();
            this.olvFilial = new OLVColumn();
            this.olvDataDue = new OLVColumn();
            this.olvDataAverb = new OLVColumn();
            this.olvDtEmbar = new OLVColumn();
            this.olvDueNum = new OLVColumn();
            this.olvDueChave = new OLVColumn();
            this.olvDueStatus = new OLVColumn();
            this.olvHasDossie = new OLVColumn();
            this.olvDueCanal = new OLVColumn();
            this.olvPaisDestName = new OLVColumn();
            this.olvTipoDoc = new OLVColumn();
            this.olvNatOper = new OLVColumn();
            this.olvConEmbNum = new OLVColumn();
            this.olvConEmbTipo = new OLVColumn();
            this.olvConEmbData = new OLVColumn();
            this.olvTpDocTrans = new OLVColumn();
            this.olvViaTrans = new OLVColumn();
            this.olvLpcoStat = new OLVColumn();
            this.tspTaskMenu = new ToolStrip();
            this.tslViewType = new ToolStripLabel();
            this.tscViewType = new ToolStripComboBox();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.tslUnitType = new ToolStripLabel();
            this.tscUnitType = new ToolStripComboBox();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.tsbSuccess = new ToolStripButton();
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.tsbWarning = new ToolStripButton();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.tsbError = new ToolStripButton();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.tssSepComex = new ToolStripSeparator();
            this.tsbSync = new ToolStripButton();
            this.tssSepDocs = new ToolStripSeparator();
            this.tsbDocs = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.plnMessage = new Panel();
            this.picProgress = new PictureBox();
            this.lbProgress = new Label();
            this.lbProgress01 = new Label();
            this.pnMarket = new Panel();
            this.lknClose = new LinkLabel();
            this.pnMarketContent = new Panel();
            this.btSalesContact = new Button();
            this.btSalesAction = new Button();
            this.label3 = new Label();
            this.lbTitle03 = new Label();
            this.picWarning = new PictureBox();
            this.lknAction = new LinkLabel();
            this.lbText01 = new Label();
            this.lbTitle01 = new Label();
            this.lbTitle02 = new Label();
            this.btClose = new Button();
            this.tspTaskMenu.SuspendLayout();
            this.plnMessage.SuspendLayout();
            this.pnMarket.SuspendLayout();
            this.pnMarketContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.picProgress).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.picWarning).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuDocs
            // 
            this.contextMenuDocs.Name = "contextMenuDocs";
            this.contextMenuDocs.Size = new Size(61, 4);
            // 
            // ImageListDocs: the status, channel, situation and note images the rows show by index
            // 
            this.ImageListDocs.ColorDepth = ColorDepth.Depth32Bit;
            this.ImageListDocs.ImageSize = new Size(16, 16);
            this.ImageListDocs.TransparentColor = Color.Transparent;
            this.ImageListDocs.Images.AddRange(new Image[] {
                Resources.image_xml_green,
                Resources.image_xml_brown,
                Resources.image_xml_red,
                Resources.dfe_approved,
                Resources.dfe_canceled,
                Resources.dfe_transport,
                Resources.dfe_mdfedoc,
                Resources.dfe_acknow,
                Resources.dfe_confirm,
                Resources.dfe_disagree,
                Resources.dfe_unknow,
                Resources.image_export,
                Resources.image_report,
                Resources.image_lancfiscal,
                Resources.image_notes,
                Resources.image_locker_16_16,
                Resources.image_warning,
                Resources.image_error,
                Resources.image_source_destin,
                Resources.image_ok,
                Resources.order_warning_outline24x24,
                Resources.info_orange_outline24x24,
                Resources.info_red_outline24x24,
                Resources.image_status_query,
                Resources.order_timelapse_outline24x24,
                Resources.image_working,
                Resources.image_process_done,
                Resources.order_error_outline24x24,
                Resources.attach_file});
            this.ImageListDocs.Images.SetKeyName(0, "image_xml_green.png");
            this.ImageListDocs.Images.SetKeyName(1, "image_xml_brown.png");
            this.ImageListDocs.Images.SetKeyName(2, "image_xml_red.png");
            this.ImageListDocs.Images.SetKeyName(3, "dfe_approved.png");
            this.ImageListDocs.Images.SetKeyName(4, "dfe_canceled.png");
            this.ImageListDocs.Images.SetKeyName(5, "dfe_transport.png");
            this.ImageListDocs.Images.SetKeyName(6, "dfe_mdfedoc.png");
            this.ImageListDocs.Images.SetKeyName(7, "dfe_acknow.png");
            this.ImageListDocs.Images.SetKeyName(8, "dfe_confirm.png");
            this.ImageListDocs.Images.SetKeyName(9, "dfe_disagree.png");
            this.ImageListDocs.Images.SetKeyName(10, "dfe_unknow.png");
            this.ImageListDocs.Images.SetKeyName(11, "image_export.png");
            this.ImageListDocs.Images.SetKeyName(12, "image_report.png");
            this.ImageListDocs.Images.SetKeyName(13, "image_lancfiscal.png");
            this.ImageListDocs.Images.SetKeyName(14, "image_notes.png");
            this.ImageListDocs.Images.SetKeyName(15, "image_locker_16_16.png");
            this.ImageListDocs.Images.SetKeyName(16, "image_warning.png");
            this.ImageListDocs.Images.SetKeyName(17, "image_error.png");
            this.ImageListDocs.Images.SetKeyName(18, "image_source_destin.png");
            this.ImageListDocs.Images.SetKeyName(19, "image_ok.png");
            this.ImageListDocs.Images.SetKeyName(20, "order_warning_outline24x24.png");
            this.ImageListDocs.Images.SetKeyName(21, "info_orange_outline24x24.png");
            this.ImageListDocs.Images.SetKeyName(22, "info_red_outline24x24.png");
            this.ImageListDocs.Images.SetKeyName(23, "image_status_query.png");
            this.ImageListDocs.Images.SetKeyName(24, "order_timelapse_outline24x24.png");
            this.ImageListDocs.Images.SetKeyName(25, "image_working.png");
            this.ImageListDocs.Images.SetKeyName(26, "image_process_done.png");
            this.ImageListDocs.Images.SetKeyName(27, "order_error_outline24x24.png");
            this.ImageListDocs.Images.SetKeyName(28, "attach_file.png");
            // 
            // tspTaskMenu
            // 
            this.tspTaskMenu.GripStyle = ToolStripGripStyle.Hidden;
            this.tspTaskMenu.Items.AddRange(new ToolStripItem[] {
                this.tslViewType, this.tscViewType, this.toolStripSeparator2, this.tslUnitType, this.tscUnitType, this.toolStripSeparator7,
                this.tsbSuccess, this.toolStripSeparator6, this.tsbWarning, this.toolStripSeparator4, this.tsbError, this.toolStripSeparator5,
                this.tssSepComex, this.tsbSync, this.tssSepDocs, this.tsbDocs, this.toolStripSeparator3});
            this.tspTaskMenu.Location = new Point(0, 0);
            this.tspTaskMenu.Name = "tspTaskMenu";
            this.tspTaskMenu.Size = new Size(984, 25);
            this.tspTaskMenu.TabIndex = 1;
            this.tslViewType.Name = "tslViewType";
            this.tslViewType.Text = "Visão:";
            this.tscViewType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tscViewType.Name = "tscViewType";
            this.tscViewType.Size = new Size(110, 25);
            this.tscViewType.ToolTipText = "Produtor: remessas emitidas; exportador: remessas recebidas, com as DU-E";
            this.tscViewType.SelectedIndexChanged += new EventHandler(this.tscViewType_SelectedIndexChanged);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.tslUnitType.Name = "tslUnitType";
            this.tslUnitType.Text = "Unidade:";
            this.tscUnitType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tscUnitType.Name = "tscUnitType";
            this.tscUnitType.Size = new Size(100, 25);
            this.tscUnitType.SelectedIndexChanged += new EventHandler(this.tscUnitType_SelectedIndexChanged);
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.tsbSuccess.Checked = true;
            this.tsbSuccess.CheckState = CheckState.Checked;
            this.tsbSuccess.Image = Resources.image_ok;
            this.tsbSuccess.Name = "tsbSuccess";
            this.tsbSuccess.Text = "Concluídas";
            this.tsbSuccess.ToolTipText = "Mostrar as remessas averbadas por inteiro";
            this.tsbSuccess.Click += new EventHandler(this.tsbSuccess_Click);
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.tsbWarning.Checked = true;
            this.tsbWarning.CheckState = CheckState.Checked;
            this.tsbWarning.Image = Resources.image_warning;
            this.tsbWarning.Name = "tsbWarning";
            this.tsbWarning.Text = "Pendentes";
            this.tsbWarning.ToolTipText = "Mostrar as remessas com saldo a averbar no prazo";
            this.tsbWarning.Click += new EventHandler(this.tsbWarning_Click);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.tsbError.Checked = true;
            this.tsbError.CheckState = CheckState.Checked;
            this.tsbError.Image = Resources.image_error;
            this.tsbError.Name = "tsbError";
            this.tsbError.Text = "Com erro";
            this.tsbError.ToolTipText = "Mostrar as remessas vencidas ou com divergência";
            this.tsbError.Click += new EventHandler(this.tsbError_Click);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.tssSepComex.Name = "tssSepComex";
            this.tsbSync.Image = Resources.image_sync_license;
            this.tsbSync.Name = "tsbSync";
            this.tsbSync.Text = "Siscomex";
            this.tsbSync.ToolTipText = "Sincronizar as DU-E das remessas marcadas com o Portal Único";
            this.tsbSync.Click += new EventHandler(this.tsbSync_Click);
            this.tssSepDocs.Name = "tssSepDocs";
            this.tssSepDocs.Visible = false;
            this.tsbDocs.Image = Resources.image_export;
            this.tsbDocs.Name = "tsbDocs";
            this.tsbDocs.Text = "Documentos DU-E";
            this.tsbDocs.Visible = false;
            this.tsbDocs.Click += new EventHandler(this.tsbDocs_Click);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add(this.olvDocNum);
            this.lsvData.AllColumns.Add(this.olvDescript);
            this.lsvData.AllColumns.Add(this.olvIdentity);
            this.lsvData.AllColumns.Add(this.olvTag);
            this.lsvData.AllColumns.Add(this.olvDtEmit);
            this.lsvData.AllColumns.Add(this.olvDtEnd);
            this.lsvData.AllColumns.Add(this.olvDays);
            this.lsvData.AllColumns.Add(this.olvProduct);
            this.lsvData.AllColumns.Add(this.olvUnit);
            this.lsvData.AllColumns.Add(this.olvQtRem);
            this.lsvData.AllColumns.Add(this.olvQtExport);
            this.lsvData.AllColumns.Add(this.olvQtAverb);
            this.lsvData.AllColumns.Add(this.olvQtDif01);
            this.lsvData.AllColumns.Add(this.olvQtDif02);
            this.lsvData.AllColumns.Add(this.olvQtDif03);
            this.lsvData.AllColumns.Add(this.olvNCM);
            this.lsvData.AllColumns.Add(this.olvCFOP);
            this.lsvData.AllColumns.Add(this.olvDueItem);
            this.lsvData.AllColumns.Add(this.olvFilial);
            this.lsvData.AllColumns.Add(this.olvDataDue);
            this.lsvData.AllColumns.Add(this.olvDataAverb);
            this.lsvData.AllColumns.Add(this.olvDtEmbar);
            this.lsvData.AllColumns.Add(this.olvDueNum);
            this.lsvData.AllColumns.Add(this.olvDueChave);
            this.lsvData.AllColumns.Add(this.olvDueStatus);
            this.lsvData.AllColumns.Add(this.olvHasDossie);
            this.lsvData.AllColumns.Add(this.olvDueCanal);
            this.lsvData.AllColumns.Add(this.olvPaisDestName);
            this.lsvData.AllColumns.Add(this.olvTipoDoc);
            this.lsvData.AllColumns.Add(this.olvNatOper);
            this.lsvData.AllColumns.Add(this.olvConEmbNum);
            this.lsvData.AllColumns.Add(this.olvConEmbTipo);
            this.lsvData.AllColumns.Add(this.olvConEmbData);
            this.lsvData.AllColumns.Add(this.olvTpDocTrans);
            this.lsvData.AllColumns.Add(this.olvViaTrans);
            this.lsvData.AllColumns.Add(this.olvLpcoStat);
            this.lsvData.Columns.AddRange(new ColumnHeader[] {
                this.olvDocNum,
                this.olvDescript,
                this.olvIdentity,
                this.olvTag,
                this.olvDtEmit,
                this.olvDtEnd,
                this.olvDays,
                this.olvProduct,
                this.olvUnit,
                this.olvQtRem,
                this.olvQtExport,
                this.olvQtAverb,
                this.olvQtDif01,
                this.olvQtDif02,
                this.olvQtDif03,
                this.olvNCM,
                this.olvCFOP,
                this.olvDueItem,
                this.olvFilial,
                this.olvDataDue,
                this.olvDataAverb,
                this.olvDtEmbar,
                this.olvDueNum,
                this.olvDueChave,
                this.olvDueStatus,
                this.olvHasDossie,
                this.olvDueCanal,
                this.olvPaisDestName,
                this.olvTipoDoc,
                this.olvNatOper,
                this.olvConEmbNum,
                this.olvConEmbTipo,
                this.olvConEmbData,
                this.olvTpDocTrans,
                this.olvViaTrans,
                this.olvLpcoStat});
            this.lsvData.AllowColumnReorder = true;
            this.lsvData.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lsvData.BorderStyle = BorderStyle.FixedSingle;
            this.lsvData.CheckBoxes = true;
            this.lsvData.ContextMenuStrip = this.contextMenuDocs;
            this.lsvData.EmptyListMsg = "Nenhuma remessa com fim específico de exportação no período";
            this.lsvData.Font = new Font("Verdana", 8.25F);
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.Location = new Point(0, 25);
            this.lsvData.Name = "lsvData";
            this.lsvData.ShowGroups = false;
            this.lsvData.ShowImagesOnSubItems = true;
            this.lsvData.Size = new Size(984, 150);
            this.lsvData.SmallImageList = this.ImageListDocs;
            this.lsvData.TabIndex = 0;
            this.lsvData.UseCellFormatEvents = true;
            this.lsvData.UseCompatibleStateImageBehavior = false;
            this.lsvData.UseFiltering = true;
            this.lsvData.UseHyperlinks = true;
            this.lsvData.View = View.Details;
            this.lsvData.CellToolTipShowing += new EventHandler<ToolTipShowingEventArgs>(this.lsvData_CellToolTipShowing);
            this.lsvData.FormatCell += new EventHandler<FormatCellEventArgs>(this.lsvData_FormatCell);
            this.lsvData.FormatRow += new EventHandler<FormatRowEventArgs>(this.lsvData_FormatRow);
            this.lsvData.HyperlinkClicked += new EventHandler<HyperlinkClickedEventArgs>(this.lsvData_HyperlinkClicked);
            this.lsvData.ItemsChanged += new EventHandler<ItemsChangedEventArgs>(this.lsvData_ItemsChanged);
            this.lsvData.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.lsvData_ColumnWidthChanged);
            this.lsvData.ItemChecked += new ItemCheckedEventHandler(this.lsvData_ItemChecked);
            this.lsvData.DoubleClick += new EventHandler(this.lsvData_DoubleClick);
            this.lsvData.KeyUp += new KeyEventHandler(this.lsvData_KeyUp);
            this.lsvData.MouseDown += new MouseEventHandler(this.lsvData_MouseDown);
            this.olvDocNum.Name = "olvDocNum";
            this.olvDocNum.AspectName = "DocNum";
            this.olvDocNum.Text = "Número";
            this.olvDocNum.Width = 170;
            this.olvDocNum.Hyperlink = true;
            this.olvDocNum.HeaderCheckBox = true;
            this.olvDescript.Name = "olvDescript";
            this.olvDescript.AspectName = "Descript";
            this.olvDescript.Text = "Descrição";
            this.olvDescript.Width = 220;
            this.olvIdentity.Name = "olvIdentity";
            this.olvIdentity.AspectName = "Identity";
            this.olvIdentity.Text = "CNPJ/CPF";
            this.olvIdentity.Width = 120;
            this.olvTag.Name = "olvTag";
            this.olvTag.Text = "Etiq";
            this.olvTag.Width = 40;
            this.olvTag.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvDtEmit.Name = "olvDtEmit";
            this.olvDtEmit.AspectName = "DtEmit";
            this.olvDtEmit.Text = "Emissão";
            this.olvDtEmit.Width = 75;
            this.olvDtEmit.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvDtEmit.TextAlign = HorizontalAlignment.Center;
            this.olvDtEnd.Name = "olvDtEnd";
            this.olvDtEnd.AspectName = "DtEndOf";
            this.olvDtEnd.Text = "Prazo";
            this.olvDtEnd.Width = 75;
            this.olvDtEnd.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvDtEnd.TextAlign = HorizontalAlignment.Center;
            this.olvDays.Name = "olvDays";
            this.olvDays.AspectName = "DtTotDays";
            this.olvDays.Text = "Dias";
            this.olvDays.Width = 45;
            this.olvDays.TextAlign = HorizontalAlignment.Right;
            this.olvProduct.Name = "olvProduct";
            this.olvProduct.AspectName = "ProdCode";
            this.olvProduct.Text = "Produto";
            this.olvProduct.Width = 80;
            this.olvUnit.Name = "olvUnit";
            this.olvUnit.AspectName = "Unit";
            this.olvUnit.Text = "Un";
            this.olvUnit.Width = 40;
            this.olvUnit.TextAlign = HorizontalAlignment.Center;
            this.olvQtRem.Name = "olvQtRem";
            this.olvQtRem.AspectName = "QtRem";
            this.olvQtRem.Text = "QtdRemessa";
            this.olvQtRem.Width = 85;
            this.olvQtRem.TextAlign = HorizontalAlignment.Right;
            this.olvQtExport.Name = "olvQtExport";
            this.olvQtExport.AspectName = "QtExport";
            this.olvQtExport.Text = "QtdExportação";
            this.olvQtExport.Width = 85;
            this.olvQtExport.TextAlign = HorizontalAlignment.Right;
            this.olvQtAverb.Name = "olvQtAverb";
            this.olvQtAverb.AspectName = "QtAverb";
            this.olvQtAverb.Text = "QtdAverbação";
            this.olvQtAverb.Width = 85;
            this.olvQtAverb.TextAlign = HorizontalAlignment.Right;
            this.olvQtDif01.Name = "olvQtDif01";
            this.olvQtDif01.AspectName = "QtDif01";
            this.olvQtDif01.Text = "Rem - Exp";
            this.olvQtDif01.Width = 75;
            this.olvQtDif01.TextAlign = HorizontalAlignment.Right;
            this.olvQtDif01.ToolTipText = "Remessa menos exportação";
            this.olvQtDif02.Name = "olvQtDif02";
            this.olvQtDif02.AspectName = "QtDif02";
            this.olvQtDif02.Text = "Rem - Averb";
            this.olvQtDif02.Width = 75;
            this.olvQtDif02.TextAlign = HorizontalAlignment.Right;
            this.olvQtDif02.ToolTipText = "Remessa menos averbação";
            this.olvQtDif03.Name = "olvQtDif03";
            this.olvQtDif03.AspectName = "QtDif03";
            this.olvQtDif03.Text = "Exp - Averb";
            this.olvQtDif03.Width = 75;
            this.olvQtDif03.TextAlign = HorizontalAlignment.Right;
            this.olvQtDif03.ToolTipText = "Exportação menos averbação";
            this.olvNCM.Name = "olvNCM";
            this.olvNCM.AspectName = "ProdNcm";
            this.olvNCM.Text = "NCM";
            this.olvNCM.Width = 75;
            this.olvCFOP.Name = "olvCFOP";
            this.olvCFOP.AspectName = "ProdCfop";
            this.olvCFOP.Text = "CFOP";
            this.olvCFOP.Width = 50;
            this.olvDueItem.Name = "olvDueItem";
            this.olvDueItem.AspectName = "DueItem";
            this.olvDueItem.Text = "Item DU-E";
            this.olvDueItem.Width = 60;
            this.olvDueItem.TextAlign = HorizontalAlignment.Center;
            this.olvFilial.Name = "olvFilial";
            this.olvFilial.AspectName = "Filial";
            this.olvFilial.Text = "Empresa";
            this.olvFilial.Width = 110;
            this.olvDataDue.Name = "olvDataDue";
            this.olvDataDue.AspectName = "DataDue";
            this.olvDataDue.Text = "Data DU-E";
            this.olvDataDue.Width = 75;
            this.olvDataDue.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvDataDue.TextAlign = HorizontalAlignment.Center;
            this.olvDataAverb.Name = "olvDataAverb";
            this.olvDataAverb.AspectName = "DataAverb";
            this.olvDataAverb.Text = "Averbação";
            this.olvDataAverb.Width = 75;
            this.olvDataAverb.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvDataAverb.TextAlign = HorizontalAlignment.Center;
            this.olvDtEmbar.Name = "olvDtEmbar";
            this.olvDtEmbar.AspectName = "DtEmbar";
            this.olvDtEmbar.Text = "Embarque";
            this.olvDtEmbar.Width = 75;
            this.olvDtEmbar.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvDtEmbar.TextAlign = HorizontalAlignment.Center;
            this.olvDueNum.Name = "olvDueNum";
            this.olvDueNum.AspectName = "DueNum";
            this.olvDueNum.Text = "DU-E";
            this.olvDueNum.Width = 110;
            this.olvDueNum.Hyperlink = true;
            this.olvDueChave.Name = "olvDueChave";
            this.olvDueChave.AspectName = "DueChave";
            this.olvDueChave.Text = "Chave DU-E";
            this.olvDueChave.Width = 120;
            this.olvDueStatus.Name = "olvDueStatus";
            this.olvDueStatus.AspectName = "DueStatus";
            this.olvDueStatus.Text = "Situação DU-E";
            this.olvDueStatus.Width = 150;
            this.olvDueStatus.Hyperlink = true;
            this.olvHasDossie.Name = "olvHasDossie";
            this.olvHasDossie.Text = "Dossiê";
            this.olvHasDossie.Width = 45;
            this.olvHasDossie.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvDueCanal.Name = "olvDueCanal";
            this.olvDueCanal.AspectName = "DueCanal";
            this.olvDueCanal.Text = "Canal";
            this.olvDueCanal.Width = 70;
            this.olvPaisDestName.Name = "olvPaisDestName";
            this.olvPaisDestName.AspectName = "PaisDestName";
            this.olvPaisDestName.Text = "País destino";
            this.olvPaisDestName.Width = 110;
            this.olvTipoDoc.Name = "olvTipoDoc";
            this.olvTipoDoc.AspectName = "TipoDoc";
            this.olvTipoDoc.Text = "Tipo documento";
            this.olvTipoDoc.Width = 120;
            this.olvNatOper.Name = "olvNatOper";
            this.olvNatOper.AspectName = "NatOper";
            this.olvNatOper.Text = "Natureza";
            this.olvNatOper.Width = 150;
            this.olvConEmbNum.Name = "olvConEmbNum";
            this.olvConEmbNum.AspectName = "ConEmbNum";
            this.olvConEmbNum.Text = "Conhecimento";
            this.olvConEmbNum.Width = 100;
            this.olvConEmbTipo.Name = "olvConEmbTipo";
            this.olvConEmbTipo.AspectName = "ConEmbTipo";
            this.olvConEmbTipo.Text = "Tipo conhec.";
            this.olvConEmbTipo.Width = 80;
            this.olvConEmbData.Name = "olvConEmbData";
            this.olvConEmbData.AspectName = "ConEmbData";
            this.olvConEmbData.Text = "Data conhec.";
            this.olvConEmbData.Width = 75;
            this.olvConEmbData.AspectToStringFormat = "{0:dd/MM/yyyy}";
            this.olvConEmbData.TextAlign = HorizontalAlignment.Center;
            this.olvTpDocTrans.Name = "olvTpDocTrans";
            this.olvTpDocTrans.AspectName = "TpDocTrans";
            this.olvTpDocTrans.Text = "Doc. transporte";
            this.olvTpDocTrans.Width = 120;
            this.olvViaTrans.Name = "olvViaTrans";
            this.olvViaTrans.AspectName = "ViaTrans";
            this.olvViaTrans.Text = "Via transporte";
            this.olvViaTrans.Width = 100;
            this.olvLpcoStat.Name = "olvLpcoStat";
            this.olvLpcoStat.Text = "LPCO";
            this.olvLpcoStat.Width = 80;
            this.olvLpcoStat.Hyperlink = true;
            // 
            // plnMessage: the progress of a load, export or sync
            // 
            this.plnMessage.Anchor = AnchorStyles.None;
            this.plnMessage.BackColor = Color.WhiteSmoke;
            this.plnMessage.BorderStyle = BorderStyle.FixedSingle;
            this.plnMessage.Controls.Add(this.picProgress);
            this.plnMessage.Controls.Add(this.lbProgress);
            this.plnMessage.Controls.Add(this.lbProgress01);
            this.plnMessage.Location = new Point(262, 220);
            this.plnMessage.Name = "plnMessage";
            this.plnMessage.Size = new Size(460, 70);
            this.plnMessage.TabIndex = 3;
            this.plnMessage.Visible = false;
            this.picProgress.Image = Resources.gif_loading;
            this.picProgress.Location = new Point(10, 19);
            this.picProgress.Name = "picProgress";
            this.picProgress.Size = new Size(32, 32);
            this.picProgress.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picProgress.TabStop = false;
            this.lbProgress01.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.lbProgress01.Location = new Point(52, 8);
            this.lbProgress01.Name = "lbProgress01";
            this.lbProgress01.Size = new Size(400, 20);
            this.lbProgress01.Text = "Controle de exportação indireta";
            this.lbProgress.Location = new Point(52, 32);
            this.lbProgress.Name = "lbProgress";
            this.lbProgress.Size = new Size(400, 30);
            // 
            // pnMarket: what the report is for, and the offer of the plans while it is locked
            // 
            this.pnMarket.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnMarket.BackColor = Color.WhiteSmoke;
            this.pnMarket.BorderStyle = BorderStyle.FixedSingle;
            this.pnMarket.Controls.Add(this.lknClose);
            this.pnMarket.Controls.Add(this.pnMarketContent);
            this.pnMarket.Controls.Add(this.btClose);
            this.pnMarket.Location = new Point(0, 176);
            this.pnMarket.Name = "pnMarket";
            this.pnMarket.Size = new Size(984, 369);
            this.pnMarket.TabIndex = 2;
            this.pnMarket.Visible = false;
            this.lknClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lknClose.AutoSize = true;
            this.lknClose.Font = new Font("Tahoma", 9.75F);
            this.lknClose.Location = new Point(800, 345);
            this.lknClose.Name = "lknClose";
            this.lknClose.TabStop = true;
            this.lknClose.Text = "Não mostrar mais esse alerta";
            this.lknClose.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lknClose_LinkClicked);
            this.pnMarketContent.Anchor = AnchorStyles.None;
            this.pnMarketContent.Controls.Add(this.btSalesContact);
            this.pnMarketContent.Controls.Add(this.btSalesAction);
            this.pnMarketContent.Controls.Add(this.label3);
            this.pnMarketContent.Controls.Add(this.lbTitle03);
            this.pnMarketContent.Controls.Add(this.picWarning);
            this.pnMarketContent.Controls.Add(this.lknAction);
            this.pnMarketContent.Controls.Add(this.lbText01);
            this.pnMarketContent.Controls.Add(this.lbTitle01);
            this.pnMarketContent.Controls.Add(this.lbTitle02);
            this.pnMarketContent.Location = new Point(209, 50);
            this.pnMarketContent.Name = "pnMarketContent";
            this.pnMarketContent.Size = new Size(566, 264);
            this.btSalesContact.BackColor = Color.FromArgb(14, 74, 204);
            this.btSalesContact.FlatStyle = FlatStyle.Flat;
            this.btSalesContact.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.btSalesContact.ForeColor = Color.White;
            this.btSalesContact.Location = new Point(90, 224);
            this.btSalesContact.Name = "btSalesContact";
            this.btSalesContact.Size = new Size(188, 28);
            this.btSalesContact.Text = "Solicitar Contato";
            this.btSalesContact.UseVisualStyleBackColor = false;
            this.btSalesContact.Click += new EventHandler(this.btSalesContact_Click);
            this.btSalesAction.BackColor = Color.FromArgb(36, 199, 118);
            this.btSalesAction.FlatStyle = FlatStyle.Flat;
            this.btSalesAction.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.btSalesAction.ForeColor = Color.White;
            this.btSalesAction.Location = new Point(309, 224);
            this.btSalesAction.Name = "btSalesAction";
            this.btSalesAction.Size = new Size(188, 28);
            this.btSalesAction.Text = "Conheça os planos";
            this.btSalesAction.UseVisualStyleBackColor = false;
            this.btSalesAction.Visible = false;
            this.btSalesAction.Click += new EventHandler(this.btSalesAction_Click);
            this.label3.BackColor = Color.Gainsboro;
            this.label3.Location = new Point(3, 44);
            this.label3.Name = "label3";
            this.label3.Size = new Size(560, 1);
            this.lbTitle03.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.lbTitle03.Location = new Point(17, 188);
            this.lbTitle03.Name = "lbTitle03";
            this.lbTitle03.Size = new Size(88, 17);
            this.lbTitle03.Text = "Saiba mais:";
            this.picWarning.Image = Resources.image_help;
            this.picWarning.Location = new Point(20, 10);
            this.picWarning.Name = "picWarning";
            this.picWarning.Size = new Size(20, 20);
            this.picWarning.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picWarning.TabStop = false;
            this.lknAction.Font = new Font("Tahoma", 9.75F);
            this.lknAction.Location = new Point(111, 188);
            this.lknAction.Name = "lknAction";
            this.lknAction.Size = new Size(436, 16);
            this.lknAction.TabStop = true;
            this.lknAction.Text = "Exportação indireta: remessas com fim específico de exportação";
            this.lknAction.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lknAction_LinkClicked);
            this.lbText01.Font = new Font("Tahoma", 9.75F);
            this.lbText01.Location = new Point(17, 81);
            this.lbText01.Name = "lbText01";
            this.lbText01.Size = new Size(530, 90);
            this.lbText01.Text = "Lista as NFe de remessa com fim específico de exportação (CFOP 5501, 5502, 6501 e 6502), as NFe de exportação e as DU-E que as exportam e as averbações, com o saldo de cada item e os dias que faltam para o prazo de exportação.";
            this.lbTitle01.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.lbTitle01.ForeColor = Color.FromArgb(14, 74, 204);
            this.lbTitle01.Location = new Point(3, 3);
            this.lbTitle01.Name = "lbTitle01";
            this.lbTitle01.Size = new Size(560, 34);
            this.lbTitle01.TextAlign = ContentAlignment.MiddleCenter;
            this.lbTitle02.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.lbTitle02.Location = new Point(17, 55);
            this.lbTitle02.Name = "lbTitle02";
            this.lbTitle02.Size = new Size(530, 17);
            this.lbTitle02.Text = "Definição do relatório";
            this.btClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.FlatStyle = FlatStyle.Flat;
            this.btClose.Image = Resources.image_screen_close;
            this.btClose.Location = new Point(953, 3);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(26, 24);
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // frmTabExpIndRem
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.ClientSize = new Size(984, 545);
            this.Controls.Add(this.plnMessage);
            this.Controls.Add(this.pnMarket);
            this.Controls.Add(this.lsvData);
            this.Controls.Add(this.tspTaskMenu);
            this.Font = new Font("Tahoma", 9F);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmTabExpIndRem";
            this.Text = "Controle de exportação indireta";
            this.Load += new EventHandler(this.frmTabExpIndRem_Load);
            this.tspTaskMenu.ResumeLayout(false);
            this.tspTaskMenu.PerformLayout();
            this.plnMessage.ResumeLayout(false);
            this.pnMarket.ResumeLayout(false);
            this.pnMarket.PerformLayout();
            this.pnMarketContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.picProgress).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.picWarning).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
