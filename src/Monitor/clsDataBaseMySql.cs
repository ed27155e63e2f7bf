/*
 * Implements the database interface for MySQL, with one lazily opened connection per instance.
 * Every query, scalar and command path reads SingleConnection. That property reopens through
 * funcOpenAsync and funcOpenConnection whenever the field is null or not Open, and all execution
 * runs inside varObjLock, so commands on the connection never overlap. Database-level work
 * (create, drop, existence check, table listing, optimize) builds SQL from the lower-cased
 * _DbaName and sends it through funcExecuteNonQueryAsync or funcEscalarAsync, while binary
 * documents go in and out of DocBinary keyed by a lower-cased name. Open, close, create, delete
 * and shrink report failures as messages in clsReturn; the query helpers and binary methods let
 * exceptions propagate.
 */
using Dapper;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Classe para acesso ao banco de dados MySql/<br></br>
    /// </summary>
    public class clsDataBaseMySql : clsAbsDataBase, intDatabase
    {
        /// <summary>
        /// One connection per instance, shared by every command and guarded by varObjLock.
        /// </summary>
        private MySqlConnection _Connection;        
        /// <summary>
        /// MySqlConnection allows only one active command or reader, so every access takes this
        /// lock.
        /// </summary>
        private readonly object varObjLock = new object(); 

        /// <summary>
        /// No connection is opened here; the first read of SingleConnection does that.
        /// </summary>
        public clsDataBaseMySql(string pConString, string pDbaName)
        {
            // This tag is passed to clsFunction.funcTraceSql with every traced statement.
            _DbaType = "MYSQL";
            // Lower-cased so the same name is used in CREATE, DROP and the schemata lookup,
            // whatever the server's case rules.
            _DbaName = pDbaName.ToLower();
            _ConString = pConString;
        }

        /// <summary>
        /// The connection object is kept after closing, so the next SingleConnection read sees a
        /// state other than Open and builds a fresh one.
        /// </summary>
        public async Task<clsReturn> funcCloseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Throws on a never-opened connection; the exception is turned into an error
                // message.
                await _Connection.CloseAsync();
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao fechar o banco de dados no MySql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        public async Task<clsReturn> funcOpenAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // funcOpenConnection catches its own exceptions, so its clsReturn replaces the
                // empty one and carries any open error back to the caller.
                varclsReturnFunc =  funcOpenConnection();
                if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao abrir o banco de dados no MySql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        /// <summary>
        /// The statement runs on the connection built from _ConString, which
        /// funcExecuteNonQueryAsync opens when needed; any exception it throws becomes a message
        /// here.
        /// </summary>
        public async Task<clsReturn> funcCreateDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            
            try
            {
                // The name is inserted unquoted and must be a valid identifier. New tables default
                // to utf8.
                var strSql = $"CREATE DATABASE {_DbaName} DEFAULT CHARACTER SET utf8 ;";
                
                // The affected-row count is discarded; success is signalled by a clsReturn with no
                // error.
                _ = await funcExecuteNonQueryAsync(strSql);
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao criar o banco de dados no MySql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        public async Task<clsReturn> funcDeleteDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            
            try
            {
                // IF EXISTS lets a repeated delete succeed.
                var strSql = $"DROP DATABASE IF EXISTS {_DbaName};";
                
                _ = await funcExecuteNonQueryAsync(strSql);
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao excluir o banco de dados MySql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        /// <summary>
        /// A new MySqlConnection replaces the field on each call; if Open fails, the field still
        /// holds the unopened object, so SingleConnection tries again on its next read.
        /// </summary>
        private clsReturn funcOpenConnection()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                _Connection = new MySqlConnection(_ConString);                
                _Connection.Open();

            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao abrir o banco de dados no MySql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        /// <summary>
        /// Synchronous check that blocks on funcEscalarAsync; true only when the schemata count is
        /// at least 1.
        /// </summary>
        public override bool funcIsDbaExist()
        {
            try
            {
                // In MySQL a database is a schema, so schemata lists the databases.
                var strSql = $"SELECT COUNT(*) FROM information_schema.schemata WHERE SCHEMA_NAME = '{_DbaName.Replace("'", "''")}';";
                
                var objResult = funcEscalarAsync(strSql).Result;
                // A null scalar, meaning no row came back, is read as not existing.
                if (objResult == null) { return false; }
                // COUNT(*) is returned as a 64-bit integer, hence the cast to long.
                if ((long)objResult > 0) { return true; }                
                return false;
            }
            catch 
            {                                
                // Every error, including connection failure, counts as not existing.
                return false;
            }
        }
        /// <summary>
        /// Only base tables of the schema named like the database are listed, so views are left
        /// out; the SQL text goes to the inherited overload that takes a query string.
        /// </summary>
        public async Task<clsReturn> funcGetTablesAsync()
        {
            var strSql = $"SELECT TABLE_NAME AS name FROM Information_Schema.Tables where TABLE_SCHEMA = '{_DbaName.Replace("'", "''")}' AND Table_Type = 'BASE TABLE'";
            clsReturn varclsReturnFunc = await funcGetTablesAsync(strSql);
            return varclsReturnFunc;
        }
        private MySqlConnection SingleConnection
        {
            get
            {
                // Opens on first use and again whenever the state is not Open. Open errors are not
                // thrown here.
                if (_Connection == null)
                {
                    // Blocks until the open finishes and discards the returned clsReturn; a failed
                    // open therefore hands back an unopened connection, and the failure shows up
                    // when a command is run on it.
                    try { _ = funcOpenAsync().Result;  }
                    catch { throw; }
                }
                else if (!_Connection.State.Equals(ConnectionState.Open))
                {
                    try { _ = funcOpenAsync().Result;  }
                    catch { throw; }
                }                
                return _Connection;
            }
            set => _Connection = value;
        }
        /// <summary>
        /// Returns 1 for a new row and 0 when the name is already stored; exceptions propagate to
        /// the caller.
        /// </summary>
        public async Task<int> funcPutBinaryAsync(string pDocName, MemoryStream pMemoryStream)
        {
            var varReturn = 0;
            // INSERT IGNORE keeps the existing row for a duplicate name and returns 0.
            var strSql = $"INSERT IGNORE INTO DocBinary (DocName, Content) VALUES ( @DocName, @Content )";
            lock (varObjLock)
            {
                try
                {
                    using var sqlCommand = new MySqlCommand(strSql, SingleConnection);
                    // Rewinds so a freshly written stream is stored from byte 0.
                    pMemoryStream.Position = 0;
                    // Lower-casing matches the lookup in funcGetBinaryAsync, so for example
                    // Nota.XML is stored and found as nota.xml.
                    sqlCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                    // ToArray sends the whole contents of the stream as the blob.
                    sqlCommand.Parameters.AddWithValue("@Content", pMemoryStream.ToArray());
                    varReturn = sqlCommand.ExecuteNonQueryAsync().Result;
                }
                catch { throw; }
            }

            return varReturn;

        }
        /// <summary>
        /// The returned stream is left positioned after the written bytes (a 10-byte blob leaves
        /// Position at 10), so callers must rewind it before reading.
        /// </summary>
        public async Task<MemoryStream> funcGetBinaryAsync(string pDocName)
        {
            var varReturnMemoryStream = new MemoryStream();            
            var strSql = "SELECT Content FROM DocBinary WHERE DocName = @DocName";
            lock (varObjLock)
            {
                try
                {
                    // The connection is fetched inside the lock, so the reopen and the read happen
                    // together without another command interleaving.
                    using var varSqlCommand = new MySqlCommand(strSql, SingleConnection);
                    varSqlCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                    // The reader is disposed before the lock is released, which frees the
                    // connection for the next command.
                    using var varSqlDataReader = varSqlCommand.ExecuteReader();
                    if (varSqlDataReader != null)
                    {
                        // Reads only the first match. A missing name yields an empty, non-null
                        // stream.
                        varSqlDataReader.Read();
                        if (varSqlDataReader.HasRows)
                        {
                            // GetBytes with a null buffer gives the blob length used to size the
                            // array.
                            byte[] CBinary = new byte[varSqlDataReader.GetBytes(0, 0, null, 0, int.MaxValue)];
                            varSqlDataReader.GetBytes(0, 0, CBinary, 0, CBinary.Length);
                            varReturnMemoryStream.Write(CBinary, 0, CBinary.Length);
                        }
                    }
                }
                catch { throw; }
            }
            return varReturnMemoryStream;
        }
        
        /// <summary>
        /// The trace is written before the lock is taken, so the logged order of statements can
        /// differ from the execution order. The result is the first column of the first row, or
        /// null when no row is returned.
        /// </summary>
        public override async Task<object> funcEscalarAsync(string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                    MySqlCommand varSqlCommand = new MySqlCommand(pStringSql, SingleConnection);
                    // Waits with .Result because await cannot appear inside lock.
                    return varSqlCommand.ExecuteScalarAsync().Result;
            }
        }
        /// <summary>
        /// Dapper maps result columns to members of T by name and takes @-named values from the
        /// members of pParam; the result is materialised under the lock.
        /// </summary>
        public override async Task<IEnumerable<T>> funcQueryAsync<T>(string pStringSql, object pParam = null)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                return SingleConnection.QueryAsync<T>(pStringSql, pParam).Result;
            }
        }
        /// <summary>
        /// Returns the number of affected rows; create, drop and optimize all go through this
        /// overload.
        /// </summary>
        public override async Task<int> funcExecuteNonQueryAsync( string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                MySqlCommand varSqlCommand = new MySqlCommand(pStringSql, SingleConnection);
                    return varSqlCommand.ExecuteNonQueryAsync().Result;
            }
        }
        /// <summary>
        /// When pObjectList is an enumerable of objects, Dapper runs the statement once per element
        /// and returns the summed row count.
        /// </summary>
        public override async Task<int> funcExecuteAsync(string pStringSql, object pObjectList)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                return SingleConnection.ExecuteAsync(pStringSql, pObjectList).Result;
            }
        }
        /// <summary>
        /// Parameters are matched by name, so the order of pParamList does not matter.
        /// </summary>
        public override async Task<int> funcExecuteNonQueryAsync(List<clsObjectType> pParamList, string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                    MySqlCommand varSqlCommand = new MySqlCommand(pStringSql, SingleConnection);
                    foreach (clsObjectType varclsObjectType in pParamList)
                    {
                        // Each name must match a placeholder in pStringSql.
                        varSqlCommand.Parameters.AddWithValue(varclsObjectType.Name, varclsObjectType.Object);
                        
                    }
                    return varSqlCommand.ExecuteNonQueryAsync().Result;
            }
        }
        
        //------------------------------------------------------------------------------
        public bool funcIsLocalDba()
        {
            // Returns false on this class whatever the connection string says.
            return false;
        }
        //------------------------------------------------------------------------------
        public void funcClearAllPools()
        {
            // Empties every MySql connection pool in the process, not only the pool used by this
            // instance.
            MySqlConnection.ClearAllPools();
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcDatabaseShrinkAsync(bool pReindex)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The object stored under "Object" is cast to List<string>, and a null entry
                // becomes an empty list, so a database with no tables runs no statements.
                List<string> varTableList = (List<string>)(await funcGetTablesAsync()).GetObject("Object") ?? new List<string>();
                foreach (string varTableName in varTableList)
                {
                    // The table name is inserted unquoted into the statement.
                    await funcExecuteNonQueryAsync($"OPTIMIZE TABLE {varTableName};");
                    if (pReindex)
                    {
                        // ANALYZE runs only when pReindex is true, right after the OPTIMIZE of the
                        // same table.
                        await funcExecuteNonQueryAsync($"ANALYZE TABLE {varTableName};");
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Erro ao compactar o banco de dados. Mensagem : " + ex.Message, ex));
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------
        public void Dispose()
        {
            // Closes without clearing the field; the null-conditional skips an instance whose
            // connection was never created.
            _Connection?.Close();
        }
    }
}
