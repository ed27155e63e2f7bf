/*
 * Runs SQL against PostgreSQL over one shared NpgsqlConnection. The SingleConnection property
 * opens that connection on first use and reopens it whenever its state is not Open. Each method
 * that runs a command on it first takes varObjLock, so calls from several threads run one at a
 * time. The async signatures do their work synchronously inside that lock and return completed
 * tasks. Create, drop, open, close and shrink report failures as messages in a clsReturn instead
 * of throwing; the existence check turns any failure into false; the query, execute and binary
 * methods let exceptions reach the caller.
 */
using Dapper;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Classe para acesso ao banco de dados PostgreSql/<br></br>
    /// </summary>
    public class clsDataBasePostgreSql : clsAbsDataBase, intDatabase
    {
        /// <summary>
        /// Holds the single connection behind SingleConnection; it stays null until the first
        /// command or open.
        /// </summary>
        private NpgsqlConnection _Connection;
        
        /// <summary>
        /// Serializes every command on _Connection, since the same connection object is used by all
        /// callers.
        /// </summary>
        private readonly object varObjLock = new object();

        public clsDataBasePostgreSql(string pConString, string pDbaName)
        {
            _DbaType = "POSTGRESQL";
            // The name is lower-cased because PostgreSQL folds unquoted identifiers to lower case;
            // the unquoted CREATE, DROP and REINDEX statements and the datname comparison in
            // funcIsDbaExist then all refer to the same name. A null pDbaName throws here.
            _DbaName = pDbaName.ToLower();
            _ConString = pConString;
        }

        public async Task<clsReturn> funcCloseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // If nothing was opened yet, _Connection is null; the resulting exception is
                // caught below and returned as an error message instead of being thrown.
                _Connection.Close();
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao fechar o banco de dados no PostgreSql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        public async Task<clsReturn> funcOpenAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // funcOpenConnection catches its own exceptions, so errors normally arrive here as
                // messages in the returned clsReturn rather than as exceptions.
                varclsReturnFunc = funcOpenConnection();
                if (varclsReturnFunc.HasError) { return varclsReturnFunc; }
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao abrir o banco de dados no PostgreSql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }
            
            return varclsReturnFunc;
        }
        public async Task<clsReturn> funcCreateDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            string strSql = string.Empty;
            try
            {
                // Runs on SingleConnection, which is opened with _ConString. CONNECTION LIMIT = -1
                // puts no limit on concurrent connections to the new database.
                strSql = $"CREATE DATABASE {_DbaName} WITH ENCODING = 'UTF8' CONNECTION LIMIT = -1;";
                _ = await funcExecuteNonQueryAsync(strSql);
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao criar o banco de dados no PostgreSql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        public async Task<clsReturn> funcDeleteDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // IF EXISTS makes dropping an absent database succeed without an error.
                var strSql = $"DROP DATABASE IF EXISTS {_DbaName};";
                _ = await funcExecuteNonQueryAsync(strSql);

            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao excluir o banco de dados no PostgreSql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        private clsReturn funcOpenConnection()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Each call replaces _Connection with a new connection object built from
                // _ConString.
                _Connection = new NpgsqlConnection(_ConString);
                _Connection.Open();
            }
            catch (Exception ex)
            {
                var strMsgErro = $"Erro ao abrir o banco de dados PostgreSql. Mensagem : {ex.Message}";
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strMsgErro, ex));
            }

            return varclsReturnFunc;
        }
        public override bool funcIsDbaExist()
        {
            try
            {
                // COUNT(*) returns bigint in PostgreSQL, which arrives as long, so the cast below
                // holds; for example, an existing database gives 1 and the method returns true.
                var strSql = $"SELECT COUNT(*) FROM pg_database where datname = '{_DbaName.Replace("'", "''")}';";
                
                var objResult = funcEscalarAsync(strSql).Result;
                if (objResult == null) { return false; }
                // Any failure, including being unable to connect, gives false instead of an
                // exception.
                if ((long)objResult > 0) { return true; }                
                return false;
            }
            catch 
            {                                
                return false;
            }
        }
        public async Task<clsReturn> funcGetTablesAsync()
        {
            // Only base tables of the public schema in this database are listed; views and other
            // schemas are left out.
            var strSql = $"SELECT TABLE_NAME AS name FROM Information_Schema.Tables where TABLE_SCHEMA = 'public' AND TABLE_CATALOG = '{_DbaName.Replace("'", "''")}' AND Table_Type = 'BASE TABLE'";
            clsReturn varclsReturnFunc = await funcGetTablesAsync(strSql);
            return varclsReturnFunc;
        }
        private NpgsqlConnection SingleConnection
        {
            get
            {
                // funcOpenAsync has no await, so it finishes synchronously and .Result does not
                // wait on another thread. An open failure is only reported inside the clsReturn
                // that is dropped here, so it shows up as an error when the command runs on the
                // unopened connection.
                if (_Connection == null)
                {
                    try { _ = funcOpenAsync().Result; }
                    catch { throw; }
                }
                else if (!_Connection.State.Equals(ConnectionState.Open))
                {
                    try { _ = funcOpenAsync().Result; }
                    catch { throw; }
                }
                return _Connection;
            }
            set => _Connection = value;
        }
        public async Task<int> funcPutBinaryAsync(string pDocName, MemoryStream pMemoryStream)
        {
            var varReturn = 0;
            // ON CONFLICT DO NOTHING makes a second put of an already stored name affect 0 rows
            // and leave the stored content unchanged, so the method returns 0 instead of 1.
            var strSql = $"INSERT INTO DocBinary (DocName, Content) VALUES ( @DocName, @Content ) ON CONFLICT DO NOTHING";
            lock (varObjLock)
            {
                try
                {
                    using var sqlCommand = new NpgsqlCommand(strSql, SingleConnection);
                    pMemoryStream.Position = 0;
                    // Names are stored lower-cased; funcGetBinaryAsync lower-cases its argument
                    // too, so Report.xml and report.xml refer to the same row.
                    sqlCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                    sqlCommand.Parameters.AddWithValue("@Content", NpgsqlDbType.Bytea, pMemoryStream.ToArray());
                    varReturn = sqlCommand.ExecuteNonQuery();
                }
                catch (Exception) { throw; }
            }
            
            return varReturn;
        }
        public async Task<MemoryStream> funcGetBinaryAsync(string pDocName)
        {
            var varReturnMemoryStream = new MemoryStream();
            var strSql = "SELECT Content FROM DocBinary WHERE DocName = @DocName";
            lock (varObjLock)
            {
                try
                {
                    using var varSqlCommand = new NpgsqlCommand(strSql, SingleConnection);
                    varSqlCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                    using var varSqlDataReader = varSqlCommand.ExecuteReader();
                    if (varSqlDataReader != null)
                    {
                        // Only the first row is read; for an unknown name Read finds no row,
                        // HasRows is false and an empty stream is returned.
                        varSqlDataReader.Read();
                        if (varSqlDataReader.HasRows)
                        {
                            // GetBytes with a null buffer returns the length of the field in
                            // bytes, which sizes the array; the second call then copies the
                            // content into it.
                            byte[] CBinary = new byte[varSqlDataReader.GetBytes(0, 0, null, 0, int.MaxValue)];
                            varSqlDataReader.GetBytes(0, 0, CBinary, 0, CBinary.Length);
                            // After Write the stream position is at its end, so a reader must set
                            // Position to 0 first, as funcGetInLocal does.
                            varReturnMemoryStream.Write(CBinary, 0, CBinary.Length);
                        }
                    }
                }
                catch { throw; }
            }
            return varReturnMemoryStream;
        }

        public override async Task<object> funcEscalarAsync(string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                NpgsqlCommand varSqlCommand = new NpgsqlCommand(pStringSql, SingleConnection);
                // The synchronous call inside the lock, since await is not allowed inside a lock
                // block (blocking on Npgsql's real async I/O hangs a thread with a UI context); the
                // method then completes synchronously.
                return varSqlCommand.ExecuteScalar();
            }
        }
        public override async Task<IEnumerable<T>> funcQueryAsync<T>(string pStringSql, object pParam = null)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                // Dapper's Query buffers all rows by default, so the results are fully read before
                // the lock is released.
                return SingleConnection.Query<T>(pStringSql, pParam);
            }
        }
        public override async Task<int> funcExecuteNonQueryAsync(string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                NpgsqlCommand varSqlCommand = new NpgsqlCommand(pStringSql, SingleConnection);
                return varSqlCommand.ExecuteNonQuery();
            }
        }
        public override async Task<int> funcExecuteAsync(string pStringSql, object pObjectList)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                // When pObjectList is an enumerable of objects, Dapper runs the statement once for
                // each element and returns the total of affected rows; with a single object it
                // runs once.
                return SingleConnection.Execute(pStringSql, pObjectList);
            }
        }
        public override async Task<int> funcExecuteNonQueryAsync(List<clsObjectType> pParamList, string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                {
                    NpgsqlCommand varSqlCommand = new NpgsqlCommand(pStringSql, SingleConnection);
                    // Each entry becomes a named parameter taken from its Name and Object; an
                    // empty list runs the statement with no parameters.
                    foreach (clsObjectType varclsObjectType in pParamList)
                    {
                        varSqlCommand.Parameters.AddWithValue(varclsObjectType.Name, varclsObjectType.Object);

                    }
                    return varSqlCommand.ExecuteNonQuery();
                }
            }
        }
        //------------------------------------------------------------------------------
        public bool funcIsLocalDba()
        {
            return false;
        }
        //------------------------------------------------------------------------------
        public void funcClearAllPools()
        {
            // Clears the Npgsql pools of every connection string in the process, not only this
            // instance's.
            NpgsqlConnection.ClearAllPools();
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcDatabaseShrinkAsync(bool pReindex)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The first statement that fails stops the sequence, so a failed VACUUM skips the
                // REINDEX; the error is returned as a message.
                await funcExecuteNonQueryAsync("VACUUM;");
                if (pReindex)
                {
                    await funcExecuteNonQueryAsync($"REINDEX DATABASE {_DbaName};");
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
            // Closes the shared connection if one was ever created; nothing happens when it is
            // still null.
            _Connection?.Close();
        }
    }
}
