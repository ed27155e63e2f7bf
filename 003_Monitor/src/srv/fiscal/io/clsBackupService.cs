using System;
using System.Globalization;
using System.IO;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Facts about the data that a backup has to carry.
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
    }
}
