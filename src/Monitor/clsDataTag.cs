/*
 * Reads and writes Tag rows through the base data-access class and keeps a list of all tags in a
 * static field shared by every instance. The synchronous lookups put the value into the filter
 * text with single quotes doubled and block on the base call's Result. The async key lookup passes
 * the code as a parameter instead. Only funcGetListAsync(false) replaces the cached list, and only
 * funcResetBufferAsync clears it.
 */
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
                // Doubling quotes keeps the value inside the SQL literal, so O'Neil becomes
                // 'O''Neil'. A null code gives Code = ''.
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
        /// <summary>
        /// The tags kept for every instance until funcResetBufferAsync.
        /// </summary>
        private static List<Tag> _Buffer;

        /// <summary>
        /// pBuffer defaults to false, so a call with no argument always reads the table again. The
        /// caller gets the shared buffer itself, not a copy, so changes made to it show up in later
        /// buffered calls.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Tag>> funcGetListAsync(bool pBuffer = false)
        {
            if (pBuffer && _Buffer != null)
            {
                return _Buffer;
            }
            _Buffer = await base.funcGetByFilter<Tag>("", "");
            return _Buffer;
        }

        /// <summary>Null when no tag has this code (or no code is given).</summary>
        public async System.Threading.Tasks.Task<Tag> funcGetItemByKeyAsync(string pCode)
        {
            // Unlike funcGetItemByKey, which builds Code = '' and can match a row with an empty
            // code, this returns before any query.
            if (string.IsNullOrEmpty(pCode))
            {
                return null;
            }
            return (await base.funcGetByFilter<Tag>("Code = @pCode", "", 0, 0, new { pCode })).FirstOrDefault();
        }

        /// <summary>
        /// Nothing here is awaited. After the buffer is cleared, the next funcGetListAsync(true)
        /// reads the table.
        /// </summary>
        public async System.Threading.Tasks.Task funcResetBufferAsync()
        {
            _Buffer = null;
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
