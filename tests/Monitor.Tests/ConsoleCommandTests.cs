/*
 * Drives the special-command dialog and the repair commands against a prepared SQLite database,
 * with every step run on the UI thread through UiThread.Run. Async commands are awaited with Wait,
 * which pumps the UI thread until the task ends instead of blocking it, so work the task queues
 * back to that thread can still run. The repair test changes shared rows block after block, and
 * each block relies on the state the blocks before it left, so their order matters. Documents are
 * always read again through Doc after a command, so the asserts see the stored state and not a
 * stale object.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Commands;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The special command console: the dialog that takes the command, and the commands run
    /// through clsCmdService, clsNgenService and the Commands classes on the documents of
    /// Data/Fiscal imported into a new SQLite database.
    /// </summary>
    public class ConsoleCommandTests
    {
        /// <summary>
        /// The two document keys that the repair test damages and repairs. They must already be in
        /// the prepared data, because Doc looks them up by key and the asserts read their fields at
        /// once.
        /// </summary>
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyNFeOut = "35261212345678000195550010000015871730518465";
        /// <summary>
        /// Feature id under which the FillDocBinary test adds a tab and then fetches it back from
        /// the tab manager.
        /// </summary>
        private const string FeatAll = "MON-FUNC-140";

        /// <summary>
        /// Polls UiThread.Until on IsCompleted before reading Result, so Result never blocks the
        /// thread the task may still need. A faulted task throws from Result, which fails the test.
        /// </summary>
        private static T Wait<T>(Task<T> pTask)
        {
            UiThread.Until(() => pTask.IsCompleted);
            return pTask.Result;
        }

        /// <summary>
        /// Makes a new clsDataDoc on each call, so every lookup reads the row as it is stored now.
        /// </summary>
        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByChave(pKey);

        [Fact]
        public void ConsoleTakesTheTypedCommandOnEnterAndDropsItOnEsc() => UiThread.Run(() =>
        {
            // Opens the same dialog twice: first closing it with the accept button, as Enter
            // would, then with the cancel button, as Esc would.
            foreach (bool varEnter in new[] { true, false })
            {
                using (var varForm = new frmSpecialCmd())
                using (var varTimer = new Timer { Interval = 200 })
                {
                    // ShowDialog blocks in its own message loop, so the input has to be typed from
                    // a timer tick that fires inside that loop.
                    varTimer.Tick += (s, e) =>
                    {
                        // Early ticks can come before the form is visible and are skipped. The
                        // timer is stopped before acting, so the text is set and the button
                        // clicked only once.
                        if (!varForm.Visible) { return; }
                        varTimer.Stop();
                        // The padding checks trimming: '  FixCancel ' must come back from
                        // funcGetCommand as 'FixCancel'.
                        varForm.Controls["txtCommand"].Text = "  FixCancel ";
                        ((Button)(varEnter ? varForm.AcceptButton : varForm.CancelButton)).PerformClick();
                    };
                    varTimer.Start();
                    DialogResult varResult = varForm.ShowDialog();
                    Assert.Equal(varEnter ? DialogResult.OK : DialogResult.Cancel, varResult);
                    // Checked after both the OK and the Cancel close, so cancelling does not clear
                    // the text that was typed.
                    Assert.Equal("FixCancel", varForm.funcGetCommand());
                }
            }
        });

        [Fact]
        public void CommandsRepairTheDocumentsAndCreateTheirTasks() => UiThread.Run(() =>
        {
            // Prepare sets up the database and imports the test documents. Every block below
            // builds on that data.
            DocumentTabTests.Prepare();
            var varCmd = new clsCmdService();
            var varDataDoc = new clsDataDoc();

            // fixtomador / fixemissor / fixcancel / fixhasxml on damaged rows.
            Document varIn = Doc(KeyNFeIn);
            // The outgoing document must start out cancelled. The asserts after fixcancel rely on
            // this to see the flag restored.
            Document varOut = Doc(KeyNFeOut);
            Assert.Equal("X", varOut.Canceled);
            // Damages the incoming document with a foreign taker, an all-zero issuer id and a
            // cancel flag it should not carry.
            varIn.TomaID = "99999999000199"; varIn.TomaNome = "OUTRO"; varIn.EmitID = "00000000000000"; varIn.Canceled = "X";
            varDataDoc.funcUpdate(varIn);
            // Clears the outgoing document's cancel and issued flags, so fixcancel and fixemissor
            // have something to put back.
            varOut.Canceled = ""; varOut.Emitida = "";
            varDataDoc.funcUpdate(varOut);
            // Reads both rows again, so the commands get the damaged values as stored.
            var varList = new[] { KeyNFeIn, KeyNFeOut }.Select(Doc).ToList();

            // Only the incoming document has a wrong taker, so the count is 1. The taker becomes
            // the test company's CNPJ and name.
            clsReturn varReturn = Wait(varCmd.funcFixTomadorAsync(varList));
            Assert.Equal("1 documento(s) com tomador corrigido.", varReturn.FirstMessage());
            Assert.Equal(TestCompany.Cnpj, Doc(KeyNFeIn).TomaID);
            Assert.Equal("EMPRESA TESTE LTDA", Doc(KeyNFeIn).TomaNome);
            // The overload by type and number: 'NFe' finds nothing left to fix and reports 0,
            // while the unknown type 'XYZ' returns an error instead of a count.
            Assert.Equal("0 documento(s) com tomador corrigido.", Wait(varCmd.funcFixTomadorAsync("NFe", 0)).FirstMessage());
            Assert.True(Wait(varCmd.funcFixTomadorAsync("XYZ", 0)).HasError);

            // Both documents are counted: the incoming one gets its issuer id back and the
            // outgoing one its issued flag.
            Assert.Equal("2 documento(s) com emissor corrigido.", Wait(varCmd.funcFixEmissorAsync(varList)).FirstMessage());
            Assert.Equal("11222333000181", Doc(KeyNFeIn).EmitID);
            Assert.Equal("X", Doc(KeyNFeOut).Emitida);

            // Read again because the last command changed the rows. The earlier objects would
            // still carry the old values.
            varList = new[] { KeyNFeIn, KeyNFeOut }.Select(Doc).ToList();
            // Both rows change: the wrong cancel flag on the incoming document is cleared, and the
            // outgoing one gets its cancel flag and cStat 101 back.
            Assert.Equal("2 documento(s) com status corrigido.", Wait(varCmd.funcFixDocCancelAsync(varList)).FirstMessage());
            Assert.Equal("", Doc(KeyNFeIn).Canceled);
            Assert.Equal("X", Doc(KeyNFeOut).Canceled);
            Assert.Equal("101", Doc(KeyNFeOut).cStat);

            // Takes the company's first document that has XML and clears its flag. The command,
            // called with true, sets the flag again.
            Document varNoXml = varDataDoc.funcGetListByFilial(TestCompany.Cnpj, 0, 0).First(r => r.HasXml == "X");
            varNoXml.HasXml = "";
            varDataDoc.funcUpdate(varNoXml);
            Assert.Equal("1 documento(s) com [HasXML] corrigido.", Wait(varCmd.funcFixHasXmlAsync(new[] { Doc(varNoXml.Chave) }.ToList(), true)).FirstMessage());
            Assert.Equal("X", Doc(varNoXml.Chave).HasXml);

            // fixduplevent: the copy of the cancel event under another sequence goes.
            Event varCancel = new clsDataEvent().funcGetListByDoc(Doc(KeyNFeOut)).First(r => r.tpEvento == "110111");
            // The same event inserted again under sequence 2 makes a duplicate. After the command
            // only one copy of that event type is left.
            varCancel.nSeqEvento = "2";
            new clsDataEvent().funcInsert(varCancel);
            Assert.Equal("1 evento(s) duplicado(s) removido(s).", Wait(varCmd.funcFixDuplEventAsync(new[] { Doc(KeyNFeOut) }.ToList(), false)).FirstMessage());
            Assert.Single(new clsDataEvent().funcGetListByDoc(Doc(KeyNFeOut)).Where(r => r.tpEvento == "110111"));

            // cienc-down / download-wbs: one task a document, never twice.
            // (the import queued the received NF-e's download already: the command adds none then).
            varList = new[] { KeyNFeIn }.Select(Doc).ToList();
            Assert.Equal("0 tarefa(s) DOWNLOAD-XML criada(s).", Wait(varCmd.funcAddEventDownloadWbsAsync(varList)).FirstMessage());
            // The task the import queued has to go first; otherwise both commands below would find
            // a task for the key and create none.
            new clsDataTaskAction().funcDelete(new clsDataTaskAction().funcGetItemByKey("DOWNLOAD-XML", "DOCUMENTO", KeyNFeIn, ""));
            // Called twice: the second call finds the task the first one created and reports 0.
            Assert.Equal("1 tarefa(s) CIENCIA+DOWNLOAD criada(s).", Wait(varCmd.funcAddEventCienciaDownAsync(varList)).FirstMessage());
            Assert.Equal("0 tarefa(s) CIENCIA+DOWNLOAD criada(s).", Wait(varCmd.funcAddEventCienciaDownAsync(varList)).FirstMessage());
            // With the DOWNLOAD-XML task deleted, this command now creates one, as the lookup that
            // follows confirms.
            Assert.Equal("1 tarefa(s) DOWNLOAD-XML criada(s).", Wait(varCmd.funcAddEventDownloadWbsAsync(varList)).FirstMessage());
            Assert.NotNull(new clsDataTaskAction().funcGetItemByKey("DOWNLOAD-XML", "DOCUMENTO", KeyNFeIn, ""));

            // fixdocaudit: the auditor's table made again, empty.
            new clsDataDocStatus().funcInsert(new DocStatus { Filial = TestCompany.Cnpj, Chave = KeyNFeIn, Status = "TESTE" });
            // Rebuilding the audit table reports no error, and the TESTE row inserted just before
            // is gone.
            Assert.False(Wait(varCmd.funcFixAuditTablesAsync()).HasError);
            Assert.Empty(new clsDataDocStatus().funcGetListByStatus("TESTE"));

            // fix-docs-with-wrong-filial: a document of an unknown company goes, the others stay.
            Document varAlien = Doc(KeyNFeIn);
            // The same document is inserted again under an unknown CNPJ. Only that copy is
            // removed, and the key still reads back under the test company.
            varAlien.Filial = "99999999000199";
            varDataDoc.funcInsert(varAlien);
            Assert.Equal("1 documento(s) removido(s).", Wait(varCmd.funcDeleteDocsWithWrongFilial()).FirstMessage());
            Assert.Equal(TestCompany.Cnpj, Doc(KeyNFeIn).Filial);

            // ngen: Mono has no ngen.exe, so nothing runs and the return says why.
            Assert.True(clsNgenService.funcExecuteNgenProcess().HasWarning);
        });

        [Fact]
        public void FillDocBinaryKeepsTheFolderXmlOfTheSelectedTab() => UiThread.Run(() =>
        {
            DocumentTabTests.Prepare();
            // The panel is handed to clsPanelManager so the test can check that it is hidden after
            // the run.
            var varPanel = new Panel();
            var varManager = new clsTabManager();
            // Without a selected tab the command does nothing.
            Assert.Empty(Wait(new FillDocBinaryCommand(false) { varclsTabManager = varManager }.RunAsync()).Messages);

            // ContinueWith turns AddAsync's task into a Task<bool> so the generic Wait can be
            // used. A fault in AddAsync is not rethrown this way.
            Wait(varManager.AddAsync(FeatAll).ContinueWith(t => true));
            // Loads the tab's rows with an empty filter, so the selected tab has documents for the
            // command to walk.
            Wait(varManager.Get(FeatAll).funcLoadDataAsync(new clsDataFilter()));
            // Puts the received NF-e's XML into the company folder under the key's name, then
            // deletes any stored copy, so only the folder holds it.
            string varFile = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(TestCompany.Cnpj, true) + "\\" + KeyNFeIn + ".xml");
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), varFile, true);
            Wait(new clsDataDocBinary().funcDeleteAsync(KeyNFeIn + ".xml"));

            var varCommand = new FillDocBinaryCommand(true) { varclsPanelManager = new clsPanelManager(varPanel), varclsTabManager = varManager };
            // The first run stores the one folder file in the database and hides the panel. The
            // second run finds the file already stored and writes none.
            Assert.Equal("1 arquivo(s) XML gravado(s) no banco de dados.", Wait(varCommand.RunAsync()).FirstMessage());
            Assert.True(new clsDataDocBinary().funcIsExist(KeyNFeIn + ".xml"));
            Assert.False(varPanel.Visible);
            Assert.Equal("0 arquivo(s) XML gravado(s) no banco de dados.", Wait(varCommand.RunAsync()).FirstMessage());
            // Removes the file copied into the company folder.
            File.Delete(varFile);
        });
    }
}
