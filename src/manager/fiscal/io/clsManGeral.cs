using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;
using System.Windows.Forms;
using screen.fiscal.io.SalesManager;

namespace manager.fiscal.io
{
    /// <summary>
    /// What the main form's actions share.
    /// </summary>
    public class clsManGeral
    {
        /// <summary>
        /// Offers a locked feature: the sales screen with the feature's texts and "Quero
        /// contratar", which sends the user's interest; nothing here unlocks it.
        /// </summary>
        public Task<DialogResult> funcGetSalesActionAsync(IWin32Window pOwner, string pFeatExtId)
        {
            using (frmSalesPayed02 varForm = new frmSalesPayed02(pFeatExtId, string.Empty, string.Empty, true, string.Empty))
            {
                return Task.FromResult(varForm.ShowDialog(pOwner));
            }
        }

        /// <summary>
        /// Moves the documents of the placeholder company to the company of the installation
        /// that the document names (issuer, recipient, taker, sender, dispatcher, receiver or
        /// carrier). Gives each document moved, by its key, as a Document value.
        /// </summary>
        public async Task<Dictionary<string, clsValue>> funcTransferFilialAsync(List<Document> pDocList)
        {
            Dictionary<string, clsValue> varReturnList = new Dictionary<string, clsValue>();
            List<FilialView> varFilialList = await new clsDataFilial().funcGetListAsync(false);
            clsDataDoc varclsDataDoc = new clsDataDoc();
            foreach (Document varDoc in pDocList.Where(r => clsFunction.IsEqual(r.Filial, clsDataGeral.funcGetFilialDummnyIdnt())))
            {
                string[] varIdList = { varDoc.EmitID, varDoc.DestinID, varDoc.TomaID, varDoc.RemeteID, varDoc.ExpediID, varDoc.RecebeID, varDoc.TranspID };
                FilialView varFilial = varFilialList.FirstOrDefault(r => varIdList.Any(id => clsFunction.IsEqual(id, r.CNPJ)));
                if (varFilial == null || varclsDataDoc.funcGetItemByKey(varFilial.CNPJ, varDoc.Chave) != null) { continue; }

                varclsDataDoc.funcDelete(varDoc);
                varDoc.Filial = varFilial.CNPJ;
                varclsDataDoc.funcInsert(varDoc);
                varReturnList[varDoc.Chave] = new clsValue(nameof(Document), varDoc);
            }
            return varReturnList;
        }

        /// <summary>
        /// Keeps the Run entry in step with the configuration: NotAutoStartup empty or "N" adds
        /// it, any other value removes it. The result carries NotAutoStartup as read.
        /// </summary>
        public static async Task<clsReturn> funcSetAutoStartupAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                Configuration varConfig = await new clsDataConfig().funcGetItemByKeyAsync();
                string varNotAutoStartup = clsFunction.funcGetValue(varConfig?.NotAutoStartup);
                if (clsFunction.IsEqual(varNotAutoStartup, "", "N", false))
                {
                    clsStartUpManager.AddApplicationToStartup();
                }
                else
                {
                    clsStartUpManager.RemoveApplicationFromStartup();
                }
                varclsReturnFunc.AddValue(new clsValue("NotAutoStartup", varNotAutoStartup));
                varclsReturnFunc.ActionDone = clsStartUpManager.HasAutoStartup() == clsFunction.IsEqual(varNotAutoStartup, "", "N", false);
            }
            catch (System.Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Whether this workstation scans the SEFAZ itself: always without a fiscal server, and
        /// on the fiscal server; on the other workstations only for a company (pFilial) whose
        /// certificate is an A3 (a card or token on this workstation, which the server cannot use).
        /// </summary>
        public static async Task<bool> funcMustScanLocalAsync(bool pHasFiscalServer, Filial pFilial = null)
        {
            if (!pHasFiscalServer) return true;
            if (await new srv.fiscal.io.clsWorkProcService().funcIsFiscalServerAsync()) return true;
            return pFilial != null && clsFunction.IsEqual(pFilial.CertifType, "A3");
        }
}
}
