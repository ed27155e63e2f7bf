/*
 * Data access for Installer rows keyed by ItrId, built on the filter, insert, update, delete and
 * count helpers of clsAbsDataAccess. The lookups splice the key into a WHERE text with its quotes
 * doubled and block on the helper's task, so every method except the count runs synchronously.
 * Each try block rethrows its exception unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Monitor
{
    public class clsDataInstaller : clsAbsDataAccess
    {
        public Installer funcGetItemByKey(string pItrId)
        {
            try
            {
                // A null key compares against ''; a key such as a'b becomes ItrId = 'a''b'. With
                // several matches, the first returned row is used.
                var strWhere = $"ItrId = '{pItrId?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<Installer>(strWhere, "", 0, 0).Result;
                return varReturnObjects.FirstOrDefault();
            }
            catch { throw; }
        }
        public List<Installer> funcGetList() {
            try
            {
                var varReturnObjects = funcGetByFilter<Installer>("", "", 0, 0).Result;
                return varReturnObjects;
            }
            catch { throw; }
        }
        public bool funcExist(string pLtrId)
        {
            try
            {
                // The value is used as the ItrId key; the whole row is loaded only to test it for
                // null.
                if (funcGetItemByKey(pLtrId) != null) { return true; }
                return false;
            }
            catch { throw; }
        }
        public int funcInsert(Installer pObject)
        {
            try { return funcInsertByObject(typeof(Installer), pObject); }
            catch { throw; }
        }
        public int funcUpdate(Installer pObject)
        {
            try { return funcUpdateByObject(typeof(Installer), pObject, ""); }
            catch { throw; }
        }
        public int funcDelete(Installer pObject)
        {
            try { return funcDeleteByObject(typeof(Installer), pObject); }
            catch { throw; }
        }
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                // The empty filter and order strings count every Installer row.
                var varReturn = await funcGetTotalAsync(typeof(Installer), "", "");
                return varReturn;
            }
            catch { throw; }

        }
    }
}
