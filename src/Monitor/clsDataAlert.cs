/*
 * Data access for Alert rows, built on the filter, insert, update, delete and count helpers of
 * clsAbsDataAccess. Lookups build a WHERE text on CndId and block on the helper's task with
 * .Result, so every method except the count runs synchronously. Each try block rethrows its
 * exception unchanged, so database errors reach the caller as they are.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Monitor
{
    public class clsDataAlert : clsAbsDataAccess
    {
        public Alert funcGetItemByKey(string pCndId)
        {
            try
            {
                // A single quote in the key is doubled so that it stays inside the SQL literal:
                // a'b becomes CndId = 'a''b'. A null key gives CndId = '', because the
                // null-conditional yields null and interpolation turns null into an empty string.
                var strWhere = $"CndId = '{pCndId?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<Alert>(strWhere, "", 0, 0).Result;
                // When several rows share the key, the first returned row is used; with no match
                // the result is null.
                return varReturnObjects.FirstOrDefault();
            }
            catch { throw; }
        }
        public List<Alert> funcGetList() {
            try
            {
                var varReturnObjects = funcGetByFilter<Alert>("", "", 0, 0).Result;
                return varReturnObjects;
            }
            catch { throw; }
        }
        public bool funcExist(string pCndId)
        {
            try
            {
                // The whole row is loaded only to test for null, so this costs the same as
                // funcGetItemByKey.
                if (funcGetItemByKey(pCndId) != null) { return true; }
                return false;
            }
            catch { throw; }
        }
        public int funcInsert(Alert pObject)
        {
            try { return funcInsertByObject(typeof(Alert), pObject); }
            catch { throw; }
        }
        public int funcUpdate(Alert pObject)
        {
            try { return funcUpdateByObject(typeof(Alert), pObject, ""); }
            catch { throw; }
        }
        public int funcDelete(Alert pObject)
        {
            try { return funcDeleteByObject(typeof(Alert), pObject); }
            catch { throw; }
        }
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                // The empty filter and order strings count the whole Alert table.
                var varReturn = await funcGetTotalAsync(typeof(Alert), "", "");
                return varReturn;
            }
            catch { throw; }

        }
    }
}
