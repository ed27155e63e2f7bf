/*
 * Drives the event forms of clsEvtFormFactory inside UiThread.Run against a fresh SQLite company,
 * filling and confirming them as a user would. Import stores an XML through the XML factory. Data
 * builds a new event data holding the company and the stored NF-e. Find reaches controls by name.
 * The single test imports the NF-e and an authorised 211130, then fills the immobilisation form
 * and the event-cancellation form in turn, each with its own event data, and checks the single
 * event each adds.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The event forms that clsEvtFormFactory opens, filled and confirmed as a user would: each
    /// adds its events to the event data (the caller sends them).
    /// </summary>
    public class EventFormTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";

        /// <summary>
        /// Gets the importer for this company and the stored config from the XML itself, saves the
        /// XML, and fails the test with the first error message if the save reports one.
        /// </summary>
        private static void Import(Filial pFilial, string pXml)
        {
            var varXml = clsXmlHandler.funcGetStr(pXml);
            clsReturn varReturn = new clsXmlFactory().funcGetClass(pFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
        }

        private static clsEventData Data(Filial pFilial)
        {
            var varData = new clsEventData();
            var varView = new FilialView();
            // Copies every public Filial property value onto the view through Filial's own
            // PropertyInfo objects, so the form sees the same company the database holds.
            foreach (var varProperty in typeof(Filial).GetProperties()) varProperty.SetValue(varView, varProperty.GetValue(pFilial));
            varData.FilialList.Add(varView);
            varData.DocList.Add(new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn));
            return varData;
        }

        /// <summary>
        /// Searches child controls at any depth; indexing [0] throws when no control has that name,
        /// so a renamed control fails the test at once.
        /// </summary>
        private static T Find<T>(Form pForm, string pName) where T : Control => (T)pForm.Controls.Find(pName, true)[0];

        [Fact]
        public void ImobilizationAndEventCancellationFormsAddTheirEvents()
        {
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                Filial varFilial = TestCompany.Create(false);
                // 01 with IBS/CBS on its first item (2026 rates), and an authorised 211130 of the company on it
                string varNFe = File.ReadAllText(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"));
                // The group goes just before the first closing imposto tag, so only item 1 gets
                // it: 2200.00 at 0.1000% gives vIBS 2.20, and at 0.9000% gives vCBS 19.80.
                varNFe = varNFe.Insert(varNFe.IndexOf("</imposto>"), "<IBSCBS><CST>000</CST><cClassTrib>000001</cClassTrib><gIBSCBS><vBC>2200.00</vBC>"
                    + "<gIBSUF><pIBSUF>0.1000</pIBSUF><vIBSUF>2.20</vIBSUF></gIBSUF><gIBSMun><pIBSMun>0</pIBSMun><vIBSMun>0.00</vIBSMun></gIBSMun><vIBS>2.20</vIBS>"
                    + "<gCBS><pCBS>0.9000</pCBS><vCBS>19.80</vCBS></gCBS></gIBSCBS></IBSCBS>");
                // A copy of 01 left in the company folder by another test would be read instead of the stored one
                File.Delete(clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(TestCompany.Cnpj, true) + "\\" + KeyNFeIn + ".xml"));
                Import(varFilial, varNFe);
                // The event response file with 210210 replaced is the authorised 211130 already on
                // the NF-e, which is why the new event expects sequence 2.
                Import(varFilial, File.ReadAllText(Path.Combine(TestCompany.DataFolder, "10-resevento.xml")).Replace("210210", "211130"));

                // 211130: a quarter of item 1 immobilised, its IBS and CBS following the quantity; item 2 left out
                clsEventData varData = Data(varFilial);
                using (Form varForm = clsEvtFormFactory.Create("211130", varData))
                {
                    varForm.Show();
                    ListView varTree = Find<ListView>(varForm, "tlvItems");
                    // The tree shows the document row first, then one row per item.
                    Assert.Equal(new[] { "- 4521/1", "Item 1", "Item 2" }, new[] { varTree.Items[0].Text, varTree.Items[1].Text, varTree.Items[2].Text });
                    varTree.Items[2].Checked = false;
                    varTree.Items[1].Selected = true;
                    // The quantity goes to the selected row, item 1; item 2 is unchecked, so the
                    // note names only nItem 1.
                    Find<TextBox>(varForm, "txImobSolc").Text = "1.000";
                    Find<Button>(varForm, "btConfirm").PerformClick();
                }
                Assert.False(varData.Cancel);
                Event varEvent = Assert.Single(varData.EvtList);
                Assert.Equal(new[] { KeyNFeIn, "211130", "2", "91", TestCompany.Cnpj, "Imobilização de Item" },
                    new[] { varEvent.Chave, varEvent.tpEvento, varEvent.nSeqEvento, varEvent.cOrgao, varEvent.Cnpj, varEvent.xEvento });
                // The taxes scale with the quantity: 1.000 is a quarter of item 1, so 2.20 / 4 =
                // 0.55 and 19.80 / 4 = 4.95.
                Assert.Equal("nItem 1: qImobilizado 1.000,0000 PC, vIBS 0,55, vCBS 4,95", varEvent.xObs);

                // 110001: the stored 211130 cancelled, with its protocol and a justification
                varData = Data(varFilial);
                using (Form varForm = clsEvtFormFactory.Create("110001", varData))
                {
                    varForm.Show();
                    // Checking the first listed event picks the stored 211130 as the one to
                    // cancel.
                    Find<ListView>(varForm, "lvEvents").Items[0].Checked = true;
                    Find<TextBox>(varForm, "txJust").Text = "Imobilizacao informada por engano.";
                    Find<Button>(varForm, "btConfirm").PerformClick();
                }
                Assert.False(varData.Cancel);
                varEvent = Assert.Single(varData.EvtList);
                Assert.Equal(new[] { KeyNFeIn, "110001", "1", "91", TestCompany.Cnpj, "Cancelamento de Evento", "Imobilizacao informada por engano." },
                    new[] { varEvent.Chave, varEvent.tpEvento, varEvent.nSeqEvento, varEvent.cOrgao, varEvent.Cnpj, varEvent.xEvento, varEvent.xJust });
                // The note names the type of the cancelled event and the protocol of the stored
                // 211130.
                Assert.Equal("tpEventoAut 211130, nProtEvento 891260000923417", varEvent.xObs);
            });
        }
    }
}
