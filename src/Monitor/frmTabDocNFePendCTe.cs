/*
 * Shows a report of NF-e documents as a tab that a tab manager hosts through intDocTabData, in a
 * checkable and groupable ListView that also shows each row's analysis result. Load reads the
 * states, the feature flags, the tag menu, the column settings and the sales data, and then
 * decides whether the market panel is shown or the view is locked. funcLoadDataAsync builds the
 * SQL through _SqlTabData, fetches the documents and keeps them with the filter in _DocList and
 * _LastFilter. funcShowDataAsync then rebuilds the list from them, and funcSearchText filters
 * those same documents again. Context-menu actions take the focused and checked rows through
 * funcGetObjList and funcGetDocListAsync, check access per branch, apply the change and refill
 * only those rows through funcRefreshListAsync. Each redraw and each checkbox change sends the
 * total value and count to the parent through EventTabManager.
 */
using data.fiscal.io;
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

namespace Monitor
{
    /// <summary>
    /// A Form that also implements intDocTabData, so the tab manager can ask it for its tab page,
    /// its load and lock state and its totals.
    /// </summary>
    public class frmTabDocNFePendCTe : Form, intDocTabData
    {
        #region //[=====VARIÁVEIS & PROPRIEDADES=====]

        /// <summary>
        /// A shared data-access instance used to sync the selected documents with the database, to
        /// reset their fiscal status and to remove their notes.
        /// </summary>
        clsDataDoc _clsDataDoc = new clsDataDoc();
        /// <summary>
        /// Builds the report SQL and holds the Parameters that go with it. funcLoadDataAsync reads
        /// Parameters only after funcGetSqlStrSelectAsync has run on this same instance.
        /// </summary>
        clsSrvTabDocNFePendCTe _SqlTabData = new clsSrvTabDocNFePendCTe();
        /// <summary>
        /// Filled by funcLoadTagsAsync with tag code to HTML color string. funcFillItemAsync reads
        /// it through ColorTranslator.FromHtml to paint the Etiq cell.
        /// </summary>
        Hashtable _HasColors = new Hashtable();
        /// <summary>
        /// Filled by funcLoadTagsAsync with tag code to the text shown in the Etiq column.
        /// </summary>
        Hashtable _TagHsList = new Hashtable();
        /// <summary>
        /// States loaded in Load. The list is read only when grouping by state, to put a name in
        /// front of the cUF code.
        /// </summary>
        List<Estado> _StateList = new List<Estado>();
        /// <summary>
        /// Toggle used by funcSelectAllItens. It records the last bulk action, not the real checked
        /// state, so checking or unchecking single rows by hand does not change it.
        /// </summary>
        private bool _SelectedAllItens;
        private bool _ColumnsLoaded;
        /// <summary>
        /// Sum of the Valor column over the checked rows, or over all rows when none are checked.
        /// It is recomputed by setTabDataValuesBasedOnFilter and returned by funcGetTotalValue.
        /// </summary>
        private decimal _TotalValue;
        private Color _ColumnColor;
        /// <summary>
        /// Turns model and code pairs into text, both for the document-type grouping and for the
        /// manifestation column.
        /// </summary>
        private clsDFeCodes _clsDFeCodes = new clsDFeCodes();
        /// <summary>
        /// Gives the validation description shown in the Validação column and in the row tooltip.
        /// </summary>
        private clsValidatorService varclsValidator = new clsValidatorService();
        /// <summary>
        /// Set in Load when the sales data FeatType contains "LOCK". While set, loads are cut to 4
        /// rows, grouping is off, and the market panel stays up with no way to close it.
        /// </summary>
        private bool _IsLocked;
        /// <summary>
        /// Reads and writes the per-screen parameter stored under _consMarketScreenUser. Any
        /// non-empty value there hides the market panel on the next Load.
        /// </summary>
        private clsDataParameter _clsDataParam = new clsDataParameter();
        private clsFeatureService _clsFeatService = new clsFeatureService();
        /// <summary>
        /// Passed to funcGetDocXmlIcon when each row's icon is chosen.
        /// </summary>
        private bool _HasNFSeFeatEnabled;
        /// <summary>
        /// Read from funcMustShowRegFieldsAsync in Load. When it is true, funcLoadTagsAsync passes
        /// the reset handler to the context menu.
        /// </summary>
        private bool _HasZalsariaConnect;
        /// <summary>
        /// Feature id from the constructor. It keys the sales data, the tab name and the sales
        /// contact request.
        /// </summary>
        private string _FeatExtId = string.Empty;
        /// <summary>
        /// Parameter key made of the form Name plus "-market-close". It is built after
        /// InitializeComponent has set Name, so its value is "frmTabDocNFePendCTe-market-close".
        /// </summary>
        private string _consMarketScreenUser = string.Empty;

        /// <summary>
        /// Stays false until Load has read the sales data.
        /// </summary>
        public bool funcIsLocked()
        {
            return _IsLocked;
        }

        #endregion [=====VARIÁVEIS & PROPRIEDADES=====]
        #region //[=====EVENTOS PARA O PAI=====]

        /// <summary>
        /// Raised by setTabDataValuesBasedOnFilter with the current total value and the number of
        /// rows counted.
        /// </summary>
        public event EventTabManagerHandler EventTabManager;

        protected virtual void OnEventTabManager(EventTabManagerEventArgs e)
        {
            // The handler is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot cause a null reference.
            EventTabManagerHandler varHandler = EventTabManager;
            if (varHandler != null)
            {
                varHandler(this, e);
            }
        }

        #endregion [=====EVENTOS PARA O PAI=====]
        #region //[=====[Classes]=====]

        /// <summary>
        /// Stored in each ListViewItem.Tag. This branch and access-key pair is the only link from a
        /// row back to its document: rows are turned into Document lists from it, and refreshed
        /// rows are matched by it.
        /// </summary>
        private class ObjDoc
        {
            public string FilId { get; set; }
            public string DocId { get; set; }
        }

        #endregion [=====[Classes]=====]
        #region //[=====INICIALIZAÇÃO DO FORMULÁRIO=====]

        /// <summary>
        /// The title passed in replaces the designer's Text. Load later reuses that title in the
        /// market panel heading.
        /// </summary>
        public frmTabDocNFePendCTe(string pTitle, System.Drawing.Color pColumnColor, string pFeatExtId)
        {
            InitializeComponent();
            this.Text = pTitle;
            _ColumnColor = pColumnColor;
            _FeatExtId = pFeatExtId;
            _consMarketScreenUser = this.Name + "-market-close";
        }

        #endregion [=====INICIALIZAÇÃO DO FORMULÁRIO=====]
        #region //[=====EVENTOS DO FORMULÁRIO=====]

