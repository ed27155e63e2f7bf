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

        /// <summary>
        /// The analyser's groups to send (frmExcelErrorSend mails them), in the result's object
        /// "varAuditGroup": pGroupList, or without it the groups the tab lists (the selected ones,
        /// if any). With no group the list is empty and the result warns.
        /// </summary>
        public clsReturn funcSendDocs(List<DocAuditGroup> pGroupList)
        {
            clsReturn varclsReturn = new clsReturn();
            List<DocAuditGroup> varGroupList = pGroupList ?? funcGetListedRows().OfType<DocAuditGroup>().ToList();
            if (varGroupList.Count == 0)
            {
                varclsReturn.AddMessage(new clsMessage("W", "0001", "O auditor não tem grupos de análise para enviar."));
            }
            varclsReturn.AddValue(new clsValue("varAuditGroup", varGroupList));
            return varclsReturn;
        }
    }
}
