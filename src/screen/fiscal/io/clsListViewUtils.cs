using System.Windows.Forms;
using Monitor;

namespace screen.fiscal.io
{
    /// <summary>
    /// Keeps what the user did to a list's columns, in the registry settings
    /// clsScreenGeral.funcSetColumnsObjectListView reads back.
    /// </summary>
    public static class clsListViewUtils
    {
        /// <summary>Keeps each shown column's place ("form-list-column-Order") as it is displayed now.</summary>
        public static void funcSaveColumnsOrderAsDisplayed(BrightIdeasSoftware.ObjectListView pListView, string pFormName, bool pLocalMachine)
        {
            foreach (ColumnHeader varColumn in pListView.Columns)
            {
                string varName = clsScreenGeral.funcGetColumnName(varColumn as BrightIdeasSoftware.OLVColumn);
                if (clsFunction.IsEmpty(varName)) { continue; }
                clsFunction.funcSetRegisterValue(pFormName + "-" + pListView.Name + "-" + varName + "-Order", varColumn.DisplayIndex.ToString(), pLocalMachine);
            }
        }
    }
}