        /// <summary>
        /// Runs as async void on Load. The reg-fields flag is read before funcLoadTagsAsync because
        /// that call decides from it whether the reset menu item gets a handler.
        /// </summary>
        private async void frmTabDocNFePendCTe_Load(object sender, EventArgs e)
        {
            _StateList = await new clsDataEstado().funcGetListAsync();

            // Verifica se a empresa possui ativado o Recurso de NFS-e Nacional.
            var varSalesDataNFSe = await clsScreenGeral.funcHasNFSeNacionalFeatureAsync();
            _HasNFSeFeatEnabled = varSalesDataNFSe;
            _HasZalsariaConnect = await clsScreenGeral.funcMustShowRegFieldsAsync();

            // The task is not awaited, so the rest of Load goes on while the tag tables and the
            // context menu are being filled.
            funcLoadTagsAsync();

            //Configuração das Colunas do ListView
            _ColumnsLoaded = false;
            // Applies the stored column configuration to the list. _ColumnsLoaded is false while
            // this runs and true afterwards.
            clsFunction.funcSetColumnsConfiguration(this, lsvTabDocNFePendCTe);
            _ColumnsLoaded = true;

            //Ícone de selecionar todos.
            lsvTabDocNFePendCTe.Columns[0].ImageIndex = 16;

            //Define se o painel deve aparecer para essa tela.
            var varMustShow = true;
            // lknClose stores "X" under this key. Any value found here means the user chose not to
            // see the panel again.
            if (!clsFunction.IsEmpty(await _clsDataParam.funcGetAsync(_consMarketScreenUser)))
            {
                varMustShow = false;
            }

            //Busca dados de Sales.
            var varSalesData = await _clsFeatService.funcGetSalesDataAsync(_FeatExtId);
            // A FeatType that contains "LOCK" anywhere locks the view.
            if (clsFunction.Contains(varSalesData.FeatType, "LOCK"))
            {
                //Dados bloqueados?
                _IsLocked = true;
            }

            //Define a descrição do Painel de Mercado.
            //-------------------------------------------------------------------------
            lbTitle01.Text = "Relatório " + this.Text;

            // Both sales buttons start hidden. Only the locked branch below shows them again.
            btSalesContact.Visible = false;
            btSalesAction.Visible = false;

            //-----------------------------------------------------------------------------------------
            #region -> Definições especiais de visualização.

            //É LOCKED?
            if (_IsLocked)
            {
                // When locked, the list keeps its designer anchoring and height, so the panel
                // below it stays in view.
                pnMarket.Visible = true;                                            //Torna o painel visível.
                lsvTabDocNFePendCTe.Dock = DockStyle.None;                    //Ajusta o tamanho do listview => saindo do anchor.
                // Inside this branch !_IsLocked is always false, so the close button and the link
                // are hidden and the panel cannot be dismissed.
                btClose.Visible = !_IsLocked;                                       //Torna o botão de fechar invisível.
                lknClose.Visible = !_IsLocked;                                      //Torna o link de fechar invisível.
                // Appends the plan text from the sales data under the report title.
                lbTitle01.Text += Environment.NewLine + varSalesData.PlanDirection; //Carrega o título do painel.
                this.picWarning.Image = Resources.image_locker;
                //--------------------------------------------------------------------
                if (varSalesData.ShowPlanAction)
                {
                    // With the plan action shown, the contact button sits at 90 and the action
                    // button at its designer position of 309, side by side.
                    btSalesContact.Visible = true;
                    btSalesContact.Left = 90;
                    btSalesAction.Visible = true;
                }
                else
                {
                    // Used alone, the 188-wide contact button is moved to 188, which centers it in
                    // the 566-wide content panel.
                    btSalesContact.Visible = true;
                    btSalesContact.Left = 188;
                    btSalesAction.Visible = false;
                }
            }
            //NÃO É LOCKED?
            else if (!varMustShow)
            {
                // Not locked, and the panel was dismissed before: the list fills the form and the
                // panel is taken out of Controls.
                lsvTabDocNFePendCTe.Dock = DockStyle.Fill;                    //Reestabelece o tamanho do listview => voltando do anchor.
                pnMarket.Visible = false;                                           //Deixa o painel inacessível.
                this.Controls.Remove(this.pnMarket);
            }
            //CASO ESPECIAL DE VALIDAÇÃO:
            else { pnMarket.Visible = true; }

            #endregion -> Definições especiais de visualização.
            //-----------------------------------------------------------------------------------------
        }

        public async Task<bool> funcLoadTagsAsync()
        {
            // Hands the tag tables, the menu and the handlers to clsMonGeral. The reset handler is
            // passed only when the reg-fields flag is true and null otherwise.
            return await clsMonGeral.funcLoadTagsAsync(
                _HasColors,
                _TagHsList,
                contextMenuDocs,
                tsmCopyDocKey_Click,
                null,
                tsbTagCode_Click,
                tsbDocNote_Click,
                _HasZalsariaConnect ? tsbDocReset_Click : (EventHandler)null,
                tsbRemoveDocNote_Click);
        }

        #endregion [=====EVENTOS DO FORMULÁRIO=====]
        #region //[=====ETIQUETAS DE DOCUMENTOS=====]

        private async void tsbTagCode_Click(object sender, EventArgs e)
        {
            // Each tag menu item carries its tag code in Tag. A null Tag ends the click without
            // doing anything.
            var varMenuItem = (ToolStripDropDownItem)sender;
            if (varMenuItem == null) { return; }

            var varTagCode = (string)varMenuItem.Tag;
            if (varTagCode == null) { return; }

            // Applies the tag to both the focused row and the checked rows.
            await funcSetTagAsync(varTagCode, true, true);
        }

        /// <summary>
        /// Syncs the selected rows from the database before working, so the tag and branch lists
        /// come from the stored records. Access is checked first, then the tag is written through
        /// clsWorkFlowService, and then only the affected rows are redrawn. It returns false on an
        /// empty selection or when access is denied.
        /// </summary>
        public async Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            //#Atualiza o banco
            var varclsService = new clsWorkFlowService();
            var varObjList = funcGetObjList(pFocused, pChecked);
            var varDocList = await funcGetDocListAsync(varObjList, true);
            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }
            //--
            var varFilIdList = clsDataDoc.funcGetFilialList(varDocList);
            // Access is checked once for the whole list of branches the documents belong to.
            if (!await clsScreenGeral.funcHasAccessAsync("TAG-ASSIGN", "ASSIGN", varFilIdList)) { return false; }
            //--
            var varTagList = clsDataDoc.funcGetTagList(varDocList);
            // An empty tag code also needs TAG-SET-ITEM access over the tags the documents carry
            // now.
            if (clsFunction.IsEmpty(pTagCode))
            {
                if (!await clsScreenGeral.funcHasAccessAsync("TAG-SET-ITEM", "ASSIGN", varTagList)) { return false; }
            }
            //##
            await varclsService.funcSetTagAsync(varDocList, pTagCode);

