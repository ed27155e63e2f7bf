/*
 * Shows any list of objects in a tab, one column per named property, behind the same tab interface
 * as the document tabs. The loader given to the constructor supplies the rows on each
 * funcLoadDataAsync. They are kept in _RowList, and every search rebuilds the list from it,
 * reading each property by reflection. The document actions of the interface answer with an empty
 * list or false, and the total value with zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using screen.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// A named tab that lists rows that are no documents (companies, partners, certificates,
    /// tasks, invoices): a column per property given, loaded by the tab's reader. It tags,
    /// notes and selects no documents.
    /// </summary>
    public class clsTabListData : intDocTabData, intSkipDocCheck
    {
        private readonly string _TabName;
        /// <summary>
        /// Property names in column order; each row's cell texts are read in this order.
        /// </summary>
        private readonly string[] _PropertyList;
        /// <summary>
        /// Called on every load; its rows replace the previous ones.
        /// </summary>
        private readonly Func<Task<IEnumerable<object>>> _funcLoadAsync;
        private readonly TabPage _TabPage;
        private readonly ListView lsvData = new ListView { Name = "lsvData", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        private List<object> _RowList = new List<object>();
        private bool _IsLoaded;

        public event EventTabManagerHandler EventTabManager;

        /// <param name="pColumnList">Each column as "Property=Header".</param>
        public clsTabListData(string pTabName, string pTitle, string[] pColumnList, Func<Task<IEnumerable<object>>> pLoadAsync)
        {
            _TabName = pTabName;
            // Each entry must contain '=': the part before it names the property and the part
            // after is the header, so "Name=Empresa" shows Name under Empresa; an entry without
            // '=' throws in the loop below.
            _PropertyList = pColumnList.Select(r => r.Split('=')[0]).ToArray();
            _funcLoadAsync = pLoadAsync;
            foreach (string varColumn in pColumnList)
            {
                lsvData.Columns.Add(varColumn.Split('=')[1], 150);
            }
            _TabPage = new TabPage(pTitle) { Name = pTabName };
            _TabPage.Controls.Add(lsvData);
        }

        public string TabName => _TabName;
        public Color TabColor => Color.White;

        public bool IsLoaded() => _IsLoaded;
        /// <summary>
        /// Never locked and ShowSumary is false, whatever the rows.
        /// </summary>
        public bool IsLocked() => false;
        public bool ShowSumary() => false;
        public TabPage funcGetTabPage() => _TabPage;
        public int funcGetTotalDocs() => lsvData.Items.Count;
        public decimal funcGetTotalValue() => 0;
        public void funcResetLoadStatus() => _IsLoaded = false;

        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter = null)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                // The rows are materialised once; a failing loader leaves the previous rows and
                // goes back in the returned clsReturn.
                _RowList = (await _funcLoadAsync()).ToList();
                // An empty search lists every row.
                funcSearchText(string.Empty, false);
                _IsLoaded = true;
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>Lists the rows whose text holds the search text (every word of it, with the intelligent search).</summary>
        public void funcSearchText(string pSearchText, bool pSearchInteligent)
        {
            string varText = clsFunction.funcGetValue(pSearchText, "").Trim();
            // Here the intelligent search splits the text into words and the plain one matches the
            // whole text; an empty text gives one empty term or no terms, and both let every row
            // through.
            string[] varWordList = pSearchInteligent ? varText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new[] { varText };
            lsvData.BeginUpdate();
            lsvData.Items.Clear();
            foreach (object varRow in _RowList)
            {
                // A property the row's type lacks yields null here, which funcGetValue takes with
                // an empty default, so an unknown name shows blank cells rather than failing.
                string[] varTextList = _PropertyList.Select(p => clsFunction.funcGetValue(varRow.GetType().GetProperty(p)?.GetValue(varRow), "")).ToArray();
                string varRowText = string.Join(" ", varTextList);
                if (varWordList.All(w => varRowText.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    lsvData.Items.Add(new ListViewItem(varTextList) { Tag = varRow });
                }
            }
            lsvData.EndUpdate();
        }

        /// <summary>
        /// The rows here are no documents, so every document action reports nothing done.
        /// </summary>
        public Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst) => Task.FromResult(new List<Document>());
        public Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked) => Task.FromResult(false);
        public Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked) => Task.FromResult(false);
        public Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked) => Task.FromResult(false);
        public Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked) => Task.FromResult(false);
        public Task<bool> funcLoadTagsAsync() => Task.FromResult(false);

        public async Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange)
        {
            return await clsScreenGeral.funcExportToCsvAsync(lsvData, onProgressChange);
        }

        public void funcColapseExpand()
        {
            // Instead of collapsing, sizes each column to its content; calling it again gives the
            // same widths.
            lsvData.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        /// <summary>The rows the tab lists now: the selected ones, or all of them when none is selected.</summary>
        protected List<object> funcGetListedRows()
        {
            // The Tag of each row is the loaded object itself.
            IEnumerable<ListViewItem> varItems = lsvData.SelectedItems.Count > 0 ? lsvData.SelectedItems.Cast<ListViewItem>() : lsvData.Items.Cast<ListViewItem>();
            return varItems.Select(r => r.Tag).ToList();
        }
    }
}
