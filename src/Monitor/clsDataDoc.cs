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
        /// <summary>The select run with its parameters, at most pLimit rows (none: all).</summary>
        public async Task<List<Document>> funcGetListByFullSqlAsync(string pFullSql, long pLimit, object pParam = null)
        {
            return await base.funcGetByFullSqlAsync<Document>(pFullSql + (pLimit > 0 ? " LIMIT " + pLimit : ""), pParam);
        }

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
        /// <summary>The stored documents of those access keys, of any company.</summary>
        public async Task<List<Document>> funcGetListByKeyListAsync(List<string> pKeyList)
        {
            return await base.funcGetByFilter<Document>("Chave in @pKeyList", "", 0, 0, new { pKeyList });
        }
        public async Task<Document> funcGetItemByKeyAsync(string pFilial, string pChave)
        {
            return await Task.Run(() => funcGetItemByKey(pFilial, pChave));
        }
        /// <summary>How many companies keep a document of the access key.</summary>
        public async Task<long> funcGetTotalByDocKeyAsync(string pChave)
        {
            return (await base.funcGetByFilter<Document>("Chave = @pChave", "", 0, 0, new { pChave })).Count;
        }
        public async Task<int> funcDeleteAsync(Document pObject)
        {
            return await Task.Run(() => funcDelete(pObject));
        }
        /// <summary>The documents' access keys, each once.</summary>
        public List<string> funcGetDocKeyList(List<Document> pDocList)
        {
            return pDocList.Select(r => r.Chave).Distinct().ToList();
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

        /// <summary>
        /// The documents a tab lists: those of the filter's companies, models and access keys whose date
        /// (the filter's DateType) lies in its range, and, for a report feature, that carry one of
        /// its analyser statuses, as must the audit statuses checked in the tree; newest first, at most pLimit (0 for no limit). Dates are kept as
        /// yyyy.MM.dd, so the range is compared as text.
        /// </summary>
        public async Task<List<Document>> funcGetListByFilterAsync(clsDataFilter pclsDataFilter, List<string> pStatusList, int pLimit)
        {
            var varParam = new Dapper.DynamicParameters();
            string varFilter = funcGetFilterSql(pclsDataFilter, pStatusList, varParam);
            return await base.funcGetByFilter<Document>(varFilter, (pclsDataFilter.DateType == "DtEmi" ? "DtEmi" : "DtAut") + " DESC, Chave ASC", pLimit, 0, varParam);
        }

        /// <summary>
        /// How many documents of the filter carry each analyser status: ObjectId the status,
        /// QuantNum the documents.
        /// </summary>
        public async Task<List<clsObjData>> funcGetStatusTotalByFilterAsync(clsDataFilter pclsDataFilter)
        {
            var varParam = new Dapper.DynamicParameters();
            string varFilter = funcGetFilterSql(pclsDataFilter, null, varParam);
            string varFullSql = "Select Status as ObjectId, count(*) as QuantNum from DocStatus Where exists (Select 1 from Document Where Document.Filial = DocStatus.Filial and Document.Chave = DocStatus.Chave"
                + (string.IsNullOrEmpty(varFilter) ? "" : " and " + varFilter) + ") Group By Status Order By Status";
            return (await _clsDataBase.funcQueryAsync<clsObjData>(varFullSql, varParam)).ToList();
        }

        /// <summary>
        /// The select of funcGetListByFilterAsync, its values put in pParam: the columns asked of the
        /// documents of the filter that carry one of the statuses, newest first.
        /// </summary>
        public string funcGetSqlByFilter(clsDataFilter pclsDataFilter, List<string> pStatusList, Dapper.DynamicParameters pParam, string pColumns = "*")
        {
            string varFilter = funcGetFilterSql(pclsDataFilter, pStatusList, pParam);
            return "Select " + pColumns + " from Document" + (string.IsNullOrEmpty(varFilter) ? "" : " Where " + varFilter)
                + " Order By " + (pclsDataFilter.DateType == "DtEmi" ? "DtEmi" : "DtAut") + " DESC, Chave ASC";
        }

        private string funcGetFilterSql(clsDataFilter pclsDataFilter, List<string> pStatusList, Dapper.DynamicParameters varParam)
        {
            var varWhere = new List<string>();
            string varDateField = pclsDataFilter.DateType == "DtEmi" ? "DtEmi" : "DtAut";
            foreach (var varBound in new[] { (Date: pclsDataFilter.BeginDate, Operator: " >= @pBegin", Name: "pBegin"), (Date: pclsDataFilter.EndDate, Operator: " <= @pEnd", Name: "pEnd") })
            {
                DateTime varDate;
                if (DateTime.TryParseExact(clsFunction.funcGetValue(varBound.Date, ""), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out varDate))
                {
                    varWhere.Add("Document." + varDateField + varBound.Operator);
                    varParam.Add(varBound.Name, varDate.ToString("yyyy.MM.dd"));
                }
            }
            varWhere.Add(funcGetInFilter("Document.Filial", "pFil", pclsDataFilter.FilialList.Select(r => r.CNPJ).ToList(), varParam));
            varWhere.Add(funcGetInFilter("Document.Chave", "pKey", pclsDataFilter.DocKeyList, varParam));
            varWhere.Add(funcGetInFilter("Document.Model", "pModel", pclsDataFilter.ModelList, varParam));
            varWhere.Add(funcGetStatusFilter("pStatus", pStatusList, varParam));
            varWhere.Add(funcGetStatusFilter("pAudit", pclsDataFilter.AuditStatusList, varParam));
            return string.Join(" and ", varWhere.Where(r => !string.IsNullOrEmpty(r)));
        }

        /// <summary>The document carries one of the statuses; empty for none.</summary>
        private static string funcGetStatusFilter(string pName, List<string> pStatusList, Dapper.DynamicParameters pParam)
        {
            string varStatusIn = funcGetInFilter("DocStatus.Status", pName, pStatusList, pParam);
            return string.IsNullOrEmpty(varStatusIn) ? string.Empty : "exists (Select 1 from DocStatus Where DocStatus.Filial = Document.Filial and DocStatus.Chave = Document.Chave and " + varStatusIn + ")";
        }

        /// <summary>"pField in (@p0, @p1, ...)" with the values as parameters; empty for no value.</summary>
        private static string funcGetInFilter(string pField, string pName, List<string> pValueList, Dapper.DynamicParameters pParam)
        {
            if (pValueList == null || pValueList.Count == 0) { return string.Empty; }
            for (int i = 0; i < pValueList.Count; i++)
            {
                pParam.Add(pName + i, pValueList[i]);
            }
            return pField + " in (" + string.Join(", ", pValueList.Select((r, i) => "@" + pName + i)) + ")";
        }

        /// <summary>The stored documents of the list (by company and key), read again; those no longer stored are left out.</summary>
        public async Task<List<Document>> funcGetSyncListByListAsync(List<Document> pDocList)
        {
            return await Task.Run(() => pDocList.Select(r => funcGetItemByKey(r.Filial, r.Chave)).Where(r => r != null).ToList());
        }

        /// <summary>
        /// The gaps in the numbering of the companies' own documents, for each company, model and
        /// series: the numbers between two stored ones that are not stored.
        /// </summary>
        public async Task<List<DocJump>> funcGetNumberJumpListAsync()
        {
            List<DocJump> varJumpList = new List<DocJump>();
            List<Document> varDocList = await base.funcGetByFilter<Document>("Emitida = @pEmitida", "", 0, 0, new { pEmitida = "X" });
            foreach (var varGroup in varDocList.GroupBy(r => new { r.Filial, r.Model, r.Serie }))
            {
                List<long> varNumList = varGroup.Select(r => clsFunction.funcConvStrToLong(r.Num)).Where(r => r > 0).Distinct().OrderBy(r => r).ToList();
                for (int i = 1; i < varNumList.Count; i++)
                {
                    if (varNumList[i] - varNumList[i - 1] > 1)
                    {
                        varJumpList.Add(new DocJump { Filial = varGroup.Key.Filial, Model = varGroup.Key.Model, Serie = varGroup.Key.Serie,
                            NumFrom = varNumList[i - 1] + 1, NumTo = varNumList[i] - 1, Quant = varNumList[i] - varNumList[i - 1] - 1 });
                    }
                }
            }
            return varJumpList;
        }

        public static List<string> funcGetFilialList(List<Document> pDocList)
        {
            return pDocList.Select(r => r.Filial).Distinct().ToList();
        }

        /// <summary>The tags the documents carry, each once; untagged documents add nothing.</summary>
        public static List<string> funcGetTagList(List<Document> pDocList)
        {
            return pDocList.Where(r => !string.IsNullOrEmpty(r.Tag)).Select(r => r.Tag).Distinct().ToList();
        }

        /// <summary>Writes the note (empty removes it) on each stored document of the list.</summary>
        /// <summary>
        /// Writes the note on each document of the list, as stored (or, without pSyncFromDbaFirst,
        /// as given).
        /// </summary>
        public async Task funcSetDocNoteAsync(List<Document> pDocList, string pDocNote, bool pSyncFromDbaFirst = true)
        {
            foreach (Document varDoc in pSyncFromDbaFirst ? await funcGetSyncListByListAsync(pDocList) : pDocList)
            {
                varDoc.DocNote = pDocNote;
                funcUpdate(varDoc);
            }
        }

        public async Task funcRemoveDocNoteAsync(List<Document> pDocList, bool pSyncFromDbaFirst = true)
        {
            await funcSetDocNoteAsync(pDocList, string.Empty, pSyncFromDbaFirst);
        }

        /// <summary>
        /// The documents of the list (as stored, or without pSyncFromDbaFirst as given) are no
        /// longer taken as booked in the fiscal system: their DOC_FISCAL_BOOKED status goes.
        /// </summary>
        public async Task funcResetFiscalAsync(List<Document> pDocList, bool pSyncFromDbaFirst = true)
        {
            clsDataDocStatus varclsDataDocStat = new clsDataDocStatus();
            foreach (Document varDoc in pSyncFromDbaFirst ? await funcGetSyncListByListAsync(pDocList) : pDocList)
            {
                varclsDataDocStat.funcDelete(new DocStatus { Filial = varDoc.Filial, Chave = varDoc.Chave, Status = clsAbsAnalizer.consDOC_FISCAL_BOOKED });
            }
        }

        /// <summary>The documents of the tab's list as stored, handed to the extensions.</summary>
        public async Task<List<Document>> funcGetListToPluginAsync(List<Document> pDocList)
        {
            return await funcGetSyncListByListAsync(pDocList);
        }
    }
}
