/*
 * Sets up and inspects a relational database whose query and execute primitives come from
 * engine-specific subclasses. Initialization loads the XML script embedded as a resource and walks
 * its "record" elements in order. For each record it picks the check and statement variants for
 * the current engine, rewrites placeholders and quoting for that engine, and runs the statement
 * only when every check gives its expected row existence. With pKeepGoing, check and statement
 * errors become messages on the returned result instead of aborting the run. Nothing here sets
 * _DbaType or _DbaName, yet funcReplace and the node lookups read both, so they must hold real
 * values before initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.IO;

namespace Monitor
{
    /// <summary>
    /// Base for the engine-specific databases; runs the bundled SQL script and reports on the
    /// SQLite file.
    /// </summary>
    public abstract class clsAbsDataBase
    {
        /// <summary>
        /// A check query and the existence result it must give for a record's statement to run.
        /// </summary>
        protected class clsChecker
        {
            /// <summary>
            /// Query text as stored in the script; placeholders are replaced only when the check
            /// runs.
            /// </summary>
            public string SqlCheck;
            /// <summary>
            /// True expects at least one row, false expects none.
            /// </summary>
            public bool Validate;
        }
        /// <summary>
        /// Compared as the uppercase values "SQLLITE", "MYSQL" and "POSTGRESQL", and lowercased to
        /// build node suffixes, so "MYSQL" selects elements such as "sqlst_mysql".
        /// </summary>
        protected string _DbaType = String.Empty;
        /// <summary>
        /// Substituted for every ##DBANAME## in checks and statements.
        /// </summary>
        protected string _DbaName = String.Empty;
        protected string _ConString = String.Empty;
        /// <summary>
        /// Overwritten on each funcGetSqlLiteFile call, so it only holds the path last resolved.
        /// </summary>
        private string _SqlLiteFilePath = String.Empty;

        public string funcGetDbaName()
        {
            return _DbaName;
        }

        public string funcGetDbaType()
        {
            return _DbaType;
        }

        /// <summary>
        /// Collects the "name" column of each row, matched case-insensitively, into a list value.
        /// </summary>
        protected async Task<clsReturn> funcGetTablesAsync(string pStringSql)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Each row is enumerated as name/value pairs, so funcQueryAsync must return
                // dynamic rows that expose their columns that way.
                List<string> varTableList = new List<string>();
                foreach (dynamic varLine in await funcQueryAsync<dynamic>(pStringSql))
                {
                    foreach (KeyValuePair<string, object> varKeyValue in varLine)
                    {
                        if (varKeyValue.Key.Equals("name",StringComparison.OrdinalIgnoreCase))
                        {
                            // A "name" value that is not a string makes the cast throw, which the
                            // catch turns into an error message.
                            varTableList.Add((string)varKeyValue.Value);
                        }
                    }
                }
                // Callers read the list under the key "Object"; on failure no value is added, only
                // an "E" message.
                varclsReturnFunc.AddValue(new clsValue("Object" , varTableList));
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Error in SQL Command " + pStringSql, ex));
            }

            return varclsReturnFunc;
        }
        public abstract bool funcIsDbaExist();

        /// <summary>
        /// Runs the check synchronously and hands back an already completed task.
        /// </summary>
        public async Task<bool> funcIsDbaExistAsync()
        {
            return funcIsDbaExist();
        }

        /// <summary>
        /// True for the engines whose insert can skip rows whose key already exists (the forms
        /// clsAbsMigration.funcGetInsertSql writes).
        /// </summary>
        public bool funcHasIgnoreDuplic()
        {
            // Unlike funcReplace, this comparison is case-sensitive, so a lowercase type value
            // gives false here.
            return _DbaType.Equals("SQLLITE") || _DbaType.Equals("MYSQL") || _DbaType.Equals("POSTGRESQL");
        }

        public abstract Task<object> funcEscalarAsync(string pStringSql);
        public abstract Task<IEnumerable<T>> funcQueryAsync<T>(string pStringSql, object pParam = null);
        public abstract Task<int> funcExecuteNonQueryAsync(string pStringSql);
        public abstract Task<int> funcExecuteNonQueryAsync(List<clsObjectType> pParamList, string pStringSql);
        public abstract Task<int> funcExecuteAsync(string pStringSql, object pObjectList);
        /// <summary>
        /// The path is asked from the file manager on every call, so a changed database location is
        /// picked up.
        /// </summary>
        protected string funcGetSqlLiteFile()
        {
            clsFileManager varclsFileManager = new clsFileManager();
            _SqlLiteFilePath = varclsFileManager.funcGetDataBaseName();
            return _SqlLiteFilePath;
        }

        /// <summary>
        /// Exceptions escaping the script run become one "E" message here, so callers inspect
        /// messages instead of catching; records that ran before the failure stay applied.
        /// </summary>
        public async Task<clsReturn> funcInitializeAsync(bool pHardInit, bool pKeepGoing = false)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                varclsReturnFunc = await funcExecuteScriptAsync(pHardInit, pKeepGoing);
            }
            catch (Exception ex)
            {
                string pMessageError = "Erro ao inicializar o banco de dados. Mensagem : " + ex.Message;
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", pMessageError, ex));
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Falls back to today's date when the file is missing or unreadable.
        /// </summary>
        public string funcGetCreationDate()
        {
            string varCreateDate = String.Empty;
            try
            {
                // An empty or invalid path makes FileInfo throw, which lands in the catch and
                // gives today's date.
                FileInfo varfileInfo = new FileInfo(funcGetSqlLiteFile());
                if (varfileInfo.Exists)
                {
                    // Creation time is in local time and formatted without a time part.
                    varCreateDate = varfileInfo.CreationTime.ToString("yyyy-MM-dd");
                }
                else
                {
                    varCreateDate = DateTime.Now.ToString("yyyy-MM-dd");
                }
            }
            catch (Exception)
            {
                varCreateDate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            return varCreateDate;
        }

        /// <summary>
        /// Length is divided as a long first, so the result is whole megabytes, e.g. 1,572,864
        /// bytes gives 1.0, not 1.5.
        /// </summary>
        public double funcGetFileSizeInMegaBytes()
        {
            double varDatabaseSize = 0;
            try
            {
                FileInfo varfileInfo = new FileInfo(funcGetSqlLiteFile());
                if (varfileInfo.Exists)
                {
                    varDatabaseSize = varfileInfo.Length / 1024;
                    varDatabaseSize = varDatabaseSize / 1024;
                }
                else
                {
                    // Zero also results for any existing file under 1 MB, e.g. 500,000 bytes gives
                    // 488 and then 0, so zero does not prove the file is missing.
                    varDatabaseSize = 0;
                }
            }
            catch (Exception)
            {
                varDatabaseSize = 0;
            }
            return varDatabaseSize;
        }
        /// <summary>
        /// Wraps failures so the message carries the SQL text, keeping the original exception as
        /// the inner one.
        /// </summary>
        private async Task<int> funcExecuteAsync(string pSQL)
        {
            try
            {
                return await funcExecuteNonQueryAsync(pSQL);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in SQL Execute [ " + pSQL + " ]", ex);
            }
        }

        /// <summary>
        /// True when the query returns at least one row; only the first row is read.
        /// </summary>
        private async Task<bool> funcCheckItmAsync(string pSQL)
        {
            bool varReturn = false;
            try
            {
                foreach (dynamic i in await funcQueryAsync<dynamic>(pSQL))
                {
                    varReturn = true;
                    break;
                }

                return varReturn;
            }
            catch (Exception ex)
            {
                // The failed query text goes into the message; the caller decides whether to stop
                // or record it.
                throw new Exception("Error in SQL funcCheckItm [ " + pSQL + " ]", ex);
            }
        }

        /// <summary>
        /// Unless pHardInit is set, an existing saved script file means the schema was already set
        /// up, so nothing runs.
        /// </summary>
        protected async Task<clsReturn> funcExecuteScriptAsync(bool pHardInit, bool pKeepGoing = false)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsXmlHelper varclsXmlHelper = new clsXmlHelper();
            clsFileManager varclsFileManager = new clsFileManager();

            string varSqlScriptFilePath = String.Empty;
            if (!pHardInit)
            {
                // The marker path is resolved only on this branch, so a hard init leaves it empty.
                varSqlScriptFilePath = varclsFileManager.funcGetSqlScriptFilePath();
                if (File.Exists(varSqlScriptFilePath))
                {
                    return varclsReturnFunc;
                }
            }
            try
            {
                XmlDocument varDocument = new XmlDocument();
                varDocument.PreserveWhitespace = true;
                // PreserveWhitespace keeps the SQL text in each record unchanged.
                varDocument.LoadXml(Monitor.Resources.SqlScript);

                // Records run one after another and each is awaited, so a later record's checks
                // see the tables created or altered by earlier statements.
                XmlNodeList varXmlNodeList = varDocument.GetElementsByTagName("record");
                foreach (XmlNode varXmlNode in varXmlNodeList)
                {
                    clsChecker varSqlCheck = new clsChecker();
                    List<clsChecker> varSqlCheckList = new List<clsChecker>();

                    // Up to five checks, check to check04, are evaluated in that order.
                    varSqlCheck = funcGetChecker(varXmlNode, "check");
                    if (varSqlCheck != null)
                    {
                        varSqlCheckList.Add(varSqlCheck);
                    }

                    varSqlCheck = funcGetChecker(varXmlNode, "check01");
                    if (varSqlCheck != null)
                    {
                        varSqlCheckList.Add(varSqlCheck);
                    }

                    varSqlCheck = funcGetChecker(varXmlNode, "check02");
                    if (varSqlCheck != null)
                    {
                        varSqlCheckList.Add(varSqlCheck);
                    }

                    varSqlCheck = funcGetChecker(varXmlNode, "check03");
                    if (varSqlCheck != null)
                    {
                        varSqlCheckList.Add(varSqlCheck);
                    }

                    varSqlCheck = funcGetChecker(varXmlNode, "check04");
                    if (varSqlCheck != null)
                    {
                        varSqlCheckList.Add(varSqlCheck);
                    }

                    // A record with no checks leaves this false, so its statement never runs.
                    bool varCheckOK = false;

                    // Example: "check" with type true and "check01" with type false run the
                    // statement only if the first query returns a row and the second returns none.
                    foreach (clsChecker varSqlCheckItem in varSqlCheckList)
                    {
                        string varSqlComand = String.Empty;
                        try
                        {
                            varSqlComand = funcReplace(varSqlCheckItem.SqlCheck);

                            // Every check must return the expected result; the first mismatch
                            // skips the statement.
                            if ((await funcCheckItmAsync(varSqlComand)).Equals(varSqlCheckItem.Validate))
                            {
                                // Setting true and continuing means only a full pass over the list
                                // leaves the flag true.
                                varCheckOK = true;
                                continue;
                            }
                            else
                            {
                                varCheckOK = false;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Without pKeepGoing the exception leaves the method, and the
                            // remaining records are not processed.
                            if (!pKeepGoing)
                                throw new Exception("Error in SQL Checker [ " + varSqlComand + " ]", ex);
                            varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Error in SQL Checker [ " + varSqlComand + " ]", ex));
                            // With pKeepGoing the error is recorded and this record's statement is
                            // skipped, but later records still run.
                            varCheckOK = false;
                            break;
                        }
                    }

                    if (varCheckOK)
                    {
                        // Picked with the same engine lookup as the checks; a record whose checks
                        // pass but that has no statement does nothing.
                        string varSqlScriptr = funcGetSqlStr(varXmlNode, "sqlst");
                        if (!String.IsNullOrEmpty(varSqlScriptr))
                        {
                            try
                            {
                                varSqlScriptr = funcReplace(varSqlScriptr);

                                // Goes through the wrapper so a failure message shows the
                                // rewritten SQL that actually ran.
                                await funcExecuteAsync(varSqlScriptr);
                            }
                            catch (Exception ex)
                            {
                                if (!pKeepGoing)
                                    throw new Exception("Error in SQL Script [ " + varSqlScriptr + " ]", ex);
                                // Under pKeepGoing the failed statement is only reported and the
                                // loop moves on to the next record.
                                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Error in SQL Script [ " + varSqlScriptr + " ]", ex));
                            }
                        }
                    }
                }

                // Records the run by saving the script; with pHardInit the path is still empty, so
                // Save throws and is ignored.
                try
                {
                    // The save also happens after errors collected under pKeepGoing, so the next
                    // normal initialization skips the whole script even though some records
                    // failed.
                    varDocument.Save(varSqlScriptFilePath);
                }
                catch
                {
                    // não tem ação
                } 

                return varclsReturnFunc;
            }
            catch
            {
                // Rethrows unchanged, so callers get the exception from the checker or statement
                // wrapper.
                throw;
            }
        }

        /// <summary>
        /// Adapts the shared script to the engine: placeholders are filled for all, quoting and
        /// case per engine.
        /// </summary>
        private string funcReplace(string pSqlValue)
        {
            // Uppercased here, so type values in any case match the engine branches in this
            // method.
            string pDbaType = _DbaType.ToUpper();

            if (pDbaType.Equals("POSTGRESQL"))
            {
                // PostgreSQL is checked against table_catalog rather than table_schema.
                pSqlValue = pSqlValue.Replace("table_schema", "table_catalog");
            }

            // Also fills the database name in information_schema style checks; #LT# lets a check
            // use "<" without escaping it in the XML text.
            pSqlValue = pSqlValue.Replace("##DBANAME##", _DbaName);
            pSqlValue = pSqlValue.Replace("#MAIOR_OU_IGUAL#", ">=");
            pSqlValue = pSqlValue.Replace("#LT#", "<");

            // Branches are tried in order and only the first keyword found applies, so a statement
            // containing both "ALTER TABLE" and "SCHEMA" gets the ALTER TABLE handling.
            if (pDbaType.Equals("MYSQL"))
            {
                // For MySQL table DDL, single quotes become backticks and the whole statement is
                // lowercased, literals included.
                if (pSqlValue.ToUpper().Contains("CREATE TABLE"))
                {
                    // Example: "CREATE TABLE 'Doc' ('Chave' TEXT)" becomes "create table `doc`
                    // (`chave` text)".
                    pSqlValue = pSqlValue.Replace("'", "`");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("ALTER TABLE"))
                {
                    pSqlValue = pSqlValue.Replace("'", "`");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("DROP TABLE"))
                {
                    pSqlValue = pSqlValue.Replace("'", "`");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("SCHEMA"))
                {
                    // Only lowercased, no quote change, so a database name filled in above is
                    // lowercased as well.
                    pSqlValue = pSqlValue.ToLower();
                }
            }
            else if (pDbaType.Equals("POSTGRESQL"))
            {
                // For PostgreSQL table DDL, quotes and backticks are removed so identifiers fold
                // to lowercase.
                if (pSqlValue.ToUpper().Contains("CREATE TABLE"))
                {
                    // Example: "CREATE TABLE 'Doc' ('Chave' TEXT)" becomes "create table doc
                    // (chave text)".
                    pSqlValue = pSqlValue.Replace("'", "");
                    pSqlValue = pSqlValue.Replace("`", "");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("ALTER TABLE"))
                {
                    pSqlValue = pSqlValue.Replace("'", "");
                    pSqlValue = pSqlValue.Replace("`", "");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("DROP TABLE"))
                {
                    pSqlValue = pSqlValue.Replace("'", "");
                    pSqlValue = pSqlValue.Replace("`", "");
                    pSqlValue = pSqlValue.ToLower();
                }
                else if (pSqlValue.ToUpper().Contains("SCHEMA"))
                {
                    // The table_catalog rewrite above has already happened, so this lowercases the
                    // rewritten check text.
                    pSqlValue = pSqlValue.ToLower();
                }
            }

            return pSqlValue;
        }

        /// <summary>
        /// Lookup order: key_global (skipped for SQLLITE), then key_type, then the bare key; null
        /// if none exists.
        /// </summary>
        private string funcGetSqlStr(XmlNode pXmlNode, string pNodeKey)
        {
            // For SQLLITE the "_global" element is never considered; the order there is
            // "key_sqllite" then the bare key. For MYSQL and "sqlst" it is "sqlst_global",
            // "sqlst_mysql", "sqlst".
            string varDatabaseType = this._DbaType.ToUpper();
            string varNodeKey = pNodeKey;
            if (!varDatabaseType.Equals("SQLLITE"))
            {
                varNodeKey = varNodeKey + "_global" ;
            }

            XmlNode varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            if (varXmlNode == null)
            {
                // The suffix comes from the stored type, not the uppercase copy, so "MYSQL" gives
                // "_mysql".
                varNodeKey = pNodeKey + "_" + _DbaType.ToLower();
                varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            }
            if (varXmlNode == null)
            {
                varNodeKey = pNodeKey;
                varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            }
            if (varXmlNode == null)
            {
                // A null statement is skipped by the IsNullOrEmpty test in the caller; a null
                // check is left out of the list.
                return null;
            }


            // InnerText joins the text of all child nodes, so markup inside the element is dropped
            // but its text is kept.
            return varXmlNode.InnerText;
        }
        
        /// <summary>
        /// Uses the same lookup order as funcGetSqlStr and reads the expected result from the
        /// "type" attribute.
        /// </summary>
        protected clsChecker funcGetChecker(XmlNode pXmlNode , string pNodeKey)
        {
            // Keep this lookup in step with funcGetSqlStr, or a record's checks and statement
            // could come from different engine variants.
            string varDatabaseType = this._DbaType.ToUpper();
            string varNodeKey = pNodeKey;
            if (!varDatabaseType.Equals("SQLLITE"))
            {
                varNodeKey = varNodeKey + "_global";
            }

            XmlNode varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            if (varXmlNode == null)
            {
                varNodeKey = pNodeKey + "_" + this._DbaType.ToLower();
                varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            }
            if (varXmlNode == null)
            {
                varNodeKey = pNodeKey;
                varXmlNode = pXmlNode.SelectSingleNode(varNodeKey);
            }
            if (varXmlNode == null)
            {
                return null;
            }

            clsChecker varchecker = new clsChecker();
            // Stored raw; funcReplace runs on it just before the check is executed.
            varchecker.SqlCheck = varXmlNode.InnerText;

            XmlAttribute varXmlAttribute = varXmlNode.Attributes["type"];
            string varValidate = string.Empty;
            if (varXmlAttribute != null)
            {
                // Read as text; only its emptiness and a case-insensitive "false" matter below.
                varValidate = varXmlAttribute.Value;
            }

            // A missing or empty type, or "false", expects no rows; any other value expects at
            // least one.
            if (string.IsNullOrEmpty(varValidate))
            {
                varchecker.Validate = false;
            }
            else if (varValidate.ToUpper().Equals("FALSE"))
            {
                varchecker.Validate = false;
            }
            else
            {
                varchecker.Validate = true;
            }

            return varchecker;
        }
    }
}
