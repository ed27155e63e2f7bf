using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Facts about the data that a backup has to carry, and the backups themselves: the local
    /// database file and the XML folder copied to the backup folder.
    /// </summary>
    public class clsBackupService
    {
        /// <summary>
        /// Size of the program's data in megabytes, as text with a point for decimals, e.g. "12"
        /// or "830.25": the connected database (the local SQLite file measured on disk, a MySQL or
        /// PostgreSQL database asked for its own size), plus the XML files kept in the configured
        /// folder when the configuration stores them outside the database (DbaFileStore "FOLDER").
        /// </summary>
        public string funcGetDbaSizeInMegaBytes(Configuration pConfig)
        {
            intDatabase varDba = new clsDbaFactory().funcGetClass();
            string varDbaType = clsFunction.funcGetValue(varDba.funcGetDbaType()).ToUpper();

            double varSizeMega;
            if (varDbaType.Equals("MYSQL"))
            {
                object varBytes = varDba.funcEscalarAsync("Select sum(data_length + index_length) from information_schema.tables Where table_schema = database()").Result;
                varSizeMega = funcBytesToMega(varBytes);
            }
            else if (varDbaType.Equals("POSTGRESQL"))
            {
                object varBytes = varDba.funcEscalarAsync("Select pg_database_size(current_database())").Result;
                varSizeMega = funcBytesToMega(varBytes);
            }
            else
            {
                varSizeMega = varDba.funcGetFileSizeInMegaBytes();
            }

            if (clsFunction.funcGetDbaFileStore(pConfig).Equals("FOLDER"))
            {
                varSizeMega += funcGetFolderSizeInMegaBytes(clsFunction.funcGetValue(pConfig.DbaFileFolder));
            }

            return Math.Round(varSizeMega, 2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// All files under the folder and its subfolders; a folder that is not set or does not
        /// exist counts as zero.
        /// </summary>
        private double funcGetFolderSizeInMegaBytes(string pFolder)
        {
            if (string.IsNullOrEmpty(pFolder))
            {
                return 0;
            }

            string varFolder = clsFunction.funcFixFilePath(pFolder);
            if (!Directory.Exists(varFolder))
            {
                return 0;
            }

            long varBytes = 0;
            foreach (FileInfo varFile in new DirectoryInfo(varFolder).EnumerateFiles("*", SearchOption.AllDirectories))
            {
                varBytes += varFile.Length;
            }
            return funcBytesToMega(varBytes);
        }

        /// <summary>
        /// A null or DBNull answer (no table yet) counts as zero bytes.
        /// </summary>
        private double funcBytesToMega(object pBytes)
        {
            if (pBytes == null || pBytes is DBNull)
            {
                return 0;
            }
            return Math.Round(Convert.ToDouble(pBytes) / 1024 / 1024, 2);
        }

        public const string consBackupLocalDba = "LOCAL-DBA";
        public const string consBackupUserData = "USER-DATA";
        private const string consRegBackupFolder = "BackupFolder";

        /// <summary>
        /// Where the user's backups go: the folder chosen in frmBackup (registry setting
        /// BackupFolder), otherwise the Backup folder of the program's profile.
        /// </summary>
        public string funcGetBackupFolder()
        {
            string varFolder = clsFunction.funcGetRegisterValue(consRegBackupFolder);
            if (clsFunction.IsEmpty(varFolder))
            {
                varFolder = funcGetProfileBackupFolder();
            }
            return varFolder;
        }

        public bool funcSetBackupFolder(string pFolder)
        {
            return clsFunction.funcSetRegisterValue(consRegBackupFolder, clsFunction.funcGetValue(pFolder).Trim());
        }

        /// <summary>
        /// LOCAL-DBA keeps one copy of the database file in the profile's Backup folder, replaced
        /// at each run. USER-DATA copies the database file and, when the XML files are kept in a
        /// folder (DbaFileStore "FOLDER"), that folder into a new dated folder under the backup
        /// folder; the result's value BackupFolder names it, and the backup's task keeps the run
        /// (LastRun, NextRun a day later). Only a local (SQLite) database is copied.
        /// </summary>
        public Task<clsReturn> funcRunBackupAsync(string pBackupType)
        {
            return Task.Run(() =>
            {
                clsReturn varclsReturnFunc = new clsReturn();
                try
                {
                    intDatabase varDba = new clsDbaFactory().funcGetClass();
                    if (!varDba.funcIsLocalDba())
                    {
                        varclsReturnFunc.AddMessage(new clsMessage("E", "0001", "O backup é feito apenas do banco de dados local."));
                        return varclsReturnFunc;
                    }
                    string varDbaFile = new clsFileManager().funcGetDataBaseName();
                    if (!File.Exists(varDbaFile))
                    {
                        varclsReturnFunc.AddMessage(new clsMessage("E", "0002", "Banco de dados não encontrado: " + varDbaFile));
                        return varclsReturnFunc;
                    }

                    string varDestin;
                    if (clsFunction.IsEqual(pBackupType, consBackupLocalDba))
                    {
                        varDestin = funcGetProfileBackupFolder();
                    }
                    else if (clsFunction.IsEqual(pBackupType, consBackupUserData))
                    {
                        string varFolder = funcGetBackupFolder();
                        if (clsFunction.IsEmpty(varFolder))
                        {
                            varclsReturnFunc.AddMessage(new clsMessage("E", "0003", "Pasta de backup não informada."));
                            return varclsReturnFunc;
                        }
                        varDestin = Path.Combine(clsFunction.funcFixFilePath(varFolder), "Backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                    }
                    else
                    {
                        varclsReturnFunc.AddMessage(new clsMessage("E", "0004", "Tipo de backup desconhecido: " + pBackupType));
                        return varclsReturnFunc;
                    }

                    Directory.CreateDirectory(varDestin);
                    File.Copy(varDbaFile, Path.Combine(varDestin, Path.GetFileName(varDbaFile)), true);

                    Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                    string varXmlFolder = clsFunction.funcGetValue(varConfig?.DbaFileFolder);
                    if (clsFunction.IsEqual(pBackupType, consBackupUserData) && clsFunction.funcGetDbaFileStore(varConfig).Equals("FOLDER") && !clsFunction.IsEmpty(varXmlFolder))
                    {
                        varXmlFolder = clsFunction.funcFixFilePath(varXmlFolder);
                        if (Directory.Exists(varXmlFolder))
                        {
                            funcCopyFolder(varXmlFolder, Path.Combine(varDestin, "XML"));
                        }
                    }

                    // The run is kept on the backup's task (when scheduled): the date the main form shows.
                    clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
                    TaskAction varTask = varclsDataTaskAction.funcGetItemByKey("BACKUP", pBackupType, string.Empty, string.Empty);
                    if (varTask != null)
                    {
                        varTask.LastRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                        varTask.NextRun = DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:sszzz");
                        varclsDataTaskAction.funcUpdate(varTask);
                    }
                    clsFunction.funcSetToUpdateScreen("BACKUP");

                    varclsReturnFunc.AddValue(new clsValue("BackupFolder", varDestin));
                    varclsReturnFunc.ActionDone = true;
                }
                catch (Exception ex)
                {
                    varclsReturnFunc.AddException(ex);
                }
                return varclsReturnFunc;
            });
        }

        private string funcGetProfileBackupFolder()
        {
            return clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath("Backup", true));
        }

        private void funcCopyFolder(string pSource, string pDestin)
        {
            Directory.CreateDirectory(pDestin);
            foreach (string varFile in Directory.GetFiles(pSource))
            {
                File.Copy(varFile, Path.Combine(pDestin, Path.GetFileName(varFile)), true);
            }
            foreach (string varDir in Directory.GetDirectories(pSource))
            {
                funcCopyFolder(varDir, Path.Combine(pDestin, Path.GetFileName(varDir)));
            }
        }
}
}
