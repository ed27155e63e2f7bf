using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataBatchHead : clsAbsDataAccess
    {
        public async Task<List<BatchHead>> funcGetListAsync()
        {
            return await base.funcGetByFilter<BatchHead>("", "BthId");
        }

        public Task<int> funcDeleteAsync(BatchHead pObject)
        {
            return Task.Run(() => base.funcDeleteByObject(typeof(BatchHead), pObject));
        }
    }
}
