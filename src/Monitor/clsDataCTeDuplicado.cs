using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataCTeDuplicado : clsAbsDataAccess
    {
        /// <summary>The select run with its parameters, at most pLimit rows (none: all).</summary>
        public async Task<List<DocCTeDuplicado>> funcGetListByFullSqlAsync(string pFullSql, long pLimit, object pParam = null)
        {
            return await base.funcGetByFullSqlAsync<DocCTeDuplicado>(pFullSql + (pLimit > 0 ? " LIMIT " + pLimit : ""), pParam);
        }
    }
}
