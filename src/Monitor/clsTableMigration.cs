/*
 * Copies one table's rows from a source database to a destination database page by page through
 * intDatabase. funcCopyTableAsync counts the source rows and builds an insert statement for the
 * destination's database type with funcGetInsertSql. It then repeatedly selects a LIMIT/OFFSET
 * page, patches columns of known tables and runs the insert with that page's rows. Errors are
 * gathered as messages that include the SQL instead of being thrown. The loop ends on an empty
 * page, when the offset reaches the counted total, or when a page fails before any row is read.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Linq;
using System.Data.SqlTypes;
using Npgsql;
using MySql.Data.MySqlClient;
using Dapper;
using System.Threading.Tasks;
using System.Threading;

namespace Monitor {
    public class clsTableMigration : clsAbsMigration {

        /// <summary>
        /// pDataDestin supplies both the database type for the insert text and the target of the
        /// inserts; pDataSource is only read.
        /// </summary>
        public async Task<clsReturn> funcCopyTableAsync(int pListIndex, string pTableName, intDatabase pDataSource, intDatabase pDataDestin) {
            clsReturn varclsReturnFunc = new clsReturn();
            try {
                string varDbaType = pDataDestin.funcGetDbaType();

                int varStartPos = 0;
                int varPageSize = 500;

                bool varExitLoop = false;

                string varSqlSelect = "Select COUNT(*) from " + pTableName;
                var varAscCount = await pDataSource.funcEscalarAsync(varSqlSelect);
                // The total is fixed here and is only used for progress and to stop the loop.
                var varTotalRows = (long) varAscCount;

                // Tables under 500 rows are read 50 rows at a time, e.g. a 30-row table is read in
                // one page at offset 0.
                if (varTotalRows < varPageSize) {
                    varPageSize = 50;
                }

                string varSqlInsert = funcGetInsertSql(pTableName, varDbaType);
                // A table without its class can't be carried: an error of the result.
                if (string.IsNullOrEmpty(varSqlInsert)) {
                    varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Tabela " + pTableName + " sem classe de dados: não migrada."));
                    return varclsReturnFunc;
                }

                while (!varExitLoop) {
                    int varTotalRecords = 0;
                    try {

                        funcShowItemStatus(pListIndex, varPageSize, varTotalRows, varStartPos);

                        // For five named tables, rows whose key column is null are skipped; the
                        // table-name checks are case-insensitive through ToUpper.
                        varSqlSelect = "Select * from " + pTableName;
                        if (pTableName.ToUpper().Equals("DOCUMENT")) {
                            varSqlSelect = varSqlSelect + " WHERE Filial IS NOT NULL ";
                        }
                        if (pTableName.ToUpper().Equals("DOCSTATUS")) {
                            varSqlSelect = varSqlSelect + " WHERE Filial IS NOT NULL ";
                        }
                        if (pTableName.ToUpper().Equals("SOFTWARE")) {
                            varSqlSelect = varSqlSelect + " WHERE SoftId IS NOT NULL ";
                        }
                        if (pTableName.ToUpper().Equals("PRODUCT")) {
                            varSqlSelect = varSqlSelect + " WHERE ProdId IS NOT NULL ";
                        }
                        if (pTableName.ToUpper().Equals("FEATURE")) {
                            varSqlSelect = varSqlSelect + " WHERE FeatId IS NOT NULL ";
                        }
                        // The source must accept LIMIT ... OFFSET syntax; the offset is the
                        // running count of rows already read.
                        varSqlSelect = varSqlSelect + " LIMIT " + varPageSize.ToString() + " OFFSET " + varStartPos + ";";

                        // TaskAction and Document rows are read as typed objects so that their
                        // columns can be patched before the insert; other tables go through as
                        // untyped rows.
                        if (pTableName.ToUpper().Equals("TASKACTION")) {
                            var varAsyncResult = await pDataSource.funcQueryAsync<TaskAction>(varSqlSelect);

                            if (varAsyncResult == null) {
                                break;
                            }
                            if (varAsyncResult.Count() == 0) {
                                break;
                            }

                            varTotalRecords = varAsyncResult.Count();
                            foreach (var varRowItem in varAsyncResult) {
                                // A null Channel becomes an empty string before the insert.
                                if (varRowItem.Channel == null) {
                                    varRowItem.Channel = string.Empty;
                                }
                            }

                            await pDataDestin.funcExecuteAsync(varSqlInsert, varAsyncResult);


                        } else if (pTableName.ToUpper().Equals("DOCUMENT")) {
                            var varAsyncResult = await pDataSource.funcQueryAsync<Document>(varSqlSelect);

                            if (varAsyncResult == null) {
                                break;
                            }
                            if (varAsyncResult.Count() == 0) {
                                break;
                            }
                            varTotalRecords = varAsyncResult.Count();
                            foreach (var varRowItem in varAsyncResult) {
                                // Null or empty amounts become "0", so Valor, BaseICMS and
                                // ValorICMS always reach the destination with a value.
                                if (string.IsNullOrEmpty(varRowItem.Valor)) {
                                    varRowItem.Valor = "0";
                                }
                                if (string.IsNullOrEmpty(varRowItem.BaseICMS)) {
                                    varRowItem.BaseICMS = "0";
                                }
                                if (string.IsNullOrEmpty(varRowItem.ValorICMS)) {
                                    varRowItem.ValorICMS = "0";
                                }
                            }

                            await pDataDestin.funcExecuteAsync(varSqlInsert, varAsyncResult);

                        } else {
                            // Rows of other tables are passed to the insert as read, with no
                            // column patched.
                            var varAsyncResult = await pDataSource.funcQueryAsync<object>(varSqlSelect);

                            if (varAsyncResult == null) {
                                break;
                            }
                            if (varAsyncResult.Count() == 0) {
                                break;
                            }
                            varTotalRecords = varAsyncResult.Count();

                            await pDataDestin.funcExecuteAsync(varSqlInsert, varAsyncResult);
                        }
                    } catch (System.Exception varExc) {
                        // The message holds the exception text and both statements, so the failing
                        // page can be reproduced.
                        var strError = clsFunction.funcGetExceptionMessage(varExc) + Environment.NewLine
                            + "SQL Select : " + varSqlSelect + Environment.NewLine
                            + "SQL Insert : " + varSqlInsert + Environment.NewLine;

                        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", strError, varExc));

                        // varTotalRecords is set before the insert, so a failed insert still moves
                        // past its page, while a failed select, with zero rows read, ends the
                        // loop.
                        if (varTotalRecords == 0) {
                            varExitLoop = true;
                        }
                    }

                    // Advances by the rows actually returned; e.g. 1200 rows in pages of 500 move
                    // the offset to 500, 1000 and then 1200, where the loop stops at the counted
                    // total.
                    varStartPos = varStartPos + varTotalRecords;
                    if (varStartPos >= varTotalRows) {
                        break;
                    }
                }

            } catch (System.Exception varExc) {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturnFunc;
        }

    }

}
