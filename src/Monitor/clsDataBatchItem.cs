/*
 * Data access for batch items, the rows that tie one document (Filial and Chave) to a BthId. The
 * batch scan's pending query checks these same two columns, so a document stays out of new batches
 * while its item row exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataBatchItem : clsAbsDataAccess
    {
        public async Task<List<BatchItem>> funcGetListAsync(string pBthId)
        {
            // Items come back ordered by branch and then by key.
            return await base.funcGetByFilter<BatchItem>("BthId = @pBthId", "Filial, Chave", 0, 0, new { pBthId });
        }

        public Task<int> funcInsertAsync(BatchItem pObject)
        {
            return Task.Run(() => base.funcInsertByObject(typeof(BatchItem), pObject));
        }

        public Task<int> funcUpdateAsync(BatchItem pObject)
        {
            return Task.Run(() => base.funcUpdateByObject(typeof(BatchItem), pObject));
        }

        public Task<int> funcDeleteByBatchAsync(string pBthId)
        {
            // Removes every item of the batch in one statement and leaves the head row in place.
            return _clsDataBase.funcExecuteAsync("Delete from BatchItem Where BthId = @pBthId", new { pBthId });
        }
    }
}
