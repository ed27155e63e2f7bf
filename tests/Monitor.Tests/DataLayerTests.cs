/*
 * Runs the same data-layer checks on SQLite, MySQL and PostgreSQL. They cover initialisation
 * creating every listed table and seeding states and web services only once, and the data classes
 * inserting, updating and reading back rows across the program's tables. They also cover document
 * XML kept in DocBinary and written back to disk, and clsFolderMigration sending a company folder
 * to a folder store or into the database as DbaFileStore says. TestDatabase.Use selects the engine
 * and returns the database object that the schema and migration calls take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The data layer on each engine: the schema script, the data classes and the XML store.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Every name must be among the reported tables, compared without regard to case; extra
        /// tables do not fail the test.
        /// </summary>
        private static readonly string[] Tables =
        {
            "Alert", "Channel", "ChannelFilial", "Configuration", "Document", "DocBinary", "DocHeadText", "DocLink",
            "DocQueue", "DocStatus", "Estado", "Event", "Event790700", "Feature", "FeatureProduct", "Filial", "Installer",
            "ObjNum", "Parameter", "Partner", "PartnerFilial", "Product", "ReferralEmail", "RegionDest", "Software", "Tag",
            "TaskAction", "WebService"
        };

        [Theory]
        [InlineData("SQLLITE")]
        [InlineData("MYSQL")]
        [InlineData("POSTGRESQL")]
        public void SchemaScriptCreatesEveryTableAndSeedOnceOnly(string engine)
        {
            var database = TestDatabase.Use(engine);

            // The table names come back inside the result object under the key Object.
            var tables = (List<string>)database.funcGetTablesAsync().Result.GetObject("Object");
            Assert.Empty(Tables.Where(t => !tables.Contains(t, StringComparer.OrdinalIgnoreCase)));
            // Twenty-seven state rows are seeded, and code 35 must map to SP.
            Assert.Equal(27, new clsDataEstado().funcGetList().Count);
            Assert.Equal("SP", new clsDataEstado().funcGetItemByKey("35").Sigla);
            var services = new clsDataWebService().funcGetListByWbsEnv("1").Count;
            Assert.True(services > 0);

            // A second initialisation must succeed and leave the state and web-service counts as
            // they were, so seed rows are not added twice.
            var again = database.funcInitializeAsync(true).Result;

            Assert.False(again.HasError, again.FirstErrorMessage());
            Assert.Equal(27, new clsDataEstado().funcGetList().Count);
            Assert.Equal(services, new clsDataWebService().funcGetListByWbsEnv("1").Count);
        }

        [Theory]
        [InlineData("SQLLITE")]
        [InlineData("MYSQL")]
        [InlineData("POSTGRESQL")]
        public void DataClassesKeepAndReadTheProgramsData(string engine)
        {
            TestDatabase.Use(engine);

            new clsDataFilial().funcInsert(new Filial { CNPJ = "11222333000181", Nome = "Comércio Ltda", Estado = "35", NSUNFe = "0" });
            var company = new clsDataFilial().funcGetItemByKey("11222333000181");
            company.NSUNFe = "42";
            new clsDataFilial().funcUpdate(company);
            Assert.Equal("42", new clsDataFilial().funcGetItemByKey("11222333000181").NSUNFe);
            Assert.Equal("Comércio Ltda", new clsDataFilial().funcGetListAsync(false).Result.Single().NomeView);

            for (int i = 1; i <= 5; i++)
            {
                // The keys differ only in the digits taken from i. For i = 1 the key is
                // 3520011122233300018155001000000 + 001 + 1000000 + 1. Rows 1 to 3 get model 55
                // and rows 4 and 5 get 57, which gives the totals 5 and 3 below.
                new clsDataDoc().funcInsert(new Document { Filial = "11222333000181", Chave = "3520011122233300018155001000000" + i.ToString("000") + "1000000" + i, Model = i < 4 ? "55" : "57", Valor = "10,50" });
            }
            Assert.Equal(5, new clsDataDoc().funcGetTotalAsync().Result);
            Assert.Equal(3, new clsDataDoc().funcGetTotalAsync("55").Result);
            // The two calls differ only in the last argument and must return two rows and one row
            // of the five.
            Assert.Equal(2, new clsDataDoc().funcGetListByFilial("11222333000181", 2, 3).Count);
            Assert.Equal(1, new clsDataDoc().funcGetListByFilial("11222333000181", 2, 4).Count);
            // Inserting the key of row 1 again still returns 1 and does not throw.
            Assert.Equal(1, new clsDataDoc().funcInsert(new Document { Filial = "11222333000181", Chave = "35200111222333000181550010000000011000000001" }));

            new clsDataEvent().funcInsert(new Event { Chave = "35200111222333000181550010000000011000000001", tpEvento = "210210", nSeqEvento = "1" });
            Assert.NotNull(new clsDataEvent().funcGetItemByKey("35200111222333000181550010000000011000000001", "210210", "1"));
            Assert.Equal(1, new clsDataEvent().funcGetTotalAsync("210210").Result);
            // A row that breaks another rule than a repeated key is not written, and says so
            Assert.ThrowsAny<Exception>(() => new clsDataEvent().funcInsert(new Event { Chave = "35200111222333000181550010000000011000000001", tpEvento = "210200" }));

            // A document's export event is read by the event type and sequence asked for
            foreach (string varType in new[] { "790700", "790701" })
                new clsDataEvent790700().funcInsert(new Event790700 { Chave = "35200111222333000181550010000000011000000001", tpEvento = varType, nSeqEvento = "1", nDue = "26BR0001", nItem = "1", qItem = varType });
            // Two rows share key and sequence and differ in type; asking for 790701 must return
            // the row whose qItem was set to that type.
            Assert.Equal("790701", new clsDataDocEvent790700().funcGetItemByKey(new ObjDocView { FiliaKey = "11222333000181", DocmtKey = "35200111222333000181550010000000011000000001", EventKey = "790701", SequcKey = "1" }).qItem);

            new clsDataChannel().funcInsert(new Channel { ID = "1", Description = "Pasta de entrada", TypeInt = "FOLDER" });
            Assert.Equal("Pasta de entrada", new clsDataChannel().funcGetItemByKey("1").Description);

            // A NextRun one minute in the past, with its offset, makes the task due, so it is the
            // only pending one.
            new clsDataTaskAction().funcInsert(new TaskAction { Action = "DOWNLOAD-XML", DocType = "NFE", DocKey = "35200111222333000181550010000000011000000001", NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz") });
            Assert.Single(new clsDataTaskAction().funcGetPendentList());

            // The configuration row is keyed by the machine fingerprint, and funcGetItemByKey
            // reads it back with no key given.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), UserName = "Ana" });
            var configuration = new clsDataConfig().funcGetItemByKey();
            Assert.Equal("Ana", configuration.UserName);
            configuration.DbaFileStore = "FOLDER";
            new clsDataConfig().funcUpdateAsync(configuration).Wait();
            Assert.Equal("FOLDER", new clsDataConfig().funcGetItemByKeyAsync().Result.DbaFileStore);

            new clsDataParameter().funcSet("DEMO-MODE", "ACTIVE");
            // Two increments of the counter read back as the text 2.
            new clsDataParameter().funcAddCounter("SCAN-COUNT");
            new clsDataParameter().funcAddCounter("SCAN-COUNT");
            Assert.Equal("ACTIVE", new clsDataParameter().funcGet("DEMO-MODE"));
            Assert.Equal("2", new clsDataParameter().funcGet("SCAN-COUNT"));

            var queue = new clsDataDocQueue();
            var first = new DocQueue { Filial = "11222333000181" };
            var second = new DocQueue { Filial = "11222333000181" };
            queue.funcInsert(first);
            queue.funcInsert(second);
            // funcInsert writes the NSU back onto each object: 1 and 2 in insert order for the
            // same company.
            Assert.Equal(new[] { "1", "2" }, new[] { first.NSUNum, second.NSUNum });
        }

        [Theory]
        [InlineData("SQLLITE")]
        [InlineData("MYSQL")]
        [InlineData("POSTGRESQL")]
        public void DocumentXmlIsKeptInTheDatabaseAndReadBack(string engine)
        {
            TestDatabase.Use(engine);
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "35200111222333000181550010000000011000000001-procNFe.xml");
            File.WriteAllText(file, "<nfeProc><xNome>São Paulo</xNome></nfeProc>");

            // The first put stores the file and returns 1, and the second returns 0. A lookup with
            // the path upper-cased still finds it.
            Assert.Equal(1, new clsDataDocBinary().funcPut(file));
            Assert.Equal(0, new clsDataDocBinary().funcPut(file));
            Assert.True(new clsDataDocBinary().funcIsExist(file.ToUpper()));
            // The file is deleted so funcGetInLocal must rebuild it from the database at the same
            // path, with the ã intact.
            File.Delete(file);

            Assert.Equal(file, new clsDataDocBinary().funcGetInLocal(file));
            Assert.Equal("<nfeProc><xNome>São Paulo</xNome></nfeProc>", File.ReadAllText(file));
        }
    
        [Theory]
        [InlineData("FOLDER")]
        [InlineData("")]
        public void CompanyFolderGoesWhereDbaFileStoreSays(string fileStore)
        {
            var database = TestDatabase.Use("SQLLITE");
            var store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // DbaFileStore FOLDER should send the file under DbaFileFolder; an empty value should
            // keep it in DocBinary, as the two last assertions check.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), DbaFileStore = fileStore, DbaFileFolder = store });
            // The company folder is named by its CNPJ, and that name is expected again as the
            // subfolder inside the store.
            var companyFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "11222333000181");
            Directory.CreateDirectory(companyFolder);
            File.WriteAllText(Path.Combine(companyFolder, "nota.xml"), "<nfeProc/>");

            var result = new clsFolderMigration().funcCopyFolderAsync(0, companyFolder, database).Result;

            Assert.False(result.HasError, result.FirstErrorMessage());
            Assert.Equal(fileStore == "FOLDER", File.Exists(Path.Combine(store, "11222333000181", "nota.xml")));
            Assert.Equal(fileStore != "FOLDER", new clsDataDocBinary().funcIsExist("nota.xml"));
        }
}
}
