/*
 * Reads and deletes one channel's POP3 messages through a single client held in a field.
 * funcTestConnection, funcGetMailList, funcMoveEmail and funcDeleteEmail get that client from
 * funcGetConnection, which reuses it while connected or else builds, connects and logs in a new
 * one. They then pass it to private overloads that do the work and write trace lines. Messages are
 * keyed by the POP3 UID string stored in clsMailInfo. A move changes nothing on the server: it
 * only writes a trace and still reports true. funcCloseConnection closes the session.
 */
using Limilabs.Client;
using Limilabs.Client.POP3;
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using System;
using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// POP3 implementation of the mail channel. Each instance holds the session of its own
    /// channel.
    /// </summary>
    public class clsEmailPop3 : clsAbsEmail, intEmailType
    {
        /// <summary>Receiving protocols send nothing; SMTP sends.</summary>
        public bool funcSendFile(string pFilePath) => throw new NotSupportedException();

        /// <summary>
        /// funcCloseConnection closes the client that this instance's funcGetConnection created.
        /// </summary>
        private Pop3 varInClient;

        public clsEmailPop3(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTraceService)
        {
            this.varclsConfig = pclsConfig;
            this.varclsChannel = pclsChannel;
            this.varclsTracer = pclsTraceService;
        }

        /// <summary>
        /// Opens or reuses the session and fetches the UID list, so the server must answer. The
        /// count itself is not used. Returns true or throws, never false.
        /// </summary>
        public bool funcTestConnection()
        {
            try
            {
                varInClient = this.funcGetConnection();
                int varnMessages = varInClient.GetAll().Count;

                return true;
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Opens or reuses the session and downloads every message on the server. Exceptions
        /// propagate to the caller unchanged.
        /// </summary>
        public List<clsMailInfo> funcGetMailList()
        {
            try
            {


                Pop3 varInbound = this.funcGetConnection();

                return funcGetMailList(varInbound);

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Walks the UID strings from GetAll, downloads each message by UID and parses the raw EML
        /// into clsMailInfo.Email. POP3 offers no folder choice, so Email_MailBox is only traced.
        /// An empty mailbox gives an empty list. An error on any message drops those already
        /// fetched and rethrows.
        /// </summary>
        private List<clsMailInfo> funcGetMailList(Pop3 pEmailClient)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                List<clsMailInfo> varclsListInfo = new List<clsMailInfo>();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Inicio de Processamento : funcGetMailList");

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Listando e-mails da caixa :" + varclsChannel.Email_MailBox);

                foreach (var uid in pEmailClient.GetAll())
                {
                    clsMailInfo varclsMailInfo = new clsMailInfo();

                    // The UID string is kept as is, and funcDeleteEmail passes it back to the
                    // server unchanged.
                    varclsMailInfo.Uid = uid.ToString();

                    varclsMailInfo.Email = new MailBuilder().CreateFromEml(pEmailClient.GetMessageByUID(uid));

                    varclsListInfo.Add(varclsMailInfo);
                }

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Fim de Processamento : funcGetMailList");

                return varclsListInfo;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Can still throw while connecting. Once connected, it returns true after the private
        /// overload has written its trace, though nothing on the server changes.
        /// </summary>
        public bool funcMoveEmail(clsMailInfo pclsMailInfo, string pFolderDestination)
        {

            try
            {
                clsReturn varclsReturn = new clsReturn();

                Pop3 varInbound = this.funcGetConnection();

                this.funcMoveEmail(varInbound, pclsMailInfo, pFolderDestination);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Sends no command to the server, so the message stays in the mailbox. Neither
        /// pclsMailInfo nor pFolderDestination is read.
        /// </summary>
        private clsReturn funcMoveEmail(Pop3 pEmailClient, clsMailInfo pclsMailInfo, string pFolderDestination)
        {
            clsReturn varclsReturn = new clsReturn();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Diretório", "--> Mover arquivo não existe em LimiLabs.Pop3");

            return varclsReturn;

        }

        /// <summary>
        /// Deletes the message with pclsMailInfo.Uid through the shared session. Returns true or
        /// throws.
        /// </summary>
        public bool funcDeleteEmail(clsMailInfo pclsMailInfo)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                Pop3 varInbound = this.funcGetConnection();

                this.funcDeleteEmail(varInbound, pclsMailInfo);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Needs pclsMailInfo.Email to be set, since its Subject is traced before the delete; a
        /// null Email throws before anything is sent. The UID string goes to the server
        /// unconverted, unlike the IMAP version, which parses it into a long.
        /// </summary>
        private clsReturn funcDeleteEmail(Pop3 pEmailClient, clsMailInfo pclsMailInfo)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Início de Processamento : funcDeleteEmail");

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Excluindo o e-mail : " + pclsMailInfo.Email.Subject);

                pEmailClient.DeleteMessageByUID(pclsMailInfo.Uid);

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcDeleteEmail");

                return varclsReturn;
            }
            catch
            {

                throw;
            }
        }


        /// <summary>
        /// Closes the session held in the field. With no session, or one already closed, it only
        /// writes trace lines.
        /// </summary>
        public bool funcCloseConnection()
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                this.funcCloseConnection(varInClient);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Setting the parameter to null clears only the local copy. The field still points
        /// to the closed client, and funcGetConnection replaces it because Connected is then false.
        /// </summary>
        private clsReturn funcCloseConnection(Pop3 pEmailClient)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Início de Processamento : funcCloseInbound");

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Verificando se a conexão esta aberta");

                if (pEmailClient != null)
                {
                    if (pEmailClient.Connected)
                    {
                        this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Encerrando conexão");

                        pEmailClient.Close();

                        pEmailClient = null;

                        this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Conexão de E-mail (Entrada) encerrada");
                    }
                    else
                    {
                        pEmailClient = null;

                        this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> A conexão já se encontra encerrada");
                    }
                }
                else
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> A conexão já se encontra encerrada");
                }

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Fim de Processamento : funcCloseInbound");

                return varclsReturn;
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Order matters: attach the proxy socket, connect, optionally upgrade with STARTTLS, then
        /// log in. A failed login closes the client again; any other exception leaves the field
        /// pointing to a client that is only partly set up.
        /// </summary>
        private Pop3 funcGetConnection()
        {
            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Início de Processamento : funcGetInbound");

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Verificando se a conexão já esta estabelecida");

            // Only a connected client is reused. A client left closed by funcCloseConnection or by
            // a failed login is replaced here.
            if ((varInClient != null) && (varInClient.Connected))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Conexão já se encontra estabelecida");

                return varInClient;
            }

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Criando instância do POP3");

            varInClient = new Pop3();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Obtendo informações de Proxy");

            // A null proxy means the client connects directly. Otherwise the tunnel socket is
            // attached in place of Connect.
            var varProxy = clsWebProxy.funcGetLimiProxy();

            if (varProxy != null)
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Proxy : " + this.varclsConfig.ProxyAddress + ":" + this.varclsConfig.ProxyPort);

                // The proxy tunnel goes to the incoming server and port, and takes the place of
                // Connect below. The port strings must parse as integers or Int32.Parse throws
                // FormatException.
                System.Net.Sockets.Socket varSocket = varProxy.Connect(this.varclsChannel.Email_ServerIn, Int32.Parse(this.varclsChannel.Email_PortIn));

                // Any non-empty Email_SslIn text selects SSL; only null or empty means a plain
                // connection.
                if (!string.IsNullOrEmpty(this.varclsChannel.Email_SslIn))
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Proxy : Atribuindo conexão SSL");

                    varInClient.AttachSSL(varSocket, this.varclsChannel.Email_ServerIn);
                }
                else
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Proxy : Atribuindo conexão normal");

                    varInClient.Attach(varSocket);
                }


            }
            // Conecta ao servidor
            else if (!string.IsNullOrEmpty(this.varclsChannel.Email_SslIn))
            {
                // The same port rule holds on this path: "995" parses, while an empty port throws
                // FormatException.
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Abrindo conexão SSL com o servidor de e-mail");

                // Open connection
                varInClient.Connect(this.varclsChannel.Email_ServerIn, Int32.Parse(this.varclsChannel.Email_PortIn), true);  // Use true for ssl connection
            }
            else
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Abrindo conexão com o servidor de e-mail");

                // Open connection
                varInClient.Connect(this.varclsChannel.Email_ServerIn, Int32.Parse(this.varclsChannel.Email_PortIn));
            }


            // STARTTLS depends only on Email_TlsIn. It runs after either connection path, even
            // when SSL is already on.
            if (!string.IsNullOrEmpty(this.varclsChannel.Email_TlsIn))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Iniciando comunicação utilizando TLS");

                varInClient.StartTLS();
            }


            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Realizando Login no Servidor de e-mail");

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> E-mail User ID : " + this.varclsChannel.Email_UserId);

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> E-mail Password : ************");

            // After the close, the original login exception reaches the caller.
            try
            {
                varInClient.Login(this.varclsChannel.Email_UserId, this.varclsChannel.Email_Password);
            }
            catch
            {
                varInClient.Close();
                throw;
            }

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Fim de Processamento : funcGetInbound");

            return varInClient;
        }

        


    }
}
