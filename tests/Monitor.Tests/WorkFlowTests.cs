/*
 * Drives the tag and decision-flow screens on the UI thread: tags are saved through frmTags, a
 * flow and its rules are built in frmWorkFlowManager by setting controls and clicking buttons,
 * then the flow is applied through the documents tab and its effect read back from the database.
 * Helpers find controls by name, click and wait for lbMessage to change, and answer modal dialogs
 * from a timer. The steps run in order within one test, each relying on what the previous one
 * saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using manager.fiscal.io;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The main form's tag menu: tags kept in frmTags, decision flows and their rules kept in
    /// frmWorkFlowManager and run on the documents tab, notes given and removed.
    /// </summary>
    public class WorkFlowTests
    {
        /// <summary>
        /// KeyNFeIn starts 352611 and KeyNFeOut starts 352612, so only the second meets the
        /// starts-with rule, while the first meets the equality rule.
        /// </summary>
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        /// <summary>
        /// Feature id of the documents tab opened through clsTabManager.
        /// </summary>
        private const string FeatAll = "MON-FUNC-140";

        /// <summary>
        /// Waits with UiThread.Until until the task completes, so Result then returns at once.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// A name not on the form yields null from the indexer.
        /// </summary>
        private static T Get<T>(Form pForm, string pName) where T : Control => (T)pForm.Controls[pName];

        /// <summary>Clicks the button and waits until the dialog's message says what is expected.</summary>
        private static void Click(Form pForm, string pButton, string pMessage)
        {
            // Clearing the label first lets the wait tell a new message from the previous one,
            // even when the same text comes twice.
            Get<Label>(pForm, "lbMessage").Text = string.Empty;
            Get<Button>(pForm, pButton).PerformClick();
            // Any non-empty text ends the wait and is then compared, so a wrong message fails
            // instead of hanging.
            UiThread.Until(() => Get<Label>(pForm, "lbMessage").Text != string.Empty);
            Assert.Equal(pMessage, Get<Label>(pForm, "lbMessage").Text);
        }

        /// <summary>
        /// Reads a document's Tag straight from the database for the test company.
        /// </summary>
        private static string TagOf(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey).Tag;

        [Fact]
        public void TagsAndDecisionFlowsTagTheDocumentsAndNotesComeAndGo() => UiThread.Run(() =>
        {
            // Prepare supplies the documents the tab later loads.
            DocumentTabTests.Prepare();
            // The main form's menu reads the buffered tags: frmTags drops the buffer when it saves.
            Assert.Empty(Wait(new clsDataTag().funcGetListAsync(true)));
            using (var varTags = new frmTags())
            {
                varTags.Show();
                foreach (string varName in new[] { "Entrada", "Saída" })
                {
                    // The form has one TextBox and one &Salvar button; the two saves give codes 1
                    // and 2 in order.
                    varTags.Controls.OfType<TextBox>().Single().Text = varName;
                    varTags.Controls.OfType<Button>().Single(b => b.Text == "&Salvar").PerformClick();
                }
            }
            Assert.Equal(new[] { "1 Entrada", "2 Saída" }, Wait(new clsDataTag().funcGetListAsync(true)).Select(r => r.Code + " " + r.Nome));

            string varFlowID;
            // Opened for consProcSettingTag; an empty string later opens it for every process.
            using (var varManager = new frmWorkFlowManager(clsWorkFlowService.consProcSettingTag))
            {
                varManager.Show();
                // Waits for the two saved tags to load into cbTag before any click.
                UiThread.Until(() => Get<ComboBox>(varManager, "cbTag").Items.Count == 2);
                // Without a description, save, adding a rule and delete each refuse with their
                // message.
                Click(varManager, "btSave", "Informe a descrição do fluxo.");
                Click(varManager, "btAddRule", "Salve o fluxo antes de incluir regras.");
                Click(varManager, "btDelete", "Escolha o fluxo a excluir.");
                Get<TextBox>(varManager, "txDescription").Text = "Por chave";
                Click(varManager, "btSave", "Fluxo Por chave salvo.");
                Click(varManager, "btAddRule", "Escolha o campo, o operador e a etiqueta da regra.");
                // Each row holds the rule number, field, operator, value and tag; the number is
                // what the confirmation quotes.
                foreach (var varRule in new[] { new[] { "1", "Chave", "=", KeyNFeIn, "Entrada" }, new[] { "2", "Chave", "começa com", "352612", "Saída" }, new[] { "3", "Valor", ">", "0", "Entrada" } })
                {
                    Get<ComboBox>(varManager, "cbField").SelectedItem = varRule[1];
                    Get<ComboBox>(varManager, "cbOperator").SelectedItem = varRule[2];
                    Get<TextBox>(varManager, "txValue").Text = varRule[3];
                    Get<ComboBox>(varManager, "cbTag").SelectedItem = varRule[4];
                    Click(varManager, "btAddRule", "Regra " + varRule[0] + " incluída.");
                }
                ListView varRules = Get<ListView>(varManager, "lvRules");
                UiThread.Until(() => varRules.Items.Count == 3);
                // With no rule selected, removal is refused.
                Click(varManager, "btRemoveRule", "Escolha a regra a remover.");
                varRules.Items[2].Selected = true;
                Click(varManager, "btRemoveRule", "Regra 3 removida.");
                // SubItems[4] is the rule's tag column; removing rule 3 leaves Entrada and Saída.
                Assert.Equal(new[] { "Entrada", "Saída" }, varRules.Items.Cast<ListViewItem>().Select(r => r.SubItems[4].Text));
                // The flow's ID is read from the WorkFlow object held in the list item's Tag.
                varFlowID = ((WorkFlow)Get<ListView>(varManager, "lvWorkFlows").Items[0].Tag).ID;
            }
            // The tag menu lists the process's flows; the server command lists every process's.
            Assert.Equal(new[] { varFlowID + " Por chave" }, Wait(new clsDataWorkFlow().funcGetListAsync(clsWorkFlowService.consProcSettingTag)).Select(r => r.ID + " " + r.Description));
            Assert.Single(Wait(new clsDataWorkFlow().funcGetListAsync("")));
            Assert.StartsWith("WF", varFlowID);

            var varTabs = new clsTabManager();
            // ContinueWith(t => true) turns the plain Task into a Task<bool> so Wait can take it.
            Wait(varTabs.AddAsync(FeatAll).ContinueWith(t => true));
            intDocTabData varTab = varTabs.Get(FeatAll);
            var varFilter = new clsDataFilter();
            Wait(varFilter.funcLoadDataAsync().ContinueWith(t => true));
            Wait(varTab.funcLoadDataAsync(varFilter));
            Assert.Equal(6, varTab.funcGetTotalDocs());

            // A plain tag code tags every chosen document; the flow tags the documents its rules
            // meet and leaves the others as they were.
            Assert.True(Wait(varTab.funcSetTagAsync("1", false, false)));
            Assert.All(Wait(varTab.funcGetDocListAsync(false, false, true)), d => Assert.Equal("1", d.Tag));
            // An empty code clears the tags first, so documents the flow leaves untouched read
            // empty.
            Assert.True(Wait(varTab.funcSetTagAsync("", false, false)));
            // The flow id, passed where a tag code goes, runs its rules.
            Assert.True(Wait(varTab.funcSetTagAsync(varFlowID, false, false)));
            Assert.Equal("1", TagOf(KeyNFeIn));
            Assert.Equal("2", TagOf(KeyNFeOut));
            List<Document> varDocs = Wait(varTab.funcGetDocListAsync(false, false, true));
            // At least one document must meet no rule, so the empty-tag case below is really
            // tested.
            Assert.Contains(varDocs, d => !d.Chave.StartsWith("352612") && d.Chave != KeyNFeIn);
            // Expected tag per document: 1 for KeyNFeIn, 2 for any key starting 352612, empty
            // otherwise; a null Tag counts as empty.
            Assert.All(varDocs, d => Assert.Equal(d.Chave == KeyNFeIn ? "1" : d.Chave.StartsWith("352612") ? "2" : "", d.Tag ?? ""));

            // A note is given to the chosen documents and removed once the user says yes.
            Assert.True(WithDialog(() => varTab.funcSetDocNoteAsync(false, false), f =>
            {
                // The note dialog has one TextBox, and its Salvar button sits inside a Panel.
                f.Controls.OfType<TextBox>().Single().Text = "Conferir";
                f.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Salvar").PerformClick();
            }));
            Assert.All(Wait(varTab.funcGetDocListAsync(false, false, true)), d => Assert.Equal("Conferir", d.DocNote));
            Assert.True(WithDialog(() => varTab.funcRemoveDocNoteAsync(false, false), f => f.DialogResult = DialogResult.Yes));
            Assert.All(Wait(varTab.funcGetDocListAsync(false, false, true)), d => Assert.True(string.IsNullOrEmpty(d.DocNote)));

            // A deleted flow takes its rules along.
            using (var varManager = new frmWorkFlowManager(""))
            {
                varManager.Show();
                ListView varFlows = Get<ListView>(varManager, "lvWorkFlows");
                UiThread.Until(() => varFlows.Items.Count == 1);
                varFlows.Items[0].Selected = true;
                // Waits until the selected flow's two rules have loaded.
                UiThread.Until(() => Get<ListView>(varManager, "lvRules").Items.Count == 2);
                Click(varManager, "btDelete", "Fluxo Por chave excluído.");
                Assert.Empty(varFlows.Items);
            }
            // The deleted flow's rules are gone from the database.
            Assert.Empty(Wait(new clsDataWorkFlowRule().funcGetListByWorkFlowAsync(varFlowID)));
        });

        /// <summary>Runs the action while a timer answers the first modal window that opens.</summary>
        private static T WithDialog<T>(Func<Task<T>> pAction, Action<Form> pAnswer)
        {
            // Ticks every 100 ms on the UI thread while Wait keeps it working; the first visible
            // modal form found stops the timer, so it is answered only once.
            using (var varTimer = new Timer { Interval = 100 })
            {
                varTimer.Tick += (s, e) =>
                {
                    Form varDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                    if (varDialog == null) { return; }
                    varTimer.Stop();
                    pAnswer(varDialog);
                };
                varTimer.Start();
                // Disposing the timer after Wait ends stops it even if no dialog appeared.
                return Wait(pAction());
            }
        }
    }
}
