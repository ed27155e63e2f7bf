/*
 * Fills the documents tab of one feature and carries out the actions its context menu and keys
 * offer on the chosen rows. funcLoadDataAsync reads the documents into _DocList, and funcShowList
 * turns that list, or the part funcSearchText keeps, into rows whose Tag holds the Document; every
 * later action reads its documents back from those Tags. Actions re-read the chosen documents from
 * the store, check access per company, apply the change and redraw only their rows through
 * funcRefreshListAsync, which also swaps the new documents into _DocList. funcLoadTagsAsync
 * rebuilds the tag tables and the context menu on each load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using screen.fiscal.io;
using screen.fiscal.io.SalesManager;

namespace Monitor
{
    /// <summary>
    /// The documents tab of a feature of the feature tree: the stored documents of the chosen
    /// companies, dates and access keys (for a report feature, those the analyser marked with its
    /// statuses), with their status, events, tag and note. A locked feature lists four documents
    /// at most, under the offer panel, whose button shows the plans; nothing here unlocks it.
    /// </summary>
    public class clsTabDocData : intDocTabData
    {
        /// <summary>
        /// Row limit while locked, applied in the query itself, so a locked tab never holds more
        /// than four documents to search or export.
        /// </summary>
        public const int consLockedRows = 4;

        /// <summary>
        /// Formats the value column with Brazilian separators; dates use a fixed pattern instead.
        /// </summary>
        private static readonly CultureInfo _CultureBR = new CultureInfo("pt-BR");

        private readonly Feature _Feature;
        private readonly clsDataDoc _clsDataDoc = new clsDataDoc();
        /// <summary>
        /// Tag code to HTML colour, filled by funcLoadTagsAsync and read when colouring the tag
        /// column.
        /// </summary>
        private readonly Hashtable _HasColors = new Hashtable();
        /// <summary>
        /// Tag code to the name shown in the tag column; a code missing here shows an empty cell.
        /// </summary>
        private readonly Hashtable _TagHsList = new Hashtable();
        private readonly TabPage _TabPage;
        private readonly ListView lsvDocs = new ListView { Name = "lsvDocs", Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true, GridLines = true, HideSelection = false };
        private readonly ContextMenuStrip contextMenuDocs = new ContextMenuStrip();
        private readonly Panel pnMarket = new Panel { Name = "pnMarket", Dock = DockStyle.Top, Height = 64, BackColor = SystemColors.Info, Visible = false };
        private readonly Button btSalesAction = new Button { Name = "btSalesAction", Text = "Conhecer os planos", Dock = DockStyle.Right, Width = 160 };
        /// <summary>
        /// Every document read by the last load; searches filter this list without querying again,
        /// and refreshes replace entries in it.
        /// </summary>
        private List<Document> _DocList = new List<Document>();
        /// <summary>
        /// The filter of the last load, reused when a load is called without one.
        /// </summary>
        private clsDataFilter _clsDataFilter;
        private bool _IsLoaded;
        private bool _IsLocked;
        /// <summary>
        /// Whether the reset of the fiscal status goes into the context menu; it must be set before
        /// funcLoadTagsAsync runs.
        /// </summary>
        private bool _HasZalsariaConnect;
        /// <summary>
        /// Current state of the funcColapseExpand toggle.
        /// </summary>
        private bool _Collapsed;

        public event EventTabManagerHandler EventTabManager;

        public clsTabDocData(Feature pFeature)
        {
            _Feature = pFeature;
            _TabPage = new TabPage(clsFunction.funcGetValue(pFeature.FeatDescTecn, pFeature.FeatExtId)) { Name = TabName };
            foreach (string varColumn in new[] { "Modelo", "Número", "Série", "Emissão", "Autorização", "Valor", "Situação", "Eventos", "Etiqueta", "CNPJ Emitente", "Emitente", "Chave de acesso", "Empresa", "Comentário" })
            {
                // The access key column is 300 wide and the rest 100; funcColapseExpand restores
                // the same widths.
                lsvDocs.Columns.Add(varColumn, varColumn == "Chave de acesso" ? 300 : 100);
            }
            lsvDocs.ContextMenuStrip = contextMenuDocs;
            lsvDocs.DoubleClick += lsvDocs_DoubleClick;
            lsvDocs.KeyUp += lsvDocs_KeyUp;
            pnMarket.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = "Relatório " + _TabPage.Text + Environment.NewLine + "Este recurso está disponível nos planos pagos: veja uma amostra dos documentos." });
            pnMarket.Controls.Add(btSalesAction);
            btSalesAction.Click += btSalesAction_Click;
            // The list is added before the panel: docking lays out the last-added control first,
            // so the panel takes the top and the list fills what is left below it.
            _TabPage.Controls.Add(lsvDocs);
            _TabPage.Controls.Add(pnMarket);
        }

        public string TabName => clsTabManager.funcGetTabName(_Feature.FeatExtId);
        public Color TabColor => Color.White;

        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => _IsLocked;
        /// <summary>
        /// Totals are worth showing only when the tab lists any row.
        /// </summary>
        public bool ShowSumary() => lsvDocs.Items.Count > 0;
        public TabPage funcGetTabPage() => _TabPage;
        public int funcGetTotalDocs() => lsvDocs.Items.Count;
        public void funcResetLoadStatus() => _IsLoaded = false;

        public decimal funcGetTotalValue()
        {
            // Sums the value of the rows now listed, so after a search it covers only the matches.
            return lsvDocs.Items.Cast<ListViewItem>().Sum(r => clsFunction.funcConvStrToDec(((Document)r.Tag).Valor));
        }

        /// <summary>
        /// Reads the documents for the filter (the last one when none is given) and lists them:
        /// at most the filter's page size, or four while the feature is locked. The totals go to
        /// the main form through EventTabManager.
        /// </summary>
        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter = null)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                // Only a load without a filter and without an earlier one builds and loads a
                // default filter; later calls without one keep _clsDataFilter.
                if (pclsDataFilter == null && _clsDataFilter == null)
                {
                    pclsDataFilter = new clsDataFilter();
                    await pclsDataFilter.funcLoadDataAsync();
                }
                _clsDataFilter = pclsDataFilter ?? _clsDataFilter;
                // A feature whose type contains LOCK is locked; this is read again on every load,
                // so the lock follows the feature type each time.
                _IsLocked = clsFunction.Contains(await new clsFeatureService().funcGetFeatTypeAsync(_Feature.FeatExtId), "LOCK");
                // Locked: four rows at most; otherwise the filter's page size, which is held as
                // text.
                int varLimit = _IsLocked ? consLockedRows : clsFunction.funcConvStrToInt(_clsDataFilter.PageSize);
                // The status list narrows the query to the statuses tied to this feature.
                _DocList = await _clsDataDoc.funcGetListByFilterAsync(_clsDataFilter, clsDataFilter.funcGetStatusList(_Feature.FeatExtId), varLimit);
                pnMarket.Visible = _IsLocked;
                _HasZalsariaConnect = await clsScreenGeral.funcMustShowRegFieldsAsync();
                // Runs after _HasZalsariaConnect is set, since that decides whether the reset
                // action goes into the menu.
                await funcLoadTagsAsync();
                funcShowList(_DocList);
                // Set only after the list is shown; an exception leaves _IsLoaded unchanged and
                // goes back in the returned clsReturn instead of being thrown.
                _IsLoaded = true;
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Lists the documents, in groups when the filter groups them (a locked tab never does):
        /// each group headed by its value and how many documents it holds.
        /// </summary>
        private void funcShowList(List<Document> pDocList)
        {
            lsvDocs.BeginUpdate();
            lsvDocs.Items.Clear();
            lsvDocs.Groups.Clear();
            // Grouping needs an unlocked tab and a filter that allows it; without grouping every
            // document falls in one group with an empty key and the rows get no group.
            lsvDocs.ShowGroups = !_IsLocked && _clsDataFilter != null && !_clsDataFilter.GroupByDisable;
            // GroupBy keeps the order in which keys first appear and the list order inside each
            // group: keys A, B, A give group A with two documents, then B.
            foreach (IGrouping<string, Document> varGroup in pDocList.GroupBy(r => lsvDocs.ShowGroups ? funcGetGroupKey(r) : string.Empty))
            {
                // For a group of three documents under key K the header reads K (3).
                ListViewGroup varListGroup = lsvDocs.ShowGroups ? lsvDocs.Groups.Add(varGroup.Key, string.Format("{0} ({1})", varGroup.Key, varGroup.Count())) : null;
                foreach (Document varDoc in varGroup)
                {
                    lsvDocs.Items.Add(funcFillItem(new ListViewItem { Group = varListGroup }, varDoc));
                }
            }
            lsvDocs.EndUpdate();
            // Each redraw reports the count and value of the rows now listed, so a search also
            // updates the totals.
            EventTabManager?.Invoke(this, new EventTabManagerEventArgs { TotalQuant = funcGetTotalDocs(), TotalValue = funcGetTotalValue() });
        }

        private ListViewItem funcFillItem(ListViewItem pItem, Document pDoc)
        {
            // A document with any Canceled value shows Cancelado; otherwise its status code and
            // reason, trimmed below when one is empty.
            string varStatus = clsFunction.IsEmpty(pDoc.Canceled) ? clsFunction.funcGetValue(pDoc.cStat) + " " + clsFunction.funcGetValue(pDoc.xMotivo) : "Cancelado";
            string[] varTextList =
            {
                clsFunction.funcGetDocType(pDoc.Model), pDoc.Num, pDoc.Serie, funcGetDateText(pDoc.DtEmi), funcGetDateText(pDoc.DtAut),
                clsFunction.funcConvStrToDec(pDoc.Valor).ToString("N2", _CultureBR), varStatus.Trim(), clsFunction.IsEmpty(pDoc.HasEvent) ? "" : "Sim",
                (string)_TagHsList[pDoc.Tag ?? string.Empty] ?? "", pDoc.EmitID, pDoc.EmitNome, pDoc.Chave, pDoc.Filial, pDoc.DocNote
            };
            // Clearing first lets the same item be refilled on refresh without adding a second set
            // of columns; the array order must match the constructor's columns.
            pItem.SubItems.Clear();
            pItem.Text = varTextList[0];
            foreach (string varText in varTextList.Skip(1))
            {
                pItem.SubItems.Add(varText ?? string.Empty);
            }
            // Needed so the tag cell can have its own back colour.
            pItem.UseItemStyleForSubItems = false;
            string varColor = (string)_HasColors[pDoc.Tag ?? string.Empty];
            // Index 8 is the Etiqueta column, counting the item text as 0; a tag without colour
            // gets the list's own background, so a refreshed row loses an old colour.
            pItem.SubItems[8].BackColor = clsFunction.IsEmpty(varColor) ? lsvDocs.BackColor : ColorTranslator.FromHtml(varColor);
            pItem.Tag = pDoc;
            return pItem;
        }

        /// <summary>The value the filter groups the document by.</summary>
        private string funcGetGroupKey(Document pDoc)
        {
            // The date follows the filter's date type: emission for DtEmi, authorisation
            // otherwise; it is also the key when no grouping flag is set.
            string varDate = funcGetDateText(_clsDataFilter.DateType == "DtEmi" ? pDoc.DtEmi : pDoc.DtAut);
            // The flags are checked in this order and the first one set wins, so with two set the
            // list groups only by the earlier one.
            if (_clsDataFilter.GroupByFilial) { return pDoc.Filial; }
            if (_clsDataFilter.GroupByModel) { return clsFunction.funcGetDocType(pDoc.Model); }
            if (_clsDataFilter.GroupByNatOper) { return pDoc.NatOper; }
            if (_clsDataFilter.GroupByCFOP) { return pDoc.CFOPList; }
            if (_clsDataFilter.GroupByTpDoc) { return pDoc.TpDoc; }
            if (_clsDataFilter.GroupByPartner) { return pDoc.EmitID + " " + pDoc.EmitNome; }
            // A 10-character text in dd/MM/yyyy becomes yyyy/MM, which sorts by year then month; a
            // text of any other length is used as it is.
            if (_clsDataFilter.GroupByYearMonth) { return clsFunction.funcGetValue(varDate).Length == 10 ? varDate.Substring(6) + "/" + varDate.Substring(3, 2) : varDate; }
            if (_clsDataFilter.GroupByState) { return pDoc.cUF; }
            return varDate;
        }

        /// <summary>Dates are kept as yyyy.MM.dd and shown as dd/MM/yyyy.</summary>
        private static string funcGetDateText(string pDate)
        {
            DateTime varDate;
            // A text that does not match the stored pattern, null included, comes back unchanged.
            return DateTime.TryParseExact(clsFunction.funcGetValue(pDate, ""), "yyyy.MM.dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out varDate) ? varDate.ToString("dd/MM/yyyy") : pDate;
        }

        /// <summary>
        /// Lists only the documents whose row holds the text: while the intelligent search is
        /// locked (pSearchInteligent, the free plan), the text as typed in the number only;
        /// otherwise every word of it in any order. An empty text lists them all again.
        /// </summary>
        public void funcSearchText(string pSearchText, bool pSearchInteligent)
        {
            string varText = clsFunction.funcGetValue(pSearchText, "").Trim();
            if (varText.Length == 0)
            {
                funcShowList(_DocList);
                return;
            }
            // With pSearchInteligent the whole text is one term; otherwise each space-separated
            // word is a term.
            string[] varWordList = pSearchInteligent ? new[] { varText } : varText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            funcShowList(_DocList.Where(d =>
            {
                // With pSearchInteligent only the number is searched; otherwise the row is rebuilt
                // as shown, on a throwaway item, and its column texts joined with spaces, so a
                // word may match in any column.
                string varRow = pSearchInteligent ? clsFunction.funcGetValue(d.Num, "") : string.Join(" ", funcFillItem(new ListViewItem(), d).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(r => r.Text));
                // Every term must appear, case-insensitively and in any order: "nfe 123" matches a
                // row holding both.
                return varWordList.All(w => varRow.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
            }).ToList());
        }

        /// <summary>The rows chosen: the selected and the checked ones; with neither asked, every row.</summary>
        private List<ListViewItem> funcGetObjList(bool pFocused, bool pChecked)
        {
            return clsFunction.funcGetListViewItens(lsvDocs, false, pFocused, pChecked);
        }

        public async Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst)
        {
            List<Document> varDocList = funcGetObjList(pFocused, pChecked).Select(r => (Document)r.Tag).ToList();
            // With pSyncFromDbaFirst the documents are read again from the store, so actions work
            // on current values rather than on those of the last load.
            return pSyncFromDbaFirst ? await _clsDataDoc.funcGetSyncListByListAsync(varDocList) : varDocList;
        }

        public async Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked)
        {
            await funcRefreshListAsync(funcGetObjList(pFocused, pChecked));
            return true;
        }

        /// <summary>Reads the rows' documents again and redraws them.</summary>
        private async Task funcRefreshListAsync(List<ListViewItem> pItemList)
        {
            List<Document> varDocList = await _clsDataDoc.funcGetSyncListByListAsync(pItemList.Select(r => (Document)r.Tag).ToList());
            foreach (ListViewItem varItem in pItemList)
            {
                Document varOld = (Document)varItem.Tag;
                // Matched by company and access key, since the re-read list holds new instances; a
                // document no longer found keeps its old row.
                Document varDoc = varDocList.FirstOrDefault(r => r.Filial == varOld.Filial && r.Chave == varOld.Chave);
                if (varDoc == null) { continue; }
                // Replaced in _DocList too, so a later search or redraw shows the new values.
                _DocList[_DocList.IndexOf(varOld)] = varDoc;
                funcFillItem(varItem, varDoc);
            }
        }

        /// <summary>
        /// Tags the chosen documents (an empty code removes their tag), if every company allows
        /// it; removing a tag also needs the right on the tags they carry.
        /// </summary>
        public async Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            List<ListViewItem> varItemList = funcGetObjList(pFocused, pChecked);
            List<Document> varDocList = await funcGetDocListAsync(pFocused, pChecked, true);
            // No row chosen, or none still in the store, means nothing is done.
            if (varItemList.Count == 0 || varDocList.Count == 0) { return false; }
            // Access is checked once against the set of companies of all chosen documents.
            if (!await clsScreenGeral.funcHasAccessAsync("TAG-ASSIGN", "ASSIGN", clsDataDoc.funcGetFilialList(varDocList))) { return false; }
            if (clsFunction.IsEmpty(pTagCode) && !await clsScreenGeral.funcHasAccessAsync("TAG-SET-ITEM", "ASSIGN", clsDataDoc.funcGetTagList(varDocList))) { return false; }
            await new clsWorkFlowService().funcSetTagAsync(varDocList, pTagCode);
            await funcRefreshListAsync(varItemList);
            return true;
        }

        /// <summary>Opens the note of the chosen documents and redraws them.</summary>
        public async Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked)
        {
            List<ListViewItem> varItemList = funcGetObjList(pFocused, pChecked);
            List<Document> varDocList = await funcGetDocListAsync(pFocused, pChecked, true);
            if (varItemList.Count == 0 || varDocList.Count == 0) { return false; }
            // Every company must allow notes; the first refusal stops the action before the form
            // opens.
            foreach (string varFilId in clsDataDoc.funcGetFilialList(varDocList))
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilId)) { return false; }
            }
            // The form gets the list by reference; afterwards the rows are redrawn from a fresh
            // read, whatever the form did.
            using (frmDocNote varForm = new frmDocNote(ref varDocList))
            {
                varForm.ShowDialog(_TabPage.FindForm());
            }
            await funcRefreshListAsync(varItemList);
            return true;
        }

        /// <summary>Removes the note of the chosen documents once the user confirms.</summary>
        public async Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked)
        {
            List<ListViewItem> varItemList = funcGetObjList(pFocused, pChecked);
            List<Document> varDocList = await funcGetDocListAsync(pFocused, pChecked, true);
            if (varItemList.Count == 0 || varDocList.Count == 0) { return false; }
            foreach (string varFilId in clsDataDoc.funcGetFilialList(varDocList))
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", varFilId)) { return false; }
            }
            string varQuestion = "Tem certeza que deseja remover os comentários dos documentos selecionados?";
            // Any answer but Yes returns false with nothing removed.
            if (MessageBox.Show(_TabPage.FindForm(), varQuestion, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { return false; }
            await _clsDataDoc.funcRemoveDocNoteAsync(varDocList);
            await funcRefreshListAsync(varItemList);
            return true;
        }

        /// <summary>"Reiniciar documento": the chosen documents lose their DOC_FISCAL_BOOKED status once the user confirms.</summary>
        public async Task<bool> funcResetFiscalAsync(bool pFocused, bool pChecked)
        {
            List<ListViewItem> varItemList = funcGetObjList(pFocused, pChecked);
            List<Document> varDocList = await funcGetDocListAsync(pFocused, pChecked, true);
            if (varItemList.Count == 0 || varDocList.Count == 0) { return false; }
            foreach (string varFilId in clsDataDoc.funcGetFilialList(varDocList))
            {
                // The reset asks for the RESET right per company, with an extra true argument that
                // the note actions do not pass.
                if (!await clsScreenGeral.funcHasAccessAsync("STATFISC-RESET", "RESET", varFilId, true)) { return false; }
            }
            string varQuestion = "Tem certeza que deseja reiniciar o status de lançamento fiscal dos documentos selecionados?";
            if (MessageBox.Show(_TabPage.FindForm(), varQuestion, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { return false; }
            await _clsDataDoc.funcResetFiscalAsync(varDocList, false);
            await funcRefreshListAsync(varItemList);
            return true;
        }

        public async Task<bool> funcLoadTagsAsync()
        {
            // Rebuilds the tag tables and the context menu; the reset handler is passed only when
            // the reset is offered, and null otherwise.
            return await clsMonGeral.funcLoadTagsAsync(_HasColors, _TagHsList, contextMenuDocs, tsmCopyDocKey_Click, null, tsbTagCode_Click, tsbDocNote_Click, _HasZalsariaConnect ? tsbDocReset_Click : (EventHandler)null, tsbRemoveDocNote_Click);
        }

        public async Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange)
        {
            // Exports the rows the list shows, so a search or the locked limit narrows the file.
            return await clsScreenGeral.funcExportToCsvAsync(lsvDocs, onProgressChange);
        }

        /// <summary>Narrows the columns to the document's type, number, value and key, or widens them all again.</summary>
        public void funcColapseExpand()
        {
            _Collapsed = !_Collapsed;
            foreach (ColumnHeader varColumn in lsvDocs.Columns)
            {
                // Columns 0, 1, 5 and 11 are the type, number, value and key; the others get width
                // 0 while collapsed.
                bool varKept = varColumn.Index == 0 || varColumn.Index == 1 || varColumn.Index == 5 || varColumn.Index == 11;
                varColumn.Width = _Collapsed && !varKept ? 0 : (varColumn.Index == 11 ? 300 : 100);
            }
        }

        private async void tsbTagCode_Click(object sender, EventArgs e)
        {
            // The tag code sits in the menu item's Tag; an item without one does nothing, while an
            // empty code removes the tag.
            string varTagCode = (string)((ToolStripItem)sender).Tag;
            if (varTagCode == null) { return; }
            await funcSetTagAsync(varTagCode, true, true);
        }

        private async void tsbDocNote_Click(object sender, EventArgs e)
        {
            await funcSetDocNoteAsync(true, true);
        }

        private async void tsbRemoveDocNote_Click(object sender, EventArgs e)
        {
            await funcRemoveDocNoteAsync(true, true);
        }

        private async void tsbDocReset_Click(object sender, EventArgs e)
        {
            await funcResetFiscalAsync(true, true);
        }

        private async void tsmCopyDocKey_Click(object sender, EventArgs e)
        {
            // The menu copy takes selected and checked rows, without re-reading the store.
            await clsScreenGeral.funcCopyDocKeyAsync(await funcGetDocListAsync(true, true, false));
        }

        /// <summary>Ctrl+C copies the chosen documents' keys.</summary>
        private async void lsvDocs_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                // Ctrl+C takes only the selected rows.
                await clsScreenGeral.funcCopyDocKeyAsync(await funcGetDocListAsync(true, false, false));
            }
        }

        private async void lsvDocs_DoubleClick(object sender, EventArgs e)
        {
            // Opens the viewer for the selected rows, re-read from the store first.
            await clsMonGeral.funcDocViewerAsync(_TabPage.FindForm(), await funcGetDocListAsync(true, false, true), true, false);
        }

        /// <summary>The offer of the plans that hold the feature; the sales screen buys nothing here.</summary>
        private void btSalesAction_Click(object sender, EventArgs e)
        {
            using (frmSalesPayed02 varForm = new frmSalesPayed02(_Feature.FeatExtId, _Feature.FeatDescFunc, _Feature.FeatLongText, true, null))
            {
                varForm.ShowDialog(_TabPage.FindForm());
            }
        }
    }
}
