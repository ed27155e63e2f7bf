/*
 * SQLite storage layer that opens a local database file, creating it when missing, and encrypts it
 * with a password where the SQLite build supports encryption. funcOpenAsync reads the file path,
 * calls funcCreateDataBaseAsync if the file is absent, then funcOpenDataBase, which tries the
 * password first and falls back to an unencrypted open. Every command method reaches the
 * connection through SingleConnection, which opens or rebuilds it through funcOpenAsync on demand.
 * Each holds varObjLock while it blocks on the library's async call, so these Task-returning
 * methods do their work synchronously inside the lock and hand back already completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using Dapper;
using System.Threading.Tasks;
using System.IO;
using System.Data.SQLite;

namespace Monitor
{
    /// <summary>
    /// SQLite implementation of the database layer; every query runs on one shared connection,
    /// serialized by varObjLock.
    /// </summary>
    public class clsDataBaseSqlLite : clsAbsDataBase, intDatabase
    {
        /// <summary>
        /// Used by funcOpenDataBase both to open an encrypted file and to encrypt a plain one, and
        /// by funcCreateDataBaseAsync on the new file's connection.
        /// </summary>
        private const string _DataBasePwd = "<DATABASE_PASSWORD>";

        /// <summary>
        /// Shared by every command method; null until the first open and set back to null by
        /// funcDeleteDataBaseAsync.
        /// </summary>
        private SQLiteConnection _Connection;
        /// <summary>
        /// Filled from clsFileManager on each open and used only for the existence check and file
        /// creation, while the connection itself uses _ConString.
        /// </summary>
        private string _DataBasePath = string.Empty;

        //------------------------------------------------------------------------------
        private object varObjLock = new object();

        //------------------------------------------------------------------------------
        public clsDataBaseSqlLite(string pConString, string pDbaName)
        {
            // Passed to funcTraceSql with every statement so traced SQL is tagged with this
            // database type.
            _DbaType = "SQLLITE";
            _DbaName = pDbaName;

            // Only an empty connection string falls back to the local file; a supplied string is
            // stored as given.
            if (string.IsNullOrEmpty(pConString))
            {
                // The file path comes from funcGetSqlLiteFile here, while funcOpenAsync takes its
                // path from clsFileManager.
                _ConString = "Data Source=" + funcGetSqlLiteFile() + "; Version=3; New=False";
            }
            else
            {
                _ConString = pConString;
            }
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcCloseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // If no connection was ever opened, _Connection is null and the resulting
                // exception is returned as an error message rather than thrown.
                _Connection.Close();
            }
            catch (Exception ex)
            {
                string varMessage = "Erro ao fechar o banco de dados SqlLite. Mensagem : " + ex.Message;
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }

            return varclsReturnFunc;
        }

        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcOpenAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The path is re-read on every open, so a missing file is created before the
                // connection is attempted.
                _DataBasePath = new clsFileManager().funcGetDataBaseName();

                // funcIsDbaExist checks _DataBasePath, which was refreshed just above.
                if (!funcIsDbaExist())
                {
                    // Replaces the empty result, so creation messages are what the check below
                    // inspects.
                    varclsReturnFunc = await funcCreateDataBaseAsync();
                }

                // Creation failures stop here so no open is tried against a file that was never
                // created.
                if (varclsReturnFunc.HasError)
                {
                    return varclsReturnFunc;
                }

                // The open result replaces the creation result, which carries no messages when
                // creation succeeds.
                varclsReturnFunc = funcOpenDataBase();
            }
            catch (Exception ex)
            {
                string varMessage = "Erro ao abrir o banco de dados SqlLite. Mensagem : " + ex.Message;
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------        
        private bool funcTestCon(SQLiteConnection pConnection)
        {
            // funcQueryAsync is async, so its exceptions surface from Wait as an
            // AggregateException and land in the catch below.
            try
            {
                // Command text to be executed
                string pStringSql = "SELECT * FROM sqlite_master WHERE type = 'table';";
                // Any exception raised synchronously here makes the test report false.
                this.funcQueryAsync<object>(pStringSql).Wait();

                return true;
            }
            catch
            {
                return false;
            }
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcCreateDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // CreateFile makes an empty, unencrypted database file at the path.
                SQLiteConnection.CreateFile(_DataBasePath);

                // A separate connection from _Connection that is not opened here; funcOpenDataBase
                // later encrypts the file if the password open cannot read it.
                string varConString = "Data Source=" + _DataBasePath + "; Version=3; New=False";
                SQLiteConnection varNewConnection = new SQLiteConnection(varConString);
                varNewConnection.SetPassword(_DataBasePwd);
            }
            catch
            {
                // Rethrown exceptions end up in funcOpenAsync's catch and come back as an error
                // message there.
                throw;
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcDeleteDataBaseAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Nulling the field makes the next SingleConnection access run funcOpenAsync,
                // which recreates the file.
                _Connection?.Close();
                _Connection = null;
                // Clears pooled connections so no pooled handle still holds the file when it is
                // deleted.
                SQLiteConnection.ClearAllPools();

                // Deletes the path clsFileManager reports now, which may differ from the stored
                // _DataBasePath.
                File.Delete(new clsFileManager().funcGetDataBaseName());
            }
            catch (Exception ex)
            {
                string varMessage = "Erro ao excluir o banco de dados SqlLite. Mensagem : " + ex.Message;
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------
        public async Task<int> funcPutBinaryAsync(string pDocName, MemoryStream pMemoryStream)
        {
            lock (varObjLock)
            {
                // The name is stored lower-cased and looked up lower-cased, so "A.xml" and "a.xml"
                // address the same row; the return is 0 when the insert is ignored.
                SQLiteCommand varCommand = new SQLiteCommand("INSERT OR IGNORE INTO DocBinary (DocName, Content) VALUES ( @DocName, @Content )", SingleConnection);
                varCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                varCommand.Parameters.AddWithValue("@Content", pMemoryStream.ToArray());
                return varCommand.ExecuteNonQuery();
            }
        }
        //------------------------------------------------------------------------------
        public async Task<MemoryStream> funcGetBinaryAsync(string pDocName)
        {
            MemoryStream varReturnMemoryStream = new MemoryStream();
            lock (varObjLock)
            {
                SQLiteCommand varCommand = new SQLiteCommand("SELECT Content FROM DocBinary WHERE DocName = @DocName", SingleConnection);
                varCommand.Parameters.AddWithValue("@DocName", pDocName.ToLower());
                // When no row matches, ExecuteScalar yields no byte array and the stream is
                // returned empty.
                if (varCommand.ExecuteScalar() is byte[] varContent)
                {
                    // Write leaves the position at the end, e.g. 500 bytes leaves Position 500, so
                    // callers must seek to 0 before reading.
                    varReturnMemoryStream.Write(varContent, 0, varContent.Length);
                }
            }
            return varReturnMemoryStream;
        }
        //------------------------------------------------------------------------------
        private clsReturn funcOpenDataBase()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // The first attempt opens with the password, which only succeeds in reading an
                // already encrypted file.
                string varPassword = _ConString + "; Password=" + _DataBasePwd + ";";
                _Connection = new SQLiteConnection(varPassword);

                try
                {
                    // Opening with a password is reached only when encryption is supported; a
                    // plain file opened this way opens but fails on the first read, which
                    // funcTestCon detects.
                    _Connection.Open();
                }
                catch (EntryPointNotFoundException)
                {
                    // This SQLite build has no encryption codec (as on Linux), so the file is
                    // opened, and kept, without a password.
                    _Connection = new SQLiteConnection(_ConString);
                    _Connection.Open();
                    return varclsReturnFunc;
                }

                // Verifica se o banco está criptografado se não estiver, criptografa.
                if (!funcTestCon(_Connection))
                {
                    // Reopened without the password so ChangePassword can encrypt the existing
                    // plain file; this unencrypted-open connection becomes _Connection.
                    _Connection = new SQLiteConnection(_ConString);
                    _Connection.Open();

                    _Connection.ChangePassword(_DataBasePwd);
                }
            }
            catch (Exception ex)
            {
                string varMessage = "Erro ao abrir o banco de dados SqlLite. Mensagem : " + ex.Message;
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------        
        public override bool funcIsDbaExist()
        {
            try
            {
                // Any exception from the path check, such as an invalid path, counts as the file
                // not existing.
                return File.Exists(_DataBasePath);
            }
            catch
            {
                return false;
            }
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcGetTablesAsync()
        {
            // The catalog query is handed to the overload that takes SQL text, which runs it.
            string varSql = "SELECT name FROM sqlite_master WHERE type='table';";
            return await funcGetTablesAsync(varSql);
        }

        //------------------------------------------------------------------------------
        private SQLiteConnection SingleConnection
        {
            get
            {
                // Opening is done lazily and blocks on the async open, so the caller waits until
                // the connection is ready.
                if (_Connection == null)
                {
                    try
                    {
                        // Only exceptions leave this call; errors that funcOpenAsync reports
                        // through its clsReturn are not inspected here.
                        clsReturn varclsReturnFunc = funcOpenAsync().Result;
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    // A connection that exists but is closed or broken is rebuilt through the full
                    // open path rather than reopened directly.
                    if (_Connection.State.Equals(ConnectionState.Open))
                    {
                        // Only an Open connection is returned without going through the open path.
                        return _Connection;
                    }
                    else
                    {
                        try
                        {
                            clsReturn varclsReturnFunc = funcOpenAsync().Result;
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }

                return _Connection;
            }
            // Assigning here bypasses the open logic, so the next get decides from the assigned
            // value's state.
            set { _Connection = value; }
        }

        //------------------------------------------------------------------------------        
        public override async Task<object> funcEscalarAsync(string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            // The lock plus blocking .Result keeps commands from different threads from
            // overlapping on the single connection.
            lock (varObjLock)
            {
                SQLiteCommand varCommand = new SQLiteCommand(pStringSql, SingleConnection);
                // Blocking on Result wraps any database error in an AggregateException for the
                // caller.
                return varCommand.ExecuteScalarAsync().Result;
            }
        }
        //------------------------------------------------------------------------------
        public override async Task<IEnumerable<T>> funcQueryAsync<T>(string pStringSql, object pParam = null)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                // Dapper buffers rows by default, so the full result list is built before the lock
                // is released.
                return SingleConnection.QueryAsync<T>(pStringSql, pParam).Result;
            }
        }
        //------------------------------------------------------------------------------
        public override async Task<int> funcExecuteNonQueryAsync(string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                DbCommand varCommand = new SQLiteCommand(SingleConnection);
                varCommand.CommandText = pStringSql;
                // The return is the affected row count reported by the provider for the statement.
                return varCommand.ExecuteNonQueryAsync().Result;
            }
        }
        //------------------------------------------------------------------------------
        public override async Task<int> funcExecuteAsync(string pStringSql, object pObjectList)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                // When pObjectList is a list, Dapper runs the statement once per item and returns
                // the summed row count, e.g. three items each inserting one row return 3.
                return SingleConnection.ExecuteAsync(pStringSql, pObjectList).Result;
            }
        }
        //------------------------------------------------------------------------------
        public override async Task<int> funcExecuteNonQueryAsync(List<clsObjectType> pParamList, string pStringSql)
        {
            clsFunction.funcTraceSql(_DbaType, pStringSql);
            lock (varObjLock)
            {
                // Unlike funcExecuteNonQueryAsync(string), this overload binds parameters before
                // executing.
                SQLiteCommand varCommand = new SQLiteCommand(SingleConnection);

                varCommand.CommandText = pStringSql;

                // Each parameter is bound by name, so the names in pParamList must match the
                // placeholders in pStringSql.
                foreach (clsObjectType item in pParamList)
                {
                    // AddWithValue infers each parameter's type from the runtime value of
                    // item.Object.
                    varCommand.Parameters.AddWithValue(item.Name, item.Object);
                }

                return varCommand.ExecuteNonQueryAsync().Result;
            }
        }
        //------------------------------------------------------------------------------
        public bool funcIsLocalDba()
        {
            // SQLite here is always a local file, so this returns true unconditionally.
            return true;
        }
        //------------------------------------------------------------------------------
        public void funcClearAllPools()
        {
            // Releases pooled connections across the process, not only this instance's.
            SQLiteConnection.ClearAllPools();
        }
        //------------------------------------------------------------------------------
        public async Task<clsReturn> funcDatabaseShrinkAsync(bool pReindex)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // VACUUM rebuilds the file to reclaim free pages; it runs through the locked
                // command path like any other statement.
                await funcExecuteNonQueryAsync("VACUUM;");
                if (pReindex)
                {
                    // REINDEX runs only after VACUUM completes and rebuilds every index in the
                    // database.
                    await funcExecuteNonQueryAsync("REINDEX;");
                }
            }
            catch (Exception ex)
            {
                // Errors from either step are returned as a message, so a VACUUM failure skips
                // REINDEX.
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Erro ao compactar o banco de dados. Mensagem : " + ex.Message, ex));
            }

            return varclsReturnFunc;
        }
        //------------------------------------------------------------------------------
        public void Dispose()
        {
            // The field is not cleared, so a later SingleConnection access finds a closed
            // connection and reopens it through funcOpenAsync.
            _Connection?.Close();
        }
    }
}
