/*
 * Reads and writes the table that links partners to companies, filtering on the Partner and Filial
 * columns with single quotes doubled in each value. funcSavePartnerFilial calls funcGetItemByKey
 * first and inserts a link only when none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Monitor.clsAbsDataAccess;

namespace Monitor
{
    public class clsDataPartnerFilial : clsAbsDataAccess
    {
        #region Methods

        /// <summary>
        /// Doubles single quotes and treats null as empty, so a'b is embedded as a''b.
        /// </summary>
        private static string funcQuote(string pValue)
        {
            return (pValue ?? string.Empty).Replace("'", "''");
        }

        public PartnerFilial funcGetItemByKey(string pPartner, string pFilial)
        {
            try
            {
                string xFilter = "Partner = '" + funcQuote(pPartner) + "'";
                xFilter = xFilter + " and Filial = '" + funcQuote(pFilial) + "'";
                // Returns the first matching link, or null when none matches.
                return funcGetByFilter<PartnerFilial>(xFilter, "", 0, 0).Result.FirstOrDefault();

            }
            catch
            {
                throw;
            }
        }

        public List<PartnerFilial> funcGetListByPartner(string pPartner)
        {
            try
            {
                string xFilter = "Partner = '" + funcQuote(pPartner) + "'";
                return funcGetByFilter<PartnerFilial>(xFilter, "", 0, 0).Result;

            }
            catch
            {
                throw;
            }
        }

        public List<PartnerFilial> funcGetListByFilial(string pFilial)
        {
            try
            {
                string xFilter = "Filial = '" + funcQuote(pFilial) + "'";
                return funcGetByFilter<PartnerFilial>(xFilter, "", 0, 0).Result;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts without a duplicate check, so callers look up the pair first.
        /// </summary>
        public int funcInsert(PartnerFilial pObject)
        {
            try
            {
                return funcInsertByObject(typeof(PartnerFilial), pObject);
            }
            catch
            {
                throw;
            }
        }

        public int funcUpdate(PartnerFilial pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(PartnerFilial), pObject, "");
            }
            catch
            {
                throw;
            }
        }

        public int funcDelete(PartnerFilial pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(PartnerFilial), pObject);
            }
            catch
            {
                throw;
            }
        }

        #endregion Methods
    }
}
