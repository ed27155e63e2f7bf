using System;

namespace Monitor.Tests
{
    /// <summary>
    /// Points the program at a new, empty database of one engine, the way the database wizard
    /// switches engines (registry settings, then a cleared factory buffer), and builds its schema.
    /// MariaDB and PostgreSQL run on loopback with the login monitor/monitor (tests/servers.sh).
    /// </summary>
    internal static class TestDatabase
    {
        public const string Server = "127.0.0.1";
        public const string User = "monitor";
        public const string Password = "monitor";
        public const string Name = "monitor_test";

        public static string ConnectionString(string pDbaType, string pDbaName, string pPassword = Password)
        {
            return clsDataGeral.funcGetDbaStrCon(pDbaType, Server, "", clsDataGeral.funcGetDbaPort(pDbaType), User, pPassword, pDbaName, "");
        }

        public static intDatabase Use(string pDbaType, string pDbaName = Name)
        {
            var varFactory = new clsDbaFactory();
            if (pDbaType == "SQLLITE")
            {
                Point("", "", "");
                var varLocal = varFactory.funcGetClass();
                varLocal.funcDeleteDataBaseAsync().Wait();
            }
            else
            {
                Drop(pDbaType, pDbaName);
                var varServer = varFactory.funcGetClass(pDbaType, ConnectionString(pDbaType, ""), pDbaName);
                Check(varServer.funcCreateDataBaseAsync().Result);
                varServer.Dispose();
                Point(pDbaType, pDbaName, ConnectionString(pDbaType, pDbaName));
            }
            var varDatabase = varFactory.funcGetClass();
            Check(varDatabase.funcInitializeAsync(true).Result);
            new clsDataFilial().funcResetBufferAsync().Wait(); // the companies kept from the database before
            new clsDataTag().funcResetBufferAsync().Wait(); // and its tags
            return varDatabase;
        }

        public static void Drop(string pDbaType, string pDbaName)
        {
            new clsDbaFactory().funcClearBuffer();
            using (var varServer = new clsDbaFactory().funcGetClass(pDbaType, ConnectionString(pDbaType, ""), pDbaName))
            {
                varServer.funcClearAllPools();
                if (pDbaType == "POSTGRESQL")
                {
                    // Connections the program leaves open (a migration's destination) would keep the drop from running.
                    varServer.funcEscalarAsync($"SELECT COUNT(pg_terminate_backend(pid)) FROM pg_stat_activity WHERE datname = '{pDbaName}' AND pid <> pg_backend_pid()").Wait();
                }
                Check(varServer.funcDeleteDataBaseAsync().Result);
            }
        }

        public static void Point(string pDbaType, string pDbaName, string pConStr)
        {
            clsFunction.funcSetRegisterValue("DbaType", pDbaType);
            clsFunction.funcSetRegisterValue("DbaName", pDbaName);
            clsFunction.funcSetRegisterValue("DbaConStr", new clsSecurity().funcEncryptTextSymetric(pConStr));
            new clsDbaFactory().funcClearBuffer();
        }

        public static void Check(clsReturn pReturn)
        {
            if (pReturn.HasError)
            {
                throw new Exception(pReturn.FirstErrorMessage(), pReturn.FirstclsMessage().TExpection);
            }
        }
    }
}
