/*
 * Shows a report tab that lists DocCTeDuplicado rows in a FastObjectListView. The rows come from
 * an SQL string that clsSrvTabDocNFeRptInCTe builds from a clsDataFilter, and they are grouped or
 * sorted by the first GroupBy flag set on that filter. The Load handler must run before anything
 * else, because it fills the state list, the tag tables and the feature flags that the column
 * getters read, and it decides whether the market panel covers the list. Every row action (tags,
 * notes, fiscal reset, branch transfer, viewer, key copy) turns the focused and checked rows into
 * Document lists, then copies the synced Document fields back onto the rows. Totals and progress
 * text reach the owning tab manager through EventTabManager.
 */
namespace Monitor
{
    using BrightIdeasSoftware;
    using data.fiscal.io;
    using manager.fiscal.io;
    using screen.fiscal.io;
    using srv.fiscal.io;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using util.fiscal.io;

    /// <summary>
    /// Implements intDocTabData, so a tab manager can host the form, ask whether it is loaded or
    /// locked, and read its totals.
    /// </summary>
    public class frmTabDocNFeRptInCTe : Form, intDocTabData
    {
        /// <summary>
        /// Used for the note removal, the fiscal reset and the database sync of key-only Document
        /// lists that every row action relies on.
        /// </summary>
        private clsDataDoc _clsDataDoc = new clsDataDoc();

        /// <summary>
        /// One instance builds the select SQL and also holds the Parameters that funcLoadDataAsync
        /// passes along with it. The SQL is read first and the Parameters are read afterwards from
        /// this same instance.
        /// </summary>
        private clsSrvTabDocNFeRptInCTe _SqlTabData = new clsSrvTabDocNFeRptInCTe();

        /// <summary>
        /// Maps a tag code to a web color string. lsvData_FormatCell passes that string to
        /// ColorTranslator.FromHtml. clsMonGeral.funcLoadTagsAsync fills it.
        /// </summary>
        private Hashtable _HasColors = new Hashtable();

        /// <summary>
        /// Maps a tag code to the value shown in the tag column. It is filled together with
        /// _HasColors.
        /// </summary>
        private Hashtable _TagHsList = new Hashtable();

        /// <summary>
        /// Filled on Load. The UF column looks up each row's cUF here by Code, so its cells stay
        /// empty until the list has arrived.
        /// </summary>
        private List<Estado> _StateList = new List<Estado>();
        
        /// <summary>
        /// Gives the manifest column its text from a row's Model and ManifCode.
        /// </summary>
        private clsDFeCodes _clsDFeCodes = new clsDFeCodes();
        
        /// <summary>
        /// Describes a row's validation state, both for the validation column and for the tooltip
        /// on the XML column.
        /// </summary>
        private clsValidatorService varclsValidator = new clsValidatorService();

        /// <summary>
        /// Reads and writes the stored value that records whether the market panel was dismissed
        /// for good.
        /// </summary>
        private clsDataParameter _clsDataParam = new clsDataParameter();
        
        /// <summary>
        /// Returns the sales data whose FeatType decides whether this tab is locked.
        /// </summary>
        private clsFeatureService _clsFeatService = new clsFeatureService();

        //
        // Private vars
        //
        private bool _SelectedAllItens;

        /// <summary>
        /// Stays false while clsScreenGeral sets up the columns. This keeps the width and
        /// visibility handlers from saving the values applied during setup.
        /// </summary>
        private bool _ColumnsLoaded;

        /// <summary>
        /// Holds the collapse toggle for funcColapseExpand. Every load sets it back to false.
        /// </summary>
        private bool _GroupColapsed;

        /// <summary>
        /// Set on Load. Only when it is true does the context menu get a handler for the fiscal
        /// reset item.
        /// </summary>
        private bool _HasZalsariaConnect;

        /// <summary>
        /// Holds the last sum computed by funcSetTabDataTotalValues. funcGetTotalValue returns it.
        /// </summary>
        private decimal _TotalValue;

        /// <summary>
        /// Background color of the reason column, applied in lsvData_FormatCell.
        /// </summary>
        private Color _ColumnColor;

        /// <summary>
        /// Feature id used for the sales data, the tab name and the sales contact.
        /// </summary>
        private string _FeatExtId = string.Empty;

        /// <summary>
        /// Set when FeatType contains LOCK. A locked tab loads only four rows, never groups, and
        /// shows a panel that cannot be closed.
        /// </summary>
        private bool _IsLocked = false;

        /// <summary>
        /// True only while a header checkbox change runs, so the per-row check events skip
        /// recomputing totals. The finally block then computes them once.
        /// </summary>
        private bool _IsOnHeaderCheckStatus = false;

        /// <summary>
        /// Passed to the XML icon getter so the icon can depend on the NFSe feature.
        /// </summary>
        private bool _HasNFSeFeatEnabled;
        
        /// <summary>
        /// Parameter key made of the form Name plus "-market-close". A non-empty stored value means
        /// the user chose never to see the panel again.
        /// </summary>
        private string _consMarketScreenUser = string.Empty;
        
        //----------------------------------------------------------------------//

        public bool funcIsLocked()
        {
            return _IsLocked;
        }
        
        /// <summary>
        /// Envia msg das acoes executadas no form filho para o form pai
        /// </summary>
        public event EventTabManagerHandler EventTabManager;
        
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed after the read cannot leave a
        /// null delegate at the moment of the call.
        /// </summary>
        protected virtual void OnEventTabManager(EventTabManagerEventArgs e)
        {
            EventTabManagerHandler handler = EventTabManager;
            
            handler?.Invoke(this, e);
        }

        //
        // Public
        //
        public frmTabDocNFeRptInCTe(string pTitle, Color pColumnColor, string pFeatExtId)
        {
            // Must come first, because it creates olvAnoMes and the other controls used below.
            this.InitializeComponent();

            this.Text = pTitle;
            this._ColumnColor = pColumnColor;
            this._FeatExtId = pFeatExtId;

            // olvAnoMes shares the AspectName DtAut with olvDtAut, and this Name is the one thing
            // set here that tells them apart.
            this.olvAnoMes.Name = "AnoMes";
            
            // Built after InitializeComponent, so this.Name is already "frmTabDocNFeRptInCTe" and
            // every instance of this form shares the same key.
            _consMarketScreenUser = this.Name + "-market-close";
        }

        //
        // Form Events
        //
        private async void frmTabDocNFeRptInCTe_Load(object sender, EventArgs e)
        {
            // Carrega os estados
            this._StateList = await new clsDataEstado().funcGetListAsync();
            
            clsFeatureService.strSalesData varMarketData;

            // Both flags are read before funcLoadTagsAsync and funcDefineListViewFeatures, because
            // the tag menu and the XML icon getter use them.
            var varbHasNFSeFeatEnabled = await clsScreenGeral.funcHasNFSeNacionalFeatureAsync();
            _HasNFSeFeatEnabled = varbHasNFSeFeatEnabled;
            _HasZalsariaConnect = await clsScreenGeral.funcMustShowRegFieldsAsync();

            // Has to follow the flag read above: funcLoadTagsAsync attaches the reset handler only
            // when _HasZalsariaConnect is already true.
            await funcLoadTagsAsync();

            // Carregar objList
            this._ColumnsLoaded = false;
            
            // Runs while _ColumnsLoaded is false, so the widths and visibilities it applies are
            // not written back to the register.
            clsScreenGeral.funcSetColumnsObjectListView(this, this.lsvData);
            
            this._ColumnsLoaded = true;

            // Hooked only after setup, so visibility changes made during setup never reach the
            // handler. It covers AllColumns, which includes hidden columns.
            foreach(var varclsItem in this.lsvData.AllColumns)
            {
                varclsItem.VisibilityChanged += this.OlvColumn_VisibilityChanged;
            }

            if (clsFunction.IsAdmin)
            {
                clsScreenGeral.funcCheckListViewDdic(typeof(DocCTeDuplicado), this.lsvData);                
            }

            this.lsvData.CellToolTipShowing += this.olv_CellToolTipShowing;

            // Installs the column getters now that the state list, tag tables and NFSe flag they
            // read have all been loaded.
            this.funcDefineListViewFeatures();

            var varMustShow = true;

            // A non-empty value under _consMarketScreenUser means lknClose dismissed the panel.
            // The panel then stays hidden unless the tab is locked.
            if (!clsFunction.IsEmpty(
                    await _clsDataParam.funcGetAsync(
                        _consMarketScreenUser, true, false, false)))
            {
                varMustShow = false;
            }

            varMarketData = await _clsFeatService.funcGetSalesDataAsync(this._FeatExtId);

            // Any FeatType containing LOCK locks the tab. In the branch below the lock wins over a
            // dismissed panel.
            if (clsFunction.Contains(
                varMarketData.FeatType, "LOCK")
                )
            {
                _IsLocked = true;
            }

            this.lbTitle01.Text = "Relatório " + this.Text;

            this.btSalesContact.Visible =
            this.btSalesAction.Visible = false;

            // When locked, the panel shows and cannot be closed. The list is undocked, so it keeps
            // its 116 pixel strip above the panel at Y 117. The plan direction is added as a
            // second title line.
            if (_IsLocked)
            {
                this.pnMarket.Visible = true;
                this.lsvData.Dock = DockStyle.None;

                this.btClose.Visible =
                this.lknClose.Visible = false;

                lbTitle01.Text +=
                    Environment.NewLine +
                    varMarketData.PlanDirection;

                this.picWarning.Image = Resources.image_locker;

                // With a plan action, both buttons show, contact at X 90 beside the action button
                // at 309. Without one, the contact button alone moves to X 188; being 188 wide, it
                // is then centred in the 566 wide content panel.
                if (varMarketData.ShowPlanAction)
                {
                    this.btSalesContact.Visible = true;
                    this.btSalesContact.Left = 90;

                    this.btSalesAction.Visible = true;
                }
                else
                {
                    this.btSalesContact.Visible = true;
                    this.btSalesContact.Left = 188;
                    
                    this.btSalesAction.Visible = false;
                }
            }
            else if (!varMustShow)
            {
                lsvData.Dock = DockStyle.Fill;

                this.pnMarket.Visible = false;
                this.Controls.Remove(pnMarket);
            }
            else
            {
                this.pnMarket.Visible = true;
            }
        }

