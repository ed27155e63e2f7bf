using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    public class clsDataTag : clsAbsDataAccess
    {
        /// <summary>
        /// Returns null when no tag has this code.
        /// </summary>
        public Tag funcGetItemByKey(string pCode)
        {
            try
            {
                string varFilter = "Code = '" + pCode?.Replace("'", "''") + "'";
                return base.funcGetByFilter<Tag>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public Tag funcGetItemByName(string pName)
        {
            try
            {
                // Filters on the Nome column; the first match is returned when several tags share
                // a name.
                string varFilter = "Nome = '" + pName?.Replace("'", "''") + "'";
                return base.funcGetByFilter<Tag>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<Tag> funcGetList()
        {
            try
            {
                // An empty filter returns every tag.
                return base.funcGetByFilter<Tag>("", "").Result;
            }
            catch
            {
                throw;
            }
        }
        public async System.Threading.Tasks.Task<List<Tag>> funcGetListAsync()
        {
            return await base.funcGetByFilter<Tag>("", "");
        }
        public int funcInsert(Tag pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(Tag), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Tag pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(Tag), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Tag pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(Tag), pObject);
            }
            catch
            {
                throw;
            }
        }
    }
}
