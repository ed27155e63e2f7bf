/*
 * Reads, inserts and deletes DocLink rows, each linking a DocKey to a RefKey. The lists can be
 * queried by either key. The synchronous lookups splice the key into the SQL with its quotes
 * doubled, while the async lookups pass it as a Dapper parameter. An insert that fails with
 * constraint failed in its message counts as one row, and every other error is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    public class clsDataDocLink : clsAbsDataAccess
    {

        public List<DocLink> funcGetListByDocKey(string pDocKey)
        {
            try
            {
                // Quotes are doubled so a key like a'b stays inside the literal; a null key
                // filters on DocKey = ''.
                var strWhere = $"DocKey = '{pDocKey?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<DocLink>(strWhere, "",0,0).Result;
                return varReturnObjects;

            }
            catch { throw; }
        }
        public List<DocLink> funcGetListRefKey(string pRefKey)
        {
            try
            {
                var strWhere = $"RefKey = '{pRefKey?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<DocLink>(strWhere, "", 0, 0).Result;
                return varReturnObjects;

            }
            catch { throw; }
        }
        /// <summary>The links of the documents of those keys.</summary>
        public async System.Threading.Tasks.Task<List<DocLink>> funcGetListByDocKeyListAsync(List<string> pKeyList)
        {
            // Dapper expands the list into one parameter per key, giving DocKey in (@pKeyList1,
            // @pKeyList2, …).
            return await funcGetByFilter<DocLink>("DocKey in @pKeyList", "", 0, 0, new { pKeyList });
        }

        public int funcInsert(DocLink pObject)
        {
            int Result = 0;
            try
            {
                Result = funcInsertByObject(typeof(DocLink), pObject);
            }
            catch (Exception ex)
            {

                // A constraint failure, such as a link that already exists, is reported as one
                // inserted row instead of an error.
                if (ex.Message.Contains("constraint failed")) { return 1; }
                else { throw; }
            }

            return Result;
        }
        public int funcDelete(DocLink pObject)
        {
            try { return funcDeleteByObject(typeof(DocLink), pObject); }
            catch { throw; }
        }

        public async System.Threading.Tasks.Task<List<DocLink>> funcGetListByDocKeyAsync(string pDocKey)
        {
            // Unlike funcGetListByDocKey, a null key is passed as a null parameter, and DocKey =
            // NULL matches no row.
            return await funcGetByFilter<DocLink>("DocKey = @DocKey", "", 0, 0, new { DocKey = pDocKey });
        }
    }
}
