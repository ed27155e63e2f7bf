/*
 * Reads, inserts and deletes DocHeadText rows keyed by Chave through the clsAbsDataAccess helpers.
 * An insert that fails with a message containing constraint failed is counted as one inserted row,
 * so inserting an existing key reports success. Every other error is rethrown.
 */
using System;
using System.Linq;

namespace Monitor
{
    public class clsDataDocHeadText : clsAbsDataAccess
    {

        public DocHeadText funcGetItemByKey(string pChave)
        {
            try
            {
                var strWhere = $"Chave = '{pChave?.Replace("'", "''")}'";
                var varReturnObjects = funcGetByFilter<DocHeadText>(strWhere, "", 0, 0).Result;
                return varReturnObjects.FirstOrDefault();

            }
            catch { throw; }
        }
        public int funcInsert(DocHeadText pObject)
        {
            int Result = 0;
            try
            {
                Result = funcInsertByObject(typeof(DocHeadText), pObject);
            }
            catch (Exception ex)
            {

                // The match is on the exception's message text, so only errors whose message
                // contains exactly constraint failed are turned into a result of 1.
                if (ex.Message.Contains("constraint failed")) { return 1; }
                else { throw; }
            }

            return Result;
        }
        public int funcDelete(DocHeadText pObject)
        {
            try { return funcDeleteByObject(typeof(DocHeadText), pObject); }
            catch { throw; }
        }

    }
}
