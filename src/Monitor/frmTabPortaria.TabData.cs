/*
 * Implements the tab manager's members for the frmTabPortaria form, working over its lsvData tree
 * list. It reports the tab's name, colour, load and lock state, and counts the root rows. It can
 * reload the rows with the kept filter, narrow them by typed words, and toggle between collapsing
 * and expanding all rows. Its main job is to gather the stored documents behind the chosen rows.
 * Summary, value, tags and notes return fixed results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrightIdeasSoftware;
using data.fiscal.io;

namespace Monitor
{
    /// <summary>The gatehouse's tab as the tab manager keeps it (intDocTabData).</summary>
    public partial class frmTabPortaria
    {
        private bool _IsLoaded;

        public string TabName => "TabPortaria";
        public Color TabColor => Color.White;
        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => funcIsLocked();
        public bool ShowSumary() => false;
        public TabPage funcGetTabPage() => clsTabManager.funcGetFormTabPage(this, TabName);
        public void funcResetLoadStatus() => _IsLoaded = false;
        /// <summary>
        /// Only root rows are counted, so the step rows under a registration add nothing to the
        /// total.
        /// </summary>
        public int funcGetTotalDocs() => lsvData.Roots.Cast<object>().Count();
        public decimal funcGetTotalValue() => 0;
        public Task<bool> funcLoadTagsAsync() => Task.FromResult(false);
        public Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked) => Task.FromResult(false);
        public Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange) => funcExportToExcelAsync();

        public async Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked)
        {
            // The refresh reloads with the same _clsDataFilter, so the current filter is kept. It
            // reports success when the load result has no error.
            return !(await funcLoadDataAsync(_clsDataFilter)).HasError;
        }

        /// <summary>The registrations whose columns hold the text (each of its words).</summary>
        public void funcSearchText(string pSearchText, bool pSearchInteligent)
        {
            // A smart search splits on spaces and drops empty pieces, so "nota  123" becomes
            // ["nota", "123"]. Otherwise the whole text is one term.
            string[] varWordList = pSearchInteligent ? clsFunction.funcGetValue(pSearchText).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new[] { clsFunction.funcGetValue(pSearchText) };
            // Empty search text sets the filter to null, so every row shows again.
            lsvData.AdditionalFilter = clsFunction.IsEmpty(pSearchText) ? null : TextMatchFilter.Contains(lsvData, varWordList);
        }

        public void funcColapseExpand()
        {
            // If any root is expanded, everything collapses. All rows expand only when every root
            // is already collapsed.
            if (lsvData.Roots.Cast<object>().Any(r => lsvData.IsExpanded(r))) { lsvData.CollapseAll(); }
            else { lsvData.ExpandAll(); }
        }

        /// <summary>
        /// The stored documents registered at the chosen rows (checked, or the focused one; with
        /// neither asked, every row): a registration's at all its steps, a step's at that step.
        /// </summary>
        public async Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst)
        {
            List<clsOlvPortaria> varRowList = new List<clsOlvPortaria>();
            if (pChecked) { varRowList.AddRange(lsvData.CheckedObjects.Cast<clsOlvPortaria>()); }
            // The focused row is skipped when it is also checked, so its documents are not fetched
            // twice.
            if (pFocused && lsvData.SelectedObject is clsOlvPortaria varFocused && !varRowList.Contains(varFocused)) { varRowList.Add(varFocused); }
            // With neither flag, the rows are the ones left visible after filtering.
            if (!pFocused && !pChecked) { varRowList.AddRange(lsvData.FilteredObjects.Cast<clsOlvPortaria>()); }

            clsDataDoc varclsDataDoc = new clsDataDoc();
            List<Document> varDocList = new List<Document>();
            foreach (clsOlvPortaria varRow in varRowList)
            {
                SubProc varSubProc = await _clsDataSubProc.funcGetItemByKeyAsync(varRow.Process_Id);
                // A row with children is a registration, read by its process id. A leaf row is a
                // step, read by its own ID.
                List<SubProcDfe> varDfeList = varRow.Children.Count > 0 ? await _clsDataSubProcDfe.funcGetListBySubProcIdAsync(varRow.Process_Id) : await _clsDataSubProcDfe.funcGetListBySubProcStepAsync(varRow.ID);
                // Each key is looked up under the process's Filial; a missing process gives a null
                // Filial. Keys with no stored document are dropped.
                varDocList.AddRange(varDfeList.Select(r => varclsDataDoc.funcGetItemByKey(varSubProc?.Filial, r.Chave)).Where(r => r != null));
            }
            // Registration and step rows can yield the same document. Grouping on Filial + Chave
            // keeps only the first of each.
            return varDocList.GroupBy(r => r.Filial + r.Chave).Select(r => r.First()).ToList();
        }
    }
}
