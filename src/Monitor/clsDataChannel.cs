/*
 * Reads and writes Channel rows through the base class's filtered-query and object insert, update
 * and delete helpers. Each lookup builds a WHERE text (by ID, or by a Proposal of RECEIV or
 * SENDER) and passes it with an empty ordering and a zero page size and start. The synchronous
 * methods block on the returned task's Result, and the Async versions await it. Only
 * funcGetSenderListByKeyAsync sends its value as a parameter object instead of text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataChannel : clsAbsDataAccess
    {
        public Channel funcGetItemByKey(string pID)
        {
            try
            {
                // funcQuote doubles single quotes, so the ID O'Neil becomes 'O''Neil' in the
                // filter.
                string varWhere = "ID = '" + funcQuote(pID) + "'";
                // FirstOrDefault yields null when no row matches the ID.
                return funcGetByFilter<Channel>(varWhere, "", 0, 0).Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<Channel> funcGetList()
        {
            try
            {
                // No filter text here, unlike the other lookups, which pass a WHERE condition with
                // the same empty ordering and zero paging.
                return funcGetByFilter<Channel>("", "", 0, 0).Result;
            }
            catch
            {
                throw;
            }
        }
        public List<Channel> funcGetReceivList()
        {
            try
            {
                // Matches the literal Proposal value RECEIV, so the spelling must agree with what
                // is stored.
                string varWhere = "Proposal = 'RECEIV'";
                return funcGetByFilter<Channel>(varWhere, "", 0, 0).Result;
            }
            catch
            {
                throw;
            }
        }
        public List<Channel> funcGetSenderList()
        {
            try
            {
                string varWhere = "Proposal = 'SENDER'";
                return funcGetByFilter<Channel>(varWhere, "", 0, 0).Result;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Same rows as funcGetReceivList, awaiting the query instead of blocking on it.
        /// </summary>
        public async Task<List<Channel>> funcGetReceivListAsync()
        {
            try
            {
                string varWhere = "Proposal = 'RECEIV'";
                return await funcGetByFilter<Channel>(varWhere, "", 0, 0);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Same rows as funcGetSenderList, awaiting the query instead of blocking on it.
        /// </summary>
        public async Task<List<Channel>> funcGetSenderListAsync()
        {
            try
            {
                string varWhere = "Proposal = 'SENDER'";
                return await funcGetByFilter<Channel>(varWhere, "", 0, 0);
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(Channel pObject)
        {
            try
            {
                // The Channel type is passed explicitly so the base helper maps the object's
                // properties to that table; the helper's return value is passed through unchanged.
                return funcInsertByObject(typeof(Channel), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Channel pObject)
        {
            try
            {
                // The empty third argument is forwarded as is to the base update helper.
                return funcUpdateByObject(typeof(Channel), pObject, "");
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Channel pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(Channel), pObject);
            }
            catch
            {
                throw;
            }
        }
        private static string funcQuote(object pValue)
        {
            // Null becomes an empty string, so a null ID is compared with ''.
            return pValue == null ? string.Empty : pValue.ToString().Replace("'", "''");
        }

        /// <summary>The sender channel of the integrations menu's item (its ID), in a list.</summary>
        public async Task<List<Channel>> funcGetSenderListByKeyAsync(string pID)
        {
            // The ID travels in the anonymous object as @ID instead of being spliced into the
            // text, so funcQuote is not applied to it.
            return await funcGetByFilter<Channel>("Proposal = 'SENDER' AND ID = @ID", "", 0, 0, new { ID = pID });
        }
    }
}
