/*
 * Reads Estado rows through the shared data-access base class. It can return one state by its
 * Code, or the whole table either synchronously or as a task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    ///     Classe que utiliza o Linq para recuperar os dados do DB.
    /// </summary>
    public class clsDataEstado : clsAbsDataAccess
    {
        public Estado funcGetItemByKey(string pCode)
        {
            try
            {
                var varFilter = "Code = '" + pCode?.Replace("'", "''") + "'";
                // Result blocks until the base query finishes. When no row has the Code,
                // FirstOrDefault gives null.
                return base.funcGetByFilter<Estado>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the task of funcGetByFilterAsync without awaiting it, so both async methods
        /// yield the same full list.
        /// </summary>
        public Task<List<Estado>> funcGetListAsync()
        {
            return funcGetByFilterAsync();
        }
        public List<Estado> funcGetList()
        {
            try
            {
                var varFilter = "";
                return base.funcGetByFilter<Estado>(varFilter, "").Result.Cast<Estado>().ToList();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>Every state.</summary>
        public async System.Threading.Tasks.Task<List<Estado>> funcGetByFilterAsync()
        {
            return await base.funcGetByFilter<Estado>();
        }
    }
}
