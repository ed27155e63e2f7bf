using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// One tab of the main form's tabContent, kept by clsTabManager: its page, its documents and
    /// what the toolbar does with them.
    /// </summary>
    public interface intDocTabData
    {
        event EventTabManagerHandler EventTabManager;

        string TabName { get; }
        Color TabColor { get; }

        bool IsLoaded();
        bool IsLocked();
        bool ShowSumary();
        TabPage funcGetTabPage();
        int funcGetTotalDocs();
        decimal funcGetTotalValue();
        Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter = null);
        void funcSearchText(string pSearchText, bool pSearchInteligent);
        Task<List<Document>> funcGetDocListAsync(bool pFocused, bool pChecked, bool pSyncFromDbaFirst);
        Task<bool> funcRefreshItensAsync(bool pFocused, bool pChecked);
        Task<bool> funcSetTagAsync(string pTagCode, bool pFocused, bool pChecked);
        Task<bool> funcSetDocNoteAsync(bool pFocused, bool pChecked);
        Task<bool> funcRemoveDocNoteAsync(bool pFocused, bool pChecked);
        Task<bool> funcLoadTagsAsync();
        Task<clsReturn> funcExportToExcelAsync(Action<decimal> onProgressChange);
        void funcColapseExpand();
        void funcResetLoadStatus();
    }

    /// <summary>
    /// A tab whose export runs on its own data, so the main form does not ask for selected
    /// documents first.
    /// </summary>
    public interface intSkipDocCheck
    {
    }
}
