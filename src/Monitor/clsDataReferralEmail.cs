/*
 * Data access for ReferralEmail rows keyed by Email: a single lookup, the full list, insert,
 * update, delete and a row count, all through the shared base class. Filters are SQL text with
 * each single quote in the value doubled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataReferralEmail : clsAbsDataAccess
    {
        public ReferralEmail funcGetItemByKey(string pEmail)
        {
            try
            {
                // An apostrophe in the address, as in o'neil@host, becomes '' so the literal stays
                // whole. A null address gives Email = '' and matches only empty rows.
                var varFilter = "Email = '" + pEmail?.Replace("'", "''") + "'";
                return funcGetByFilter<ReferralEmail>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<ReferralEmail> funcGetList()
        {
            try
            {
                var varFilter = "";
                // An empty filter asks the base for every row, in no stated order.
                return funcGetByFilter<ReferralEmail>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(ReferralEmail pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(ReferralEmail), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(ReferralEmail pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(ReferralEmail), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(ReferralEmail pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(ReferralEmail), pObject);
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                // With empty filter and order, the whole table is counted.
                return await base.funcGetTotalAsync(typeof(ReferralEmail), "", "");
            }
            catch
            {
                throw;
            }
        }
    }
}
