/*
 * Opens an encrypted SQLite database file, creating it when absent, and brings its structure up to
 * date from an XML script held in the project resources. The Connection getter opens and
 * initializes on first use: funcOpen resolves the file path, creates the file if needed and opens
 * it with the password, and funcInitialize then runs the script over that same connection. Each
 * script record pairs a check query with a statement, and the statement runs only when the check
 * returns no rows. Because of this, running it again against an up-to-date file changes nothing.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace Monitor
{
    public class clsDataBase
    {
        #region [ Variáveis Locais ]
        /// <summary>
        /// Resolved file path, rewritten by funcOpen and funcGetConnString each time they run.
        /// </summary>
        private string _DataBasePath = string.Empty;
        /// <summary>
        /// Password passed in every password-bearing connection string, set on newly created files
        /// and applied to files found unencrypted.
        /// </summary>
        private const string _DataBasePwd = "DATABASE_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Null until the first Connection get or funcOpen. Assigning it through the setter stops
        /// the getter from opening and initializing.
        /// </summary>
        private SQLiteConnection _Connection;
        #endregion

        #region [ Métodos Construtores ]
        #endregion

        #region [ Propriedades ]
        public SQLiteConnection Connection
        {
            set
            {
                this._Connection = value;
            }
            get
            {
                // funcOpen and funcInitialize run only while no connection is held, and
                // funcInitialize uses the _Connection value that funcOpen sets.
                if (this._Connection == null)
                {
                    try
                    {
                        funcOpen();
                        funcInitialize();
                    }
                    catch (Exception exc)
                    {
                        // If funcOpen succeeded but the script failed, _Connection is already set,
                        // so a later get returns that connection without rerunning the script.
                        throw exc;
                    }
                }

                return this._Connection;
            }
        }

        #endregion

        #region [ Métodos públicos ]
        public void funcOpen()
        {
            try
            {
                _DataBasePath = funcGetDataBaseName();

                SQLiteConnection pConnection = null;
                // Se banco não existe, o cria.
                if (!File.Exists(_DataBasePath))
                {
                    // The file is created first so the password-bearing open below targets an
                    // existing file.
                    FuncCreateBaseBase(_DataBasePath);
                }

                // Cria conexão com o Banco.
                pConnection = funcOpenDataBase(_DataBasePath);
                this._Connection = pConnection;
            }
            catch
            {
                throw;
            }
        }

        public void funcInitialize()
        {
            try
            {
                // Atualiza as tabelas do Banco.
                funcExecuteScript(this._Connection);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region [ Métodos privados ]
        // Retorna a string de conexão.
        private string funcGetConnString()
        {
            // Builds the same password-bearing string that funcOpenDataBase uses, and re-resolves
            // _DataBasePath as a side effect.
            string connString;
            try
            {
                // Abre o Banco:
                _DataBasePath = funcGetDataBaseName();
                // Connection String
                connString = "Data Source=" + _DataBasePath + "; Version=3; New=False; Password=" + _DataBasePwd + ";";


                return connString;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retorna a conexão.
        /// </summary>
        private SQLiteConnection funcOpenDataBase(String pDataBaseName)
        {
            SQLiteConnection pCon;
            // The string without a password is kept for the fallback open below.
            string connString = "Data Source=" + pDataBaseName + "; Version=3; New=False";
            try
            {
                // Connection
                pCon = new SQLiteConnection(connString + "; Password=" + _DataBasePwd + ";");
                pCon.Open();

                // Testar se o arquivo não está criptografado
                if (!funcTestCon(pCon))
                {
                    // The query under the password failed, so the file is treated as unencrypted.
                    // It is reopened without a password and ChangePassword encrypts it, so later
                    // password opens match.
                    pCon = new SQLiteConnection(connString);
                    pCon.Open();
                    pCon.ChangePassword(_DataBasePwd);
                }

                return pCon;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool funcTestCon(SQLiteConnection pConnection)
        {
            try
            {
                // Any exception from this query yields false instead of propagating. A query that
                // succeeds but returns no tables still yields true.
                SQLiteCommand pSQLCommand = new SQLiteCommand("SELECT * FROM sqlite_master WHERE type = 'table';", pConnection);
                SQLiteDataReader pReader;
                pReader = pSQLCommand.ExecuteReader();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cria Banco de Dados.
        /// </summary>
        private void FuncCreateBaseBase(String pDataBaseName)
        {
            SQLiteConnection pCon;
            try
            {
                // Creates an empty database file at the resolved path.
                SQLiteConnection.CreateFile(pDataBaseName);

                // connection String
                String connString = "Data Source=" + pDataBaseName + "; Version=3; New=False";
                pCon = new SQLiteConnection(connString);
                // Sets the password through a connection built from the string without a password.
                pCon.SetPassword(_DataBasePwd);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retorna o Nome da base de dados.
        /// </summary>
        private String funcGetDataBaseName()
        {
            clsFileManager pFileManager = new clsFileManager();
            try
            {
                // The path is the "Database" folder from clsFileManager plus the fixed file name,
                // normalized by clsFunction.funcFixFilePath.
                return clsFunction.funcFixFilePath(pFileManager.funcGetFolderPath("Database", true) + @"\SolidDb.sqlite");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Realiza a atualização da estrutura do banco de dados.
        /// </summary>
        private void funcExecuteScript(SQLiteConnection pConnection)
        {
            var pXMLHelper = new clsXmlHelper();
            var pFileManager = new clsFileManager();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;

                // The script comes from the resource string, not from a file on disk.
                doc.LoadXml(Monitor.Resources.SqlScript);

                // Pega todos os record do SQLScript
                foreach (XmlNode nd in doc.GetElementsByTagName("record"))
                {
                    // A record with an empty check is skipped entirely, so its statement never
                    // runs.
                    string pSQLChecker = nd.SelectSingleNode("check").InnerText;
                    if (String.IsNullOrEmpty(pSQLChecker))
                    {
                        continue;
                    }

                    var pSqlScript = nd.SelectSingleNode("sqlst").InnerText;
                    if (String.IsNullOrEmpty(pSqlScript))
                    {
                        continue;
                    }

                    try
                    {
                        // The token lets the XML carry the operator. For example, "...
                        // #MAIOR_OU_IGUAL# 2" becomes "... >= 2" before the check runs.
                        pSQLChecker = pSQLChecker.Replace("#MAIOR_OU_IGUAL#", ">=");
                        if (funcCheckItm(pSQLChecker, pConnection))
                        {
                            // Já Existe
                            continue;
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Wrapping the exception names the failing check and stops all remaining
                        // records from running.
                        throw new Exception("Error in SQL Checker [ " + pSQLChecker + " ]", Ex);
                    }

                    try
                    {
                        // "#LT#" becomes "<", so a script text holding "a #LT# 5" executes "a <
                        // 5".
                        pSqlScript = pSqlScript.Replace("#LT#", "<");
                        funcExecute(pSqlScript, pConnection);
                    }
                    catch (Exception Ex)
                    {
                        // Records applied before this one stay applied, because no transaction
                        // groups the statements.
                        throw new Exception("Error in SQL Script [ " + pSqlScript + " ]", Ex);

                    }

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retorna True/False de acordo com a execução do SQL
        /// </summary>
        private bool funcExecute(string pSQL, SQLiteConnection pConnection)
        {
            try
            {
                // Failures propagate, so this method returns true or throws and never returns
                // false.
                new SQLiteCommand(pSQL, pConnection).ExecuteNonQuery();

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retorna true/false de acordo com a existencia de registros retornados pelo SQL
        /// </summary>
        private bool funcCheckItm(string pSQL, SQLiteConnection pConnection)
        {
            try
            {
                var reader = new SQLiteCommand(pSQL, pConnection).ExecuteReader();

                // Returns on the first row read. One or more rows gives true, and an empty result
                // gives false.
                while (reader.Read())
                {
                    return true;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }
        #endregion

    }
}
