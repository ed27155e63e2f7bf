/*
 * Reads, inserts and deletes DocStatus rows, which are identified by Filial, Chave and Status.
 * Lookups splice the values into the SQL with their quotes doubled, and a null value compares
 * against ''. The async lookup only moves the synchronous one onto the thread pool. An insert that
 * fails with constraint failed in its message returns 1, and every other error is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataDocStatus : clsAbsDataAccess
    {
        public DocStatus funcGetItemByKey(string pFilial, string pChave, string pStatus)
        {
            try
            {
                // All three parts of the key must match; for example, Filial 01, Chave K and
                // Status S yields at most the row with that combination.
                var strWhere = $"Filial = '{pFilial?.Replace("'", "''")}' AND Chave  = '{pChave?.Replace("'", "''")}' AND Status = '{pStatus?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<DocStatus>(strWhere, "", 0, 0).Result;
                return varReturnObjects.FirstOrDefault();

            }
            catch { throw; }
        }
        public DocStatus funcGetItemByKeyStat(string pChave, string pStatus)
        {
            try
            {
                // Filial is not part of this filter, so when several Filial values share Chave and
                // Status, the first row returned is used.
                var strWhere = $"Chave  = '{pChave?.Replace("'", "''")}' AND Status = '{pStatus?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<DocStatus>(strWhere, "", 0, 0).Result;
                return varReturnObjects.FirstOrDefault();

            }
            catch { throw; }
        }
        public Task<DocStatus> funcGetItemByKeyStatAsync(string pChave, string pStatus)
        {
            // Runs the blocking lookup on a thread-pool thread so the caller can await it; no
            // database call is asynchronous here.
            return Task.Run(() => funcGetItemByKeyStat(pChave, pStatus));
        }
        public int funcInsert(DocStatus pObject)
        {
            int Result = 0;
            try
            {
                Result = funcInsertByObject(typeof(DocStatus), pObject);
                return Result;
            }
            catch (Exception ex)
            {

                // A constraint failure, such as a duplicate key, sets the result to 1 as if the
                // row had been inserted.
                if (ex.Message.Contains("constraint failed")) { Result = 1; }
                else { throw; }
            }

            return Result;
        }
        public List<DocStatus> funcGetListByStatus(string pStatus)
        {
            try
            {
                // Returns every DocStatus row with that status, across all Filial and Chave
                // values.
                var strWhere = $"Status = '{pStatus?.Replace("'", "''")}'";
                var returnObjects = funcGetByFilter<DocStatus>(strWhere, "", 0, 0).Result;
                return returnObjects;

            }
            catch { throw; }
        }
        public int funcDelete(DocStatus pObject)
        {
            try { return funcDeleteByObject(typeof(DocStatus), pObject); }
            catch { throw; }
        }

    }
}
