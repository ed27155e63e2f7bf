/*
 * Provides a base class through which data classes read and write rows using one shared database
 * handle. SQL text is built from the type name and from the field list cached per type in
 * clsObjectBuffer. Reads go through funcGetByFilter, funcGetTotalAsync and funcGetQuantValueAsync.
 * Writes go through funcInsertByObject, funcUpdateByObject and the delete methods, where each
 * parameter name is "@" plus the field name. Per-key counters are stored as ObjNum rows and are
 * read and incremented under one static lock, using the same query, insert and update paths. Many
 * calls block on .Result of the async handle methods, so the caller waits for each statement to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

namespace Monitor
{
    public abstract class clsAbsDataAccess
    {
        /// <summary>
        /// Handle obtained from clsSingleTDataBase.Instance() in the constructor; every query,
        /// execute and binary call in this class goes through it.
        /// </summary>
        protected intDatabase _clsDataBase;
        /// <summary>
        /// Both funcGetNextId overloads lock on this object, so their read-increment-write of
        /// ObjNum rows never interleaves within the process.
        /// </summary>
        protected static readonly object varObjLock = new object();

        public clsAbsDataAccess() {
            _clsDataBase = clsSingleTDataBase.Instance();
        }

        #region Próximo Id dos objetos

        /// <summary>
        /// Returns the next counter value for a free-form key. The first call inserts ObjVal "1"
        /// and returns "1". Later calls parse ObjVal as Int64, add one, update the row and return
        /// the new value. Example: a stored "41" becomes "42" and "42" is returned. Because the key
        /// is lower-cased, "Order" and "order" share one counter.
        /// </summary>
        protected string funcGetNextId(string pStrKey)
        {
            try
            {
                // The lock is shared by all instances, so callers in this process read and update
                // the counter one at a time.
                lock(varObjLock)
                {
                    // A C# type name cannot contain '-', so these "strkey-" rows never share an
                    // ObjId with the type-name rows of the other overload; e.g. key "Order"
                    // becomes "strkey-order".
                    var varStrKey = "strkey-" + pStrKey.ToLower();
                    // Single quotes are doubled so that a key such as o'neil stays inside the SQL
                    // string literal.
                    string varStrLocalFilter = "ObjId = '" + varStrKey.Replace("'", "''") + "'";
                    // FirstOrDefault yields null when no counter row exists yet, which selects the
                    // insert branch.
                    ObjNum varObjNum = funcGetByFilter<ObjNum>(varStrLocalFilter).Result.FirstOrDefault();

                    if (varObjNum == null) {

                        varObjNum = new ObjNum() { ObjId = varStrKey, ObjVal = "1" };
                        funcInsertByObject(typeof(ObjNum), varObjNum);

                    } else {

                        // Convert.ToInt64 throws on a non-numeric ObjVal, and the catch below
                        // rethrows it unchanged.
                        Int64 varIntNumOb = Convert.ToInt64(varObjNum.ObjVal);
                        varObjNum.ObjVal = (varIntNumOb + 1).ToString();

                        funcUpdateByObject(typeof(ObjNum), varObjNum);
                    }

                    return varObjNum.ObjVal.ToString();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same counter scheme, keyed by the lower-cased type name without a prefix; e.g.
        /// typeof(Document) uses ObjId "document".
        /// </summary>
        protected string funcGetNextId(Type pObjType)
        {
            try {

                lock(varObjLock)
                {
                    // Filters

                    string varStrLocalFilter = "ObjId = '" + pObjType.Name.ToLower() + "'";
                    ObjNum varObjNum = funcGetByFilter<ObjNum>(varStrLocalFilter).Result.FirstOrDefault();

                    if (varObjNum == null)
                    {
                        //Save in Database
                        varObjNum = new ObjNum() { ObjId = pObjType.Name.ToLower(), ObjVal = "1" };
                        funcInsertByObject(typeof(ObjNum), varObjNum);
                    }
                    else
                    {
                        Int64 varIntNumOb = Convert.ToInt64(varObjNum.ObjVal);
                        varObjNum.ObjVal = (varIntNumOb + 1).ToString();

                        funcUpdateByObject(typeof(ObjNum), varObjNum);
                    }

                    return varObjNum.ObjVal.ToString();
                }
                
            } catch {
                throw;
            }
        }
        #endregion

        #region Gerenciar Binarys no Banco de Dados
        /// <summary>
        /// Stores the stream under pDocName through the handle and returns the handle's integer
        /// result; the catch only rethrows.
        /// </summary>
        protected async Task<int> funcPutBinary(string pDocName, MemoryStream pMemoryStream)
        {
            try
            {
                return await _clsDataBase.funcPutBinaryAsync(pDocName, pMemoryStream);
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the stream stored under pDocName through the handle; errors propagate unchanged.
        /// </summary>
        protected async Task<MemoryStream> funcGetBinary(string pDocName)
        {
            try
            {
                return await _clsDataBase.funcGetBinaryAsync(pDocName);
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion

        #region Métodos Genéricos para Querry

        /// <summary>
        /// Builds "Select * from &lt;type name&gt;" and appends Where, Order By, LIMIT and OFFSET
        /// only for non-empty or positive arguments. Example: &lt;Document&gt;("Filial = '1'",
        /// "Chave", 50, 100) runs "Select * from Document Where Filial = '1' Order By Chave LIMIT
        /// 50 OFFSET 100". A pPageSize of 0 with pStart &gt; 0 emits OFFSET without LIMIT.
        /// </summary>
        protected async Task<List<SqlObjType>> funcGetByFilter<SqlObjType>(string pFilter = "", string pOrder = "", int pPageSize = 0, long pStart = 0, object pParam = null)
        {
            try
            {
                string varFullSQL = "Select * from " + (typeof(SqlObjType)).Name;

                if (!String.IsNullOrEmpty(pFilter))
                    varFullSQL += " Where " + pFilter;

                if (!String.IsNullOrEmpty(pOrder))
                    varFullSQL += " Order By " + pOrder;

                if (pPageSize > 0)
                    varFullSQL += " LIMIT " + pPageSize;

                if (pStart > 0)
                    varFullSQL += " OFFSET " + pStart;

                try
                {
                    // The cast succeeds only if funcQueryAsync actually returns a
                    // List<SqlObjType>; any other collection type raises InvalidCastException.
                    return (List<SqlObjType>) await _clsDataBase.funcQueryAsync<SqlObjType>(varFullSQL, pParam);
                }

                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts rows in the table named after the type, with an optional Where and Group By. A
        /// null scalar gives 0. Any other value is unboxed as long, so a boxed int or decimal from
        /// the provider throws InvalidCastException.
        /// </summary>
        protected async Task<long> funcGetTotalAsync(Type pObjType, string pFilter, string pGroupBy = "")
        {
            try
            {
                string varFullSQL = "Select count(*) from " + pObjType.Name;

                if (!String.IsNullOrEmpty(pFilter))
                    varFullSQL += " Where " + pFilter;

                if (!String.IsNullOrEmpty(pGroupBy))
                    varFullSQL += " Group By " + pGroupBy;

                object varObjTotal = await _clsDataBase.funcEscalarAsync(varFullSQL);

                if (varObjTotal == null)
                    return 0;
                else
                    return (long)varObjTotal;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Same count, but the table name is given as text and pGroupBy has no default.
        /// </summary>
        protected async Task<long> funcGetTotalAsync(String pTableName, string pFilter, string pGroupBy)
        {
            try
            {
                string varFullSQL = "Select count(*) from " + pTableName;

                if (!String.IsNullOrEmpty(pFilter))
                    varFullSQL += " Where " + pFilter;

                if (!String.IsNullOrEmpty(pGroupBy))
                    varFullSQL += " Group By " + pGroupBy;

                object varObjTotal = await _clsDataBase.funcEscalarAsync(varFullSQL);
                if (varObjTotal == null)
                    return 0;
                else
                    return (long)varObjTotal;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Runs pFullSql and totals two columns over every returned row, ignoring all other
        /// columns. Values in the column named pFldQuant (matched case-insensitively) are added to
        /// Quant as Int64; values in pFldValue are added to Value as double. Example: rows {qtd=2,
        /// total=10.5} and {qtd=3, total=4.5}, with pFldQuant "qtd" and pFldValue "total", give
        /// Quant 5 and Value 15.
        /// </summary>
        protected async Task<DataResume> funcGetQuantValueAsync(string pFldQuant, string pFldValue, string pFullSql, object pParam = null)
        {
            try
            {
                // For POSTGRESQL only, the exact text "sum(Document.valor)" is rewritten to
                // replace commas with dots and cast to DECIMAL. Any other spelling or casing
                // passes through unchanged.
                if (_clsDataBase.funcGetDbaType().Equals("POSTGRESQL"))
                {
                    pFullSql = pFullSql.Replace("sum(Document.valor)", "sum(cast(replace(Document.valor, ',', '.') as DECIMAL))");

                }

                DataResume varclsDataResume = new DataResume();

                foreach (dynamic varDynObj in await _clsDataBase.funcQueryAsync<dynamic>(pFullSql, pParam))
                {
                    // Each dynamic row is treated as a string-to-object dictionary; a row of
                    // another shape makes this cast throw.
                    foreach (KeyValuePair<string, object> varDynItem in (IDictionary<string, object>)varDynObj)
                    {
                        if (varDynItem.Key.Equals(pFldQuant, StringComparison.OrdinalIgnoreCase))
                            varclsDataResume.Quant += Convert.ToInt64(varDynItem.Value);
                        else if (varDynItem.Key.Equals(pFldValue, StringComparison.OrdinalIgnoreCase))
                            varclsDataResume.Value += Convert.ToDouble(varDynItem.Value);
                    }
                }
                return varclsDataResume;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Runs caller-built SQL as-is, with pParam supplying any parameter values.
        /// </summary>
        protected async Task<List<SqlObjType>> funcGetByFullSqlAsync<SqlObjType>(string pFullSql, object pParam = null)
        {
            try
            {
                List<SqlObjType> varSqlObjType = (List<SqlObjType>) await _clsDataBase.funcQueryAsync<SqlObjType>(pFullSql, pParam);
                return varSqlObjType;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Métodos Genéricos para Update
        /// <summary>
        /// Without pFilter, the WHERE clause matches the key fields and takes their values from
        /// pObject. With pFilter, the caller's text becomes the WHERE clause instead. The
        /// affected-row count comes from blocking on .Result. Any failure is rethrown wrapped in an
        /// Exception whose message includes the SQL text.
        /// </summary>
        protected int funcUpdateByObject(Type pObjType, object pObject, string pFilter = "")
        {
            string varStrSQL = String.Empty;

            try
            {
                if (String.IsNullOrEmpty(pFilter))
                    varStrSQL = funcGetUpdateSql(pObjType);
                else
                    varStrSQL = funcGetUpdateSql(pObjType, pFilter);

                return _clsDataBase.funcExecuteAsync(varStrSQL, pObject).Result;
            }
            catch (Exception exSql)
            {
                throw new Exception("Error in SQL Command " + varStrSQL, exSql);
            }
        }

        /// <summary>
        /// Monta a query para atualização de um objeto no SQLLite
        /// </summary>
        /// <param name="pObjType">System.Type</param>
        /// <returns>Query - string</returns>
        public string funcGetUpdateSql(Type pObjType, bool pWhere = true)
        {
            // Non-key fields go into SET and key fields into WHERE, joined by AND. Example: fields
            // Id (key), Name and Val give "UPDATE T SET Name = @Name, Val = @Val WHERE Id = @Id".
            ObjItemBuffer varObjItem = clsObjectBuffer.funcGet(pObjType);
            string varStrValues = "UPDATE " + pObjType.Name + " SET ";
            string varStrWhere = " WHERE ";

            foreach(ObjFieldBuffer varObjItemField in varObjItem.Fields)
            {
                if (!varObjItemField.IsKey)
                    varStrValues = varStrValues + varObjItemField.Name + " = @" + varObjItemField.Name + ", ";
                else
                    varStrWhere = varStrWhere + varObjItemField.Name + " = @" + varObjItemField.Name + " AND ";
            }

            // Cuts off the trailing ", " (2 characters) and " AND " (5 characters) left by the
            // loop. This expects at least one non-key field and one key field.
            varStrValues = varStrValues.Substring(0, varStrValues.Length - 2);
            varStrWhere = varStrWhere.Substring(0, varStrWhere.Length - 5);
            varStrValues += varStrWhere;

            return varStrValues;
        }

        /// <summary>
        /// Monta a query para atualização de um objeto no SQLLite
        /// </summary>
        /// <param name="pObjType">System.Type</param>
        /// <param name="pSqlFilter">Filter in Query</param>
        /// <returns>Query - string</returns>
        public string funcGetUpdateSql(Type pObjType, string pSqlFilter)
        {
            // Only non-key fields are set; every row the caller's raw filter matches gets the same
            // values.
            ObjItemBuffer varObjItem = clsObjectBuffer.funcGet(pObjType);

            string varStrValues = "UPDATE " + pObjType.Name + " SET ";

            foreach (ObjFieldBuffer varObjItemField in varObjItem.Fields)
            {
                if (!varObjItemField.IsKey)
                    varStrValues = varStrValues + varObjItemField.Name + " = @" + varObjItemField.Name + ", ";
            }

            varStrValues = varStrValues.Substring(0, varStrValues.Length - 2);
            varStrValues = varStrValues + " WHERE " + pSqlFilter;
            return varStrValues;
        }
        #endregion

        #region Métodos Genéricos para Insert
        public string funcGetInsertSql(Type pObjType)
        {
            //Query
            string varStrSQL = string.Empty;
            string varStrFld = string.Empty;
            string varStrVal = string.Empty;

            ObjItemBuffer varObjItem = clsObjectBuffer.funcGet(pObjType);

            foreach (ObjFieldBuffer varObjItemField in varObjItem.Fields)
            {
                varStrFld = varStrFld + varObjItemField.Name + ", ";
                varStrVal = varStrVal + "@" + varObjItemField.Name + ", ";
            }

            // The trailing ", " is removed from both lists, which expects the type to have at
            // least one cached field.
            varStrFld = varStrFld.Substring(0, varStrFld.Length - 2);
            varStrVal = varStrVal.Substring(0, varStrVal.Length - 2);

            varStrSQL = "INSERT INTO " + pObjType.Name;
            varStrSQL += " ( " + varStrFld + " )";
            varStrSQL += " values ( " + varStrVal + " )";

            return varStrSQL;

        }

        /// <summary>
        /// Returns 1 without inserting when the message says "UNIQUE CONSTRAINT FAILED" or
        /// "DUPLICATE", so an insert that repeats a key counts as done; any other failure throws.
        /// </summary>
        protected int funcInsertByObject(Type pObjType, object pObject)
        {
            string varStrSQL = String.Empty;
            try
            {
                varStrSQL = funcGetInsertSql(pObjType);
                return _clsDataBase.funcExecuteAsync(varStrSQL, pObject).Result;
            }
            catch (Exception exSql)
            {


                // Matching is done on the upper-cased message, so any casing of either phrase
                // counts as a duplicate.
                string varStrMsg = clsFunction.funcGetExceptionMessage(exSql).ToUpper();

                if (varStrMsg.Contains("UNIQUE CONSTRAINT FAILED") || varStrMsg.Contains("DUPLICATE"))
                    return 1;
                else
                    throw new Exception("Error in SQL Command " + varStrSQL, exSql);
            }
        }

        #endregion

        #region Métodos Genéricos de Delete

        protected int funcDeleteByObject(Type pObjType, object pObject)
        {
            string varStrSQL = string.Empty;
            try
            {

                varStrSQL = "Delete from " + pObjType.Name;

                string varStrWhere = " Where ";

                ObjItemBuffer varObjItem = clsObjectBuffer.funcGet(pObjType);

                foreach (ObjFieldBuffer varObjItemField in varObjItem.Fields)
                {
                    if (varObjItemField.IsKey)
                        varStrWhere = varStrWhere + varObjItemField.Name + " = @" + varObjItemField.Name + " AND ";
                }

                // Removes the final " AND "; this expects the type to have at least one key field.
                varStrWhere = varStrWhere.Substring(0, varStrWhere.Length - 5);
                varStrSQL += varStrWhere;

                List<clsObjectType> varObjListLocal = new List<clsObjectType>();

                foreach (ObjFieldBuffer varObjItemField in varObjItem.Fields)
                {
                    if (varObjItemField.IsKey)
                    {
                        object varValueKey = varObjItemField.Property.GetValue(pObject);

                        clsObjectType varclsObjectType = new clsObjectType();
                        varclsObjectType.Name = "@" + varObjItemField.Name;
                        varclsObjectType.Object = varValueKey;

                        varObjListLocal.Add(varclsObjectType);
                    }
                }

                // Unlike insert and update, which pass the object itself, this passes an explicit
                // list of name and value pairs to funcExecuteNonQueryAsync.
                return _clsDataBase.funcExecuteNonQueryAsync(varObjListLocal, varStrSQL).Result;
            }
            catch (Exception exSql)
            {
                throw new Exception("Error in SQL Command " + varStrSQL, exSql);
            }
        }

        /// <summary>
        /// pFilter is placed verbatim after Where, and no parameters are bound, so the filter must
        /// carry its values as literals.
        /// </summary>
        protected int funcDeleteByFilter(Type pObjType, string pFilter)
        {
            string varStrSQL = string.Empty;

            try
            {
                varStrSQL = "Delete from " + pObjType.Name + " Where " + pFilter;

                List<clsObjectType> varObjListLocal = new List<clsObjectType>();
                return _clsDataBase.funcExecuteNonQueryAsync(varObjListLocal, varStrSQL).Result;
            }
            catch (Exception exSql)
            {
                throw new Exception("Error in SQL Command " + varStrSQL, exSql);
            }
        }
        #endregion

        #region Outros Métodos Utilitários
        /// <summary>
        /// Creates a Destin through its parameterless constructor. Each public Destin property
        /// whose name exactly matches (case-sensitive) a Source property receives that property's
        /// value read from pObject. Example: Source {ID, Name, X} to Destin {ID, Name, Y} copies
        /// only ID and Name; Y keeps its default. A matched property with an incompatible type, or
        /// with no setter, makes SetValue throw.
        /// </summary>
        public object funcCopy<Source, Destin>(object pObject)
        {
            try
            {
                var varObjPropertiesSource = typeof(Source).GetProperties();
                var varObjPropertiesDestin = typeof(Destin).GetProperties();

                object varDestObj = Activator.CreateInstance(typeof(Destin));

                foreach (var varFieldDestin in varObjPropertiesDestin)
                {

                    var varFieldSource = varObjPropertiesSource.Where(r => r.Name.Equals(varFieldDestin.Name)).FirstOrDefault();

                    if (varFieldSource != null)
                    {
                        var varObjValue = varFieldSource.GetValue(pObject);
                        varFieldDestin.SetValue(varDestObj, varObjValue, null);
                    }

                }
                return varDestObj;

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

    }
}
