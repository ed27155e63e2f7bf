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
        /// <summary>
        /// Number and summed value of the documents that carry at least one of the given analyser
        /// statuses (DocStatus rows of the same filial and key); a document with two of them
        /// counts once. Valor is kept with a decimal comma, e.g. "1234,56", so it is summed with
        /// the comma read as a point. No status gives zero.
        /// </summary>
        public async Task<DataResume> funcGetQuantValueByStatusAsync(List<string> pStatusList)
        {
            try
            {
                if (pStatusList == null || pStatusList.Count == 0)
                {
                    return new DataResume();
                }

                var varParam = new Dapper.DynamicParameters();
                for (int i = 0; i < pStatusList.Count; i++)
                {
                    varParam.Add("pStatus" + i, pStatusList[i]);
                }
                string varStatusIn = string.Join(", ", pStatusList.Select((r, i) => "@pStatus" + i));

                // On PostgreSQL the base class turns "sum(Document.valor)" into a decimal cast of
                // the replaced text; the other engines convert the replaced text themselves.
                string varSumValor = "sum(replace(Document.valor, ',', '.'))";
                if (_clsDataBase.funcGetDbaType().Equals("POSTGRESQL"))
                {
                    varSumValor = "sum(Document.valor)";
                }

                string varFullSql = "Select count(*) as Quant, coalesce(" + varSumValor + ", 0) as Value from Document";
                varFullSql += " Where exists (Select 1 from DocStatus Where DocStatus.Filial = Document.Filial";
                varFullSql += " and DocStatus.Chave = Document.Chave and DocStatus.Status in (" + varStatusIn + "))";

                return await base.funcGetQuantValueAsync("Quant", "Value", varFullSql, varParam);
            }
            catch
            {
                throw;
            }
        }
    }
}