            //#Atualiza o ListView
            await funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        private async void tsbDocReset_Click(object sender, EventArgs e)
        {
            // Takes the focused and the checked rows together.
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);
            if (varDocList == null) { return; }
            if (varDocList.Count <= 0) { return; }
            // Access is checked one branch at a time, and the first denial ends the whole action
            // before the user is asked anything.
            foreach (string varFilId in clsDataDoc.funcGetFilialList(varDocList))
            {
                if (!await clsScreenGeral.funcHasAccessAsync("STATFISC-RESET", "RESET", varFilId, true)) { return; }
            }
            string varQuestion = "Tem certeza que deseja reiniciar o status de lançamento fiscal dos documentos selecionados?";
            // Answering No leaves the documents unchanged.
            if (MessageBox.Show(this, varQuestion, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.No)) { return; }
            await _clsDataDoc.funcResetFiscalAsync(varDocList, false);
            await funcRefreshListAsync(varDocList, varObjList);
        }

        private async void tsbRemoveDocNote_Click(object sender, EventArgs e)
        {
            // The task is not awaited. The event handler returns at once and the removal runs on
            // by itself.
            funcRemoveDocNoteAsync(true, true);
        }

        /// <summary>
        /// Works on the focused and checked rows. It needs DOCNOTE-ASSIGN access for each branch
        /// and a Yes answer before it removes the notes and redraws those rows. It returns false at
        /// any stop along the way.
        /// </summary>
        public async Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked)
        {
            //Recupera a lista de documentos
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);
            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }
            var varFilIdList = clsDataDoc.funcGetFilialList(varDocList);
            //Verifica se tem autorização
            foreach (string varFilId in varFilIdList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilId)) { return false; }
            }
            //Pergunta se realmente deseja remover o comentário da nota.
            string varQuestion = "Tem certeza que deseja remover os comentários dos documentos selecionados?";
            var varMsgResult = MessageBox.Show(this, varQuestion, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (varMsgResult.Equals(DialogResult.No)) { return false; }
            //Remove o comentário dos documentos.
            await _clsDataDoc.funcRemoveDocNoteAsync(varDocList);

            //#Atualiza o ListView
            await funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        private async void tsbDocNote_Click(object sender, EventArgs e)
        {
            // Both the focused row and the checked rows take part.
            await funcSetDocNoteAsync(true, true);
        }

        /// <summary>
        /// Builds and syncs the document list, then checks DOCNOTE-ASSIGN access per branch and
        /// opens the note dialog.
        /// </summary>
        public async Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked)
        {
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);
            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }
            var varFilIdList = clsDataDoc.funcGetFilialList(varDocList);
            //Verifica se tem autorização
            foreach (string varFilId in varFilIdList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilId)) { return false; }
            }

            // The list is passed by ref, so the dialog may replace it. The refresh below uses
            // whatever list the variable holds once the dialog closes.
            frmDocNote varframe = new frmDocNote(ref varDocList);
            varframe.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // by hand.
            varframe.Dispose();

            //#Atualiza o ListView
            await funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        #endregion [=====ETIQUETAS DE DOCUMENTOS=====]
        #region //[=====ROTINAS=====]

        /// <summary>
        /// Called by the tab manager with the current filter. If the SQL comes back empty, it
        /// returns a blank clsReturn and leaves the list, _IsLoaded and _DocList as they were.
        /// </summary>
        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter)
        {
            clsReturn varclsReturn = new clsReturn();

            //##Carrega os dados
            var varSqlStr = await _SqlTabData.funcGetSqlStrSelectAsync(pclsDataFilter);
            if (string.IsNullOrEmpty(varSqlStr)) { return varclsReturn; }

            // PageSize arrives as a string and is converted to a row limit.
            var varLimit = clsFunction.funcConvStrToLong(pclsDataFilter.PageSize);

            //Acesso LOCKED?
            if (_IsLocked)
            {
                // A locked view shows only 4 rows, whatever the page size.
                varLimit = 4;
            }

            // Parameters must be read after funcGetSqlStrSelectAsync, which fills them for this
            // SQL.
            var varDocList = await new clsDataDoc().funcGetListByFullSqlAsync(varSqlStr, varLimit, _SqlTabData.Parameters);
            (_IsLoaded, _LastFilter, _DocList) = (true, pclsDataFilter, varDocList);

            //##Processa a exibição do agrupamento
            varclsReturn = await funcShowDataAsync(pclsDataFilter, varDocList);

            return varclsReturn;
        }

        /// <summary>
        /// Rebuilds the whole list from pDocList. A group is opened only when a document's key
        /// differs from the one before it, so grouping assumes the documents arrive ordered by that
        /// key. For keys A, A, B, A the rows go into three groups, and the second A group is a
        /// separate group with the same key and header.
        /// </summary>
        private async Task<clsReturn> funcShowDataAsync(clsDataFilter pclsFilter, List<Document> pDocList)
        {
            //Inicializandoao valores
            string varFilialCNPJ = string.Empty;
            string varFilialName = string.Empty;
            clsReturn varclsReturn = new clsReturn();

            //##Formatações de Tela
            tlpProgress.Visible = true;
            tlpProgress.Minimum = 0;
            tlpProgress.Maximum = pDocList.Count;
            tlpProgress.Value = 0;
            // Lets the progress bar paint before the loop takes over the UI thread.
            Application.DoEvents();

            //#Trava somente o ListView
            lsvTabDocNFePendCTe.BeginUpdate();
            // BeginUpdate and SuspendLayout stop a repaint for each added item. EndUpdate and
            // ResumeLayout below undo them after the loop.
            lsvTabDocNFePendCTe.SuspendLayout();

            //#Limpa o list view
            lsvTabDocNFePendCTe.Items.Clear();

            //#Carrega o Grupo
            int varCounter = 0;
            // A key that no document produces, so the first document always opens a group.
            string varGroupByText = "FISCAL_IO_STARTER";
            // With no grouping flag set, every item keeps this group object, which is never added
            // to the list's Groups.
            var varListGroup = new ListViewGroup();

            //#Define se vai agrupar ou não.
            if (pclsFilter.GroupByDisable || this._IsLocked)
            {
                //Desagrupa os itens.
                lsvTabDocNFePendCTe.ShowGroups = false;
                // Locked views are never grouped, even when the filter asks for grouping.
                lsvTabDocNFePendCTe.Groups.Clear();
            }
            else
            {
                lsvTabDocNFePendCTe.ShowGroups = true;
            }

            //#Carrega os dados
            foreach (var varclsDocument in pDocList)
            {
                try
                {
                    varCounter += 1;
                    // The bar moves once every 200 items, so 450 documents set it at 200 and at
                    // 400. Any error from the progress bar is swallowed.
                    if (varCounter % 200 == 0)
                    {
                        tlpProgress.Value = varCounter;
                    }
                }
                catch { }

                //----------------------------------------------------------------
                //## AGRUPAR POR

                //##########################################################################
                //##AGRUPADO POR PARCEIRO
                if (pclsFilter.GroupByPartner)
                {
                    // An empty Emitida means the partner is the emitter; otherwise it is the
                    // taker. funcFillItemAsync picks the CNPJ and Nome columns the same way.
                    if (string.IsNullOrEmpty(varclsDocument.Emitida))
                    {
                        varFilialCNPJ = clsFunction.funcGetValue(varclsDocument.EmitID);
                        varFilialName = clsFunction.funcGetValue(varclsDocument.EmitNome);
                    }
                    else
                    {
                        varFilialCNPJ = clsFunction.funcGetValue(varclsDocument.TomaID);
                        varFilialName = clsFunction.funcGetValue(varclsDocument.TomaNome);
                    }
                    // The formatted CNPJ is both the group key and the value compared with the
                    // previous document.
                    varFilialCNPJ = clsFunction.funcFormatDoc(varFilialCNPJ);

                    if (!varGroupByText.Equals(varFilialCNPJ))
                    {
                        string varFilialNameEdit = varFilialName + " [ " + varFilialCNPJ + " ] ";
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varFilialCNPJ, varFilialNameEdit);
                    }
                    varGroupByText = varFilialCNPJ;
                }
                //##########################################################################
                //##AGRUPADO POR DATA
                else if (pclsFilter.GroupByDate)
                {
                    if (!varGroupByText.Equals(varclsDocument.DtAut))
                    {
                        // The date text is used as both the group key and the header.
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varclsDocument.DtAut, varclsDocument.DtAut);
                    }
                    varGroupByText = varclsDocument.DtAut;
                }
                //##########################################################################
                //##AGRUPADO POR ANO E MÊS
                else if (pclsFilter.GroupByYearMonth)
                {
                    // The first seven characters of DtAut are the group key and header.
                    var varYearMonth = varclsDocument.DtAut.Substring(0, 7);
                    if (!varGroupByText.Equals(varYearMonth))
                    {
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varYearMonth, varYearMonth);
                    }
                    varGroupByText = varYearMonth;
                }
                //##########################################################################
                //##AGRUPADO POR ESTADO
                else if (pclsFilter.GroupByState)
                {
                    if (!varGroupByText.Equals(varclsDocument.cUF))
                    {
                        var varDsc = varclsDocument.cUF;
                        // A cUF with no match in _StateList keeps the bare code as its header.
                        var varState = _StateList.FirstOrDefault(r => r.Code.Equals(varclsDocument.cUF));
                        if (varState is not null)
                        {
                            varDsc = varState.Nome + " [ " + varDsc + " ] ";
                        }

                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varclsDocument.cUF, varDsc);
                    }
                    varGroupByText = varclsDocument.cUF;
                }
                //##########################################################################
                //##AGRUPADO POR MODELO
                else if (pclsFilter.GroupByModel)
                {
                    var varDocKind = clsFunction.funcGetDocType(varclsDocument.Model, true);
                    if (!varGroupByText.Equals(varDocKind))
                    {
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varDocKind, varDocKind);
                    }
                    varGroupByText = varDocKind;
                }
                //##########################################################################
                //##AGRUPADO POR TIPO DE DOC
                else if (pclsFilter.GroupByTpDoc)
                {
                    var varTpDoc = _clsDFeCodes.funcGetTipoDoc(varclsDocument.Model, varclsDocument.TpDoc);
                    if (!varGroupByText.Equals(varTpDoc))
                    {
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varTpDoc, varTpDoc);
                    }
                    varGroupByText = varTpDoc;
                }
                //##########################################################################
                //##AGRUPADO POR NATUREZA DE OPERAÇÂO
                else if (pclsFilter.GroupByNatOper)
                {
                    // Upper-cased, so natures that differ only in case fall into the same group.
                    var varNatOper = clsFunction.funcGetValue(varclsDocument.NatOper).ToUpper();
                    if (!varGroupByText.Equals(varNatOper))
                    {
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varNatOper, varNatOper);
                    }
                    varGroupByText = varNatOper;
                }
                //##########################################################################
                //##AGRUPADO POR CFOP'S
                else if (pclsFilter.GroupByCFOP)
                {
                    // The whole CFOP list text, upper-cased, is the key, so documents group by
                    // their exact CFOP combination.
                    var varCFOP = clsFunction.funcGetValue(varclsDocument.CFOPList).ToUpper();
                    if (!varGroupByText.Equals(varCFOP))
                    {
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varCFOP, varCFOP);
                    }
                    varGroupByText = varCFOP;
                }
                //##########################################################################
                //##AGRUPADO POR FILIAL
                else if (pclsFilter.GroupByFilial)
                {
                    string varFilialId = varclsDocument.Filial;
                    if (!varGroupByText.Equals(varFilialId))
                    {
                        //Filial
                        clsDataFilial varclsDataFilial = new clsDataFilial();
                        // The branch record is read from the database each time the branch key
                        // changes, to build a header of its name with the formatted CNPJ.
                        var varclsFilialView = await varclsDataFilial.funcGetItemByKeyAsync(varFilialId, false);
                        //------------
                        string varDsc = string.Empty;
                        varDsc = clsFunction.funcFormatDoc(varclsFilialView.CNPJView);
                        varDsc = varclsFilialView.NomeView + " [ " + varDsc + " ] ";
                        //------------
                        varListGroup = lsvTabDocNFePendCTe.Groups.Add(varFilialId, varDsc);
                    }
                    varGroupByText = varFilialId;
                }

                //----------------------------------------------------------------
                //ADICIONA UM NOVO ITEM

                //Cria um novo item a ser exibido.
                var varListItem = new ListViewItem();
                // The group is set before the fill. funcFillItemAsync clears only the sub-items,
                // so the group stays.
                varListItem.Group = varListGroup;
                varListItem = await funcFillItemAsync(varListItem, varclsDocument);

                //Insere o subItem no list item
                lsvTabDocNFePendCTe.Items.Add(varListItem);
            }

            //#Reativa o Controle
            lsvTabDocNFePendCTe.EndUpdate();
            lsvTabDocNFePendCTe.ResumeLayout();

            //#Reativa a tela
            tlpProgress.Visible = false;

            //##Formatações de Tela
            tlpProgress.Maximum = 0;
            tlpProgress.Value = 0;
            // Lets the hidden progress bar repaint before the totals are sent to the parent.
            Application.DoEvents();

            //#Inicia os dados do Tab Principal com os valores que possuem o filtro aplicado.
            setTabDataValuesBasedOnFilter();

            return varclsReturn;
        }

        /// <summary>
        /// Used both for new rows and to redraw existing rows in place. The order of the Add calls
        /// decides which column each value lands in, so it has to follow the column list in
        /// InitializeComponent.
        /// </summary>
        private async Task<ListViewItem> funcFillItemAsync(ListViewItem pListItem, Document pclsDocument)
        {
            string varDocType = string.Empty;

            // Clearing first makes a refresh rebuild the row instead of adding cells after the old
            // ones.
            pListItem.SubItems.Clear();
            pListItem.ImageIndex = clsScreenGeral.funcGetDocXmlIcon(pclsDocument, _HasNFSeFeatEnabled);
            varDocType = clsFunction.funcGetDocType(pclsDocument.Model, true);
            pListItem.SubItems.Add(varDocType);
            //guarda a filial e a chave:
            pListItem.Tag = new ObjDoc() { FilId = pclsDocument.Filial, DocId = pclsDocument.Chave };

            var varLvwSubItem = new ListViewItem.ListViewSubItem();

            #region [Tag]
            //##TAG
            if (!string.IsNullOrEmpty(pclsDocument.Tag))
            {
                // Without this, the cell BackColor would be ignored and the row style would paint
                // the tag cell.
                pListItem.UseItemStyleForSubItems = false;
                varLvwSubItem.Text = (string)_TagHsList[pclsDocument.Tag];
                var varColor = (string)_HasColors[pclsDocument.Tag];
                varLvwSubItem.BackColor = System.Drawing.ColorTranslator.FromHtml(varColor);
                pListItem.SubItems.Add(varLvwSubItem);
            }
            else
            {
                pListItem.SubItems.Add("");
            }
            #endregion [Tag]
            //-------------------------------
            pListItem.SubItems.Add(pclsDocument.Num);
            pListItem.SubItems.Add(pclsDocument.Serie);
            pListItem.SubItems.Add(pclsDocument.DtAut);
            //-------------------------------
            ListViewItem.ListViewSubItem varSubItemValor = new ListViewItem.ListViewSubItem() { Name = "Valor", Text = pclsDocument.Valor };
            pListItem.SubItems.Add(varSubItemValor);
            //-------------------------------
            var varDescMan = _clsDFeCodes.GetEventDesc(pclsDocument.Model, pclsDocument.ManifCode);
            pListItem.SubItems.Add(varDescMan);
            //-------------------------------
            pListItem.SubItems.Add(pclsDocument.Canceled).Tag = "clCancel";
            //-------------------------------
            if (string.IsNullOrEmpty(pclsDocument.Emitida))
            {
                pListItem.SubItems.Add(clsFunction.funcFormatDoc(pclsDocument.EmitID));
                pListItem.SubItems.Add(clsFunction.funcGetValue(pclsDocument.EmitNome));
            }
            else
            {
                pListItem.SubItems.Add(clsFunction.funcFormatDoc(pclsDocument.TomaID));
                pListItem.SubItems.Add(clsFunction.funcGetValue(pclsDocument.TomaNome));
            }

            #region [ANALYSIS TYPE]
            // The reason is looked up by access key and this analysis type, with one database call
            // per row on every load and refresh.
            string varAnalType = clsAbsAnalizer.consNFE_TRANSPORT_PENDEN;
            //RESULTADO DA ANÁLISE
            var varSubItemReason = new ListViewItem.ListViewSubItem();
            var varDocStat = await new clsDataDocStatus().funcGetItemByKeyStatAsync(pclsDocument.Chave, varAnalType);
            if (varDocStat is not null)
            {
                varSubItemReason.Text = varDocStat.Reason;
            }
            //---------------
            pListItem.UseItemStyleForSubItems = false;
            // The analysis cell is always light blue, even when no status was found and it is
            // empty.
            varSubItemReason.BackColor = System.Drawing.Color.LightBlue;
            pListItem.SubItems.Add(varSubItemReason);
            #endregion

            //-------------------------------
            pListItem.SubItems.Add(varDocType + "-" + pclsDocument.Chave);
            pListItem.SubItems.Add(clsFunction.funcFormatDoc(pclsDocument.Filial));
            pListItem.SubItems.Add(pclsDocument.CFOPList);
            pListItem.SubItems.Add(pclsDocument.NCMList);
            // The same description fills the Validação column and the row tooltip, which the list
            // shows because ShowItemToolTips is on.
            var varValidDesc = ((clsAbsValidator)varclsValidator).funcGetDesc(pclsDocument);
            pListItem.SubItems.Add(varValidDesc);
            pListItem.ToolTipText = varValidDesc;
            pListItem.SubItems.Add(pclsDocument.DocNote);

            #region [Background]
            // Canceled documents, and documents with a cancel event, get PapayaWhip; all others
            // get White. lstView_ItemChecked switches exactly these two colors, so a change here
            // has to be made there too.
            if (!string.IsNullOrEmpty(pclsDocument.Canceled))
            {
                pListItem.BackColor = System.Drawing.Color.PapayaWhip;
            }
            else if (!string.IsNullOrEmpty(pclsDocument.HasCancelEvent))
            {
                pListItem.BackColor = System.Drawing.Color.PapayaWhip;
            }
            else { pListItem.BackColor = System.Drawing.Color.White; }
            #endregion

            return pListItem;
        }

        #endregion [=====ROTINAS=====]
        #region //[=====Clique com o botão direito do mouse=====]

        //Click na opção Copiar Chave de Acesso
        private async void tsmCopyDocKey_Click(object sender, EventArgs e)
        {
            // Copies the key of the focused row only, never of the checked rows.
            await funcCopyDocKeyAsync();
        }

        private async Task<bool> funcCopyDocKeyAsync()
        {
            //Verifica se o listview é valido
            if (lsvTabDocNFePendCTe.FocusedItem is null) { return false; }

            //Converte ListView.FocusedItem.Tag para ObjDoc
            ObjDoc varObjDoc = (ObjDoc)lsvTabDocNFePendCTe.FocusedItem.Tag;
            // A row whose Tag holds no ObjDoc copies nothing and gives false.
            if (varObjDoc is null) { return false; }

            //Copia a chave de acesso do documento sendo verificado.
            return await clsScreenGeral.funcCopyDocKeyAsync(varObjDoc.DocId, "Chave");
        }

        //Ctrl+C copia a chave de acesso
        private async void lstView_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies the focused row's key, the same as the context-menu item.
            if (e.Control)
            {
                if (e.KeyCode.Equals(Keys.C))
                {
                    await funcCopyDocKeyAsync();
                }
            }
        }

        #endregion [=====Clique com o botão direito do mouse=====]
        #region //[=====LINHAS SELECIONADAS=====]

        /// <summary>
        /// Toggles every row: the first call checks all of them, the next unchecks all of them.
        /// Each change fires ItemChecked, so the highlight and the totals are redone once for each
        /// row.
        /// </summary>
        public void funcSelectAllItens()
        {
            foreach (ListViewItem varItem in lsvTabDocNFePendCTe.Items)
            {
                if (_SelectedAllItens)
                {
                    varItem.Checked = false;
                }
                else
                {
                    varItem.Checked = true;
                }
            }

            if (_SelectedAllItens)
            {
                _SelectedAllItens = false;
            }
            else
            {
                _SelectedAllItens = true;
            }
        }

        #endregion [=====LINHAS SELECIONADAS=====]
        #region //[=====MÉTODOS PÚBLICOS=====]
        public async Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange)
        {
            // Exports the list view's current rows through funcExportToCsvAsync and reports
            // progress through the callback.
            return await clsScreenGeral.funcExportToCsvAsync(lsvTabDocNFePendCTe, onProgressChange);
        }

        #endregion [=====MÉTODOS PÚBLICOS=====]
        #region //[=====ESTATÍSTICAS=====]

        private List<ListViewItem> funcGetObjList(bool pFocused, bool pChecked)
        {
            // Delegates to clsFunction, which picks the rows from this list by the focused and
            // checked flags.
            var varObjList = clsFunction.funcGetListViewItens(lsvTabDocNFePendCTe, false, pFocused, pChecked);
            return varObjList;
        }

        /// <summary>
        /// Public entry used by the viewer and by callers outside the form. It gathers the rows
        /// first and then builds their documents.
        /// </summary>
        public async Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst)
        {
            var varObjList = funcGetObjList(pFocused, pChecked);
            return await funcGetDocListAsync(varObjList, pSyncFromDbaFirst);
        }

        /// <summary>
        /// Builds Document stubs that carry only Filial and Chave from each row's ObjDoc, skipping
        /// rows without one. When syncing is asked for, the stubs are replaced by the list read
        /// from the database, so without it the documents hold only those two fields.
        /// </summary>
        private async Task<List<Document>> funcGetDocListAsync(List<ListViewItem> pObjList, bool pSyncFromDbaFirst)
        {
            List<Document> varDocList = new List<Document>();
            foreach (var varItem in pObjList)
            {
                ObjDoc varObjDoc = (ObjDoc)varItem.Tag;
                if (varObjDoc is not null)
                {
                    Document varDoc = new Document() { Filial = varObjDoc.FilId, Chave = varObjDoc.DocId };
                    varDocList.Add(varDoc);
                }
            }
            //----
            if (pSyncFromDbaFirst)
            {
                //Atualiza os dados com o banco da empresa.
                varDocList = await _clsDataDoc.funcGetSyncListByListAsync(varDocList);
            }
            return varDocList;
        }

        /// <summary>
        /// Re-reads the focused and checked rows from the database and redraws them in place. It
        /// always returns true.
        /// </summary>
        public async Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked)
        {
            //Recupera os dos documentos do ListView que estão selecionados.
            var varViewList = funcGetObjList(pFocused, pChecked);
            var varDocList = await funcGetDocListAsync(varViewList, true);

            //Atuliza as informações das linhas do listview que estão selecionadas.
            await funcRefreshListAsync(varDocList, varViewList);
            return true;
        }

        /// <summary>
        /// Matches each row to a document by branch and key through clsFunction.IsEqual and refills
        /// it. Rows with no match stay as they are. Each row scans the whole list, so 100 rows
        /// against 100 documents make up to 10,000 comparisons.
        /// </summary>
        private async Task<bool> funcRefreshListAsync(List<Document> pDocList, List<ListViewItem> pViewList)
        {
            //Realiza um filtro em _ListView pegando somente os itens que estão em pFilDocList.
            foreach (var varItem in pViewList)
            {
                ObjDoc varObjDocView = (ObjDoc)varItem.Tag;
                if (varObjDocView is not null)
                {
                    var varDoc = pDocList.FirstOrDefault(r => clsFunction.IsEqual(r.Filial, varObjDocView.FilId) && clsFunction.IsEqual(r.Chave, varObjDocView.DocId));
                    if (varDoc is not null)
                    {
                        await funcFillItemAsync(varItem, varDoc);
                    }
                }
            }

            return true;
        }

        public int funcGetTotalDocs()
        {
            // Counts the rows shown now, which after a text search is only the rows that matched.
            return lsvTabDocNFePendCTe.Items.Count;
        }

        public decimal funcGetTotalValue()
        {
            // Returns the last value worked out by setTabDataValuesBasedOnFilter, without summing
            // again.
            return _TotalValue;
        }

        // The tab the manager shows the report in (intDocTabData).
        private bool _IsLoaded;
        /// <summary>
        /// The filter of the last load. funcSearchText reuses it to group the filtered rows the
        /// same way.
        /// </summary>
        private clsDataFilter _LastFilter;
        /// <summary>
        /// Every document of the last load. Search filters this list rather than the list view, so
        /// a later search can bring back rows an earlier one hid.
        /// </summary>
        private List<Document> _DocList = new List<Document>();
        /// <summary>
        /// The tab name comes from the feature id given to the constructor.
        /// </summary>
        public string TabName => clsTabManager.funcGetTabName(_FeatExtId);
        public Color TabColor => Color.White;
        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => funcIsLocked();
        public bool ShowSumary() => true;
        public TabPage funcGetTabPage() => clsTabManager.funcGetFormTabPage(this, TabName);
        /// <summary>
        /// Clears only the flag, so the manager sees the tab as not loaded and can load it again.
        /// </summary>
        public void funcResetLoadStatus() => _IsLoaded = false;
        /// <summary>The groups shown or the rows in one list.</summary>
        public void funcColapseExpand() => lsvTabDocNFePendCTe.ShowGroups = !lsvTabDocNFePendCTe.ShowGroups;

        /// <summary>
        /// Lists again the loaded documents holding the text: while the intelligent search is
        /// locked (pSearchInteligent, the free plan), in the number; otherwise each of its words in
        /// any field.
        /// </summary>
        public async void funcSearchText(string pSearchText, bool pSearchInteligent)
        {
            // Nothing has been loaded yet, so there is nothing to filter.
            if (_LastFilter == null) { return; }
            string varText = clsFunction.funcGetValue(pSearchText, "").Trim();
            // "abc 123" with pSearchInteligent false becomes the words "abc" and "123", and a
            // document must hold both, each in any of its properties. With true it stays one term,
            // searched only in Num. Empty text shows every document when false; when true it shows
            // those whose Num is not null, since an empty term is found at index 0.
            string[] varWordList = pSearchInteligent ? new[] { varText } : varText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Reads every public property of Document through reflection. Properties that are not
            // strings give null through the as cast and never match. Matching ignores case.
            await funcShowDataAsync(_LastFilter, _DocList.Where(d => varWordList.All(w => typeof(Document).GetProperties().Where(p => !pSearchInteligent || p.Name == nameof(Document.Num))
                .Any(p => (p.GetValue(d) as string)?.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))).ToList());
        }

        #endregion [=====ESTATÍSTICAS=====]
        #region //[=====EVENTOS DE CONTROLE DO LISTVIEW=====]

        private void lstView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            var varListView = (ListView)sender;
            if (varListView is null) { return; }

            var varIndex = e.ColumnIndex;
            // Saves the width under Name-ListName-Index and the column number, for example
            // "frmTabDocNFePendCTe-lsvTabDocNFePendCTe-Index6" for the Valor column.
            clsFunction.funcSetRegisterValue(string.Format("{0}-{1}-Index{2}", this.Name, varListView.Name, varIndex), varListView.Columns[varIndex].Width.ToString());
        }

        private void lstView_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            var varListView = (ListView)sender;
            if (varListView is null) { return; }

            var varIndex = e.Header.Index;
            // Saves the column's new display position under a key made with the header index and
            // the word Order.
            clsFunction.funcSetRegisterValue(string.Format("{0}-{1}-Order{2}", this.Name, varListView.Name, varIndex), e.NewDisplayIndex.ToString());
        }

        /// <summary>
        /// Checking switches White to LightBlue and PapayaWhip to PeachPuff, and unchecking
        /// switches them back. Rows of any other color keep it.
        /// </summary>
        private void lstView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (e.Item.Checked)
            {
                if (e.Item.BackColor == System.Drawing.Color.White)
                {
                    e.Item.BackColor = System.Drawing.Color.LightBlue;
                }
                else if (e.Item.BackColor == System.Drawing.Color.PapayaWhip)
                {
                    e.Item.BackColor = System.Drawing.Color.PeachPuff;
                }
            }
            else
            {
                if (e.Item.BackColor == System.Drawing.Color.LightBlue)
                {
                    e.Item.BackColor = System.Drawing.Color.White;
                }
                else if (e.Item.BackColor == System.Drawing.Color.PeachPuff)
                {
                    e.Item.BackColor = System.Drawing.Color.PapayaWhip;
                }
            }
            //Quando um CheckBox é selecionado esse evento é chamado
            this.setTabDataValuesBasedOnFilter();
        }

        private void lstView_DoubleClick(object sender, EventArgs e)
        {
            // Opens the viewer for the selection with the PDF flag on and the XML flag off.
            funcShowDocViewerAsync(true, false);
        }

        private async void funcShowDocViewerAsync(bool pShowPDF, bool pShowXML)
        {
            // Takes the focused and checked rows, synced from the database before they are shown.
            var varDocList = await funcGetDocListAsync(true, true, true);
            await clsMonGeral.funcDocViewerAsync(this, varDocList, pShowPDF, pShowXML);
        }

        private void lstView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the header of the first column, which Load gives the select-all icon,
            // checks or unchecks all rows.
            if (e.Column == 0)
            {
                this.funcSelectAllItens();
            }
        }

        /// <summary>
        /// Sends the totals to the parent. With rows of Valor 10, 20 and 30, checking the first two
        /// sends 30 with a count of 2, and with none checked it sends 60 with a count of 3.
        /// </summary>
        private void setTabDataValuesBasedOnFilter()
        {
            //Não pode ser null.
            if (lsvTabDocNFePendCTe is null) { return; }

            //Define os itens que serão utilizados nos cálculos.
            var varListItens = lsvTabDocNFePendCTe.CheckedItems as System.Collections.IList;
            //Sem itens marcados, soma todos os itens.
            if (varListItens.Count <= 0)
            {
                varListItens = lsvTabDocNFePendCTe.Items;
            }
            //Soma os valores dos itens.
            _TotalValue = varListItens.OfType<ListViewItem>().Sum(r => clsFunction.funcConvStrToDec(r.SubItems["Valor"].Text));

            //#Envia informação para o pai
            EventTabManagerEventArgs varEvent = new EventTabManagerEventArgs();
            varEvent.TotalValue = _TotalValue;
            varEvent.TotalQuant = varListItens.Count;
            OnEventTabManager(varEvent);
        }

        #endregion [=====EVENTOS DE CONTROLE DO LISTVIEW=====]
        #region //[=====EVENTO PAINEL DE MERCADO=====]

        private void btClose_Click(object sender, EventArgs e)
        {
            // Hides the panel for this session only. Unlike lknClose it stores nothing, so the
            // panel comes back on the next Load.
            lsvTabDocNFePendCTe.Dock = DockStyle.Fill;                  //Reestabelece o tamanho do listview => voltando do anchor.
            pnMarket.Visible = false;                                         //Deixa o painel inacessível.
            this.Controls.Remove(this.pnMarket);
        }

        private async void lknClose_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            lsvTabDocNFePendCTe.Dock = DockStyle.Fill;                  //Reestabelece o tamanho do listview => voltando do anchor.
            pnMarket.Visible = false;                                         //Torna o painel invisível.
            this.Controls.Remove(this.pnMarket);
            // Stores "X" under the screen key, so the IsEmpty check in Load hides the panel from
            // then on.
            await _clsDataParam.funcSetAsync(_consMarketScreenUser, "X", false);
        }

        private void lknAction_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the help tip about this report.
            clsHelpService.funcCallTipReportNFePendTransportAsync();
        }

        private void btSalesAction_Click(object sender, EventArgs e)
        {
            // Opens the plan prices page.
            clsHelpService.funcCallProductPricePageAsync(this);
        }

        private async void btSalesContact_Click(object sender, EventArgs e)
        {
            // Sends a contact request for this feature, tied to the contact button.
            await clsScreenGeral.funcSalesContactAsync(this, this.btSalesContact, _FeatExtId);
        }

        #endregion [=====EVENTO PAINEL DE MERCADO=====]
        #region //[=====DESIGNER=====]

        private System.ComponentModel.IContainer components = null;
        private ContextMenuStrip contextMenuDocs;
        private Panel pnContent;
        /// <summary>
        /// The report list. The designer anchors it at the top with a height of 116, so the market
        /// panel below it at y 117 stays visible until Load docks the list to Fill.
        /// </summary>
        private ListView lsvTabDocNFePendCTe;
        private ColumnHeader clInHasXml;
        private ColumnHeader clInTipo;
        private ColumnHeader clInTag;
        private ColumnHeader clInNum;
        private ColumnHeader clInSerie;
        private ColumnHeader clInDtAut;
        private ColumnHeader clInValor;
        private ColumnHeader clInReason;
        private ColumnHeader clInCNPJ;
        private ColumnHeader clInNome;
        private ColumnHeader clInChave;
        private ColumnHeader clInFilial;
        /// <summary>
        /// Docked over the top of the list and shown only while funcShowDataAsync fills it.
        /// </summary>
        private ProgressBar tlpProgress;
        private ColumnHeader clInCFOP;
        private ColumnHeader clInNCM;
        private ColumnHeader clInError;
        private ColumnHeader clInCancel;
        private ColumnHeader clInManifest;
        private ColumnHeader clDocNote;
        /// <summary>
        /// The market panel is added to the form before pnContent, so it sits above pnContent in
        /// z-order.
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
        /// <summary>
        /// Images for row icons and headers. Index 16 is the select-all icon that Load puts on the
        /// first column.
        /// </summary>
        private ImageList ImageListDocs;
        private Button btSalesContact;

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container, which owns the context menu and the image list.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: it builds the columns in the order funcFillItemAsync fills them, wires
        /// the list events and sets the starting layout of the panel. The Load handler attached
        /// here is where the rest of the setup runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTabDocNFePendCTe));
            this.contextMenuDocs = new ContextMenuStrip(this.components);
            this.pnContent = new Panel();
            this.tlpProgress = new ProgressBar();
            this.lsvTabDocNFePendCTe = new ListView();
            this.clInHasXml = new ColumnHeader();
            this.clInTipo = new ColumnHeader();
            this.clInTag = new ColumnHeader();
            this.clInNum = new ColumnHeader();
            this.clInSerie = new ColumnHeader();
            this.clInDtAut = new ColumnHeader();
            this.clInValor = new ColumnHeader();
            this.clInManifest = new ColumnHeader();
            this.clInCancel = new ColumnHeader();
            this.clInCNPJ = new ColumnHeader();
            this.clInNome = new ColumnHeader();
            this.clInReason = new ColumnHeader();
            this.clInChave = new ColumnHeader();
            this.clInFilial = new ColumnHeader();
            this.clInCFOP = new ColumnHeader();
            this.clInNCM = new ColumnHeader();
            this.clInError = new ColumnHeader();
            this.clDocNote = new ColumnHeader();
            this.ImageListDocs = new ImageList(this.components);
            this.pnMarket = new Panel();
            this.lknClose = new LinkLabel();
            this.pnMarketContent = new Panel();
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
            this.btSalesContact = new Button();
            this.pnContent.SuspendLayout();
            this.pnMarket.SuspendLayout();
            this.pnMarketContent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuDocs
            // 
            this.contextMenuDocs.Name = "contextMenuDocs";
            this.contextMenuDocs.Size = new Size(61, 4);
            // 
            // pnContent
            // 
            this.pnContent.Controls.Add(this.tlpProgress);
            this.pnContent.Controls.Add(this.lsvTabDocNFePendCTe);
            this.pnContent.Dock = DockStyle.Fill;
            this.pnContent.Location = new Point(0, 0);
            this.pnContent.Name = "pnContent";
            this.pnContent.Size = new Size(784, 445);
            this.pnContent.TabIndex = 10;
            // 
            // tlpProgress
            // 
            this.tlpProgress.Dock = DockStyle.Top;
            this.tlpProgress.Location = new Point(0, 0);
            this.tlpProgress.Name = "tlpProgress";
            this.tlpProgress.Size = new Size(784, 20);
            this.tlpProgress.TabIndex = 14;
            this.tlpProgress.Visible = false;
            // 
            // lsvTabDocNFePendCTe
            // 
            this.lsvTabDocNFePendCTe.AllowColumnReorder = true;
            this.lsvTabDocNFePendCTe.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lsvTabDocNFePendCTe.CheckBoxes = true;
            this.lsvTabDocNFePendCTe.Columns.AddRange(new ColumnHeader[] {
            this.clInHasXml,
            this.clInTipo,
            this.clInTag,
            this.clInNum,
            this.clInSerie,
            this.clInDtAut,
            this.clInValor,
            this.clInManifest,
            this.clInCancel,
            this.clInCNPJ,
            this.clInNome,
            this.clInReason,
            this.clInChave,
            this.clInFilial,
            this.clInCFOP,
            this.clInNCM,
            this.clInError,
            this.clDocNote});
            this.lsvTabDocNFePendCTe.ContextMenuStrip = this.contextMenuDocs;
            this.lsvTabDocNFePendCTe.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lsvTabDocNFePendCTe.FullRowSelect = true;
            this.lsvTabDocNFePendCTe.HideSelection = false;
            this.lsvTabDocNFePendCTe.Location = new Point(0, 0);
            this.lsvTabDocNFePendCTe.Name = "lsvTabDocNFePendCTe";
            this.lsvTabDocNFePendCTe.ShowItemToolTips = true;
            this.lsvTabDocNFePendCTe.Size = new Size(784, 116);
            this.lsvTabDocNFePendCTe.SmallImageList = this.ImageListDocs;
            this.lsvTabDocNFePendCTe.TabIndex = 8;
            this.lsvTabDocNFePendCTe.UseCompatibleStateImageBehavior = false;
            this.lsvTabDocNFePendCTe.View = View.Details;
            this.lsvTabDocNFePendCTe.ColumnClick += new ColumnClickEventHandler(this.lstView_ColumnClick);
            this.lsvTabDocNFePendCTe.ColumnReordered += new ColumnReorderedEventHandler(this.lstView_ColumnReordered);
            this.lsvTabDocNFePendCTe.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.lstView_ColumnWidthChanged);
            this.lsvTabDocNFePendCTe.ItemChecked += new ItemCheckedEventHandler(this.lstView_ItemChecked);
            this.lsvTabDocNFePendCTe.DoubleClick += new EventHandler(this.lstView_DoubleClick);
            // 
            // clInHasXml
            // 
            this.clInHasXml.Text = "";
            this.clInHasXml.Width = 34;
            // 
            // clInTipo
            // 
            this.clInTipo.Text = "Tipo";
            this.clInTipo.Width = 43;
            // 
            // clInTag
            // 
            this.clInTag.Text = "Etiq";
            this.clInTag.Width = 20;
            // 
            // clInNum
            // 
            this.clInNum.Text = "Num";
            this.clInNum.TextAlign = HorizontalAlignment.Center;
            this.clInNum.Width = 79;
            // 
            // clInSerie
            // 
            this.clInSerie.Text = "Serie";
            this.clInSerie.TextAlign = HorizontalAlignment.Center;
            this.clInSerie.Width = 42;
            // 
            // clInDtAut
            // 
            this.clInDtAut.Text = "Data";
            this.clInDtAut.TextAlign = HorizontalAlignment.Center;
            this.clInDtAut.Width = 80;
            // 
            // clInValor
            // 
            this.clInValor.Text = "Valor";
            this.clInValor.TextAlign = HorizontalAlignment.Right;
            this.clInValor.Width = 80;
            // 
            // clInManifest
            // 
            this.clInManifest.Text = "Manifestação";
            // 
            // clInCancel
            // 
            this.clInCancel.Text = "Canc";
            this.clInCancel.TextAlign = HorizontalAlignment.Center;
            this.clInCancel.Width = 35;
            // 
            // clInCNPJ
            // 
            this.clInCNPJ.Text = "CNPJ/CPF";
            this.clInCNPJ.TextAlign = HorizontalAlignment.Center;
            this.clInCNPJ.Width = 130;
            // 
            // clInNome
            // 
            this.clInNome.Text = "Nome";
            this.clInNome.Width = 230;
            // 
            // clInReason
            // 
            this.clInReason.Text = "Resultado da análise";
            this.clInReason.Width = 200;
            // 
            // clInChave
            // 
            this.clInChave.Text = "Chave";
            // 
            // clInFilial
            // 
            this.clInFilial.Text = "Filial";
            // 
            // clInCFOP
            // 
            this.clInCFOP.Text = "CFOP";
            this.clInCFOP.Width = 90;
            // 
            // clInNCM
            // 
            this.clInNCM.Text = "NCM";
            this.clInNCM.Width = 90;
            // 
            // clInError
            // 
            this.clInError.Text = "Validação";
            // 
            // clDocNote
            // 
            this.clDocNote.Text = "Comentários";
            // 
            // ImageListDocs
            // 
            this.ImageListDocs.ImageStream = ((ImageListStreamer)(resources.GetObject("ImageListDocs.ImageStream")));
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
            this.ImageListDocs.Images.SetKeyName(16, "image_select_all.jpg");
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
            this.pnMarket.TabIndex = 14;
            this.pnMarket.Visible = false;
            // 
            // lknClose
            // 
            this.lknClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lknClose.AutoSize = true;
            this.lknClose.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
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
            this.label3.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = Color.Gainsboro;
            this.label3.Location = new Point(3, 44);
            this.label3.Name = "label3";
            this.label3.Size = new Size(560, 1);
            this.label3.TabIndex = 207;
            this.label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lbTitle03
            // 
            this.lbTitle03.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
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
            this.lknAction.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lknAction.Location = new Point(111, 188);
            this.lknAction.Name = "lknAction";
            this.lknAction.Size = new Size(436, 16);
            this.lknAction.TabIndex = 203;
            this.lknAction.TabStop = true;
            this.lknAction.Text = "NFe Pendentes de Transporte";
            this.lknAction.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lknAction_LinkClicked);
            // 
            // lbText02
            // 
            this.lbText02.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbText02.ForeColor = SystemColors.ControlText;
            this.lbText02.Location = new Point(17, 134);
            this.lbText02.Name = "lbText02";
            this.lbText02.Size = new Size(530, 37);
            this.lbText02.TabIndex = 196;
            // 
            // lbText01
            // 
            this.lbText01.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbText01.ForeColor = SystemColors.ControlText;
            this.lbText01.Location = new Point(17, 81);
            this.lbText01.Name = "lbText01";
            this.lbText01.Size = new Size(530, 35);
            this.lbText01.TabIndex = 195;
            this.lbText01.Text = "Lista todas as NFe de entrada e de saída que possuem uma transportadora destacada como responsável pelo frete a qual ainda não emitiu o CTe ou MDFe devido.";
            // 
            // lbTitle01
            // 
            this.lbTitle01.Anchor = AnchorStyles.Top;
            this.lbTitle01.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle01.ForeColor = Color.FromArgb(14, 74, 204);
            this.lbTitle01.Location = new Point(3, 3);
            this.lbTitle01.Name = "lbTitle01";
            this.lbTitle01.Size = new Size(560, 34);
            this.lbTitle01.TabIndex = 187;
            this.lbTitle01.Text = "NFes Pendentes de Transporte é ativado nos \r\nplanos Avançado e Enterprise.";
            this.lbTitle01.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lbTitle02
            // 
            this.lbTitle02.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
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
            this.btClose.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btClose.Image = Resources.image_screen_close;
            this.btClose.Location = new Point(753, 3);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(26, 24);
            this.btClose.TabIndex = 3;
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new EventHandler(this.btClose_Click);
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
            // frmTabDocNFePendCTe
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(784, 445);
            this.Controls.Add(this.pnMarket);
            this.Controls.Add(this.pnContent);
            this.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmTabDocNFePendCTe";
            this.Text = "NFes Pendentes de Transporte";
            this.Load += new EventHandler(this.frmTabDocNFePendCTe_Load);
            this.pnContent.ResumeLayout(false);
            this.pnMarket.ResumeLayout(false);
            this.pnMarket.PerformLayout();
            this.pnMarketContent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion [=====DESIGNER=====]
    }
}
