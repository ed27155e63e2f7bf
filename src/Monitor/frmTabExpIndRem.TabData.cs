using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The report as a tab of clsTabManager: its page is the form itself, named for the feature.
    /// </summary>
    public partial class frmTabExpIndRem : intDocTabData
    {
        private bool _IsLoaded;
        private bool _IsFilterRead;
        /// <summary>Done once Load has filled the view and unit choices the loading reads.</summary>
        private readonly TaskCompletionSource<bool> _FormLoaded = new TaskCompletionSource<bool>();

        public string TabName => clsTabManager.funcGetTabName(_FeatExtId);
        public Color TabColor => _ColumnColor;

        public bool IsLoaded() => _IsLoaded;
        public bool IsLocked() => funcIsLocked();
        public bool ShowSumary() => lsvData.Items.Count > 0;
        public TabPage funcGetTabPage() => clsTabManager.funcGetFormTabPage(this, TabName);
        public void funcResetLoadStatus() => _IsLoaded = false;

        /// <summary>
        /// Loads the rows for the filter (the last one, or the toolbar's scope when there is none
        /// yet) once the form's page is shown and its Load is done.
        /// </summary>
        async Task<clsReturn> intDocTabData.funcLoadDataAsync(clsDataFilter pclsDataFilter)
        {
            funcGetTabPage();
            await _FormLoaded.Task;
            if (pclsDataFilter == null && !_IsFilterRead)
            {
                await _clsDataFilter.funcLoadDataAsync();
                _IsFilterRead = true;
            }
            clsReturn varclsReturn = await funcLoadDataAsync(pclsDataFilter ?? _clsDataFilter);
            _IsLoaded = !varclsReturn.HasError;
            return varclsReturn;
        }
    }
}