        /// <summary>
        /// Sets the per-column getters that turn a DocCTeDuplicado into displayed values, and each
        /// getter returns null for a null row. The method runs again after every header check
        /// change, which clears all getters, so every getter must be assigned here.
        /// </summary>
        private void funcDefineListViewFeatures()
        {
            // An empty Valor gives an empty cell; any other value becomes a decimal, so the column
            // sorts by number rather than by text.
            this.olvValor.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (clsFunction.IsEmpty(varclsDoc?.Valor))
                {
                    return null;
                }

                return clsFunction.funcConvStrToDec(varclsDoc.Valor);
            };

            this.olvHasXml.ImageGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;
                
                if (varclsDoc is null)
                {
                    return null;
                }

                return
                    clsScreenGeral.funcGetDocXmlIcon(
                        varclsDoc, _HasNFSeFeatEnabled);
            };

            // Returns empty text, so the XML column shows only the icon from the ImageGetter
            // above.
            this.olvHasXml.AspectGetter = delegate (object x)
            {
                return string.Empty;
            };

            // An empty Emitida marks a third-party document; any other value marks one the company
            // issued itself.
            this.olvEmitida.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                if (clsFunction.IsEmpty(
                    varclsDoc.Emitida))
                {
                    return "Terceiros";
                }
                else
                {
                    return "Empresa";
                }
            };
            
            this.olvTag.ImageGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }
                
                return clsScreenGeral.funcGetDocNotesIcon(varclsDoc, 14);
            };

            this.olvTag.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                if (clsFunction.IsEmpty(varclsDoc.Tag))
                {
                    return null;
                }

                // Looks the tag up in _TagHsList. A code missing from the Hashtable yields null,
                // which shows as an empty cell.
                return this._TagHsList[varclsDoc.Tag];
            };

            this.olvNum.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }
                
                // Pads to nine digits: a Num of 1234 shows as 000001234.
                return clsFunction.funcGetValue(varclsDoc.Num, "").PadLeft(9, '0');
            };

            this.olvTipo.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return clsFunction.funcGetDocType(varclsDoc.Model, true);
            };
            
            // ImageRenderer draws the icon that the getter below returns as the cell value.
            this.olvStatus.Renderer = new ImageRenderer();

            this.olvStatus.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return clsScreenGeral.funcGetDocStatIcon(varclsDoc);
            };
            
            this.olvManifest.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return this._clsDFeCodes.GetEventDesc(varclsDoc.Model, varclsDoc.ManifCode);
            };
            
            this.olvCNPJ.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                // Third-party rows show the issuer ID. Own rows show the first non-empty of taker
                // ID and recipient ID, and otherwise the receiver ID, even when that one is empty
                // too.
                if (string.IsNullOrEmpty(varclsDoc.Emitida))
                {
                    return varclsDoc.EmitID;
                }
                else
                {
                    if (!string.IsNullOrEmpty(varclsDoc.TomaID))
                    {
                        return varclsDoc.TomaID;
                    }

                    if (!string.IsNullOrEmpty(varclsDoc.DestinID))
                    {
                        return varclsDoc.DestinID;
                    }

                    return varclsDoc.RecebeID;
                }
            };

            // Uses the same party choice as the CNPJ column, so both cells name the same party.
            this.olvNome.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(varclsDoc.Emitida))
                {
                    return varclsDoc.EmitNome;
                }
                else
                {
                    if (!string.IsNullOrEmpty(varclsDoc.TomaNome))
                    {
                        return varclsDoc.TomaNome;
                    }

                    if (!string.IsNullOrEmpty(varclsDoc.DestinNome))
                    {
                        return varclsDoc.DestinNome;
                    }

                    return varclsDoc.RecebeNome;
                }
            };

            this.olvFilial.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return clsFunction.funcFormatDoc(varclsDoc.Filial);
                
            };

            this.olvManifest.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return this._clsDFeCodes.GetEventDesc(varclsDoc.Model, varclsDoc.ManifCode);
            };

            this.olvError.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                return this.varclsValidator.funcGetDesc(varclsDoc);
            };

            this.olvEstado.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                // Matches cUF against each state's Code. An unmatched code, or a state list still
                // loading, leaves the cell empty.
                var varclsEstado = this._StateList.FirstOrDefault(r => r.Code.Equals(varclsDoc.cUF));

                if (varclsEstado is null)
                {
                    return null;
                }

                return varclsEstado.Sigla;
            };

            this.olvAnoMes.AspectGetter = delegate (object x)
            {
                DocCTeDuplicado varclsDoc = (DocCTeDuplicado)x;

                if (varclsDoc is null)
                {
                    return null;
                }

                // Keeps the first seven characters of DtAut, the year-month part of a
                // year-month-day text. A shorter or null DtAut makes Substring throw; the catch
                // swallows that and the cell stays empty.
                string varAnoMes = string.Empty;

                try
                {
                    varAnoMes = varclsDoc.DtAut.Substring(0, 7);
                }
                catch
                {
                }
                
                return varAnoMes;
            };
        }

        //
        // Public
        //
        /// <summary>
        /// Consulta uma lista de documentos
        /// </summary>
        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter)
        {
            clsReturn varclsReturn = new clsReturn();

            // An empty SQL ends the load early, leaving the list unchanged and returning a fresh
            // clsReturn.
            string varSql = await _SqlTabData.funcGetSqlStrSelectAsync(pclsDataFilter);

            if (clsFunction.IsEmpty(varSql))
            {
                return varclsReturn;
            }

            // These pair with ResumeLayout and EndUpdate below, so the list repaints once after
            // SetObjects.
            lsvData.BeginUpdate();
            lsvData.SuspendLayout();

            // PageSize arrives as text in the filter. A locked tab forces it to 4, so only four
            // rows are fetched.
            long varPageSize =
                clsFunction.funcConvStrToLong(
                    pclsDataFilter.PageSize);

            if (_IsLocked)
            {
                varPageSize = 4;
            }

            List<DocCTeDuplicado> varList =
                await new clsDataCTeDuplicado().funcGetListByFullSqlAsync(
                    varSql, varPageSize, _SqlTabData.Parameters);

            // Clears the header checkbox, so it does not suggest all rows are checked once the new
            // objects are in place.
            this.olvSelect.HeaderCheckState = CheckState.Unchecked;

            this.lsvData.SetObjects(varList);
            // Lets the tab manager see through IsLoaded that data is present. funcResetLoadStatus
            // clears it again.
            _IsLoaded = true;

            // Resets the collapse toggle, so the next funcColapseExpand call turns groups off.
            _GroupColapsed = false;

            lsvData.ResumeLayout();
            lsvData.EndUpdate();
            
            // Sorting and grouping run after layout resumes. The list view that comes back is
            // stored again in lsvData.
            this.lsvData = 
                await this.funcListGroupSortAsync(this.lsvData, pclsDataFilter);

            return varclsReturn;
        }

        /// <summary>
        /// The first matching flag picks the group column, in this order: disabled or locked,
        /// partner, year-month, date, state, model, CFOP, branch. For example, GroupByState plus
        /// GroupByModel groups by UF ascending. With no flag set the column stays null and the
        /// order None. DtAut descending is always passed as the secondary sort.
        /// </summary>
        private async Task<FastObjectListView> funcListGroupSortAsync(FastObjectListView plsvData, clsDataFilter pclsDataFilter)
        {
            //Evita o bug da tela em branco - precisa setar direto no componente e refazer a lista
            OLVColumn varColumnSort = null;
            SortOrder varSortOrder = SortOrder.None;

            // A locked tab never groups, whatever the filter asks for.
            if (pclsDataFilter.GroupByDisable || _IsLocked)
            {
                varColumnSort = null;
                varSortOrder = SortOrder.None;
            }
            else
            {
                if (pclsDataFilter.GroupByPartner)
                {
                    varColumnSort = this.olvNome;
                    varSortOrder = SortOrder.Ascending;
                }
                else
                {
                    if (pclsDataFilter.GroupByYearMonth)
                    {
                        varColumnSort = this.olvAnoMes;
                        varSortOrder = SortOrder.Descending;
                    }
                    else
                    {
                        if (pclsDataFilter.GroupByDate)
                        {
                            varColumnSort = this.olvDtAut;
                            varSortOrder = SortOrder.Descending;

                            varSortOrder = SortOrder.Descending;
                        }
                        else
                        {
                            if (pclsDataFilter.GroupByState)
                            {
                                varColumnSort = this.olvEstado;
                                varSortOrder = SortOrder.Ascending;
                            }
                            else
                            {
                                if (pclsDataFilter.GroupByModel)
                                {
                                    varColumnSort = this.olvTipo;
                                    varSortOrder = SortOrder.Ascending;
                                }
                                else
                                {
                                    if (pclsDataFilter.GroupByCFOP)
                                    {
                                        varColumnSort = this.olvCFOP;
                                        varSortOrder = SortOrder.Ascending;
                                    }
                                    else
                                    {
                                        if (pclsDataFilter.GroupByFilial)
                                        {
                                            varColumnSort = this.olvFilial;
                                            varSortOrder = SortOrder.Ascending;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Evita o bug da tela em branco - precisa setar direto no componente e refazer a lista
            plsvData =
                clsScreenGeral.funcSetLsvSortGroup(
                    this,
                    plsvData,
                    varColumnSort, varSortOrder, olvDtAut, SortOrder.Descending);

            return plsvData;
        }

        /// <summary>
        ///     Processa o evento de mouse em cima do listview
        /// </summary>
        private void olv_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
        {
            // The column index picks the tooltip text. Other columns keep the default text.
            DocCTeDuplicado varclsDoc = (DocCTeDuplicado)e.Model;

            if (varclsDoc is null)
            {
                return;
            }

            // The XML column tooltip shows the same validator description as the validation
            // column.
            if (e.ColumnIndex.Equals(this.olvHasXml.Index))
            {
                e.Text = 
                    this.varclsValidator.funcGetDesc(varclsDoc);
            }

            if (e.ColumnIndex.Equals(this.olvStatus.Index))
            {
                e.Text = clsScreenGeral.funcGetDocStatDesc(varclsDoc);
            }

            if (e.ColumnIndex.Equals(this.olvTag.Index))
            {
                e.Text = varclsDoc.DocNote;
            }
        }

        /// <summary>
        /// Fills _HasColors and _TagHsList and builds contextMenuDocs with this form's handlers.
        /// The fiscal reset entry gets tsbDocReset_Click only when the flag is true; otherwise null
        /// is passed.
        /// </summary>
        public async Task<bool> funcLoadTagsAsync()
        {
            EventHandler varEvent = null;

            if (this._HasZalsariaConnect)
            {
                varEvent = this.tsbDocReset_Click;
            }

            return
                await clsMonGeral.funcLoadTagsAsync(
                    this._HasColors,
                    this._TagHsList,
                    contextMenuDocs,
                    this.tsmCopyDocKey_Click,
                    this.tsmTransferFilial_Click,
                    this.tsbTagCode_Click,
                    this.tsbDocNote_Click,
                    varEvent,
                    this.tsbRemoveDocNote_Click);
        }

        private async void tsbTagCode_Click(object sender, EventArgs e)
        {
            // The menu item's Tag carries the tag code. An item without one does nothing.
            ToolStripDropDownItem varTool = (ToolStripDropDownItem)sender;

            if (varTool is null)
            {
                return;
            }

            string varTagCode = (string)varTool.Tag;

            if (varTagCode is null)
            {
                return;
            }

            // Applies the tag to the focused row and the checked rows.
            await this.funcSetTagAsync(varTagCode, true, true);
        }

        /// <summary>
        /// Returns false when no rows are chosen or a permission check fails. It returns true once
        /// the tag is saved and the row refresh has been started.
        /// </summary>
        public async Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            clsWorkFlowService varclsService = new clsWorkFlowService();

            List<DocCTeDuplicado> varObjList = this.funcGetObjList(pFocused, pChecked);

            // Synced from the database first, so the tag and branch checks below see the stored
            // values.
            List<Document> varDocList = await this.funcGetDocListAsync(varObjList, true);

            if (varDocList is null)
            {
                return false;
            }

            if (varDocList.Count <= 0)
            {
                return false;
            }

            var varFilList = clsDataDoc.funcGetFilialList(varDocList);

            // TAG-ASSIGN rights are checked against all branches of the chosen documents at once.
            if (!await clsScreenGeral.funcHasAccessAsync("TAG-ASSIGN", "ASSIGN", varFilList, true))
            {
                return false;
            }

            var varTagList = clsDataDoc.funcGetTagList(varDocList);

            // An empty pTagCode also needs TAG-SET-ITEM rights over the tags the documents already
            // carry.
            if (clsFunction.IsEmpty(pTagCode))
            {
                if (!await clsScreenGeral.funcHasAccessAsync("TAG-SET-ITEM", "ASSIGN", varTagList, true))
                {
                    return false;
                }
            }

            await varclsService.funcSetTagAsync(varDocList, pTagCode, false);

            // funcRefreshListAsync is async void, so this call returns at its first await and the
            // row update finishes later.
            this.funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        private async void tsbRemoveDocNote_Click(object sender, EventArgs e)
        {
            this.funcRemoveDocNoteAsync(true, true);
        }

        /// <summary>
        /// Checks DOCNOTE-ASSIGN for each branch, then asks for confirmation, then removes the
        /// notes and refreshes the rows. It returns false when there are no rows, access is denied,
        /// or the answer is No.
        /// </summary>
        public async Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked)
        {
            List<DocCTeDuplicado> varObjList = this.funcGetObjList(true, true);

            List<Document> varDocList = await this.funcGetDocListAsync(varObjList, true);

            if (varDocList is null)
            {
                return false;
            }

            if (varDocList.Count <= 0)
            {
                return false;
            }

            var varFilList = clsDataDoc.funcGetFilialList(varDocList);
            
            // One denied branch cancels the whole action before the user is asked anything.
            foreach (var varFilial in varFilList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilial, true))
                {
                    return false;
                }
            }

            string varMessage = "Tem certeza que deseja remover os comentários dos documentos selecionados?";

            DialogResult varResult = MessageBox.Show(this, varMessage, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (varResult.Equals(DialogResult.No))
            {
                return false;
            }

            await this._clsDataDoc.funcRemoveDocNoteAsync(varDocList, false);

            this.funcRefreshListAsync(varDocList, varObjList);

            return true;
        }
        
        private async void tsbDocNote_Click(object sender, EventArgs e)
        {
            await this.funcSetDocNoteAsync(true, true);
        }

        /// <summary>
        /// Runs the same per-branch DOCNOTE-ASSIGN check, then opens frmDocNote on the synced
        /// documents.
        /// </summary>
        public async Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked)
        {
            List<DocCTeDuplicado> varObjList = this.funcGetObjList(true, true);

            List<Document> varDocList = await this.funcGetDocListAsync(varObjList, true);

            if (varDocList is null)
            {
                return false;
            }

            if (varDocList.Count <= 0)
            {
                return false;
            }

            var varFilList = clsDataDoc.funcGetFilialList(varDocList);
            
            foreach (var varFilial in varFilList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilial, true))
                {
                    return false;
                }
            }

            // The list is passed by ref, so whatever list the dialog leaves behind is the one used
            // for the refresh below.
            frmDocNote varfrmDocNote = new frmDocNote(ref varDocList);
            varfrmDocNote.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            varfrmDocNote.Dispose();

            this.funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        /// <summary>
        /// Reached only when funcLoadTagsAsync attached it. It resets the fiscal posting status
        /// after checking STATFISC-RESET rights per branch and asking for confirmation.
        /// </summary>
        private async void tsbDocReset_Click(object sender, EventArgs e)
        {
            List<DocCTeDuplicado> varObjList = this.funcGetObjList(true, true);

            List<Document> varDocList = await this.funcGetDocListAsync(varObjList, true);

            if (varDocList is null)
            {
                return;
            }

            if (varDocList.Count <= 0)
            {
                return;
            }

            var varFilList = clsDataDoc.funcGetFilialList(varDocList);

            foreach (var varFilial in varFilList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("STATFISC-RESET", "RESET", varFilial, true))
                {
                    return;
                }
            }

            string varMessage = "Tem certeza que deseja reiniciar o status de lançamento fiscal dos documentos selecionados?";

            DialogResult varResult = MessageBox.Show(this, varMessage, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (varResult.Equals(DialogResult.No))
            {
                return;
            }

            await this._clsDataDoc.funcResetFiscalAsync(varDocList, false);

            this.funcRefreshListAsync(varDocList, varObjList);
        }
                        
        /// <summary>
        /// Preenche a coluna de busca - Filtro
        /// </summary>
        public void funcSearchText(string pSearchTerm, bool pSearchInteligent)
        {
            // An empty term removes the filter. Groups are still rebuilt at the end, so group
            // counts match the rows shown.
            if (clsFunction.IsEmpty(pSearchTerm))
            {
                this.lsvData.AdditionalFilter = null;
            }
            else
            {
                // Adjust the 'Searchable' attributes of the columns
                if (pSearchInteligent)
                {
                    // Smart search makes only the column whose header text is Num searchable.
                    // Columns holds only visible columns, so hidden ones keep their earlier
                    // Searchable setting.
                    foreach (OLVColumn olvColumn in this.lsvData.Columns)
                    {
                        if (olvColumn.Text == "Num")
                        {
                            olvColumn.Searchable = true;
                        }
                        else
                        {
                            olvColumn.Searchable = false;
                        }
                    }
                }
                else
                {
                    foreach (OLVColumn olvColumn in this.lsvData.Columns)
                    {
                        olvColumn.Searchable = true;
                    }
                }

                // Create a filter that selects rows where any column contains 
                // any of the words in the textbox.
                var filter = TextMatchFilter.Contains(this.lsvData, new string[] { pSearchTerm });

                // Setup a default renderer to draw the matched portions of cells
                // - but only if one hasn't already been installed
                if (this.lsvData.DefaultRenderer is null)
                {
                    // The highlight renderer is installed only the first time a term is searched.
                    this.lsvData.DefaultRenderer = new HighlightTextRenderer(filter);
                }

                // Ask the ObjectListView to filter all rows so only those containing the search terms are shown
                this.lsvData.AdditionalFilter = filter;
            }

            //--
            if (this.lsvData.ShowGroups)
            {
                // Rebuilding is needed only when groups are on; a plain list picks up the filter
                // by itself.
                this.lsvData.BuildGroups();
            }
        }

        private async void tsmCopyDocKey_Click(object sender, EventArgs e)
        {
            await this.funcCopyDocKeyAsync();
        }

        /// <summary>
        /// Copies the keys of the focused and checked rows without syncing. With no rows it returns
        /// false.
        /// </summary>
        private async Task<bool> funcCopyDocKeyAsync()
        {
            List<Document> varDocList = await this.funcGetDocListAsync(true, true, false);

            if (varDocList.Count <= 0)
            {
                return false;
            }

            return await clsScreenGeral.funcCopyDocKeyAsync(varDocList);
        }

        /// <summary>
        /// Exports the list's rows as DocCTeDuplicado, reporting progress through the callback.
        /// </summary>
        public async Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange)
        {
            return await
                clsScreenGeral.funcExportDocToExcelAsync<DocCTeDuplicado>(
                    this.lsvData, onProgressChange);
        }

        public async Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst)
        {
            // Public form of the overload below: selects rows first, then converts them.
            List<DocCTeDuplicado> varObjList = funcGetObjList(pFocused, pChecked);

            return await funcGetDocListAsync(varObjList, pSyncFromDbaFirst);
        }

        /// <summary>
        /// Builds one Document per row carrying only Filial and Chave. With pSyncFromDbaFirst the
        /// list is replaced by what _clsDataDoc returns for those keys, so callers match results
        /// back by Filial and Chave rather than by position.
        /// </summary>
        private async Task<List<Document>> funcGetDocListAsync(List<DocCTeDuplicado> pObjList, bool pSyncFromDbaFirst)
        {
            List<Document> varDocList = new List<Document>();

            foreach (DocCTeDuplicado varclsObjItem in pObjList)
            {
                Document varclsDocItem =
                    new Document
                        {
                            Filial = varclsObjItem.Filial, Chave = varclsObjItem.Chave
                        };
                varDocList.Add(varclsDocItem);
            }

            if (pSyncFromDbaFirst)
            {
                varDocList = await this._clsDataDoc.funcGetSyncListByListAsync(varDocList);
            }

            return varDocList;
        }

        private List<DocCTeDuplicado> funcGetObjList(bool pFocused, bool pChecked)
        {
            List<DocCTeDuplicado> varObjList = new List<DocCTeDuplicado>();
            // Starts as an empty placeholder, so the Equals test below has something to compare
            // with when no row is focused.
            DocCTeDuplicado varclsObj = new DocCTeDuplicado();

            //--
            if (pFocused && this.lsvData.FocusedItem != null)
            {
                try
                {
                    // If reading the focused row fails, the placeholder comes back and no focused
                    // row is added.
                    varclsObj = (DocCTeDuplicado)this.lsvData.GetItem(this.lsvData.FocusedItem.Index).RowObject;

                    varObjList.Add(varclsObj);
                }
                catch
                {
                    varclsObj = new DocCTeDuplicado();
                }
            }

            //--
            if (pChecked)
            {
                foreach (DocCTeDuplicado varCheckedObject in this.lsvData.CheckedObjects)
                {
                    // Skips the focused row so it is not added twice. When pFocused is false,
                    // every checked row is added.
                    if (!pFocused || !varCheckedObject.Equals(varclsObj))
                    {
                        varObjList.Add(varCheckedObject);
                    }
                }

                if (varObjList.Count > 0)
                {
                    // Intersecting with Objects drops rows no longer in the list, removes
                    // duplicates and keeps Objects order. Example: focused C with checked A and C
                    // comes out as A, C when A comes before C in the list.
                    varObjList =
                        this.lsvData.Objects.Cast<DocCTeDuplicado>()
                            .Intersect(varObjList)
                            .ToList();
                }
            }

            //--
            if (!pFocused && !pChecked)
            {
                // With neither flag set, FilteredObjects comes first, so an active search limits
                // the action. An empty filter result falls back to every row.
                varObjList = this.lsvData.FilteredObjects.Cast<DocCTeDuplicado>().ToList();

                if (varObjList.Count <= 0)
                {
                    varObjList = this.lsvData.Objects.Cast<DocCTeDuplicado>().ToList();
                }
            }

            return varObjList;
        }

        public async Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked)
        {
            // Re-reads the chosen rows from the database and pushes the fresh values back onto
            // them.
            List<DocCTeDuplicado> varObjList = this.funcGetObjList(pFocused, pChecked);

            var varDocList = await this.funcGetDocListAsync(varObjList, true);
            funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        /// <summary>
        /// Finds each row's Document by Filial and Chave and skips rows with no match. It then
        /// copies every Document property value onto the row property of the same name, ignoring
        /// properties that have no counterpart, and finally redraws the selected rows.
        /// </summary>
        private async void funcRefreshListAsync(List<Document> pDocList, List<DocCTeDuplicado> pObjList)
        {
            // The property lists of both types are fetched once and shared by every row.
            var varobjBuffer = clsObjectBuffer.funcGet<Document>();

            var varDocFieldList = varobjBuffer.Fields;

            var varMvoFieldList =
                clsObjectBuffer.funcGet<DocCTeDuplicado>().Fields;

            await
                Task.WhenAll(
                    pObjList
                        .Select(
                            async objMvo =>
                            {
                                Document varclsDocItem =
                                    pDocList.FirstOrDefault(
                                        r => clsFunction.IsEqual(r.Filial, objMvo.Filial) &&
                                        clsFunction.IsEqual(r.Chave, objMvo.Chave));

                                if (varclsDocItem is null)
                                {
                                    return;
                                }

                                await Task.WhenAll(
                                    varDocFieldList
                                        .Select(
                                            varclsField =>
                                            {
                                                // Each property copy runs on a thread-pool task, so
                                                // the row objects are written off the UI thread. The
                                                // redraw waits until all copies are done.
                                                return
                                                Task.Run(
                                                    () =>
                                                    {
                                                        System.Reflection.PropertyInfo varDocProperty =
                                                            varclsField.Property;

                                                        ObjFieldBuffer varMvoItem =
                                                            varMvoFieldList.FirstOrDefault(
                                                                r => clsFunction.IsEqual(
                                                                    r.Property.Name, varDocProperty.Name, true));

                                                        if (varMvoItem is null)
                                                        {
                                                            return;
                                                        }

                                                        object varValue =
                                                            varDocProperty.GetValue(varclsDocItem);

                                                        varMvoItem.Property.SetValue(objMvo, varValue);
                                                    }
                                                );
                                            }
                                        )
                                    );
                            }
                        )
                );

            this.lsvData.RefreshSelectedObjects();
        }
        
        public int funcGetTotalDocs()
        {
            // Counts the list's items, which reflects the filter rather than only the checked
            // rows.
            return this.lsvData.Items.Count;
        }

        public decimal funcGetTotalValue()
        {
            return this._TotalValue;
        }

        // The tab the manager shows the report in (intDocTabData).
        private bool _IsLoaded;
        /// <summary>
        /// The tab name comes from clsTabManager for this form's feature id.
        /// </summary>
        public string TabName => clsTabManager.funcGetTabName(_FeatExtId);
        public Color TabColor => Color.White;
        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => funcIsLocked();
        public bool ShowSumary() => true;
        /// <summary>
        /// The tab page is built for this form under TabName.
        /// </summary>
        public TabPage funcGetTabPage() => clsTabManager.funcGetFormTabPage(this, TabName);
        public void funcResetLoadStatus() => _IsLoaded = false;
        /// <summary>The groups shown or the rows in one list.</summary>
        public void funcColapseExpand()
        {
            // Each call flips the flag, and ShowGroups is set to its inverse, so the first call
            // after a load turns groups off. BuildList then redraws the list.
            _GroupColapsed = !_GroupColapsed;
            lsvData.ShowGroups = !_GroupColapsed;
            lsvData.BuildList();
        }

        //
        // ListView Events
        //
        //----------------------------------------------------------------------//
        private void lsvData_HeaderCheckBoxChanging(object sender, HeaderCheckBoxChangingEventArgs e)
        {
            try
            {
                // Keeps funcSetTabDataTotalValues from running on each row while every row is
                // checked or unchecked.
                this._IsOnHeaderCheckStatus = true;

                //-- Limpa os campos calculados temporariamente
                foreach (var varColumn in this.lsvData.AllColumns)
                {
                    // Every getter is nulled, including any not set by funcDefineListViewFeatures.
                    // Only the getters that method assigns come back in finally.
                    varColumn.AspectGetter = null;
                    varColumn.ImageGetter = null;
                }

                //--
                if (e.NewCheckState == CheckState.Checked)
                {
                    this.lsvData.CheckAll();
                }
                else
                {
                    this.lsvData.UncheckAll();
                }
            }
            finally
            {
                // The flag is cleared before the totals run, so they are computed once for the
                // whole change.
                this._IsOnHeaderCheckStatus = false;

                this.funcSetTabDataTotalValues();
                this.funcDefineListViewFeatures();
            }
        }

        //----------------------------------------------------------------------//
        private void lsvData_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Unchecking any row clears the header box. Checking a row never sets it.
            if (!e.Item.Checked)
            {
                this.olvSelect.HeaderCheckState = CheckState.Unchecked;
            }

            this.funcSetTabDataTotalValues();
        }

        //----------------------------------------------------------------------//
        private void lstView_DoubleClick(object sender, EventArgs e)
        {
            this.funcShowDocViewerAsync(true, false);
        }

        /// <summary>
        /// With a row given, only that row is synced and shown; otherwise the focused and checked
        /// rows are. pShowPDF and pShowXML pass straight to clsMonGeral.
        /// </summary>
        private async void funcShowDocViewerAsync(bool pShowPDF, bool pShowXML, DocCTeDuplicado pDocCTeDuplicado = null)
        {
            List<Document> varDocList = new List<Document>();

            if (pDocCTeDuplicado != null)
            {
                List<DocCTeDuplicado> varObjList = new List<DocCTeDuplicado> {pDocCTeDuplicado};

                varDocList = await this.funcGetDocListAsync(varObjList, true);
            }
            else
            {
                varDocList =
                    await this.funcGetDocListAsync(true, true, true);
            }

            await clsMonGeral.funcDocViewerAsync(this, varDocList, pShowPDF, pShowXML, false);
        }

        //----------------------------------------------------------------------//
        private void lsvData_HyperlinkClicked(object sender, HyperlinkClickedEventArgs e)
        {
            // Only the Num column is a hyperlink. A click there opens the PDF view for that single
            // row.
            if (e.ColumnIndex != this.olvNum.Index)
            {
                return;
            }

            DocCTeDuplicado varclsObj = (DocCTeDuplicado) e.Model;

            if (varclsObj is null)
            {
                return;
            }

            this.funcShowDocViewerAsync(true, false, varclsObj);
        }

        //----------------------------------------------------------------------//
        private async void lsvData_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies document keys; Ctrl+T starts the branch transfer.
            if (e.Control)
            {
                if (e.KeyCode.Equals(Keys.C))
                {
                    await this.funcCopyDocKeyAsync();
                }
            }

            if (e.Control)
            {
                if (e.KeyCode.Equals(Keys.T))
                {
                    await this.funcTransferFilialAsync();
                }
            }
        }

        //----------------------------------------------------------------------//
        private async void tsmTransferFilial_Click(object sender, EventArgs e)
        {
            await this.funcTransferFilialAsync();
        }

        /// <summary>
        /// Sends progress text to the tab manager, then transfers the synced documents. It removes
        /// from the list each returned value named after DocCTeDuplicado, using its ObjDoc, and
        /// clears the progress text with an empty TaskProgress.
        /// </summary>
        private async Task<bool> funcTransferFilialAsync()
        {
            EventTabManagerEventArgs varArguments = new EventTabManagerEventArgs();

            List<Document> varDocList = await this.funcGetDocListAsync(true, true, true);

            if (varDocList.Count <= 0)
            {
                return false;
            }

            varArguments.TaskProgress = "Transferindo DocCTeDuplicadoo(s) para o destino ....";
            this.OnEventTabManager(varArguments);

            Dictionary<string, clsValue> varReturnList = await new clsManGeral().funcTransferFilialAsync(varDocList);

            foreach (var varItem in varReturnList.Values)
            {
                // Only results whose Name equals the row type name are removed from the list.
                if (clsFunction.IsEqual(varItem.Name, nameof(DocCTeDuplicado), true))
                {
                    this.lsvData.RemoveObject(varItem.ObjDoc);
                }
            }

            varArguments.TaskProgress = string.Empty;
            this.OnEventTabManager(varArguments);

            return true;
        }

        //----------------------------------------------------------------------//
        private void lsvData_FormatCell(object sender, FormatCellEventArgs e)
        {
            if (e.ColumnIndex == this.olvTag.Index)
            {
                DocCTeDuplicado varclsObj = (DocCTeDuplicado) e.Model;

                if (varclsObj is null)
                {
                    return;
                }

                if (clsFunction.IsEmpty(varclsObj.Tag))
                {
                    return;
                }

                // Reads the tag's web color from _HasColors and converts it with
                // ColorTranslator.FromHtml. For example, #FF0000 gives red.
                string varWebColor = (string) this._HasColors[varclsObj.Tag];

                e.SubItem.BackColor = ColorTranslator.FromHtml(varWebColor);

                return;
            }

            if (e.ColumnIndex == this.olvReason.Index)
            {
                // The reason column always gets the color passed to the constructor.
                e.SubItem.BackColor = this._ColumnColor;
            }
        }

        private void lsvData_FormatRow(object sender, FormatRowEventArgs e)
        {
            DocCTeDuplicado varclsObj = (DocCTeDuplicado)e.Model;

            if (varclsObj is null)
            {
                return;
            }

            // Canceled rows and rows with a cancel event get peach tones, PeachPuff when checked
            // and PapayaWhip when not. The early returns stop the plain colors below from
            // overriding them.
            if (!clsFunction.IsEmpty(varclsObj.Canceled))
            {
                e.Item.BackColor = e.Item.Checked ? Color.PeachPuff : Color.PapayaWhip;

                return;
            }

            if (!clsFunction.IsEmpty(varclsObj.HasCancelEvent) )
            {
                e.Item.BackColor = e.Item.Checked ? Color.PeachPuff : Color.PapayaWhip;

                return;
            }

            // Other rows are LightBlue when checked and White when not.
            e.Item.BackColor = e.Item.Checked ? Color.LightBlue : Color.White;
        }

        //----------------------------------------------------------------------//
        private void lsvData_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Ignores width changes made during column setup.
            if (!this._ColumnsLoaded)
            {
                return;
            }

            ListView varSender = (ListView) sender;

            if (varSender is null)
            {
                return;
            }

            OLVColumn varclsColumn = this.lsvData.AllColumns[e.ColumnIndex];

            string varColumnName = clsScreenGeral.funcGetColumnName(varclsColumn);

            if (string.IsNullOrEmpty(varColumnName))
            {
                return;
            }

            // The width is saved under the form name, list name, column name and -Width, for
            // example frmTabDocNFeRptInCTe-lsvData- followed by the column name and -Width.
            clsFunction.funcSetRegisterValue(this.Name + "-" + varSender.Name + "-" + varColumnName + "-Width",
                varclsColumn.Width.ToString(), false);
        }

        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            if (!this._ColumnsLoaded)
            {
                return;
            }
            
            OLVColumn varSender = (OLVColumn) sender;

            string varColumnName = clsScreenGeral.funcGetColumnName(varSender);

            if (string.IsNullOrEmpty(varColumnName))
            {
                return;
            }

            // The key ends in -Hidden. It stores X when the column is hidden and empty text when
            // it is shown again.
            string varRegKey = this.Name + "-" + this.lsvData.Name + "-" + varColumnName + "-Hidden";

            if (!varSender.IsVisible)
            {
                clsFunction.funcSetRegisterValue(varRegKey, "X", false);
            }
            else
            {
                clsFunction.funcSetRegisterValue(varRegKey, string.Empty, false);
            }
        }

        //----------------------------------------------------------------------//
        private void lsvData_DoubleClick(object sender, EventArgs e)
        {
            this.funcShowDocViewerAsync(true, false);
        }

        //----------------------------------------------------------------------//
        private async void lsvData_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a right click recomputes which menu items are visible.
            if (!e.Button.Equals(MouseButtons.Right))
            {
                return;
            }

            // Items tagged TRANSFER show only when some focused or checked document belongs to the
            // dummy branch id from clsDataGeral.
            var varFilialDummnyIdnt = clsDataGeral.funcGetFilialDummnyIdnt();

            bool varbHasDummny =
                (await this.funcGetDocListAsync(true, true, true))
                .Any(r => r.Filial.Equals(varFilialDummnyIdnt));

            //--
            foreach (ToolStripItem varItem in this.contextMenuDocs.Items)
            {
                if (clsFunction.IsEqual(clsFunction.funcGetValue(varItem.Tag, ""),
                    "TRANSFER", true))
                {
                    varItem.Visible = varbHasDummny;
                }
            }
        }

        private void lsvData_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Any change to the list's items recomputes the totals sent to the tab manager.
            this.funcSetTabDataTotalValues();
        }

        /// <summary>
        /// Sums Valor over the checked rows, or over the filtered rows when none is checked. It
        /// stores the sum and sends it with the row count; checked rows converting to 10.5 and 4.5
        /// send 15 and 2.
        /// </summary>
        private void funcSetTabDataTotalValues()
        {
            // Skipped while the header checkbox handler runs. Its finally block makes the call
            // instead.
            if (this._IsOnHeaderCheckStatus)
            {
                return;
            }

            System.Collections.IEnumerable varList = null;
            
            if (lsvData?.CheckedObjects?.Count > 0)
            {
                varList = this.lsvData.CheckedObjectsEnumerable;
            }
            else
            {
                varList = this.lsvData.FilteredObjects;
            }
         
            List<DocCTeDuplicado> varFobjList = varList.Cast<DocCTeDuplicado>().ToList();

            if (varFobjList is null)
            {
                varFobjList = new List<DocCTeDuplicado>();
            }

            this._TotalValue =
                varFobjList.Sum(r => clsFunction.funcConvStrToDec(r.Valor));
            
            var varclsArgs = new EventTabManagerEventArgs();
            varclsArgs.TotalValue = this._TotalValue;
            varclsArgs.TotalQuant = varFobjList.Count;
            this.OnEventTabManager(varclsArgs);
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            // Hides the panel for this session only; nothing is stored, so it returns on the next
            // load.
            lsvData.Dock = DockStyle.Fill;

            this.pnMarket.Visible = false;
            this.Controls.Remove(pnMarket);
        }

        private async void lknClose_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            lsvData.Dock = DockStyle.Fill;

            this.pnMarket.Visible = false;
            this.Controls.Remove(pnMarket);

            // Stores X under the parameter key, so the next Load finds a non-empty value and keeps
            // the panel hidden.
            await
                _clsDataParam.funcSetAsync(
                    _consMarketScreenUser, "X", false, false);
        }

        private void lknAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the help topic linked from the panel's "Saiba mais" line.
            clsHelpService.funcCallTipReportCTeCobrancDuplicAsync();
        }

        private void btSalesAction_Click(object sender, EventArgs e)
        {
            clsHelpService.funcCallProductPricePageAsync(this);
        }

        private async void btSalesContact_Click(object sender, EventArgs e)
        {
            // Requests a sales contact for this form's feature id, anchored on the contact button.
            await clsScreenGeral.funcSalesContactAsync(this, btSalesContact, _FeatExtId);
        }

        //
        // Designer
        //
        private System.ComponentModel.IContainer components = null;

        private ContextMenuStrip contextMenuDocs;
        private Panel pnContent;
        /// <summary>
        /// Virtual-mode list with checkboxes and cell format events. Its height of 116 leaves room
        /// for pnMarket below it.
        /// </summary>
        private FastObjectListView lsvData;
        /// <summary>
        /// Its header checkbox does not update row checkboxes by itself.
        /// lsvData_HeaderCheckBoxChanging does the checking.
        /// </summary>
        private OLVColumn olvSelect;
        private OLVColumn olvHasXml;
        private OLVColumn olvEmitida;
        private OLVColumn olvTipo;
        private OLVColumn olvTag;
        private OLVColumn olvNum;
        private OLVColumn olvSerie;
        private OLVColumn olvDtAut;
        private OLVColumn olvStatus;
        private OLVColumn olvValor;
        private OLVColumn olvReason;
        private OLVColumn olvCNPJ;
        private OLVColumn olvNome;
        private OLVColumn olvChave;
        private OLVColumn olvFilial;
        private ImageList ImageListDocs;
        private OLVColumn olvCFOP;
        private OLVColumn olvError;
        private OLVColumn olvCancel;
        private OLVColumn olvManifest;
        private OLVColumn olvDocNote;
        /// <summary>
        /// Lies inside pnContent at Y 117. Load decides whether it shows.
        /// </summary>
        private Panel pnMarket;
        private LinkLabel lknClose;
        private Panel pnMarketContent;
        private Button btSalesAction;
        private Label label3;
        private Label lbTitle03;
        private PictureBox picWarning;
        private LinkLabel lknAction;
        private Label lbText02;
        private Label lbText01;
        private Label lbTitle01;
        private Label lbTitle02;
        private Button btClose;
        private OLVColumn olvEstado;
        private OLVColumn olvAnoMes;
        private Button btSalesContact;

        /// <summary>
        /// components owns contextMenuDocs and ImageListDocs, so disposing the form disposes them
        /// too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, adds the columns and wires all list, link and button events. The
        /// constructor calls it before touching any control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTabDocNFeRptInCTe));
            this.contextMenuDocs = new ContextMenuStrip(this.components);
            this.pnContent = new Panel();
            this.pnMarket = new Panel();
            this.lknClose = new LinkLabel();
            this.pnMarketContent = new Panel();
            this.btSalesContact = new Button();
            this.btSalesAction = new Button();
            this.label3 = new Label();
            this.lbTitle03 = new Label();
            this.picWarning = new PictureBox();
            this.lknAction = new LinkLabel();
            this.lbText02 = new Label();
            this.lbText01 = new Label();
            this.lbTitle01 = new Label();
            this.lbTitle02 = new Label();
            this.btClose = new Button();
            this.lsvData = new FastObjectListView();
            this.olvSelect = new OLVColumn();
            this.olvHasXml = new OLVColumn();
            this.olvTipo = new OLVColumn();
            this.olvTag = new OLVColumn();
            this.olvNum = new OLVColumn();
            this.olvSerie = new OLVColumn();
            this.olvDtAut = new OLVColumn();
            this.olvValor = new OLVColumn();
            this.olvManifest = new OLVColumn();
            this.olvCancel = new OLVColumn();
            this.olvCNPJ = new OLVColumn();
            this.olvNome = new OLVColumn();
            this.olvReason = new OLVColumn();
            this.olvChave = new OLVColumn();
            this.olvFilial = new OLVColumn();
            this.olvCFOP = new OLVColumn();
            this.olvEmitida = new OLVColumn();
            this.olvStatus = new OLVColumn();
            this.olvError = new OLVColumn();
            this.olvDocNote = new OLVColumn();
            this.olvEstado = new OLVColumn();
            this.olvAnoMes = new OLVColumn();
            this.ImageListDocs = new ImageList(this.components);
            this.pnContent.SuspendLayout();
            this.pnMarket.SuspendLayout();
            this.pnMarketContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.picWarning).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.lsvData).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuDocs
            // 
            this.contextMenuDocs.ImageScalingSize = new Size(20, 20);
            this.contextMenuDocs.Name = "contextMenuDocs";
            this.contextMenuDocs.Size = new Size(61, 4);
            // 
            // pnContent
            // 
            this.pnContent.Controls.Add(this.pnMarket);
            this.pnContent.Controls.Add(this.lsvData);
            this.pnContent.Dock = DockStyle.Fill;
            this.pnContent.Location = new Point(0, 0);
            this.pnContent.Name = "pnContent";
            this.pnContent.Size = new Size(784, 445);
            this.pnContent.TabIndex = 10;
            // 
            // pnMarket
            // 
            this.pnMarket.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnMarket.BackColor = Color.WhiteSmoke;
            this.pnMarket.BorderStyle = BorderStyle.FixedSingle;
            this.pnMarket.Controls.Add(this.lknClose);
            this.pnMarket.Controls.Add(this.pnMarketContent);
            this.pnMarket.Controls.Add(this.btClose);
            this.pnMarket.Location = new Point(0, 117);
            this.pnMarket.Name = "pnMarket";
            this.pnMarket.Size = new Size(784, 328);
            this.pnMarket.TabIndex = 15;
            this.pnMarket.Visible = false;
            // 
            // lknClose
            // 
            this.lknClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lknClose.AutoSize = true;
            this.lknClose.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lknClose.Location = new Point(600, 304);
            this.lknClose.Name = "lknClose";
            this.lknClose.Size = new Size(176, 16);
            this.lknClose.TabIndex = 204;
            this.lknClose.TabStop = true;
            this.lknClose.Text = "Não mostrar mais esse alerta";
            this.lknClose.TextAlign = ContentAlignment.MiddleCenter;
            this.lknClose.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lknClose_LinkClicked);
            // 
            // pnMarketContent
            // 
            this.pnMarketContent.Anchor = AnchorStyles.None;
            this.pnMarketContent.Controls.Add(this.btSalesContact);
            this.pnMarketContent.Controls.Add(this.btSalesAction);
            this.pnMarketContent.Controls.Add(this.label3);
            this.pnMarketContent.Controls.Add(this.lbTitle03);
            this.pnMarketContent.Controls.Add(this.picWarning);
            this.pnMarketContent.Controls.Add(this.lknAction);
            this.pnMarketContent.Controls.Add(this.lbText02);
            this.pnMarketContent.Controls.Add(this.lbText01);
            this.pnMarketContent.Controls.Add(this.lbTitle01);
            this.pnMarketContent.Controls.Add(this.lbTitle02);
            this.pnMarketContent.Location = new Point(115, 28);
            this.pnMarketContent.Name = "pnMarketContent";
            this.pnMarketContent.Size = new Size(566, 264);
            this.pnMarketContent.TabIndex = 195;
            // 
            // btSalesContact
            // 
            this.btSalesContact.BackColor = Color.FromArgb(14, 74, 204);
            this.btSalesContact.FlatAppearance.BorderColor = Color.FromArgb(40, 177, 189);
            this.btSalesContact.FlatStyle = FlatStyle.Flat;
            this.btSalesContact.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.btSalesContact.ForeColor = Color.White;
            this.btSalesContact.Location = new Point(90, 224);
            this.btSalesContact.Name = "btSalesContact";
            this.btSalesContact.Size = new Size(188, 28);
            this.btSalesContact.TabIndex = 218;
            this.btSalesContact.Text = "Solicitar Contato";
            this.btSalesContact.UseVisualStyleBackColor = false;
            this.btSalesContact.Click += new EventHandler(this.btSalesContact_Click);
            // 
            // btSalesAction
            // 
            this.btSalesAction.BackColor = Color.FromArgb(36, 199, 118);
            this.btSalesAction.FlatAppearance.BorderColor = Color.FromArgb(40, 177, 189);
            this.btSalesAction.FlatStyle = FlatStyle.Flat;
            this.btSalesAction.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            this.btSalesAction.ForeColor = Color.White;
            this.btSalesAction.Location = new Point(309, 224);
            this.btSalesAction.Name = "btSalesAction";
            this.btSalesAction.Size = new Size(188, 28);
            this.btSalesAction.TabIndex = 208;
            this.btSalesAction.Text = "Conheça os planos";
            this.btSalesAction.UseVisualStyleBackColor = false;
            this.btSalesAction.Visible = false;
            this.btSalesAction.Click += new EventHandler(this.btSalesAction_Click);
            // 
            // label3
            // 
            this.label3.Anchor = AnchorStyles.Top;
            this.label3.BackColor = Color.Gainsboro;
            this.label3.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label3.ForeColor = Color.Gainsboro;
            this.label3.Location = new Point(3, 44);
            this.label3.Name = "label3";
            this.label3.Size = new Size(560, 1);
            this.label3.TabIndex = 207;
            this.label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lbTitle03
            // 
            this.lbTitle03.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lbTitle03.ForeColor = SystemColors.ControlText;
            this.lbTitle03.Location = new Point(17, 188);
            this.lbTitle03.Name = "lbTitle03";
            this.lbTitle03.Size = new Size(88, 17);
            this.lbTitle03.TabIndex = 204;
            this.lbTitle03.Text = "Saiba mais:";
            // 
            // picWarning
            // 
            this.picWarning.Image = Resources.image_help;
            this.picWarning.Location = new Point(20, 10);
            this.picWarning.Name = "picWarning";
            this.picWarning.Size = new Size(20, 20);
            this.picWarning.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picWarning.TabIndex = 205;
            this.picWarning.TabStop = false;
            // 
            // lknAction
            // 
            this.lknAction.Anchor = AnchorStyles.Top;
            this.lknAction.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lknAction.Location = new Point(111, 188);
            this.lknAction.Name = "lknAction";
            this.lknAction.Size = new Size(436, 16);
            this.lknAction.TabIndex = 203;
            this.lknAction.TabStop = true;
            this.lknAction.Text = "CTe cobrança duplicada";
            this.lknAction.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lknAction_LinkClicked);
            // 
            // lbText02
            // 
            this.lbText02.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbText02.ForeColor = SystemColors.ControlText;
            this.lbText02.Location = new Point(17, 134);
            this.lbText02.Name = "lbText02";
            this.lbText02.Size = new Size(530, 37);
            this.lbText02.TabIndex = 196;
            // 
            // lbText01
            // 
            this.lbText01.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbText01.ForeColor = SystemColors.ControlText;
            this.lbText01.Location = new Point(17, 81);
            this.lbText01.Name = "lbText01";
            this.lbText01.Size = new Size(530, 35);
            this.lbText01.TabIndex = 195;
            this.lbText01.Text = "Lista todos os CTe que citam uma NFe que já foi citada antes em outro CTe, enquadrando-se como \"emitido em duplicidade\".";
            // 
            // lbTitle01
            // 
            this.lbTitle01.Anchor = AnchorStyles.Top;
            this.lbTitle01.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lbTitle01.ForeColor = Color.FromArgb(14, 74, 204);
            this.lbTitle01.Location = new Point(3, 3);
            this.lbTitle01.Name = "lbTitle01";
            this.lbTitle01.Size = new Size(560, 34);
            this.lbTitle01.TabIndex = 187;
            this.lbTitle01.Text = "Cobranças duplicadas de CTe é ativado nos \r\nplanos Avançado e Enterprise.";
            this.lbTitle01.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lbTitle02
            // 
            this.lbTitle02.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lbTitle02.ForeColor = SystemColors.ControlText;
            this.lbTitle02.Location = new Point(17, 55);
            this.lbTitle02.Name = "lbTitle02";
            this.lbTitle02.Size = new Size(530, 17);
            this.lbTitle02.TabIndex = 194;
            this.lbTitle02.Text = "Definição do relatório";
            // 
            // btClose
            // 
            this.btClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btClose.BackgroundImageLayout = ImageLayout.Stretch;
            this.btClose.FlatAppearance.BorderSize = 0;
            this.btClose.FlatStyle = FlatStyle.Flat;
            this.btClose.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.btClose.Image = Resources.image_screen_close;
            this.btClose.Location = new Point(753, 3);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(26, 24);
            this.btClose.TabIndex = 3;
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // lsvData
            // 
            this.lsvData.AllColumns.Add(this.olvSelect);
            this.lsvData.AllColumns.Add(this.olvHasXml);
            this.lsvData.AllColumns.Add(this.olvTipo);
            this.lsvData.AllColumns.Add(this.olvTag);
            this.lsvData.AllColumns.Add(this.olvNum);
            this.lsvData.AllColumns.Add(this.olvSerie);
            this.lsvData.AllColumns.Add(this.olvDtAut);
            this.lsvData.AllColumns.Add(this.olvValor);
            this.lsvData.AllColumns.Add(this.olvManifest);
            this.lsvData.AllColumns.Add(this.olvCancel);
            this.lsvData.AllColumns.Add(this.olvCNPJ);
            this.lsvData.AllColumns.Add(this.olvNome);
            this.lsvData.AllColumns.Add(this.olvReason);
            this.lsvData.AllColumns.Add(this.olvChave);
            this.lsvData.AllColumns.Add(this.olvFilial);
            this.lsvData.AllColumns.Add(this.olvCFOP);
            this.lsvData.AllColumns.Add(this.olvEmitida);
            this.lsvData.AllColumns.Add(this.olvStatus);
            this.lsvData.AllColumns.Add(this.olvError);
            this.lsvData.AllColumns.Add(this.olvDocNote);
            this.lsvData.AllColumns.Add(this.olvEstado);
            this.lsvData.AllColumns.Add(this.olvAnoMes);
            this.lsvData.AllowColumnReorder = true;
            this.lsvData.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lsvData.BorderStyle = BorderStyle.FixedSingle;
            this.lsvData.CellEditUseWholeCell = false;
            this.lsvData.CheckBoxes = true;
            this.lsvData.Columns.AddRange(new ColumnHeader[] {
                this.olvSelect,
                this.olvHasXml,
                this.olvTipo,
                this.olvTag,
                this.olvNum,
                this.olvSerie,
                this.olvDtAut,
                this.olvValor,
                this.olvManifest,
                this.olvCancel,
                this.olvCNPJ,
                this.olvNome,
                this.olvReason,
                this.olvChave,
                this.olvFilial,
                this.olvCFOP,
                this.olvEmitida,
                this.olvStatus,
                this.olvError,
                this.olvDocNote,
                this.olvEstado,
                this.olvAnoMes});
            this.lsvData.ContextMenuStrip = this.contextMenuDocs;
            this.lsvData.Cursor = Cursors.Default;
            this.lsvData.EmptyListMsg = "";
            this.lsvData.EmptyListMsgFont = new Font("Verdana", 8.25F);
            this.lsvData.Font = new Font("Verdana", 8.25F);
            this.lsvData.FullRowSelect = true;
            this.lsvData.HideSelection = false;
            this.lsvData.IncludeColumnHeadersInCopy = true;
            this.lsvData.Location = new Point(0, 0);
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
            this.lsvData.SelectColumnsOnRightClickBehaviour = ObjectListView.ColumnSelectBehaviour.ModelDialog;
            this.lsvData.ShowCommandMenuOnRightClick = true;
            this.lsvData.ShowGroups = false;
            this.lsvData.ShowImagesOnSubItems = true;
            this.lsvData.ShowItemCountOnGroups = true;
            this.lsvData.Size = new Size(784, 116);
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
            this.lsvData.View = View.Details;
            this.lsvData.VirtualMode = true;
            this.lsvData.FormatCell += new EventHandler<FormatCellEventArgs>(this.lsvData_FormatCell);
            this.lsvData.FormatRow += new EventHandler<FormatRowEventArgs>(this.lsvData_FormatRow);
            this.lsvData.HeaderCheckBoxChanging += new EventHandler<HeaderCheckBoxChangingEventArgs>(this.lsvData_HeaderCheckBoxChanging);
            this.lsvData.HyperlinkClicked += new EventHandler<HyperlinkClickedEventArgs>(this.lsvData_HyperlinkClicked);
            this.lsvData.ItemsChanged += new EventHandler<ItemsChangedEventArgs>(this.lsvData_ItemsChanged);
            this.lsvData.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.lsvData_ColumnWidthChanged);
            this.lsvData.ItemChecked += new ItemCheckedEventHandler(this.lsvData_ItemChecked);
            this.lsvData.DoubleClick += new EventHandler(this.lsvData_DoubleClick);
            this.lsvData.KeyUp += new KeyEventHandler(this.lsvData_KeyUp);
            this.lsvData.MouseDown += new MouseEventHandler(this.lsvData_MouseDown);
            // 
            // olvSelect
            // 
            this.olvSelect.CellVerticalAlignment = StringAlignment.Center;
            this.olvSelect.Groupable = false;
            this.olvSelect.HeaderCheckBox = true;
            this.olvSelect.HeaderCheckBoxUpdatesRowCheckBoxes = false;
            this.olvSelect.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvSelect.Text = "";
            this.olvSelect.TextAlign = HorizontalAlignment.Center;
            this.olvSelect.Width = 33;
            // 
            // olvHasXml
            // 
            this.olvHasXml.AspectName = "HasXml";
            this.olvHasXml.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvHasXml.IsEditable = false;
            this.olvHasXml.Text = "XML";
            this.olvHasXml.TextAlign = HorizontalAlignment.Center;
            this.olvHasXml.Width = 36;
            // 
            // olvTipo
            // 
            this.olvTipo.AspectName = "Model";
            this.olvTipo.Text = "Tipo";
            this.olvTipo.Width = 43;
            // 
            // olvTag
            // 
            this.olvTag.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvTag.Text = "Etiq";
            this.olvTag.Width = 39;
            // 
            // olvNum
            // 
            this.olvNum.AspectName = "Num";
            this.olvNum.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvNum.Hyperlink = true;
            this.olvNum.Text = "Num";
            this.olvNum.TextAlign = HorizontalAlignment.Center;
            this.olvNum.Width = 74;
            // 
            // olvSerie
            // 
            this.olvSerie.AspectName = "Serie";
            this.olvSerie.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvSerie.Text = "Serie";
            this.olvSerie.TextAlign = HorizontalAlignment.Center;
            this.olvSerie.Width = 44;
            // 
            // olvDtAut
            // 
            this.olvDtAut.AspectName = "DtAut";
            this.olvDtAut.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvDtAut.Text = "DtAut";
            this.olvDtAut.TextAlign = HorizontalAlignment.Center;
            this.olvDtAut.Width = 71;
            // 
            // olvValor
            // 
            this.olvValor.AspectName = "Valor";
            this.olvValor.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvValor.Text = "Valor";
            this.olvValor.TextAlign = HorizontalAlignment.Right;
            this.olvValor.Width = 80;
            // 
            // olvManifest
            // 
            this.olvManifest.AspectName = "";
            this.olvManifest.Text = "Manifestação";
            // 
            // olvCancel
            // 
            this.olvCancel.AspectName = "Canceled";
            this.olvCancel.Text = "Canc";
            this.olvCancel.TextAlign = HorizontalAlignment.Center;
            this.olvCancel.Width = 35;
            // 
            // olvCNPJ
            // 
            this.olvCNPJ.AspectName = "EmitID";
            this.olvCNPJ.Text = "CNPJ/CPF";
            this.olvCNPJ.TextAlign = HorizontalAlignment.Center;
            this.olvCNPJ.Width = 130;
            // 
            // olvNome
            // 
            this.olvNome.AspectName = "EmitNome";
            this.olvNome.Text = "Nome";
            this.olvNome.Width = 230;
            // 
            // olvReason
            // 
            this.olvReason.AspectName = "Reason";
            this.olvReason.Text = "Resultado da análise";
            this.olvReason.Width = 200;
            // 
            // olvChave
            // 
            this.olvChave.AspectName = "Chave";
            this.olvChave.Text = "Chave";
            // 
            // olvFilial
            // 
            this.olvFilial.AspectName = "Filial";
            this.olvFilial.Text = "Filial";
            // 
            // olvCFOP
            // 
            this.olvCFOP.AspectName = "CFOPList";
            this.olvCFOP.Text = "CFOP";
            this.olvCFOP.Width = 90;
            // 
            // olvEmitida
            // 
            this.olvEmitida.AspectName = "Emitida";
            this.olvEmitida.Text = "Emissor";
            // 
            // olvStatus
            // 
            this.olvStatus.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvStatus.Searchable = false;
            this.olvStatus.Sortable = false;
            this.olvStatus.Text = "Status";
            this.olvStatus.UseFiltering = false;
            this.olvStatus.Width = 77;
            // 
            // olvError
            // 
            this.olvError.AspectName = "XmlError";
            this.olvError.Text = "Validação";
            // 
            // olvDocNote
            // 
            this.olvDocNote.AspectName = "DocNote";
            this.olvDocNote.Text = "Comentários";
            // 
            // olvEstado
            // 
            this.olvEstado.AspectName = "cUF";
            this.olvEstado.Text = "UF";
            this.olvEstado.ToolTipText = "Código da UF do emitente do Documento Fiscal";
            // 
            // olvAnoMes
            // 
            this.olvAnoMes.AspectName = "DtAut";
            this.olvAnoMes.Text = "Ano-Mês";
            this.olvAnoMes.TextAlign = HorizontalAlignment.Center;
            // 
            // ImageListDocs
            // 
            this.ImageListDocs.ImageStream = (ImageListStreamer)resources.GetObject("ImageListDocs.ImageStream");
            this.ImageListDocs.TransparentColor = Color.Transparent;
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
            this.ImageListDocs.Images.SetKeyName(11, "image_zfmvist.png");
            this.ImageListDocs.Images.SetKeyName(12, "image_zfminte.png");
            this.ImageListDocs.Images.SetKeyName(13, "image_lancfiscal.png");
            this.ImageListDocs.Images.SetKeyName(14, "image_notes.png");
            this.ImageListDocs.Images.SetKeyName(15, "image_locker_16_16.png");
            this.ImageListDocs.Images.SetKeyName(16, "image_status_initial.png");
            this.ImageListDocs.Images.SetKeyName(17, "image_status_running.png");
            this.ImageListDocs.Images.SetKeyName(18, "image_status_finished.png");
            // 
            // frmTabDocNFeRptInCTe
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(784, 445);
            this.Controls.Add(this.pnContent);
            this.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmTabDocNFeRptInCTe";
            this.Text = "Cobranças duplicadas de CTe";
            this.Load += new EventHandler(this.frmTabDocNFeRptInCTe_Load);
            this.pnContent.ResumeLayout(false);
            this.pnMarket.ResumeLayout(false);
            this.pnMarket.PerformLayout();
            this.pnMarketContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.picWarning).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.lsvData).EndInit();
            this.ResumeLayout(false);
        }
    }
}
