using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The auditor's tab: the documents in the kept filter's scope, grouped by the status the
    /// analyser gave them, with how many carry each.
    /// </summary>
    public class clsTabAuditor : clsTabListData
    {
        public clsTabAuditor() : base("TabAuditor", "Auditor", new[] { "Status=Análise", "Quant=Documentos" }, funcGetGroupListAsync)
        {
        }

        private static async Task<IEnumerable<object>> funcGetGroupListAsync()
        {
            clsDataFilter varclsDataFilter = new clsDataFilter();
            await varclsDataFilter.funcLoadDataAsync();
            return (await new clsDataDoc().funcGetStatusTotalByFilterAsync(varclsDataFilter))
                .Select(r => new DocAuditGroup { Status = r.ObjectId, Quant = r.QuantNum }).ToList();
        }
    }
}
