/*
 * Sets up TaskAction rows and channels in the test database, makes a row due by moving NextRun a
 * minute into the past, runs one pass of clsTaskRunner and checks the rows, documents and files
 * left behind. Rows are read again after each run because the runner writes Counter, Finished,
 * Message and NextRun back. The FTP and POP3 tests need servers listening on loopback ports 21, 25
 * and 110 that accept the channels' credentials; the other tests use temporary folders and the
 * sample XML files in TestCompany.DataFolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// The task runner: TaskAction rows that are due run once each, failed ones are tried again up
    /// to their limit, and finished ones are closed.
    /// </summary>
    public class TaskRunnerTests
    {
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";

        /// <summary>
        /// One pass of the runner over the due rows, using the configuration row read fresh from
        /// the database.
        /// </summary>
        private static void Run() =>
            new clsTaskRunner(new clsDataConfig().funcGetItemByKey(), new clsTraceService()).funcExecute();

        [Fact]
        public void ImportedDocumentIsSentThroughTheSenderChannelByItsTask()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            string varOut = Path.Combine(Path.GetTempPath(), "monitor-runner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varOut);
            // A folder sender channel for all companies, taking NFe documents both in and out, so
            // the imported document gets a task aimed at it.
            new clsDataChannel().funcInsert(new Channel
            {
                ID = "OUT", Description = "Saída", Proposal = "SENDER", TypeInt = "FOLDER", Folder_FolderOut = varOut,
                NFeDoc = "X", DocIn = "X", DocOut = "X", ForAllCompanies = "X",
            });

            XmlDocument varXml = clsXmlHandler.funcGetFile(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"));
            // Saving the parsed XML queues an INTEGRAÇÃO task, which must name the sender channel
            // OUT.
            new clsXmlFactory().funcGetClass(varFilial, new clsDataConfig().funcGetItemByKey(), varXml, false).funcSaveXmlObj(varXml, null, string.Empty, true);
            TaskAction varTask = new clsDataTaskAction().funcGetPendentList().Single(r => r.Action == "INTEGRAÇÃO");
            Assert.Equal("OUT", varTask.Channel);

            Run();

            // Exactly one file whose name starts with the document key lands in the channel's
            // folder, and no INTEGRAÇÃO task is left pending afterwards.
            Assert.Single(Directory.GetFiles(varOut), f => Path.GetFileName(f).StartsWith(KeyNFeIn));
            Assert.Empty(new clsDataTaskAction().funcGetPendentList().Where(r => r.Action == "INTEGRAÇÃO"));
            Directory.Delete(varOut, true);
        }

        [Fact]
        public void FailedTaskIsTriedAgainUntilItsLimitThenClosed()
        {
            TestDatabase.Use("SQLLITE");
            // A company whose CNPJ has no certificate in the stores: the NSU query fails each time
            new clsDataFilial().funcInsert(new Filial { CNPJ = "11222333000181", Nome = "SEM CERTIFICADO", Estado = "35" });
            var varData = new clsDataTaskAction();
            // Times is the attempt limit: 2 here, so the second failure closes the task.
            varData.funcInsert(new TaskAction
            {
                Action = "CONSULTA-NSU-FALTANTE", DocType = "NFe", DocKey = "2", Filial = "11222333000181",
                NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz"), Times = "2", NextAction = "FINISH",
            });

            Run();
            TaskAction varTask = varData.funcGetItemByKey("CONSULTA-NSU-FALTANTE", "NFe", "2", "");
            // After one failure Counter is 1, Finished is still empty and Message holds the
            // certificate error.
            Assert.Equal(new[] { "1", "" }, new[] { varTask.Counter, varTask.Finished ?? "" });
            Assert.Contains("Certificado", varTask.Message);

            // Not due yet: nothing runs
            Run();
            // The runner moved NextRun forward after the failure, so an immediate second pass
            // leaves Counter at 1.
            Assert.Equal("1", varData.funcGetItemByKey("CONSULTA-NSU-FALTANTE", "NFe", "2", "").Counter);

            varTask.NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz");
            varData.funcUpdate(varTask);
            // Due again, the second failure brings Counter to 2, equal to Times, and Finished
            // becomes X.
            Run();
            varTask = varData.funcGetItemByKey("CONSULTA-NSU-FALTANTE", "NFe", "2", "");
            Assert.Equal(new[] { "2", "X" }, new[] { varTask.Counter, varTask.Finished });
        }

        [Fact]
        public void ReloadFromTheCompanyFolderQueuesTheXmlNamedByItsKey()
        {
            TestDatabase.Use("SQLLITE");
            Filial varFilial = TestCompany.Create(false);
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(varFilial.CNPJ, true));
            // The file is named by the document key, and the reload task for the company's folder
            // is expected to queue it under that key.
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), Path.Combine(varFolder, KeyNFeIn + ".xml"), true);
            new clsDataTaskAction().funcInsert(new TaskAction
            {
                Action = "LOAD_XML_002", DocType = "2018-09-05", DocKey = varFilial.CNPJ, Filial = varFilial.CNPJ,
                NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz"), Times = "3", NextAction = "FINISH",
            });

            Run();

            // A DOC entry keyed by the document key shows the file in the company folder was
            // picked up.
            Assert.Contains(new clsDataDocQueue().funcGetListByFilial(varFilial.CNPJ, 0, 0), r => r.DcType == "DOC" && r.DcKey1 == KeyNFeIn);
            File.Delete(Path.Combine(varFolder, KeyNFeIn + ".xml"));
        }

        [Fact]
        public void FtpReceiverTaskImportsAllItsFiles()
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            // A unique folder per run keeps files left from earlier runs out of the listing.
            string varFolder = "/in-runner-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var varChannel = new Channel
            {
                ID = "FTPIN", Description = "Entrada", Proposal = "RECEIV", TypeInt = "FTP", Ftp_ActionIn = "DELE", Ftp_Protocol = "FTP", Ftp_Server = "127.0.0.1", Ftp_Port = "21",
                Ftp_UserId = "monitor", Ftp_Password = "monitor", Ftp_FolderIn = varFolder + "/" + TestCompany.Cnpj,
                NFeDoc = "X", NFeDist = "X", NFeEvt = "X", CTeDoc = "X", CTeDocTom = "X", CTeDocTer = "X", CTeEvt = "X", DocIn = "X", DocOut = "X", ForAllCompanies = "X",
            };
            new clsDataChannel().funcInsert(varChannel);
            intFtpType varFtp = new clsFtpFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varChannel, new clsTraceService());
            varFtp.funcDisconnect(); // the FTP class keeps one connection for all calls: this test starts on its own
            // The #CNPJ# part of the path is filled with the CNPJ passed, so files land in the
            // channel's Ftp_FolderIn.
            foreach (string varFile in Directory.GetFiles(TestCompany.DataFolder, "*.xml")) varFtp.funcSendFile(varFolder + "/#CNPJ#", varFile, TestCompany.Cnpj);
            // Creates the channel's INTEGRAÇÃO task (doc type FTP-ENTRADA), which the test then
            // makes due.
            new clsChannelManager().funcSyncInbound();
            var varData = new clsDataTaskAction();
            TaskAction varTask = varData.funcGetItemActionDocTypeChannel("INTEGRAÇÃO", "FTP-ENTRADA", "FTPIN");
            varTask.NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz");
            varData.funcUpdate(varTask);

            Run();

            // Every fiscal file is imported and deleted on the server; the one that is not fiscal stays
            Assert.Equal(new[] { "not-fiscal.xml" }, varFtp.funcGetFileList(varChannel.Ftp_FolderIn));
            Assert.Equal("X", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).HasXml);
        }

        [Fact]
        public void Pop3ReceiverTaskSeesMailSentBetweenItsRunsAndDeletesIt()
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            var varChannel = new Channel
            {
                ID = "POPIN", Description = "Entrada", Proposal = "RECEIV", TypeInt = "EMAIL", Email_Protocol = "POP3", Email_ServerIn = "127.0.0.1", Email_PortIn = "110",
                Email_UserId = "monitor", Email_Password = "monitor", Email_MailBox = "INBOX", Email_ActionIn = "DELE", Frequency = "5",
                NFeDoc = "X", NFeDist = "X", NFeEvt = "X", CTeDoc = "X", CTeDocTom = "X", CTeDocTer = "X", CTeEvt = "X", DocIn = "X", DocOut = "X", ForAllCompanies = "X",
            };
            new clsDataChannel().funcInsert(varChannel);
            new clsChannelManager().funcSyncInbound();
            var varData = new clsDataTaskAction();
            intEmailType varPop = new clsEmailFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varChannel, new clsTraceService());
            varPop.funcTestConnection(); // as the channel screen's test, which leaves the shared session open

            foreach (string varFile in new[] { "01-nfe-recebida.xml", "04-cte.xml" })
            {
                // Each sample goes as an attachment through SMTP on loopback port 25 to the same
                // mailbox the POP3 channel reads.
                using (var varMail = new System.Net.Mail.MailMessage("monitor@localhost", "monitor@localhost", varFile, "") { Attachments = { new System.Net.Mail.Attachment(Path.Combine(TestCompany.DataFolder, varFile)) } })
                    new System.Net.Mail.SmtpClient("127.0.0.1", 25).Send(varMail);
                System.Threading.Thread.Sleep(2000); // local delivery into the mailbox
                // The task is made due again on each pass, so the second run must see mail that
                // arrived after the first one, on the still-open shared session.
                TaskAction varTask = varData.funcGetItemActionDocTypeChannel("INTEGRAÇÃO", "EMAIL-ENTRADA", "POPIN");
                varTask.NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz");
                varData.funcUpdate(varTask);
                Run();
            }

            Assert.Equal("X", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).HasXml);
            Assert.Equal("X", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, "35261134567890000130570010000102331604172831").HasXml);
            // Email_ActionIn DELE leaves the mailbox empty once both messages are imported; the
            // session is then closed.
            Assert.Empty(varPop.funcGetMailList());
            varPop.funcCloseConnection();
        }

        [Fact]
        public void ReceiverSavedOnTheChannelScreenIsScheduledAndImportsEveryFrequency()
        {
            // A temporary inbound folder holding one NFe and one CTe sample under plain names.
            string varIn = Path.Combine(Path.GetTempPath(), "monitor-inbound-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varIn);
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), Path.Combine(varIn, "nfe.xml"));
            File.Copy(Path.Combine(TestCompany.DataFolder, "04-cte.xml"), Path.Combine(varIn, "cte.xml"));
            UiThread.Run(() =>
            {
                TestDatabase.Use("SQLLITE");
                TestCompany.Create(false);
                using (var varItem = new frmChannelItem())
                {
                    varItem.Show();
                    // Fields are filled only after the screen reports it has loaded, so the
                    // loading does not overwrite them.
                    UiThread.Until(() => ChannelScreenTests.Loaded(varItem));
                    ChannelScreenTests.Find<TextBox>(varItem, "txFolder_FolderIn").Text = varIn;
                    foreach (string varCheck in new[] { "ckNFeDocTom", "ckCTeDocTom", "ckDocIn" })
                        ChannelScreenTests.Find<CheckBox>(varItem, varCheck).Checked = true;
                    // Saving the screen is what creates the receiving channel and, through it, the
                    // PASTA-ENTRADA task read below.
                    ChannelScreenTests.Find<Button>(varItem, "btSalvar").PerformClick();
                }
            });

            // The saved channel must be the only receiving channel; its generated ID locates the
            // task.
            string varChannel = new clsDataChannel().funcGetReceivList().Single().ID;
            var varData = new clsDataTaskAction();
            TaskAction varTask = varData.funcGetItemActionDocTypeChannel("INTEGRAÇÃO", "PASTA-ENTRADA", varChannel);
            varTask.NextRun = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:sszzz");
            varData.funcUpdate(varTask);

            Run();

            Assert.Equal("X", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, KeyNFeIn).HasXml);
            Assert.Equal("X", new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, "35261134567890000130570010000102331604172831").HasXml);
            // Both samples are imported and removed from the inbound folder.
            Assert.Empty(Directory.GetFiles(varIn));
            // A recurring task stays open for its next run, Frequency minutes later
            varTask = varData.funcGetItemActionDocTypeChannel("INTEGRAÇÃO", "PASTA-ENTRADA", varChannel);
            Assert.True(string.IsNullOrEmpty(varTask.Finished));
            // NextRun must lie more than four minutes ahead, so the run rescheduled the task
            // instead of leaving it due.
            Assert.True(clsFunction.funcGetDateTime(varTask.NextRun) > DateTime.Now.AddMinutes(4));
            Directory.Delete(varIn, true);
        }
    }
}
