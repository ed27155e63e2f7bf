/*
 * Runs the document list of a monitoring form, an ObjectListView (lsvData) whose rows are
 * clsOlvIndRem objects. funcGetObjList picks the rows to act on. funcGetDocListAsync turns those
 * rows into Document items keyed by Filial and Chave and can first sync them through _clsDataDoc.
 * The tag, fiscal-reset and note actions check access per branch, ask for confirmation where
 * needed, run the change, and then call funcRefreshListAsync, which copies same-named property
 * values from each Document back onto its row. Other handlers filter by search text, export to
 * Excel, store column widths and visibility in registry values, color rows and cells, open the
 * document viewer and copy keys. They share _clsDataDoc, _HasColors, _ColumnsLoaded and
 * _GroupColapsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;
using manager.fiscal.io;
using screen.fiscal.io;
using BrightIdeasSoftware;
using data.fiscal.io;
using srv.fiscal.io;

namespace Monitor
{
    public partial class frmTabExpIndRem : Form
    {
        /// <summary>
        /// Loads tag colors and menus via clsMonGeral.
        /// </summary>
        public async Task<bool> funcLoadTagsAsync()
        {
            // The reset handler is passed only when _HasZalsariaConnect is true; otherwise a null
            // EventHandler goes in its place. Every other handler is always passed.
            return await clsMonGeral.funcLoadTagsAsync(_HasColors, _TagHsList, contextMenuDocs, tsmCopyDocKey_Click, null, tsbTagCode_Click, tsbDocNote_Click, _HasZalsariaConnect ? tsbDocReset_Click : (EventHandler)null, tsbRemoveDocNote_Click);
        }

        /// <summary>
        /// Resets the fiscal status of the focused and selected documents, after sync. The steps
        /// are: check access for every branch involved, ask the user to confirm, reset, then copy
        /// the synced document values back onto the rows.
        /// </summary>
        private async void tsbDocReset_Click(object sender, EventArgs e)
        {
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);
            if (varDocList == null) { return; }
            // An empty selection or a null result from the sync ends the handler before any access
            // check or dialog.
            if (varDocList.Count <= 0) { return; }

            // Each distinct branch (Filial) among the documents is checked on its own below.
            var varFilialList = clsDataDoc.funcGetFilialList(varDocList);

            foreach (var strFilial in varFilialList)
            {
                // A single denied branch ends the whole action, so a mixed selection is reset
                // either completely or not at all.
                if (!await clsScreenGeral.funcHasAccessAsync("STATFISC-RESET", "RESET", strFilial, true)) { return; }
            }

            var strMessage = "Tem certeza que deseja reiniciar o status de lançamento fiscal dos documentos selecionados?";
            // The local variable named DialogResult hides the type name, which is why the
            // comparison on the next line spells out System.Windows.Forms.DialogResult.
            var DialogResult = MessageBox.Show(this, strMessage, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.Equals(System.Windows.Forms.DialogResult.No)) { return; }

            await _clsDataDoc.funcResetFiscalAsync(varDocList);
            funcRefreshListAsync(varDocList, varObjList);
        }

        /// <summary>
        /// Sets a tag for the selected items.
        /// </summary>
        private async void tsbTagCode_Click(object sender, EventArgs e)
        {
            // The tag code travels in the clicked menu item's Tag as a string. A null code ends
            // the handler without any change.
            var varTag = (ToolStripDropDownItem)sender;
            if (varTag == null) { return; }

            var strTagCode = (string)varTag.Tag;
            if (strTagCode == null) { return; }

            await funcSetTagAsync(strTagCode, true, true);
        }

        /// <summary>
        /// Applies pTagCode to the documents chosen by pFocused and pChecked. Returns false on an
        /// empty or null document list, a denied access check, or nothing changed. Returns true
        /// after the service call and the refresh.
        /// </summary>
        public async Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked)
        {
            var varclsService = new clsWorkFlowService();
            var varObjList = funcGetObjList(pFocused, pChecked);
            var varDocList = await funcGetDocListAsync(varObjList, true);

            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }

            var strFilialList = clsDataDoc.funcGetFilialList(varDocList);

            // Unlike the reset and note actions, the whole branch list is checked in one call
            // rather than branch by branch.
            if (!await clsScreenGeral.funcHasAccessAsync("TAG-ASSIGN", "ASSIGN", strFilialList, true)) { return false; }

            // The tags currently on the documents are collected here because they are needed only
            // when the new code is empty.
            var strTagList = clsDataDoc.funcGetTagList(varDocList);

            // An empty code needs an extra permission check against the tags the documents already
            // carry. For example, documents tagged with two different codes are both checked
            // before the tags are replaced by the empty code.
            if (clsFunction.IsEmpty(pTagCode)) 
            {
                if (!await clsScreenGeral.funcHasAccessAsync("TAG-SET-ITEM", "ASSIGN", strTagList, true)) { return false; }
            }

            await varclsService.funcSetTagAsync(varDocList, pTagCode);
            funcRefreshListAsync(varDocList, varObjList);
            return true;
        }

        private async void tsbRemoveDocNote_Click(object sender, EventArgs e)
        {
            funcRemoveDocNoteAsync(true, true);
        }

        /// <summary>
        /// Follows the same sequence as the reset handler: per-branch access check, a confirmation
        /// dialog, then removal of notes through _clsDataDoc and a refresh. Returns false at any
        /// exit before the removal.
        /// </summary>
        public async Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked)
        {
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);

            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }

            var varFilialList = clsDataDoc.funcGetFilialList(varDocList);

            foreach (var strFilial in varFilialList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", strFilial, true)) { return false; }
            }

            var strMessage = "Tem certeza que deseja remover os comentários dos documentos selecionados?";
            var DialogResult = MessageBox.Show(this, strMessage, "Pergunta", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.Equals(System.Windows.Forms.DialogResult.No)) { return false; }

            await _clsDataDoc.funcRemoveDocNoteAsync(varDocList);
            funcRefreshListAsync(varDocList, varObjList);
            return true;
        }

        private async void tsbDocNote_Click(object sender, EventArgs e)
        {
            await funcSetDocNoteAsync(true, true);
        }

        /// <summary>
        /// Opens frmDocNote on the focused and selected documents after the access check. The rows
        /// are refreshed from whatever list varDocList holds once the dialog closes.
        /// </summary>
        public async Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked)
        {
            var varObjList = funcGetObjList(true, true);
            var varDocList = await funcGetDocListAsync(varObjList, true);

            if (varDocList == null) { return false; }
            if (varDocList.Count <= 0) { return false; }

            var varFilialList = clsDataDoc.funcGetFilialList(varDocList);

            foreach (var strFilial in varFilialList)
            {
                if (!await clsScreenGeral.funcHasAccessAsync("DOCNOTE-ASSIGN", "ASSIGN", strFilial, true)) { return false; }
            }
            // Passing the list by ref lets the frmDocNote constructor replace varDocList, and the
            // refresh below then uses the replacement.
            var frm = new frmDocNote(ref varDocList);
            frm.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // explicitly.
            frm.Dispose();

            funcRefreshListAsync(varDocList, varObjList);

            return true;
        }

        /// <summary>
        /// An empty term removes the additional filter. Otherwise the term is matched as a
        /// substring in the searchable columns. The intelligent mode limits those columns to the
        /// one whose header text equals "Número", while the normal mode makes every column
        /// searchable.
        /// </summary>
        public void funcSearchText(string pSearchTerm, bool pSearchInteligent)
        {
            // Set the list on which to act.
            if (clsFunction.IsEmpty(pSearchTerm))
            {
                lsvData.AdditionalFilter = null;
            }
            else
            {
                if (pSearchInteligent)
                {
                    foreach (OLVColumn varclsColumn in lsvData.Columns)
                    {
                        // Apenas Número
                        if (clsFunction.IsEqual(varclsColumn.Text, "Número"))
                        {
                            varclsColumn.Searchable = true;
                        }
                        else
                        { 
                            varclsColumn.Searchable = false;
                        }
                    }
                }
                else
                {
                    foreach (var varColumn in lsvData.Columns)
                    {
                        ((OLVColumn)varColumn).Searchable = true;
                    }
                }

                // TextMatchFilter.Contains matches the term anywhere inside the text of the
                // searchable cells.
                TextMatchFilter varclsFilter = TextMatchFilter.Contains(lsvData, pSearchTerm);

                // Setup a default renderer to draw the matched portions of cells
                if (lsvData.DefaultRenderer == null)
                    lsvData.DefaultRenderer = new HighlightTextRenderer(varclsFilter);

                // The filter is applied only after the Searchable flags are set, because those
                // flags decide which columns it inspects.
                lsvData.AdditionalFilter = varclsFilter;
            }

            // Groups are rebuilt so that their membership matches the new filter when grouping is
            // on.
            if (lsvData.ShowGroups)
                lsvData.BuildGroups();
        }

        public async Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange)
        {
            var varclsReturnFunc = new clsReturn();
            try
            {
                lbProgress.Text = "Exportando dados para o Excel...";
                plnMessage.Visible = true;
                // DoEvents lets the message panel paint before the export starts.
                Application.DoEvents();
                // The level passed to the export is 5 when the selected view type's Value equals
                // "Exporter", and 2 otherwise.
                int intLevel = clsFunction.IsEqual(((clsObjectType)tscViewType.SelectedItem).Value, "Exporter") ? 5 : 2;
                varclsReturnFunc = await clsScreenGeral.funcExportDocTreeToExcelAsync<clsOlvIndRem>(lsvData, intLevel);
            }
            catch (Exception varclsException)
            {
                // Exceptions are recorded in the returned clsReturn and are not rethrown, so
                // callers must inspect the result.
                varclsReturnFunc.AddException(varclsException);
            }
            finally 
            {
                // The finally block clears and hides the progress panel on both success and
                // failure.
                lbProgress.Text = String.Empty;
                plnMessage.Visible = false;
                Application.DoEvents();
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds the row list without the pending-only restriction (pOnlyPend is false) and
        /// delegates to the list-based overload.
        /// </summary>
        public async Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst)
        {
            var varclsDocBag = new clsDataDoc();
            var varObjList = funcGetObjList(pFocused, pChecked, false);
            return await funcGetDocListAsync(varObjList, pSyncFromDbaFirst);
        }

        /// <summary>
        /// Creates one Document per row, carrying only Filial and Chave. For example, two rows give
        /// two items with only those keys set. With pSyncFromDbaFirst those items are replaced by
        /// the list the data layer returns.
        /// </summary>
        public async Task<List<Document>> funcGetDocListAsync(List<clsOlvIndRem> pObjList, bool pSyncFromDbaFirst)
        {
            var varDocList = new List<Document>();

            /// Obtém a lista de Documentos.
            foreach (var varclsObject in pObjList)
            {
                var varclsDocItem = new Document()
                {
                    Filial = varclsObject.Filial,
                    Chave = varclsObject.Chave,
                };                

                varDocList.Add(varclsDocItem);
            }

            if (pSyncFromDbaFirst)
            { 
                // After the sync the list is whatever funcGetSyncListByListAsync returns, which is
                // why callers test it for null before using it.
                varDocList = await _clsDataDoc.funcGetSyncListByListAsync(varDocList);
            }

            return varDocList;
        }

        /// <summary>
        /// Collects the rows to act on. The focused row comes first, followed by the selected rows.
        /// If neither flag is set, or nothing is found, the result falls back to the filtered rows,
        /// and then to every row. For example, pFocused true with no focused row and pChecked false
        /// yields every filtered row.
        /// </summary>
        public List<clsOlvIndRem> funcGetObjList(bool pFocused, bool pChecked, bool pOnlyPend = false)
        {
            var varObjList = new List<clsOlvIndRem>();
            var varclsFocusedObj = new clsOlvIndRem();

            /// Apenas itens Focados.
            if (pFocused && lsvData.FocusedItem != null)
            {
                try
                {
                    // If the focused object is not a clsOlvIndRem, the cast throws before Add
                    // runs. The catch then leaves only an empty placeholder for the comparison
                    // below.
                    varclsFocusedObj = (clsOlvIndRem)lsvData.FocusedObject;
                    varObjList.Add(varclsFocusedObj);
                }
                catch
                {
                    varclsFocusedObj = new clsOlvIndRem();
                }
            }

            /// Apenas itens Selecionados.
            if (pChecked)
            {
                foreach (clsOlvIndRem varclsItem in lsvData.SelectedObjects)
                {
                    if (pFocused)
                    {
                        // Skips the focused row, compared by Equals, so that it is not added a
                        // second time.
                        if (varclsItem.Equals(varclsFocusedObj)) { continue; }
                    }

                    varObjList.Add(varclsItem);
                }
                
                /// Obtém a interseccção entre a lista e todos os itens.
                if (varObjList.Count > 0)
                {
                    // Intersect keeps only rows still present in lsvData.Objects, in that
                    // collection's order, and drops duplicates. For example, focused B plus
                    // selected A and B becomes [A, B] when A comes first in Objects.
                    varObjList = lsvData.Objects.Cast<clsOlvIndRem>().Intersect(varObjList).ToList();
                }
            }

            /// Todos os itens filtrados.
            if (((pFocused == false) && (pChecked == false)) || (varObjList.Count <= 0))
            {
                // Both flags being false means the whole filtered view, not an empty list.
                varObjList = lsvData.FilteredObjects.Cast<clsOlvIndRem>().ToList();

                /// Caso não haja itens no FilteredObjects obtém todos os itens.
                if (varObjList.Count <= 0)
                {
                    varObjList = lsvData.Objects.Cast<clsOlvIndRem>().ToList();
                }
            }

            if (pOnlyPend)
            {
                /// Recebe apenas os itens com Status pendete.
                if (!clsFunction.IsAdmin) 
                {
                    // Non-admin users lose rows whose Status matches SUCCESS or AVERBADA. Admin
                    // users keep every row.
                    varObjList.RemoveAll(r => clsFunction.Contains(r.Status, "SUCCESS", "AVERBADA", true));
                }
            }

            return varObjList;
        }

        /// <summary>
        /// Re-reads the chosen rows' documents with sync enabled and copies their values back onto
        /// the rows.
        /// </summary>
        public async Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked)
        {
            var varObjList = funcGetObjList(pFocused, pChecked);
            var varDocList = await funcGetDocListAsync(varObjList, true);

            funcRefreshListAsync(varDocList, varObjList);
            return true;
        }

        /// <summary>
        /// For each row, finds the document with equal Filial and Chave and copies every Document
        /// property onto the row property of the same name, using reflection. Rows without a
        /// matching document, and properties with no counterpart on the row, stay unchanged. The
        /// selected rows are redrawn afterward.
        /// </summary>
        private async void funcRefreshListAsync(List<Document> pDocList, List<clsOlvIndRem> pObjList)
        {
            // The Fields lists come from clsObjectBuffer and are read once, then reused for every
            // row.
            var varDocFieldList = clsObjectBuffer.funcGet<Document>().Fields;
            var varObjFieldList = clsObjectBuffer.funcGet<clsOlvIndRem>().Fields;

            await Task.WhenAll(pObjList.Select(async varclsObjItem =>
            {
                // The match needs both keys. For example, Filial "01" with Chave K matches only
                // the document carrying both of those values.
                var varclsDocItem = pDocList.FirstOrDefault(r => { return clsFunction.IsEqual(r.Filial, varclsObjItem.Filial) && clsFunction.IsEqual(r.Chave, varclsObjItem.Chave); });
                if (varclsDocItem == null) { return; }

                /// Propriedades dos objetos da UI.
                await Task.WhenAll(varDocFieldList.Select(varclsField => Task.Run(() =>
                {
                    var varDocProperty = varclsField.Property;

                    var varFieldItem = varObjFieldList.FirstOrDefault(r => { return clsFunction.IsEqual(r.Property.Name, varDocProperty.Name, true); });
                    if (varFieldItem == null) { return; }

                    /// Atribui o valor do objeto.
                    var varValue = varDocProperty.GetValue(varclsDocItem);
                    varFieldItem.Property.SetValue(varclsObjItem, varValue);
                })));

            }));

            /// Atualiza os itens.
            lsvData.RefreshSelectedObjects();
        }

        public int funcGetTotalDocs()
        {
            // Counts the items the ListView currently holds.
            return this.lsvData.Items.Count;
        }

        public decimal funcGetTotalValue()
        {
            return _TotalValue;
        }

        /// <summary>
        /// Save the new width of a column back into the datarow.
        /// </summary>
        private void lsvData_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Width changes raised before _ColumnsLoaded is set are not written to the registry.
            if (!_ColumnsLoaded) { return; }

            var varListView = (ListView)sender;
            if (varListView == null) { return; }

            // The index is looked up in AllColumns, which also holds hidden columns.
            var varColumn = this.lsvData.AllColumns[e.ColumnIndex];
            var strColumnName = clsScreenGeral.funcGetColumnName(varColumn);
            if (String.IsNullOrEmpty(strColumnName)) { return; }

            // The registry key joins the form name, list name, column name and "-Width". For
            // example, a column named Status on lsvData gives a key ending in
            // "-lsvData-Status-Width" with a value such as "120".
            var intWidth = varColumn.Width;

            /// Save the current width of the column into Registry
            var strKeyName = this.Name + "-" + varListView.Name + "-" + strColumnName + "-Width";
            /// Save to Registry
            clsFunction.funcSetRegisterValue(strKeyName, intWidth.ToString(), false);
        }

        /// <summary>
        /// Handle the detection of visibility of a column
        /// </summary>
        private void OlvColumn_VisibilityChanged(object sender, EventArgs e)
        {
            if (!_ColumnsLoaded) { return; }

            var varColumn = (OLVColumn)sender;
            var strColumnName = clsScreenGeral.funcGetColumnName(varColumn);
            if (String.IsNullOrEmpty(strColumnName)) { return; }

            // The key mirrors the width key but ends in "-Hidden". A value of "X" marks the column
            // hidden, and an empty string marks it visible.
            var strKeyName = this.Name + "-" + this.lsvData.Name + "-" + strColumnName + "-Hidden";

            if (!varColumn.IsVisible)
            {
                clsFunction.funcSetRegisterValue(strKeyName, "X", false);
            }
            else
            {
                clsFunction.funcSetRegisterValue(strKeyName, String.Empty, false);
            }
        }

        /// <summary>
        /// Mudança de cor das linhas selecionadas.
        /// </summary>
        private void lsvData_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Switches between the same color pairs lsvData_FormatRow uses: White and LightBlue
            // for normal rows, PapayaWhip and PeachPuff for canceled ones. A row with any other
            // background color is left as it is.
            if (e.Item.Checked)
            {
                if (e.Item.BackColor == Color.White)
                {
                    e.Item.BackColor = Color.LightBlue;
                    return;
                }
                else if (e.Item.BackColor == Color.PapayaWhip)
                {
                    e.Item.BackColor = Color.PeachPuff;
                    return;
                }
            }
            else
            {
                if (e.Item.BackColor == Color.LightBlue)
                {
                    e.Item.BackColor = Color.White;
                    return;
                }
                else if (e.Item.BackColor == Color.PeachPuff)
                {
                    e.Item.BackColor = Color.PapayaWhip;
                }
            }
        }

        private void lsvData_DoubleClick(object sender, EventArgs e)
        {
            // A double-click shows the PDF for the focused and selected documents, after sync.
            funcShowDocViewerAsync(true, false);
        }

        /// <summary>
        /// Mostra o DocViewer.
        /// </summary>
        private async void funcShowDocViewerAsync(bool pShowPDF, bool pShowXML, Document pDocument = null)
        {
            // A given document is synced on its own. Without one, the focused and selected rows
            // are synced instead.
            var varDocList = new List<Document>();
            if (pDocument != null)
            {
                varDocList.Add(pDocument);
                varDocList = await _clsDataDoc.funcGetSyncListByListAsync(varDocList);
            }
            else
            {
                varDocList = await funcGetDocListAsync(true, true, true);
            }

            await clsMonGeral.funcDocViewerAsync(this, varDocList, pShowPDF, pShowXML, false);
        }

        /// <summary>
        /// Formata somente as células principais.
        /// </summary>
        private void lsvData_FormatCell(object sender, FormatCellEventArgs e)
        {
            // Only the days column and the tag column are colored. The days cell is colored only
            // for REM-DOC-HEAD rows. For example, DtTotDays -3 with ERROR turns OrangeRed, 15 with
            // WARNING turns Yellow, and 15 with ERROR stays uncolored.
            if (e.ColumnIndex == this.olvDays.Index)
            {
                var varclsObj = (clsOlvIndRem)e.Model;
                if (varclsObj == null) { return; }

                if (clsFunction.IsEqual(varclsObj.RegType, "REM-DOC-HEAD"))
                {
                    /// LEMBRAR QUE SÓ É SAÍDA
                    if ((varclsObj.DtTotDays < 0) && clsFunction.IsEqual(varclsObj.Status, "ERROR"))
                    {
                        e.SubItem.BackColor = Color.OrangeRed;
                        return;
                    }
                    else if ((varclsObj.DtTotDays <= 20) && clsFunction.IsEqual(varclsObj.Status, "WARNING"))
                    {
                        e.SubItem.BackColor = Color.Yellow;
                        return;
                    }
                }
            }
            else if (e.ColumnIndex == this.olvTag.Index)
            {
                var varclsObj = (clsOlvIndRem)e.Model;
                if (varclsObj == null) { return; }
                if (clsFunction.IsEmpty(varclsObj.Tag)) { return; }

                // _HasColors maps a tag code to an HTML color string, such as "#FF8800", which
                // ColorTranslator.FromHtml turns into the cell's background.
                var strColor = (string)this._HasColors[varclsObj.Tag];
                e.SubItem.BackColor = ColorTranslator.FromHtml(strColor);
            }
           
        }

        /// <summary>
        /// Cores para a formatação.
        /// </summary>
        private void lsvData_FormatRow(object sender, FormatRowEventArgs e)
        {
            // Rows with a non-empty Canceled or HasCancelEvent value use the PapayaWhip/PeachPuff
            // pair; all others use White/LightBlue. The checked state picks the second color of
            // each pair, matching lsvData_ItemChecked.
            var varclsObj = (clsOlvIndRem)e.Model;
            if (varclsObj == null) { return; }

            if (clsFunction.IsEmpty(varclsObj.Canceled) == false)
            {
                e.Item.BackColor = e.Item.Checked ? Color.PeachPuff : Color.PapayaWhip;
            }
            else if (clsFunction.IsEmpty(varclsObj.HasCancelEvent) == false)
            {
                e.Item.BackColor = e.Item.Checked ? Color.PeachPuff : Color.PapayaWhip;
            }
            else
            {
                e.Item.BackColor = e.Item.Checked ? Color.LightBlue : Color.White;
            }
        }

        /// <summary>
        /// Abre em modal o Anexo de Monitoramento correspondente.
        /// </summary>
        private async void lsvData_HyperlinkClicked(object sender, HyperlinkClickedEventArgs e)
        {
            // Dispatches by column. The document number loads that single document and shows its
            // PDF. The due number shows every document in the batch as PDF and XML. The due status
            // opens the due link, and the LPCO column opens the LPCO link.
            var varclsObject = (clsOlvIndRem)e.Model;
            if (varclsObject == null) { return; }

            if (e.ColumnIndex == this.olvDocNum.Index)
            {
                /// Mostra o documento.
                var varclsDocItem = await _clsDataDoc.funcGetItemByKeyAsync(varclsObject.Filial, varclsObject.Chave);
                // A document not found by Filial and Chave ends the click without opening the
                // viewer.
                if (varclsDocItem == null) { return; }

                funcShowDocViewerAsync(true, false, varclsDocItem);
            }
            else if (e.ColumnIndex == this.olvDueNum.Index)
            {
                /// Mostra o lote de documentos.
                funcShowDocViewerAsync(varclsObject, true, true);
            }
            else if (e.ColumnIndex == this.olvDueStatus.Index)
            {
                _clsEmailService.funcCallDueLink(varclsObject.DueNum);
            }
            else if (e.ColumnIndex == this.olvLpcoStat.Index)
            { 
                /// Não controla acesso pelo Grid.

                /// Feature para registro de Downloads.
                var varFeatExtId = clsFeatureService.consReportExpLpcoControl;
                // The click counter is increased before the lock check, so clicks on a locked
                // feature are counted too.
                await _clsDataParam.funcAddCounterAsync(varFeatExtId + "-CLICKS", false);

                // A feature type containing "LOCK" leads to funcGetSalesActionAsync instead of the
                // LPCO link.
                if (clsFunction.Contains(await _clsFeatService.funcGetFeatTypeAsync(varFeatExtId, true), "LOCK"))
                {
                    var varManGeral = new clsManGeral();                    
                    await varManGeral.funcGetSalesActionAsync(this, varFeatExtId);
                    return;
                }

                /// Vai para Tela de Leitura do LPCO.
                _clsEmailService.funcCallLpcoLinkAsync(varclsObject.DueNum);
            }
        }

        /// <summary>
        /// Mostra o DocViewer.
        /// </summary>
        private async void funcShowDocViewerAsync(clsOlvIndRem pclsObject, bool pShowPDF, bool pShowXML)
        {
            // The header is looked up by the row's Filial and DueNum; a missing header ends the
            // action.
            var varDueHeader = await _clsDataDueHeader.funcGetItemByKeyAsync(pclsObject.Filial, pclsObject.DueNum);
            if (varDueHeader == null) { return; }

            var varDocList = await funcGetDocListByDueHeaderAsync(varDueHeader);

            await clsMonGeral.funcDocViewerAsync(this, varDocList, pShowPDF, pShowXML, false);
        }

        /// <summary>
        /// Builds unsynced Document keys for one due header. ExpNFe comes from the batch items and
        /// RemNFe from the shipment items, each with its item's Filial. Duplicate keys between the
        /// two sources are kept.
        /// </summary>
        private async Task<List<Document>> funcGetDocListByDueHeaderAsync(DueHeader pclsDueHeader)
        {
            var varDocList = new List<Document>();

            /// Lotes.
            foreach (var varDueItem in await _clsDataDueItem.funcGetListByKeyAsync(pclsDueHeader.Filial, pclsDueHeader.Num))
            {
                var varclsDocItem = new Document()
                {
                    Filial = varDueItem.Filial,
                    Chave = varDueItem.ExpNFe,
                };

                varDocList.Add(varclsDocItem);
            }

            /// Remessas Normais.
            foreach (var varDueRemItem in await _clsDataDueItemRem.funcGetListByKeyAsync(pclsDueHeader.Filial, pclsDueHeader.Num))
            {
                var varclsDocItem = new Document()
                {
                    Filial = varDueRemItem.Filial,
                    Chave = varDueRemItem.RemNFe,
                };

                varDocList.Add(varclsDocItem);
            }

            return varDocList;
        }

        /// <summary>
        /// Ctrl+C copia as chaves dos documentos.
        /// </summary>
        private async void lsvData_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies document keys through the same path as the context menu item.
            if (e.Control)
            {
                if (e.KeyCode.Equals(Keys.C))
                {
                    await funcCopyDocKeyAsync();
                }
            }
        }

        private async void tsmCopyDocKey_Click(object sender, EventArgs e)
        {
            await funcCopyDocKeyAsync();
        }

        /// <summary>
        /// Copy in the Clipboard Floppy the selected NFe's.
        /// </summary>
        private async Task<bool> funcCopyDocKeyAsync()
        {
            // Skips the sync, so the copied keys come straight from the rows' Chave values. An
            // empty list returns false without touching the clipboard.
            var varDocList = await funcGetDocListAsync(true, true, false);
            if (varDocList.Count <= 0) { return false; }

            return await clsScreenGeral.funcCopyDocKeyAsync(varDocList);
        }

        /// <summary>
        /// The user right-clicked a cell on the ListView.
        /// Figure out which cell was clicked, and give that information to 
        /// the context menu Tag so we know which item to act on later.
        /// </summary>
        private async void lsvData_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a right button press updates the menu.
            if (!e.Button.Equals(MouseButtons.Right)) { return; }

            /// Padrão chamado de colDummnyIdnt XX0000
            var varFilialDummnyIdnt = clsDataGeral.funcGetFilialDummnyIdnt();
            // The focused and selected documents are synced here, so each right-click triggers a
            // data-layer call before the menu items are adjusted.
            var varDocList = await funcGetDocListAsync(true, true, true);
            var varHasItemSef = varDocList.Any(r => r.Filial.Equals(varFilialDummnyIdnt));

            foreach (ToolStripItem varItem in this.contextMenuDocs.Items)
            {
                // Menu items whose Tag reads "TRANSFER" are shown only when at least one
                // document's Filial equals the value from clsDataGeral.funcGetFilialDummnyIdnt.
                // All other items are left untouched.
                if(clsFunction.IsEqual(clsFunction.funcGetValue(varItem.Tag, ""), "TRANSFER", true))
                {
                    varItem.Visible = varHasItemSef;
                }
            }            
        }

        /// <summary>
        /// Colapse or Expand the groups
        /// </summary>
        public void funcColapseExpand()
        {
            // The flag is flipped on each call. A true flag becomes false and collapses all
            // groups; a false flag becomes true and expands them.
            if (this._GroupColapsed)
            {
                this._GroupColapsed = false;
                lsvData.CollapseAll();
            }
            else
            {
                this._GroupColapsed = true;
                lsvData.ExpandAll();
            }
        }

        /// <summary>
        /// Each status button flips its own Checked state and then calls funcRebuildFilters, so the
        /// buttons behave as toggles. The warning and error handlers below follow the same pattern.
        /// </summary>
        private void tsbSuccess_Click(object sender, EventArgs e)
        {
            tsbSuccess.Checked = !tsbSuccess.Checked;
            funcRebuildFilters();
        }

        private void tsbWarning_Click(object sender, EventArgs e)
        {
            tsbWarning.Checked = !tsbWarning.Checked;
            funcRebuildFilters();
        }

        private void tsbError_Click(object sender, EventArgs e)
        {
            tsbError.Checked = !tsbError.Checked;
            funcRebuildFilters();
        }

    }
}
