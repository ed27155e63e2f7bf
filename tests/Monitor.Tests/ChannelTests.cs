/*
 * Integration tests that carry the sample NF-e and CT-e XML through the channel interfaces: a
 * local folder, FTP and SFTP, e-mail sent by SMTP and read by IMAP or POP3, and the e-mail
 * service's switch to an HTTP mail API. Each test selects the SQLite engine, creates the test
 * company, inserts Channel rows with NewChannel, and builds the interface by name through
 * clsInterfaceFactory. Sending interfaces get a file path in funcExecute and receiving ones an
 * empty string, both with the company's CNPJ. Results are checked on the returned clsReturn, on
 * the stored document's HasXml flag read through Doc, and on the files left behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// XML in and out through the channels: a folder, and FTP and SFTP on the loopback servers of
    /// tests/servers.sh (login monitor/monitor, home /home/monitor).
    /// </summary>
    public class ChannelTests
    {
        /// <summary>
        /// Keys that must be found in the Document table after the receive: the first for file 01,
        /// the second for the CT-e of file 04 that travels inside the zip.
        /// </summary>
        private const string KeyNFeIn = "35261111222333000181550010000045211482159379";
        private const string KeyCTe = "35261134567890000130570010000102331604172831";

        /// <summary>
        /// Inserts a channel with a random ten-character hex ID, so every call adds a new row. It
        /// gets DELE as the inbound action for folder and FTP, the loopback FTP login, and X in
        /// every document-type and direction flag. The tests then change fields on the returned
        /// object and hand that object, not the stored row, to Interface.
        /// </summary>
        private static Channel NewChannel(string pType, string pProposal)
        {
            var varChannel = new Channel
            {
                ID = Guid.NewGuid().ToString("N").Substring(0, 10), Description = pType + " " + pProposal, Proposal = pProposal, TypeInt = pType,
                Folder_ActionIn = "DELE", Ftp_ActionIn = "DELE", Ftp_Server = "127.0.0.1", Ftp_UserId = "monitor", Ftp_Password = "monitor",
                NFeDoc = "X", NFeDist = "X", NFeEvt = "X", CTeDoc = "X", CTeDocTom = "X", CTeDocTer = "X", CTeEvt = "X", DocIn = "X", DocOut = "X", ForAllCompanies = "X",
            };
            // The row is written before the test sets any folder or protocol, so those settings
            // exist only on the object.
            new clsDataChannel().funcInsert(varChannel);
            return varChannel;
        }

        /// <summary>
        /// Builds the interface named by pInterface (PASTA-ENTRADA, FTP-SAIDA and so on) with a new
        /// tracer, and reads the configuration at each call. That is why the proxy row inserted in
        /// the e-mail test takes effect on the very next receive.
        /// </summary>
        private static intInterfaceType Interface(Channel pChannel, string pInterface) =>
            new clsInterfaceFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), pChannel, new clsTraceService(), pInterface);

        /// <summary>File 01 as it is, and the CT-e of file 04 inside a zip.</summary>
        private static string[] InboundFiles(string pFolder)
        {
            // The returned array holds the plain XML first and the zip second;
            // FtpAndSftpReceiveAndSendXml uses Take(1) to send the XML alone.
            Directory.CreateDirectory(pFolder);
            string varXml = Path.Combine(pFolder, "nfe.xml");
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), varXml, true);
            string varZip = Path.Combine(pFolder, "cte.zip");
            // The archive is disposed before the return, so the zip is complete on disk when a
            // channel reads or sends it.
            using (var varArchive = ZipFile.Open(varZip, ZipArchiveMode.Create))
            {
                varArchive.CreateEntryFromFile(Path.Combine(TestCompany.DataFolder, "04-cte.xml"), "04-cte.xml");
            }
            return new[] { varXml, varZip };
        }

        /// <summary>
        /// Gives every call its own folder name under the system temp path; the folder is not
        /// created here.
        /// </summary>
        private static string TempFolder() => Path.Combine(Path.GetTempPath(), "monitor-channel-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Looks the document up by the test company's CNPJ and key; the tests expect HasXml to be
        /// X once the XML was stored.
        /// </summary>
        private static Document Doc(string pKey) => new clsDataDoc().funcGetItemByKey(TestCompany.Cnpj, pKey);

        [Fact]
        public void FolderReceivesXmlAndSendsToDynamicFolders()
        {
            // Selects the SQLite engine and creates the test company, whose CNPJ every funcExecute
            // and Doc call below uses.
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            string varIn = TempFolder();
            string[] varFiles = InboundFiles(varIn);

            Channel varReceiver = NewChannel("FOLDER", "RECEIV");
            varReceiver.Folder_FolderIn = varIn;
            // The receive takes an empty path and reads Folder_FolderIn. Folder_ActionIn is DELE,
            // so a vanished nfe.xml shows the file was imported.
            clsReturn varReturn = Interface(varReceiver, "PASTA-ENTRADA").funcExecute(string.Empty, TestCompany.Cnpj);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
            Assert.Equal("X", Doc(KeyNFeIn).HasXml);
            Assert.False(File.Exists(varFiles[0]));
            // The folder channel reads XML files only
            Assert.True(File.Exists(varFiles[1]));

            Channel varSender = NewChannel("FOLDER", "SENDER");
            string varOut = TempFolder();
            // The placeholders are filled per file: for the NF-e sample the path becomes
            // varOut/<CNPJ>/NFe, which is where the assertion below looks.
            varSender.Folder_FolderOut = Path.Combine(varOut, "#CNPJ#", "#MODELO#");
            // The file is named after its key, and that name is expected unchanged in the output
            // folder.
            string varFile = Path.Combine(varIn, KeyNFeIn + ".xml");
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), varFile);
            varReturn = Interface(varSender, "PASTA-SAIDA").funcExecute(varFile, TestCompany.Cnpj);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
            Assert.True(File.Exists(Path.Combine(varOut, TestCompany.Cnpj, "NFe", KeyNFeIn + ".xml")));

            // Both temporary trees are removed here, after all assertions have passed.
            Directory.Delete(varIn, true);
            Directory.Delete(varOut, true);
        }

        /// <summary>One tracer (the main form's, handed to every task run) writes each channel's lines to that channel's own log.</summary>
        [Fact]
        public void OneTracerWritesEachChannelsLinesToItsOwnLog()
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            // One tracer serves both channels; funcGetSource gives the log path for a given
            // channel.
            var varTracer = new clsTraceService();
            var varChannels = new[] { NewChannel("FOLDER", "RECEIV"), NewChannel("FOLDER", "RECEIV") };
            foreach (Channel varChannel in varChannels)
            {
                // Trace_Active X turns the channel's log on. Each channel gets its own inbound
                // folder, so each folder path can show up in its own log only.
                varChannel.Trace_Active = "X";
                varChannel.Folder_FolderIn = TempFolder();
                InboundFiles(varChannel.Folder_FolderIn);
                new clsInterfaceFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varChannel, varTracer, "PASTA-ENTRADA").funcExecute(string.Empty, TestCompany.Cnpj);
            }
            string[] varLogs = varChannels.Select(r => File.ReadAllText(varTracer.funcGetSource(r))).ToArray();
            Assert.Contains(varChannels[0].Folder_FolderIn, varLogs[0]);
            // The second channel's folder must be absent from the first channel's log, which shows
            // that the lines were kept apart.
            Assert.DoesNotContain(varChannels[1].Folder_FolderIn, varLogs[0]);
            Assert.Contains(varChannels[1].Folder_FolderIn, varLogs[1]);
            // A separate tracer gives the same path for the channel, so the log location depends
            // on the channel and not on the tracer instance.
            Assert.Equal(varTracer.funcGetSource(varChannels[1]), new clsTraceService().funcGetSource(varChannels[1]));
        }

        [Theory]
        [InlineData("FTP", 21, "/in-ftp", "/out-ftp")]
        [InlineData("SSH", 22, "/home/monitor/in-sftp", "/home/monitor/out-sftp")]
        public void FtpAndSftpReceiveAndSendXml(string pProtocol, int pPort, string pFolderIn, string pFolderOut)
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            // An eight-character random suffix gives each run and protocol folders of its own on
            // the server.
            string varRun = "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            pFolderIn += varRun;
            pFolderOut += varRun;
            Channel varSender = NewChannel("FTP", "SENDER");
            varSender.Ftp_Protocol = pProtocol;
            varSender.Ftp_Port = pPort.ToString();

            // The sender puts the inbound files where the receiver reads them, in a folder it makes
            string varLocal = TempFolder();
            // The sender writes into pFolderIn/#CNPJ#, so the receiver is pointed at
            // pFolderIn/<CNPJ>. For FTP with suffix -1a2b3c4d, the sender uses
            // /in-ftp-1a2b3c4d/#CNPJ# and the receiver /in-ftp-1a2b3c4d/<CNPJ>.
            varSender.Ftp_FolderOut = pFolderIn + "/#CNPJ#";
            pFolderIn += "/" + TestCompany.Cnpj;
            // FTP and SFTP take XML files (zip files come in e-mail attachments)
            foreach (string varFile in InboundFiles(varLocal).Take(1))
            {
                clsReturn varSent = Interface(varSender, "FTP-SAIDA").funcExecute(varFile, TestCompany.Cnpj);
                Assert.False(varSent.HasError, varSent.FirstErrorMessage());
            }

            // A bare client on the sender's settings that lists server folders below; it is
            // disconnected after each use.
            var varFtp = new clsFtpFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varSender, new clsTraceService());

            Channel varReceiver = NewChannel("FTP", "RECEIV");
            varReceiver.Ftp_Protocol = pProtocol;
            varReceiver.Ftp_Port = pPort.ToString();
            varReceiver.Ftp_FolderIn = pFolderIn;
            clsReturn varReturn = Interface(varReceiver, "FTP-ENTRADA").funcExecute(string.Empty, TestCompany.Cnpj);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);
            Assert.Equal("X", Doc(KeyNFeIn).HasXml);

            // With DELE the receiver leaves no XML or zip in its folder after the import.
            Assert.Empty(varFtp.funcGetFileList(pFolderIn).Where(f => f.EndsWith(".xml") || f.EndsWith(".zip")));
            varFtp.funcDisconnect();

            // The FTP tab's "move" is taken; a folder that the server's user may not write to fails it
            Assert.False(Interface(varSender, "FTP-SAIDA").funcExecute(Path.Combine(varLocal, "nfe.xml"), TestCompany.Cnpj).HasError);
            // SFTP folders already start with /home/monitor and FTP folders are under the login's
            // home, so the local path is built here. For example, /in-ftp-x/<CNPJ> becomes
            // /home/monitor/in-ftp-x/<CNPJ>. Setting it read-only makes the MOVE fail.
            string varHomeIn = pFolderIn.StartsWith("/home/monitor") ? pFolderIn : "/home/monitor" + pFolderIn;
            File.SetAttributes(varHomeIn, File.GetAttributes(varHomeIn) | FileAttributes.ReadOnly);
            varReceiver.Ftp_ActionIn = "MOVE";
            // With MOVE the receive must report an error, and nfe.xml must still be in the folder.
            Assert.True(Interface(varReceiver, "FTP-ENTRADA").funcExecute(string.Empty, TestCompany.Cnpj).HasError);
            Assert.Contains(varFtp.funcGetFileList(pFolderIn), f => f == "nfe.xml");
            varFtp.funcDisconnect();

            // Dynamic folder names on the server
            varSender.Ftp_FolderOut = pFolderOut + "/#CNPJ#";
            string varKeyFile = Path.Combine(varLocal, KeyNFeIn + ".xml");
            File.Copy(Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml"), varKeyFile);
            varReturn = Interface(varSender, "FTP-SAIDA").funcExecute(varKeyFile, TestCompany.Cnpj);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);
            // A file holding the key in <pFolderOut>/<CNPJ> shows that #CNPJ# was replaced on the
            // server path.
            Assert.Contains(varFtp.funcGetFileList(pFolderOut + "/" + TestCompany.Cnpj), f => f.Contains(KeyNFeIn));

            // A wrong password gives the server's refusal (once the open connection is closed)
            varFtp.funcDisconnect();
            // Only the receiver's password changes; funcTestConnection on a fresh client must
            // throw.
            varReceiver.Ftp_Password = "wrong";
            Assert.ThrowsAny<Exception>(() => new clsFtpFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varReceiver, new clsTraceService()).funcTestConnection());
            Directory.Delete(varLocal, true);
        }

        [Theory]
        [InlineData("IMAP", "143")]
        [InlineData("POP3", "110")]
        public void EmailSendsXmlAndReceivesAttachmentsAlsoZipped(string pProtocol, string pPort)
        {
            TestDatabase.Use("SQLLITE");
            TestCompany.Create(false);
            Channel varSender = NewChannel("EMAIL", "SENDER");
            varSender.Email_Protocol = "SMTP";
            varSender.Email_ServerOut = "localhost"; // the name in the certificate of its STARTTLS
            varSender.Email_PortOut = "25";
            varSender.Email_UserId = "monitor@localhost";
            varSender.Email_Password = "monitor";
            varSender.Email_MailBox = "monitor@localhost";
            varSender.Email_TlsOut = "X";

            string varLocal = TempFolder();
            // One second back, so mail written in the same second as the start still passes the
            // time filter below.
            DateTime varSendStart = DateTime.Now.AddSeconds(-1);
            foreach (string varFile in InboundFiles(varLocal))
            {
                // Both the XML and the zip are sent, each through its own call.
                clsReturn varSent = Interface(varSender, "EMAIL-SAIDA").funcExecute(varFile, TestCompany.Cnpj);
                Assert.False(varSent.HasError, varSent.FirstErrorMessage() + varSent.FirstclsMessage()?.TExpection);
            }
            System.Threading.Thread.Sleep(2000); // local delivery into the mailbox
            // The outgoing TLS setting makes postfix take the mail over STARTTLS
            string[] varDelivered = Directory.GetFiles("/home/monitor/Maildir/new").Where(f => File.GetLastWriteTime(f) >= varSendStart && File.ReadAllText(f).Contains("Docuplex - Arquivo XML")).ToArray();
            Assert.NotEmpty(varDelivered);
            // Every delivered message must carry "with ESMTPS" in its Received header, the SMTP
            // mark of a hop made over TLS.
            Assert.All(varDelivered, f => Assert.Contains("with ESMTPS", File.ReadAllText(f)));

            Channel varReceiver = NewChannel("EMAIL", "RECEIV");
            varReceiver.Email_Protocol = pProtocol;
            varReceiver.Email_ServerIn = "127.0.0.1";
            varReceiver.Email_PortIn = pPort;
            varReceiver.Email_UserId = "monitor";
            varReceiver.Email_Password = "monitor";
            varReceiver.Email_MailBox = "INBOX";
            // DELE removes the read messages from the server, which the last assertion checks.
            varReceiver.Email_ActionIn = "DELE";
            // Through the configured proxy, which tunnels to the incoming server (the receiver has no outgoing one)
            var varProxy = new ProxyTests.LoopbackProxy(Limilabs.Proxy.ProxyType.Http);
            // The configuration row with the proxy is inserted before the receive, and Interface
            // reads it on that call, so exactly one connection through the proxy is expected.
            new clsDataConfig().funcInsert(new Configuration { ID = clsFingerPrint.Value(), ProxyAddress = "127.0.0.1", ProxyPort = varProxy.Port.ToString() });
            clsReturn varReturn = Interface(varReceiver, "EMAIL-ENTRADA").funcExecute(string.Empty, TestCompany.Cnpj);
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);
            Assert.Equal(1, varProxy.Connections);
            // The NF-e comes from the plain XML attachment and the CT-e from the entry inside the
            // zip attachment.
            Assert.Equal("X", Doc(KeyNFeIn).HasXml);
            Assert.Equal("X", Doc(KeyCTe).HasXml);

            // The messages were deleted as the channel says
            Assert.Empty(new clsEmailFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varReceiver, new clsTraceService()).funcGetMailList());
            varProxy.Dispose();
            Directory.Delete(varLocal, true);
        }

        [Fact]
        public void EmailServiceSendsBySmtpAndFallsBackToTheMailApi()
        {
            TestDatabase.Use("SQLLITE");
            string varAttach = Path.Combine(TestCompany.DataFolder, "01-nfe-recebida.xml");
            var varService = new clsEmailService(null);
            // Reads the MailChannel parameter, which records how the last mail went out.
            var varParameters = new clsDataParameter();

            // SMTP first: the loopback postfix with STARTTLS (tests/servers.sh)
            clsFunction.funcSetRegisterValue("MailSmtpHost", "localhost");
            clsFunction.funcSetRegisterValue("MailSmtpPort", "25");
            // .Result waits for the async send; the last list carries the one attachment.
            clsReturn varReturn = varService.funcSendEmailAsync(new System.Collections.Generic.List<string> { "monitor@localhost" }, new System.Collections.Generic.List<string>(), "", "Documento por SMTP", "<p>XML</p>", new System.Collections.Generic.List<string> { varAttach }).Result;
            Assert.False(varReturn.HasError, varReturn.FirstErrorMessage() + varReturn.FirstclsMessage()?.TExpection);
            // SendByLocal shows the loopback SMTP server took the mail.
            Assert.Equal("SendByLocal", varParameters.funcGet("MailChannel", false));
            System.Threading.Thread.Sleep(2000);
            var varMailbox = new Channel { Email_Protocol = "IMAP", Email_ServerIn = "127.0.0.1", Email_PortIn = "143", Email_UserId = "monitor", Email_Password = "monitor", Email_MailBox = "INBOX" };
            var varImap = new clsEmailFactory().funcGetClass(new clsDataConfig().funcGetItemByKey(), varMailbox, new clsTraceService());
            // The mail is found by subject and deleted, so a later run does not find two.
            clsMailInfo varMail = varImap.funcGetMailList().Single(m => m.Email.Subject == "Documento por SMTP");
            Assert.Equal("01-nfe-recebida.xml", varMail.Email.Attachments.Single().FileName);
            varImap.funcDeleteEmail(varMail);

            // With no SMTP server answering, the mail API of the vendor (its stand-in) takes it,
            // and goes first from then on
            using (var varApi = new Stubs.VendorApi.VendorApiServer())
            {
                varApi.Start();
                clsFunction.funcSetRegisterValue("ApiAuthUrl", varApi.BaseUrl);
                clsFunction.funcSetRegisterValue("ApiUrlBase", varApi.BaseUrl);
                // Port 1 makes the SMTP attempt fail, and both API URLs point at the local server,
                // so the mail must arrive there.
                clsFunction.funcSetRegisterValue("MailSmtpPort", "1");
                varReturn = varService.funcSendEmailAsync(new System.Collections.Generic.List<string> { "cliente@empresa.example" }, new System.Collections.Generic.List<string>(), "", "Documento pela API", "<p>XML</p>", new System.Collections.Generic.List<string> { varAttach }).Result;
                Assert.False(varReturn.HasError, varReturn.FirstErrorMessage());
                var varSent = varApi.Mails.Single();
                Assert.Equal(new[] { "Documento pela API", "01-nfe-recebida.xml" }, new[] { varSent.maiSubject, varSent.Attachments.Single().Key });
                Assert.Equal("SendByApiMail", varParameters.funcGet("MailChannel", false));
            }
            // The four settings are emptied so later tests start without this SMTP host or these
            // API URLs.
            foreach (string varSetting in new[] { "MailSmtpHost", "MailSmtpPort", "ApiAuthUrl", "ApiUrlBase" }) clsFunction.funcSetRegisterValue(varSetting, string.Empty);
        }
    }
}
