/*
 * Reads and changes WebService rows. A single row is matched by WbsIdn, WbsEnv and WbsAut; a list
 * is taken by WbsEnv or by a filter the caller writes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    /// <summary>
    ///     Classe que utiliza o Linq para recuperar os dados do DB.
    /// </summary>
    public class clsDataWebService : clsAbsDataAccess
    {
        public List<WebService> funcGetListByWbsEnv(string pWbsEnv)
        {
            try
            {
                var varFilter = "WbsEnv = '" + pWbsEnv?.Replace("'", "''") + "'";
                return funcGetByFilter<WebService>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public List<WebService> funcGetListBySqlFilter(string pSqlFilter)
        {
            try
            {
                // The filter text goes to the base as given, with no quote doubling, so the caller
                // must write valid SQL for the table.
                return funcGetByFilter<WebService>(pSqlFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public WebService funcGetItemByKey(string pWbsIdn, string pWbsEnv, string pWbsAut)
        {
            try
            {
                // All three fields must match. A null value becomes '' and matches only empty
                // columns.
                var varFilter = "WbsIdn = '" + pWbsIdn?.Replace("'", "''") + "' and WbsEnv = '" + pWbsEnv?.Replace("'", "''") + "' and WbsAut = '" + pWbsAut?.Replace("'", "''") + "'";
                return funcGetByFilter<WebService>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(WebService pObject)
        {
            try
            {
                // Goes through the base class's object update with no filter of its own, unlike
                // TaskAction's update.
                return base.funcUpdateByObject(typeof(WebService), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(WebService pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(WebService), pObject);
            }
            catch
            {
                throw;
            }
        }
        public void funcDeleteRange(List<WebService> pObjectList)
        {
            try
            {
                // One delete per row. An exception ends the loop, and the rows after it are not
                // deleted.
                foreach (var varObj in pObjectList)
                {
                    funcDelete(varObj);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
