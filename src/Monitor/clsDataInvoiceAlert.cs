using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The invoices each invoice banner covered, in the InvoiceAlert table.
    /// </summary>
    public class clsDataInvoiceAlert : clsAbsDataAccess
    {
        public async Task<List<InvoiceAlert>> funcGetListByBannerAsync(string pBannerId)
        {
            return await funcGetByFilter<InvoiceAlert>("IvaBannerId = @pBannerId", pParam: new { pBannerId });
        }

        /// <summary>Records the invoice under the banner; one already recorded counts as done.</summary>
        public async Task<int> funcInsertAsync(InvoiceAlert pObject)
        {
            return await Task.Run(() => funcInsertByObject(typeof(InvoiceAlert), pObject));
        }
    }
}
