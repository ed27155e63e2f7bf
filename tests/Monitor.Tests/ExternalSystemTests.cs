/*
 * Checks three menu paths of the main form against documents imported from every fiscal XML in the
 * data folder. The first is the external systems kept by frmExtSystManager and asked through
 * clsConnectFactory, the second the integration channels of clsIntegrationService, and the third
 * the plugins clsPluginService loads. Prepare must run first: it resets the database and returns
 * the incoming NF-e, the issued NF-e and the CT-e in that order, which the assertions rely on.
 * CheckBooked repeats the main form's query so it can be called several times while ExtSystServer
 * answers. TestPlugin is copied into the plugin folder as a real extension and notes its calls in
 * AppDomain data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using data.fiscal.io;
using manager.fiscal.io;
using plugin.fiscal.io;
using srv.fiscal.io;
using Stubs.ExtSyst;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's "[Fiscal] Consulta Escrituração" (the external systems, kept in
    /// frmExtSystManager and asked through clsConnectFactory, against the stand-in of stubs/ExtSyst),
    /// its integrations menu (clsIntegrationService) and its plugins menu (clsPluginService).
    /// </summary>
    public class ExternalSystemTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";

        private static List<Document> Prepare()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            // Every XML in the data folder except not-fiscal.xml is imported for the company.
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "*.xml").Where(f => Path.GetFileName(f) != "not-fiscal.xml"))
            {
                XmlDocument varXml = clsXmlHandler.funcGetFile(varFile);
                new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            }
            return new[] { KeyNFeIn, KeyNFeOut, KeyCTe }.Select(k => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, k)).ToList();
        }

        /// <summary>tsbConsExtSyst_Click: the systems for all companies and those of the documents' companies, each asked once.</summary>
        private static clsReturn CheckBooked(List<Document> pDocList)
        {
            var varclsDataExtSyst = new clsDataExtSyst();
            // Starts with the systems marked for all companies, then adds each system linked to a
            // document's company that is not already listed, so no system is asked twice.
            List<ExtSyst> varFinalExList = varclsDataExtSyst.funcGetListAsync().Result.Where(r => !clsFunction.IsEmpty(r.ForAllCompanies)).ToList();
            foreach (string varCnpj in pDocList.Select(r => r.Filial).Distinct())
                foreach (ExtSystFilial varItem in new clsDataExtSystFilial().funcGetListByFilialAsync(varCnpj).Result.Where(i => !varFinalExList.Any(r => r.ID == i.ExtSystId)))
                    varFinalExList.Add(varclsDataExtSyst.funcGetItemByKeyAsync(varItem.ExtSystId).Result);
            var varReturn = new clsReturn();
            foreach (ExtSyst varSyst in varFinalExList)
                varReturn.AddRange(new clsConnectFactory().funcGetClass(varSyst, new clsTraceService()).funcExecuteAsync(pDocList).Result);
            return varReturn;
        }

        /// <summary>
        /// A document counts as booked when it has a status row of the booked type for the company.
        /// </summary>
        private static bool Booked(string pKey) => new clsDataDocStatus().funcGetItemByKey(TestCompany.Cnpj, pKey, clsAbsAnalizer.consDOC_FISCAL_BOOKED) != null;

        [Fact]
        public void ExternalSystemKeptInTheManagerMarksTheDocumentsItBooked()
        {
            List<Document> varDocs = Prepare();
            using (var varServer = new ExtSystServer())
            {
                varServer.Start();
                varServer.Booked.Add(KeyNFeIn);
                varServer.Booked.Add(KeyCTe);

                // The manager refuses a system without name, address or companies, then keeps it for the company checked
                var varShown = new List<string>();
                UiThread.Run(() =>
                {
                    using (var varForm = new frmExtSystManager())
                    {
                        varForm.Show();
                        T Get<T>(string pName) where T : Control => (T)varForm.Controls.Find(pName, true)[0];
                        // The company list fills asynchronously, so the test waits for its one
                        // company.
                        UiThread.Until(() => Get<CheckedListBox>("clbFilial").Items.Count == 1);
                        // Clicks save, waits for a status text, records it, and clears the label
                        // so the next save's wait sees new text.
                        Action Save = () => { Get<Button>("btSave").PerformClick(); UiThread.Until(() => Get<Label>("lbStatus").Text != ""); varShown.Add(Get<Label>("lbStatus").Text); Get<Label>("lbStatus").Text = ""; };
                        // Each save meets one more requirement: none, then a name with an address
                        // that is not http, then a real address with credentials, then a checked
                        // company.
                        Save();
                        Get<TextBox>("txtName").Text = "ERP Fiscal";
                        Get<TextBox>("txtUrl").Text = "127.0.0.1";
                        Save();
                        Get<TextBox>("txtUrl").Text = varServer.BaseUrl;
                        Get<TextBox>("txtUser").Text = "fiscal";
                        Get<TextBox>("txtPassword").Text = "fiscal";
                        Save();
                        Get<CheckedListBox>("clbFilial").SetItemChecked(0, true);
                        Save();
                        Assert.Equal("ERP Fiscal", Get<ListBox>("lbxSystems").Items.Cast<object>().Single().ToString());
                    }
                });
                Assert.Equal(new[] { "Informe o nome do sistema externo.", "Informe o endereço (http/https) da API do sistema externo.",
                    "Marque as empresas atendidas pelo sistema externo, ou todas as empresas.", "Sistema externo gravado." }, varShown);
                ExtSyst varSyst = new clsDataExtSyst().funcGetListAsync().Result.Single();
                // The checked company is stored as the system's only link.
                Assert.Equal(TestCompany.Cnpj, new clsDataExtSystFilial().funcGetListByExtSystAsync(varSyst.ID).Result.Single().FilialId);

                // The query marks what the system booked, and unmarks what it no longer has
                clsReturn varReturn = CheckBooked(varDocs);
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                // The marks follow the server's list: the incoming NF-e and the CT-e are booked,
                // the issued NF-e is not.
                Assert.Equal(new[] { true, false, true }, varDocs.Select(d => Booked(d.Chave)));
                // The one system was asked a single time with all three keys.
                Assert.Equal(new[] { KeyNFeIn, KeyNFeOut, KeyCTe }, varServer.Queries.Single());
                varServer.Booked.Remove(KeyCTe);
                Assert.False(CheckBooked(varDocs).HasError);
                // The CT-e loses its mark once the server no longer lists it.
                Assert.Equal(new[] { true, false, false }, varDocs.Select(d => Booked(d.Chave)));

                // A system of another company is not asked; one for all companies is
                new clsDataExtSyst().funcSaveAsync(new ExtSyst { Name = "Outro", ConnType = "API", ApiUrl = varServer.BaseUrl, ApiUser = "x", ApiPassword = "x" }).Wait();
                Assert.False(CheckBooked(varDocs).HasError);
                varSyst.ForAllCompanies = "X";
                varSyst.ApiPassword = "errada";
                new clsDataExtSyst().funcSaveAsync(varSyst).Wait();
                // The system now serves all companies but has a wrong password; the server answers
                // 401, and the message names the system.
                Assert.Equal("ERP Fiscal : consulta recusada (401 Unauthorized).", CheckBooked(varDocs).FirstErrorMessage());

                // Error paths: no address, a server that does not answer, a type with no connection
                Assert.Contains("endereço da API não informado", new clsConnectApi(new ExtSyst { Name = "S" }, null).funcExecuteAsync(varDocs).Result.FirstErrorMessage());
                // Disposing stops the server, so the next query gets no answer.
                varServer.Dispose();
                Assert.Contains("erro na consulta de escrituração", new clsConnectApi(varSyst, new clsTraceService()).funcExecuteAsync(varDocs).Result.FirstErrorMessage());
                // A connection type other than API gets no connection class; the factory returns
                // null.
                Assert.Null(new clsConnectFactory().funcGetClass(new ExtSyst { ConnType = "ODBC" }, null));
            }
        }

        [Fact]
        public void IntegrationQueuesWhatEachSenderChannelTakes()
        {
            List<Document> varDocs = Prepare();
            // With no channel stored yet, the service answers with message 9001.
            Assert.Equal("9001", new clsIntegrationService().funcSendDocsAsync(varDocs, null).Result.FirstclsMessage().Number);

            // Takes incoming NF-e documents and their 110110 events, for every company.
            var varFolder = new Channel { ID = "CH1", Description = "Pasta", Proposal = "SENDER", TypeInt = "FOLDER", DocIn = "X", NFeDoc = "X", NFeEvt = "X", EventFilter = "110110", ForAllCompanies = "X" };
            // Takes incoming CT-e documents, but serves no company until a link is added below.
            var varFtp = new Channel { ID = "CH2", Description = "FTP", Proposal = "SENDER", TypeInt = "FTP", DocIn = "X", CTeDoc = "X", CTeDocTom = "X", CTeDocTer = "X" };
            new clsDataChannel().funcInsert(varFolder);
            new clsDataChannel().funcInsert(varFtp);

            // All channels (the menu's "run all"): the FTP channel serves no company yet
            var varMessages = new List<string>();
            var varService = new clsIntegrationService();
            varService.EventLongRunner += (s, e) => varMessages.Add(e.RetMessage);
            clsReturn varReturn = varService.funcSendDocsAsync(varDocs, null).Result;
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
            // Only the incoming NF-e and its one 110110 event go to the folder channel.
            Assert.Equal(1, (int)varReturn.GetObject("TotalDocs"));
            Assert.Equal(1, (int)varReturn.GetObject("TotalEvts"));
            // The last progress message counts all three documents.
            Assert.Equal("Integração : documento 3 de 3 ...", varMessages.Last());
            List<TaskAction> varTasks = new clsDataTaskAction().funcGetList().Where(t => t.Action == "INTEGRAÇÃO").ToList();
            // Backslashes become slashes so GetFileName finds the name on either platform; the
            // event's file name carries the event type and sequence.
            Assert.Equal(new[] { KeyNFeIn + ".xml", KeyNFeIn + "-110110-1.xml" }, varTasks.Select(t => Path.GetFileName(t.DocKey.Replace('\\', '/'))).OrderBy(k => k));
            Assert.All(varTasks, t => Assert.Equal(("PASTA-SAIDA", "CH1"), (t.DocType, t.Channel)));
            // The channel screen's filter for every event takes both events of the NF-e
            varFolder.EventFilter = "Todos";
            Assert.Equal(2, (int)new clsIntegrationService().funcSendDocsAsync(varDocs, new[] { varFolder }).Result.GetObject("TotalEvts"));

            // One channel (its menu item): once it serves the company, it takes the CT-e
            new clsDataChannelFilial().funcInsert(new ChannelFilial { ChannelId = "CH2", FilialId = TestCompany.Cnpj });
            // Only CH2 is run, taken from the sender list by its id.
            varReturn = new clsIntegrationService().funcSendDocsAsync(varDocs, new clsDataChannel().funcGetSenderListByKeyAsync("CH2").Result).Result;
            // One CT-e and no events, since CH2 takes no events.
            Assert.Equal((1, 0), ((int)varReturn.GetObject("TotalDocs"), (int)varReturn.GetObject("TotalEvts")));
            Assert.EndsWith(KeyCTe + ".xml", new clsDataTaskAction().funcGetList().Single(t => t.Channel == "CH2").DocKey);
            Assert.Equal("FTP-SAIDA", new clsDataTaskAction().funcGetList().Single(t => t.Channel == "CH2").DocType);
        }

        [Fact]
        public void PluginsOfTheProfileFolderAreListedAndRunWithTheDocuments()
        {
            List<Document> varDocs = Prepare();
            // The plugin folder is emptied first, so the list starts empty.
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(clsPluginService.consPluginFolder, true));
            foreach (string varFile in Directory.GetFiles(varFolder)) File.Delete(varFile);
            Assert.Empty(new clsPluginService().funcGetPluginList());

            // Copying this test assembly makes TestPlugin loadable; broken.dll, which is not an
            // assembly, is skipped, so a single plugin is listed.
            File.Copy(typeof(ExternalSystemTests).Assembly.Location, Path.Combine(varFolder, "TestPlugin.dll"));
            File.WriteAllText(Path.Combine(varFolder, "broken.dll"), "not an assembly");
            intPlugin varPlugin = new clsPluginService().funcGetPluginList().Single();
            Assert.Equal(("Plugin de Teste", "Exportar"), (varPlugin.Name, varPlugin.ButtonList.Single().ibName));

            // tsbPluginButton_Click: the stored documents, then with their links
            List<Document> varList = new clsDataDoc().funcGetListToPluginAsync(varDocs).Result;
            var varRefs = varList.SelectMany(d => new clsDataDocLink().funcGetListByDocKeyAsync(d.Chave).Result).ToList();
            // Runs only the buttons whose id matches TestPlugin's.
            foreach (intPluginButton varButton in varPlugin.ButtonList.Where(b => clsFunction.IsEqual(b.ibGuid, TestPlugin.ButtonGuid)))
            {
                varButton.funcExecute((object)varList);
                varButton.funcExecute((object)varList, (object)varRefs);
            }
            // The first call noted the three documents, and the second noted those plus every link
            // found.
            Assert.Equal(new[] { "3", "3+" + varRefs.Count }, (List<string>)AppDomain.CurrentDomain.GetData(TestPlugin.ButtonGuid));
        }
    }

    /// <summary>An extension as the plugins folder holds them: it notes what its button was given.</summary>
    public class TestPlugin : intPlugin, intPluginButton
    {
        public const string ButtonGuid = "8c1f2a7e-test-plugin-button";
        public string Guid => "8c1f2a7e-test-plugin";
        public string Name => "Plugin de Teste";
        public object Icon => null;
        /// <summary>
        /// Builds a new list on every read, holding this object, so the plugin is its own only
        /// button.
        /// </summary>
        public List<intPluginButton> ButtonList => new List<intPluginButton> { this };
        public string ibGuid => ButtonGuid;
        public string ibName => "Exportar";
        public object ibIcon => null;

        /// <summary>
        /// Keeps the notes in AppDomain data under the button id; any copy of this type loaded in
        /// the same domain reads and writes the same entry, so the test sees what the loaded plugin
        /// noted.
        /// </summary>
        private static void Note(string pText)
        {
            // The list is created on the first note and reused afterwards.
            var varList = (List<string>)AppDomain.CurrentDomain.GetData(ButtonGuid) ?? new List<string>();
            varList.Add(pText);
            AppDomain.CurrentDomain.SetData(ButtonGuid, varList);
        }

        /// <summary>
        /// Notes the document count; the cast throws if anything other than a document list is
        /// passed.
        /// </summary>
        public void funcExecute(object pDocList) => Note(((List<Document>)pDocList).Count.ToString());
        public void funcExecute(object pDocList, object pRefList) => Note(((List<Document>)pDocList).Count + "+" + ((List<DocLink>)pRefList).Count);
    }
}
