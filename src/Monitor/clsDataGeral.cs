namespace Monitor
{
    /// <summary>
    /// Connection settings of each database engine: connection strings, default ports and users,
    /// and the names shown to the user.
    /// </summary>
    public static class clsDataGeral
    {
        /// <summary>
        /// The id of the placeholder company ("XX0000...") that holds the documents of no company
        /// of the installation; letters make it no CNPJ a company can have.
        /// </summary>
        public static string funcGetFilialDummnyIdnt()
        {
            return "XX000000000000";
        }
        /// <summary>
        /// The connection string of the stored Configuration row, whose password is kept
        /// encrypted.
        /// </summary>
        public static string funcGetDbaStrCon(string pDbaType, Configuration pConfiguration)
        {
            return funcGetDbaStrCon(pDbaType,
                                    pConfiguration.DbaServer,
                                    pConfiguration.DbaService,
                                    pConfiguration.DbaPort,
                                    pConfiguration.DbaUserId,
                                    new clsSecurity().funcDecryptSymetric(pConfiguration.DbaPassword),
                                    pConfiguration.DbaName,
                                    pConfiguration.DbaConStr);
        }

        /// <summary>
        /// The stored server settings with another database; an empty name connects to the server
        /// itself.
        /// </summary>
        public static string funcGetDbaStrCon(string pDbaType, string pDbaName)
        {
            Configuration varConfiguration = new clsDataConfig().funcGetItemByKey();
            varConfiguration.DbaName = pDbaName;
            return funcGetDbaStrCon(pDbaType, varConfiguration);
        }

        /// <summary>
        /// The extra text of pConStr goes last, so its keys win over the ones built here. SQLite
        /// has no connection string: its file lies in the profile folder.
        /// </summary>
        public static string funcGetDbaStrCon(string pDbaType, string pServer, string pService, string pPort, string pUserId, string pPassword, string pDbaName, string pConStr)
        {
            string varStrCon;
            switch ((pDbaType ?? string.Empty).ToUpper())
            {
                case "MYSQL":
                    varStrCon = $"Server={pServer};Port={pPort};Uid={pUserId};Pwd={pPassword};";
                    if (!string.IsNullOrEmpty(pDbaName)) varStrCon += $"Database={pDbaName.ToLower()};";
                    break;
                case "POSTGRESQL":
                    // Without a database the server's own "postgres" database is used.
                    varStrCon = $"Host={pServer};Port={pPort};Username={pUserId};Password={pPassword};";
                    varStrCon += $"Database={(string.IsNullOrEmpty(pDbaName) ? "postgres" : pDbaName.ToLower())};";
                    break;
                case "SQLSERVER":
                case "SQLSRVLOC":
                    varStrCon = $"Server={pServer},{pPort};User Id={pUserId};Password={pPassword};";
                    if (!string.IsNullOrEmpty(pDbaName)) varStrCon += $"Database={pDbaName};";
                    break;
                case "ORACLE":
                    varStrCon = $"Data Source={pServer}:{pPort}/{pService};User Id={pUserId};Password={pPassword};";
                    break;
                default:
                    return string.Empty;
            }
            return varStrCon + (pConStr ?? string.Empty);
        }

        public static string funcGetDbaPort(string pDbaType)
        {
            switch ((pDbaType ?? string.Empty).ToUpper())
            {
                case "MYSQL": return "3306";
                case "POSTGRESQL": return "5432";
                case "SQLSERVER":
                case "SQLSRVLOC": return "1433";
                case "ORACLE": return "1521";
                default: return string.Empty;
            }
        }

        public static string funcGetDbaUserId(string pDbaType)
        {
            switch ((pDbaType ?? string.Empty).ToUpper())
            {
                case "MYSQL": return "root";
                case "POSTGRESQL": return "postgres";
                case "SQLSERVER":
                case "SQLSRVLOC": return "sa";
                case "ORACLE": return "system";
                default: return string.Empty;
            }
        }

        public static string funcGetDbaDescrpt(string pDbaType)
        {
            switch ((pDbaType ?? string.Empty).ToUpper())
            {
                case "MYSQL": return "MySQL / MariaDB";
                case "POSTGRESQL": return "PostgreSQL";
                case "SQLSERVER": return "SQL Server";
                case "SQLSRVLOC": return "SQL Server Local";
                case "ORACLE": return "Oracle";
                default: return "SQLite";
            }
        }

        /// <summary>
        /// The Portuguese article that goes before the engine's name: every engine name is
        /// masculine ("o MySQL", "o PostgreSQL").
        /// </summary>
        public static string funcGetDbaArticle(string pDbaType)
        {
            return "o";
        }

        /// <summary>
        /// Sets right a document of the placeholder company: it goes to the company of the
        /// installation it names (clsManGeral.funcTransferFilialAsync); when that company already
        /// holds the key, the placeholder's copy is removed. A document of no company stays.
        /// </summary>
        public static async System.Threading.Tasks.Task funcClearDummyDocAsync(Document pDocument)
        {
            if (pDocument == null || !clsFunction.IsEqual(pDocument.Filial, funcGetFilialDummnyIdnt())) { return; }
            var varMoved = await new manager.fiscal.io.clsManGeral().funcTransferFilialAsync(new System.Collections.Generic.List<Document> { pDocument });
            if (varMoved.ContainsKey(pDocument.Chave)) { return; }
            clsDataDoc varclsDataDoc = new clsDataDoc();
            await System.Threading.Tasks.Task.Run(() =>
            {
                if (varclsDataDoc.funcGetListByChave(pDocument.Chave).Exists(r => !clsFunction.IsEqual(r.Filial, pDocument.Filial)))
                {
                    varclsDataDoc.funcDelete(pDocument);
                }
            });
        }
    }
}
