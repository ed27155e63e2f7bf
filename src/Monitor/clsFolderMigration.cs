/*
 * Copies the files of one source folder into the configured file store, which is either another
 * folder or a database reached through intDatabase. funcCopyFolderAsync reads configuration, sizes
 * a progress step and, in FOLDER mode, prepares and checks the target folder. It then hands each
 * file to funcCopyFileToFolderAsync or funcCopyFileToDbaAsync, in parallel when ParallelProcess is
 * set and one by one otherwise. Each copy runs on a pool thread and reports failures in its own
 * clsReturn, whose messages are merged into the folder's result, so one failing file does not stop
 * the others.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.IO;
using System.Data.SqlTypes;
using Npgsql;
using MySql.Data.MySqlClient;
using Dapper;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Threading;

namespace Monitor {
    public class clsFolderMigration : clsAbsMigration {

        /// <summary>
        /// pListIndex only reaches funcShowItemStatus, and pDataDestin is used only when the store
        /// is not FOLDER.
        /// </summary>
        public async Task<clsReturn> funcCopyFolderAsync(int pListIndex, string pFolderName, intDatabase pDataDestin) {
            clsReturn varclsReturnFunc = new clsReturn();
            try {
                int varStartPos = 0;
                int varPageSize = 50;

                clsDataConfig varclsDataConfig = new clsDataConfig();
                Configuration varConfig = varclsDataConfig.funcGetItemByKey();

                string varDbaFileStore = clsFunction.funcGetValue(varConfig.DbaFileStore);
                string varDbaFileFolder = clsFunction.funcGetValue(varConfig.DbaFileFolder);
                var varFolderItem = new DirectoryInfo(pFolderName);

                // Only files directly in the folder are taken; subfolders are not walked.
                var varFileInfo = varFolderItem.GetFiles();
                int varTotalFiles = varFileInfo.Length;

                // The page size only sets the progress step: 120 files report at the 0th, 50th and
                // 100th file, and 30 files report every 10th.
                if (varTotalFiles < 50) {
                    varPageSize = 10;
                }

                if (varDbaFileStore.Equals("FOLDER")) {
                    // The target is a subfolder named after the source folder inside the
                    // configured folder, e.g. source "C:\X\Nfe" becomes "<DbaFileFolder>\Nfe"
                    // before the path is fixed.
                    varDbaFileFolder = clsFunction.funcFixFilePath(varDbaFileFolder + "\\" + varFolderItem.Name);

                    try {
                        // A failure to create the folder is recorded but does not stop the run;
                        // the per-file copies that follow record their own errors if the folder is
                        // still missing.
                        if (!Directory.Exists(varDbaFileFolder)) {
                            Directory.CreateDirectory(varDbaFileFolder);
                        }
                    } catch (System.Exception varExc) {
                        varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Error in Directory " + varDbaFileFolder, varExc));
                    }

                    var varFolderDbaInfo = new DirectoryInfo(varDbaFileFolder);

                    // Both paths are upper-cased and given a trailing backslash before the
                    // comparison, so differences in case or in a final separator do not matter.
                    var varFolderSrcName = varFolderItem.FullName.ToUpper() + "\\";
                    varFolderSrcName = clsFunction.funcFixFilePath(varFolderSrcName);

                    var varFolderDbaName = varFolderDbaInfo.FullName.ToUpper();
                    varFolderDbaName = varFolderDbaName + "\\";
                    varFolderDbaName = clsFunction.funcFixFilePath(varFolderDbaName);

                    // When the source already is the target folder, the method returns without
                    // copying anything, so a folder is not copied onto itself.
                    if (varFolderSrcName.Equals(varFolderDbaName)) {
                        return varclsReturnFunc;
                    }
                }

                // Any non-empty ParallelProcess value selects the parallel branch; its content is
                // not read otherwise.
                if (!string.IsNullOrEmpty(varConfig.ParallelProcess)) {
                    // Parallel.ForEach takes a synchronous action, so each async copy is waited on
                    // with .Result inside the body.
                    Parallel.ForEach(varFileInfo, varFileItem => {
                        if (((varStartPos % varPageSize) == 0) || (varStartPos == 1)) {
                            funcShowItemStatus(pListIndex, varPageSize, varTotalFiles, varStartPos);
                        }
                        varStartPos = varStartPos + 1;

                        var varclsReturn = new clsReturn();
                        if (varDbaFileStore.Equals("FOLDER")) {
                            varclsReturn = funcCopyFileToFolderAsync(varFileItem, varDbaFileFolder).Result;
                        } else {
                            varclsReturn = funcCopyFileToDbaAsync(varFileItem, pDataDestin).Result;
                        };
                        varclsReturnFunc.AddRange(varclsReturn.Messages);
                    });
                } else {
                    // Sequential branch: files are awaited one at a time in the order GetFiles
                    // returns them.
                    foreach (var varFileItem in varFileInfo) {
                        if (((varStartPos % varPageSize) == 0) || (varStartPos == 0)) {
                            funcShowItemStatus(pListIndex, varPageSize, varTotalFiles, varStartPos);
                        }
                        varStartPos = varStartPos + 1;

                        var varclsReturn = new clsReturn();
                        if (varDbaFileStore.Equals("FOLDER")) {
                            varclsReturn = await funcCopyFileToFolderAsync(varFileItem, varDbaFileFolder);
                        } else {
                            varclsReturn = await funcCopyFileToDbaAsync(varFileItem, pDataDestin);
                        }
                        varclsReturnFunc.AddRange(varclsReturn.Messages);
                    }
                }
            } catch (System.Exception varExc) {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Reads the whole file into memory, then passes the bare file name and the stream to
        /// pDataDestin.funcPutBinaryAsync. Any failure becomes an error message naming the full
        /// source path.
        /// </summary>
        private async Task<clsReturn> funcCopyFileToDbaAsync(FileInfo pFileIem, intDatabase pDataDestin) {
            return await Task.Run(async () => {
                var varclsReturn = new clsReturn();
                try {
                    var varBinData = new MemoryStream();
                    using (var varBinFile = File.OpenRead(pFileIem.FullName)) {
                        varBinFile.CopyTo(varBinData);
                    }

                    await pDataDestin.funcPutBinaryAsync(pFileIem.Name, varBinData);

                } catch (System.Exception varExc) {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Error in File " + pFileIem.FullName, varExc));
                }
                return varclsReturn;
            });
        }

        /// <summary>
        /// Targets the same file name inside the store folder and copies only when no file of that
        /// name exists there, so files already present are kept and not replaced.
        /// </summary>
        private async Task<clsReturn> funcCopyFileToFolderAsync(FileInfo pFileIem, string pDbaFileFolder) {
            return await Task.Run(() => {
                var varclsReturn = new clsReturn();
                try {
                    var varDbaFileName = clsFunction.funcFixFilePath(pDbaFileFolder + "\\" + pFileIem.Name);

                    if (!File.Exists(varDbaFileName)) {
                        File.Copy(pFileIem.FullName, varDbaFileName, true);
                    }

                } catch (System.Exception varExc) {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Error in File " + pFileIem.FullName, varExc));
                }
                return varclsReturn;
            });
        }

    }

}
