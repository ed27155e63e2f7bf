/*
 * Reads, moves and deletes one channel's mail over IMAP through a single client held in a field.
 * funcTestConnection, funcGetMailList, funcMoveEmail and funcDeleteEmail each get that client from
 * funcGetConnection, which reuses it while it is connected or else builds, connects and logs in a
 * new one. Each then hands the client to a private overload that does the work and writes trace
 * lines. Messages are keyed by the UID text stored in clsMailInfo, so entries from funcGetMailList
 * can go straight to the move and delete calls. funcCloseConnection ends the session, and the next
 * operation opens a new one.
 */
using Limilabs.Client;
using Limilabs.Client.IMAP;
using System;
using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// IMAP implementation of the mail channel. Each instance holds the client of its own channel,
    /// the same as in the POP3 class.
    /// </summary>
    public class clsEmailImap : clsAbsEmail, intEmailType
    {
        /// <summary>Receiving protocols send nothing; SMTP sends.</summary>
        public bool funcSendFile(string pFilePath) => throw new NotSupportedException();

        /// <summary>
        /// Null until the first connection. funcGetConnection assigns it and funcCloseConnection
        /// closes it, so all calls on one instance share this session.
        /// </summary>
        private Imap varInClient;

        public clsEmailImap(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTraceService)
        {
            this.varclsConfig = pclsConfig;
            this.varclsChannel = pclsChannel;
            this.varclsTracer = pclsTraceService;
        }

        /// <summary>
        /// Opens or reuses the session and selects the inbox, so the server must answer. The
        /// message count is not used further. Returns true or throws, never false.
        /// </summary>
        public bool funcTestConnection()
        {
            try
            {
                varInClient = this.funcGetConnection();

                int varnMessages = varInClient.SelectInbox().MessageCount;

                return true;
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Lists every inbox message and downloads each one in full. Errors are rethrown with their
        /// original stack.
        /// </summary>
        public List<clsMailInfo> funcGetMailList()
        {
            try
            {


                Imap varInbound = this.funcGetConnection();

                return funcGetMailList(varInbound);

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Selects the inbox and walks the UIDs from GetAll, fetching each message by UID and
        /// parsing the raw EML with MailBuilder into clsMailInfo.Email. Email_MailBox appears only
        /// in a trace line; the folder read is always the inbox. An empty inbox gives an empty
        /// list. A failure on any message drops those already fetched and rethrows.
        /// </summary>
        private List<clsMailInfo> funcGetMailList(Imap pEmailClient)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                List<clsMailInfo> varclsListInfo = new List<clsMailInfo>();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Inicio de Processamento : funcGetMailList");

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Listando e-mails da caixa :" + varclsChannel.Email_MailBox);

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Definindo Inbox como a pasta inicial");

                pEmailClient.SelectInbox();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Obtendo a Lista de E-mails");

                foreach (long varuid in pEmailClient.GetAll())
                {
                    clsMailInfo varclsMailInfo = new clsMailInfo();

                    // Stored as text; the move and delete overloads turn it back into a long with
                    // Convert.ToInt64.
                    varclsMailInfo.Uid = varuid.ToString();

                    varclsMailInfo.Email = new Limilabs.Mail.MailBuilder().CreateFromEml(pEmailClient.GetMessageByUID(varuid));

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
        /// Returns true once the message is moved. When the folder cannot be created or the move
        /// fails, the private overload traces the error and rethrows it.
        /// </summary>
        public bool funcMoveEmail(clsMailInfo pclsMailInfo, string pFolderDestination)
        {

            try
            {
                clsReturn varclsReturn = new clsReturn();

                Imap varInbound = this.funcGetConnection();

                this.funcMoveEmail(varInbound, pclsMailInfo, pFolderDestination);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Finds or creates the destination folder, trying the plain name before the same name
        /// under "Inbox.", then moves the message by UID. With "Done", an existing "done" matches,
        /// and the move still uses "Done" as given. If only "Inbox.Done" exists, that is used. If
        /// neither exists, creating "Done" is tried first, then "Inbox.Done".
        /// </summary>
        private clsReturn funcMoveEmail(Imap pEmailClient, clsMailInfo pclsMailInfo, string pFolderDestination)
        {
            clsReturn varclsReturn = new clsReturn();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Procurando pasta [" + pFolderDestination + "]");

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Definindo Inbox como a pasta inicial");

            // IMAP UIDs belong to the selected folder, so the inbox, where funcGetMailList read
            // them, is selected before the move.
            pEmailClient.SelectInbox();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Obtendo lista de diretórios");

            List<Limilabs.Client.IMAP.FolderInfo> varListFolders = pEmailClient.GetFolders();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Procurando a pasta");

            bool varFounFolder = false;

            string varFolderDestionation = pFolderDestination;

            // The match ignores case, but varFolderDestionation keeps the caller's spelling for
            // the move.
            if (varListFolders.Exists(r => r.Name.Equals(varFolderDestionation, StringComparison.OrdinalIgnoreCase)))
            {
                varFounFolder = true;
            }

            if (!varFounFolder) // inbox
            {
                varFolderDestionation = "Inbox." + pFolderDestination;

                if (varListFolders.Exists(r => r.Name.Equals(varFolderDestionation, StringComparison.OrdinalIgnoreCase)))
                {
                    varFounFolder = true;
                }
            }

            if (!varFounFolder)
            {
                try
                {
                    varFolderDestionation = pFolderDestination;

                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Criando pasta [" + varFolderDestionation + "]. ");

                    pEmailClient.CreateFolder(varFolderDestionation);

                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Pasta criada com sucesso");

                    varFounFolder = true;

                }
                catch (Exception)
                {
                    // A failure to create the plain name is dropped without a trace, which lets
                    // the "Inbox." form be tried next.
                    varFounFolder = false;
                }
            }

            if (!varFounFolder)
            {
                try
                {
                    varFolderDestionation = "Inbox." + pFolderDestination;

                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Criando pasta [" + varFolderDestionation + "]. ");

                    pEmailClient.CreateFolder(varFolderDestionation);

                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Pasta criada com sucesso");

                    varFounFolder = true;

                }
                catch (Exception e)
                {
                    // Only this second creation failure is traced and rethrown, ending the call
                    // before any move.
                    this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Erro ao criar a pasta. "+e.Message);
                    throw;
                }
            }

            try
            {

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Movendo arquivo para pasta "+ varFolderDestionation);

                // Convert.ToInt64 throws on a non-numeric Uid. That error is traced below and
                // rethrown.
                long uid = Convert.ToInt64(pclsMailInfo.Uid);

                // The target is the name found or created last: either pFolderDestination or
                // "Inbox." plus it.
                pEmailClient.MoveByUID(uid, varFolderDestionation);

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "--> Email movido com sucesso !!!");

            }
            catch (Exception e)
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Diretório", "--> Erro ao mover o Email. "+e.Message);
                throw;
            }

            // The clsReturn goes back as created; the public overload ignores it and reports true.
            return varclsReturn;

        }

        /// <summary>
        /// Deletes the message with pclsMailInfo.Uid on the server through the shared session.
        /// Returns true or throws.
        /// </summary>
        public bool funcDeleteEmail(clsMailInfo pclsMailInfo)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                Imap varInbound = this.funcGetConnection();

                this.funcDeleteEmail(varInbound, pclsMailInfo);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Needs pclsMailInfo.Email to be set for the subject trace. As with the move, a delete
        /// error is rethrown to the caller.
        /// </summary>
        private clsReturn funcDeleteEmail(Imap pEmailClient, clsMailInfo pclsMailInfo)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Início de Processamento : funcDeleteEmail");

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Excluindo o e-mail : " + pclsMailInfo.Email.Subject);

                // The UID text comes from a long in funcGetMailList. Other text makes
                // Convert.ToInt64 throw FormatException, and null converts to 0.
                long varuid = Convert.ToInt64(pclsMailInfo.Uid);

                pEmailClient.DeleteMessageByUID(varuid);

                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcDeleteEmail");

                return varclsReturn;
            }
            catch
            {

                throw;
            }
        }


        /// <summary>
        /// Closes the session held in the field. Called with no session, or with one already
        /// closed, it only writes trace lines.
        /// </summary>
        public bool funcCloseConnection()
        {
            try
            {
                this.funcCloseConnection(varInClient);

                return true;

            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// Only the local parameter is set to null. The field keeps the closed client until
        /// funcGetConnection finds it disconnected and replaces it.
        /// </summary>
        private clsReturn funcCloseConnection(Imap pEmailClient)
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
        /// Same order as the POP3 connection: proxy socket, connect, optional STARTTLS, then login.
        /// A connected client of this instance is reused; a failed login closes the client again.
        /// </summary>
        private Imap funcGetConnection()
        {
            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Início de Processamento : funcGetInbound");

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Verificando se a conexão já esta estabelecida");

            if ((varInClient != null) && (varInClient.Connected))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Conexão já se encontra estabelecida");

                return varInClient;
            }

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Criando instância do IMAP");

            // The field is replaced before connecting. If the proxy, connect or STARTTLS step
            // throws, the field holds an unconnected client, and the next call replaces it because
            // Connected is false.
            varInClient = new Imap();

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Obtendo informações de Proxy");

            // A null result means a direct connection. Otherwise a socket is opened through the
            // proxy and attached to the client.
            var varProxy = clsWebProxy.funcGetLimiProxy();

            if (varProxy != null)
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Proxy : " + this.varclsConfig.ProxyAddress + ":" + this.varclsConfig.ProxyPort);

                // The proxy tunnel goes to the incoming server and port, in place of Connect.
                System.Net.Sockets.Socket varSocket = varProxy.Connect(this.varclsChannel.Email_ServerIn, Int32.Parse(this.varclsChannel.Email_PortIn));

                // Any non-empty Email_SslIn text selects SSL, whatever it says; only null or empty
                // means a plain connection.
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
                // Email_PortIn must be numeric text on this path too, e.g. "993". An empty or
                // non-numeric port makes Int32.Parse throw before anything is sent.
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


            // STARTTLS depends only on Email_TlsIn. It runs after the proxy path as well as after
            // a direct connect, and also when SSL is already on.
            if (!string.IsNullOrEmpty(this.varclsChannel.Email_TlsIn))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Iniciando comunicação utilizando TLS");

                varInClient.StartTLS();
            }


            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> Realizando Login no Servidor de e-mail");

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> E-mail User ID : " + this.varclsChannel.Email_UserId);

            this.varclsTracer.funcTrace(this.varclsChannel, "Integração via Email", "-> E-mail Password : ************");

            // A failed login closes the new client and rethrows. The field keeps that closed
            // client until the next call replaces it.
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
