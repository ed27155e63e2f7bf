/*
 * Stores and reads DocQueue rows, which are identified per Filial by an NSUNum. The lookups build
 * quoted filter text, either by Filial and NSUNum or by Filial, DcType and four document keys. The
 * list for a Filial is ordered and paged. funcInsert assigns the next NSUNum for the filial before
 * it inserts, and it counts a constraint failure as a row that already exists. funcInsertByRange
 * repeats that insert for each row.
 */
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    public class clsDataDocQueue : clsAbsDataAccess
    {
        public DocQueue funcGetItemByKey(string pFilial, string pNsuNum)
        {
            try
            {
                string varWhere = "Filial = '" + funcQuote(pFilial) + "'";
                varWhere += " and NsuNum = '" + funcQuote(pNsuNum) + "'";
                // Returns null when no queued row has that Filial and NSUNum.
                return funcGetByFilter<DocQueue>(varWhere, "", 0, 0).Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public DocQueue funcGetItemByDocItem(DocQueue pDocItem)
        {
            try
            {
                // All six of Filial, DcType and DcKey1 to DcKey4 must match, and any null part is
                // compared with '' after funcQuote.
                string varWhere = "Filial = '" + funcQuote(pDocItem.Filial) + "'";
                varWhere += " and DcType = '" + funcQuote(pDocItem.DcType) + "'";
                varWhere += " and DcKey1 = '" + funcQuote(pDocItem.DcKey1) + "'";
                varWhere += " and DcKey2 = '" + funcQuote(pDocItem.DcKey2) + "'";
                varWhere += " and DcKey3 = '" + funcQuote(pDocItem.DcKey3) + "'";
                varWhere += " and DcKey4 = '" + funcQuote(pDocItem.DcKey4) + "'";
                return funcGetByFilter<DocQueue>(varWhere, "", 0, 0).Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<DocQueue> funcGetListByFilial(string pFilial, int pPageSize, long pStart)
        {
            try
            {
                string varWhere = "Filial = '" + funcQuote(pFilial) + "'";
                // A fixed order by Filial and then NSUNum keeps pages from pStart with pPageSize
                // rows consistent between calls.
                string varOrdBy = "Filial ASC, NSUNum ASC";
                return funcGetByFilter<DocQueue>(varWhere, varOrdBy, pPageSize, pStart).Result;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Rows are inserted one at a time. A row that fails for any reason other than a repeated key
        /// stops the loop, and the rows already inserted stay.
        /// </summary>
        public void funcInsertByRange(List<DocQueue> pDocQueueList)
        {
            foreach (var varDocQueue in pDocQueueList)
            {
                this.funcInsert(varDocQueue);
            }
        }
        public int funcInsert(DocQueue pObject)
        {
            int varInt = 0;
            try
            {
                // Overwrites whatever NSUNum the caller set, and changes pObject in place, with
                // the next number for its Filial.
                pObject.NSUNum = funcGetNextId(pObject.Filial);
                varInt = funcInsertByObject(typeof(DocQueue), pObject);
            }
            catch (System.Exception err)
            {
                // Detected only by the message text: a duplicate row is reported as 1, as if it
                // had been inserted, so a batch carries on past it.
                if(err.Message.Contains("constraint failed"))
                {
                    return 1;
                }
                else
                {
                    // Any other failure propagates and ends funcInsertByRange at that row.
                    throw;
                }
            }
            return varInt;
        }
        public int funcDelete(DocQueue pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(DocQueue), pObject);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Null becomes an empty string, and each single quote is doubled so the value stays inside
        /// its quotes.
        /// </summary>
        private static string funcQuote(object pValue)
        {
            return pValue == null ? string.Empty : pValue.ToString().Replace("'", "''");
        }
    }
}
