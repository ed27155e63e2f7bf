/*
 * Looks up and stores Partner rows by Id. clsXMLCTeKey reads a partner this way to take its Name
 * for a document's issuer and taker. Lookups are filter text with doubled single quotes, while
 * funcGetListByFullSqlAsync runs the caller's whole SQL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataPartner : clsAbsDataAccess
    {
        public Partner funcGetItemByKey(string pId)
        {
            try
            {
                var varFilter = "Id = '" + pId?.Replace("'", "''") + "'";
                return funcGetByFilter<Partner>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<Partner> funcGetItemByRoot(string pRootId)
        {
            try
            {
                // The root is matched anywhere in Id, not only at its start. For example,
                // "12345678" finds "12345678000190" and also any Id that holds those digits
                // further on. An empty root gives '%%' and returns every row.
                var varFilter = "Id like '%" + pRootId?.Replace("'", "''") + "%'";
                return funcGetByFilter<Partner>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(Partner pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(Partner), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Partner pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(Partner), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Partner pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(Partner), pObject);
            }
            catch
            {
                throw;
            }
        }
        public async Task<List<Partner>> funcGetListByFullSqlAsync(string pFullSql)
        {
            try
            {
                // The SQL text is passed to the base unchanged.
                return await base.funcGetByFullSqlAsync<Partner>(pFullSql);
            }
            catch
            {
                throw;
            }
        }
    }
}
