using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataDoc : clsAbsDataAccess
    {
        /// <summary>
        /// The same key may exist under several branches, so the branch is part of the lookup.
        /// </summary>
        public Document funcGetItemByKey(string pFilial, string pChave)
        {
            try
            {
                var filterTmp = $"Filial = '{pFilial?.Replace("'", "''")}'";
                filterTmp += $" and Chave = '{pChave?.Replace("'", "''")}'";
                var lstTmp = base.funcGetByFilter<Document>(filterTmp, "").Result.FirstOrDefault();
                return lstTmp;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Ignores the branch and returns the first match among possibly several rows.
        /// </summary>
        public Document funcGetItemByChave(string pChave)
        {
            try
            {
                var filterTmp = $"Chave = '{pChave?.Replace("'", "''")}'";
                var lstTmp = base.funcGetByFilter<Document>(filterTmp, "").Result.FirstOrDefault();
                return lstTmp;
            }
            catch
            {
                throw;
            }
        }
        public List<Document> funcGetListByChave(string pChave)
        {
            try
            {
                var filterTmp = $"Chave = '{pChave?.Replace("'", "''")}'";
                var lstTmp = base.funcGetByFilter<Document>(filterTmp, "").Result;
                return lstTmp;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// A fixed order keeps pages stable between calls, so pStart can move forward without
        /// skipping or repeating rows.
        /// </summary>
        public List<Document> funcGetListByFilial(string pFilial, int pPageSize, long pStart)
        {
            try
            {
                var varFilter = "Filial = '" + pFilial?.Replace("'", "''") + "'";
                var varOrder = "Filial ASC, Chave ASC";
                return base.funcGetByFilter<Document>(varFilter, varOrder, pPageSize, pStart).Result;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The SQL text is run exactly as given, with no escaping applied.
        /// </summary>
        public async Task<List<Document>> funcGetListByFullSqlAsync(string pFullSql)
        {
            try
            {
                return await base.funcGetByFullSqlAsync<Document>(pFullSql);
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(Document pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(Document), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Document pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(Document), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Document pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(Document), pObject);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Removes every document of the branch in one statement.
        /// </summary>
        public int funcDeleteByFilial(string pCNPJFilial)
        {
            try
            {
                var varFilter = "Filial = '" + pCNPJFilial?.Replace("'", "''") + "'";
                return base.funcDeleteByFilter(typeof(Document), varFilter);
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalAsync(string pModel)
        {
            try
            {
                var varFilter = "Model = '" + pModel?.Replace("'", "''") + "'";
                return await base.funcGetTotalAsync(typeof(Document), varFilter, "");
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                return await base.funcGetTotalAsync(typeof(Document), "", "");
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// pStrSql is used as the filter as given, so its values must already be escaped.
        /// </summary>
        public async Task<long> funcGetTotalBySql(string pStrSql)
        {
            try
            {
                return await base.funcGetTotalAsync(typeof(Document), pStrSql, "");
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The field names and SQL text are passed through unchanged to the aggregate query.
        /// </summary>
        public async Task<DataResume> funcGetQuantValueByFullSqlAsync(string pFldQuant, string pFldValue, string pStrSql)
        {
            try
            {
                return await base.funcGetQuantValueAsync(pFldQuant, pFldValue, pStrSql);
            }
            catch
            {
                throw;
            }
        }
    }
}
