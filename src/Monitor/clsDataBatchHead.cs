/*
 * Data access for batch heads. Each method wraps one clsAbsDataAccess call, in Task.Run where the
 * base call is synchronous. funcInsertAsync keeps a separate counter for each batch type, and the
 * batch scan relies on that type prefix when it filters heads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataBatchHead : clsAbsDataAccess
    {
        public async Task<List<BatchHead>> funcGetListAsync()
        {
            // An empty filter returns every head, ordered by BthId as text.
            return await base.funcGetByFilter<BatchHead>("", "BthId");
        }

        public Task<int> funcDeleteAsync(BatchHead pObject)
        {
            return Task.Run(() => base.funcDeleteByObject(typeof(BatchHead), pObject));
        }

        public async Task<BatchHead> funcGetItemByKeyAsync(string pBthId)
        {
            // Returns null when no head has this id.
            return (await base.funcGetByFilter<BatchHead>("BthId = @pBthId", "", 0, 0, new { pBthId })).FirstOrDefault();
        }

        /// <summary>A new batch of pItems items, numbered by its type's counter: TYPE-000001.</summary>
        public Task<BatchHead> funcInsertAsync(string pBthType, long pItems)
        {
            // For example, a next counter value of 7 for type WEB gives BthId WEB-000007. The item
            // count is stored as text, which is why the scan converts it back before comparing.
            return Task.Run(() =>
            {
                BatchHead varBatchHead = new BatchHead
                {
                    BthId = pBthType + "-" + clsFunction.funcConvStrToLong(base.funcGetNextId("BatchHead-" + pBthType)).ToString("000000"),
                    BthItems = pItems.ToString()
                };
                base.funcInsertByObject(typeof(BatchHead), varBatchHead);
                return varBatchHead;
            });
        }

        public Task<int> funcUpdateAsync(BatchHead pObject)
        {
            return Task.Run(() => base.funcUpdateByObject(typeof(BatchHead), pObject));
        }
    }
}
