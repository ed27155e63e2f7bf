/*
 * Sends files as email attachments over SMTP with the Limilabs Mail library, one channel at a
 * time. Every public operation that touches the connection takes one static lock and goes through
 * funcGetConnection, which keeps a single process-wide session. That session is rebuilt when it is
 * closed or was opened for a different Channel object. funcSendFile attaches the file to a message
 * from the channel's mailbox to that same mailbox; funcTestConnection sends a short text message
 * the same way, and funcCloseConnection closes whatever session is shared. Reading, deleting and
 * moving mail throw NotSupportedException.
 */
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;

namespace Monitor
{
    public class clsEmailSmtp : clsAbsEmail, intEmailType
    {
        /// <summary>SMTP only sends; IMAP and POP3 read, delete and move.</summary>
        public System.Collections.Generic.List<clsMailInfo> funcGetMailList() => throw new System.NotSupportedException();
        public bool funcDeleteEmail(clsMailInfo pclsMailInfo) => throw new System.NotSupportedException();
        public bool funcMoveEmail(clsMailInfo pclsMailInfo, string pFolderDestination) => throw new System.NotSupportedException();

        /// <summary>
        /// Static, so one SMTP session is shared by every instance and every channel in the
        /// process. A later channel closes a session opened by another channel and opens its own.
        /// </summary>
        private static Smtp varOutClient;

        /// <summary>
        /// The Channel instance the shared session was logged in for, compared by reference, so an
        /// equal but distinct Channel object still forces a reconnect. It is cleared before a
        /// rebuild and set again only after login succeeds, so a failed connect leaves it null and
        /// the next call rebuilds.
        /// </summary>
        private static Channel varOutChannel;

        /// <summary>
        /// Guards both static fields; each public method that uses the session holds it, so
        /// instances on different threads cannot replace or close the session in the middle of
        /// another call.
        /// </summary>
        private static readonly object varOutLock = new object();

        /// <summary>
        /// Only stores the collaborators in the base fields; no connection is opened until a send
        /// or a test.
        /// </summary>
        public clsEmailSmtp(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTraceService)
        {
            this.varclsConfig = pclsConfig;
            this.varclsChannel = pclsChannel;
            this.varclsTracer = pclsTraceService;
        }

        /// <summary>
        /// Opens or reuses the shared session, then sends. The inner send traps its own errors and
        /// returns false, and that result is returned here.
        /// Connection errors are still thrown.
        /// </summary>
        public bool funcSendFile(string pFilePath)
        {
            try
            {
                // The lock spans both connecting and sending, so the session fetched here is the
                // one the message goes through.
                lock (varOutLock)
                {
                    this.funcGetConnection();
                    // Passes the static field that funcGetConnection has just set or confirmed,
                    // not a value returned from it.
                    if (!this.funcSendFile(varOutClient, pFilePath))
                        return false;
                }

                return true;
            }
            catch
            {
                // Rethrows unchanged, so errors from connecting, proxy setup, STARTTLS or login
                // reach the caller as exceptions, while send errors arrive as a false return.
                throw;
            }
        }

        /// <summary>
        /// Builds the message step by step with a trace line per step and returns false on any
        /// exception, such as a missing attachment file or an invalid mailbox address, after
        /// tracing only its message. A failed send does not close or reset the shared session, so
        /// the next call reuses it if it still reports Connected.
        /// </summary>
        private bool funcSendFile(Smtp pConnection, string pFilePath)
        {
            try
            {
                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Início de Processamento : funcSendFile");

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Preparando e-mail para envio");
                MailBuilder builder = new MailBuilder();
                builder.Subject = "Docuplex - Arquivo XML";
                builder.Text = "Arquivo enviado pelo Monitor de Documentos Fiscais." + System.Environment.NewLine + "Plataforma: Docuplex ( https://docuplex.example )";

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Anexando arquivo ao e-mail : " + pFilePath);
                builder.AddAttachment(pFilePath);

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Atribuindo o remetente : " + this.varclsChannel.Email_MailBox);
                // Sender and recipient are both the channel's Email_MailBox, so the file is
                // delivered back to the channel's own mailbox.
                builder.From.Add(new MailBox(this.varclsChannel.Email_MailBox));

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Atribuindo o destinatário : " + this.varclsChannel.Email_MailBox);
                builder.To.Add(new MailBox(this.varclsChannel.Email_MailBox));

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Criando o objeto de e-mail");
                IMail email = builder.Create();

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Enviando o e-mail");
                pConnection.SendMessage(email);

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Fim de Processamento : funcSendFile");

                return true;
            }
            catch (System.Exception varerr)
            {
                // Only the exception message is traced; the stack trace and inner exceptions are
                // dropped here.
                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "--> Erro ao enviar o arquivo " + pFilePath + ". Erro : " + varerr.Message);

                return false;
            }
        }

        public bool funcTestConnection()
        {
            try
            {
                lock (varOutLock)
                {
                    // The local name shadows the static field; both refer to the session returned
                    // by funcGetConnection.
                    Smtp varOutClient = this.funcGetConnection();

                    IMail varEmail = new MailBuilder()
                    {
                        Subject = "Docuplex - Teste de Conexão",
                        Text = "Conexão realizada com sucesso",

                        From = { new MailBox(this.varclsChannel.Email_MailBox) },
                        To = { new MailBox(this.varclsChannel.Email_MailBox) }
                    }.Create();

                    // Unlike funcSendFile, nothing here catches a send error, so a failed test
                    // throws instead of returning false, and true is the only value this method
                    // returns.
                    varOutClient.SendMessage(varEmail);
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Closes the shared session whichever channel opened it and returns true whenever it does
        /// not throw. varOutChannel is left as it is; the next funcGetConnection still rebuilds,
        /// because the closed client no longer reports Connected.
        /// </summary>
        public bool funcCloseConnection()
        {
            try
            {
                lock (varOutLock)
                {
                    this.funcCloseConnection(varOutClient);
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Setting pEmailClient to null only clears the parameter; the static field keeps the
        /// closed client, which funcGetConnection then treats as disconnected through its Connected
        /// check. The returned clsReturn carries no messages and its caller discards it.
        /// </summary>
        private clsReturn funcCloseConnection(Smtp pEmailClient)
        {
            try
            {
                clsReturn varReturn = new clsReturn();

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Início de Processamento : funcCloseOutbound");

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Verificando se a conexão esta aberta");

                if (pEmailClient != null)
                {
                    if (pEmailClient.Connected == true)
                    {
                        this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Encerrando conexão");
                        pEmailClient.Close();

                        pEmailClient = null;
                        this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Conexão de E-mail (Saída) encerrada");
                    }
                    else
                    {
                        pEmailClient = null;

                        this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> A conexão já se encontra encerrada");
                    }
                }
                else
                    this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> A conexão já se encontra encerrada");

                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Fim de Processamento : funcCloseOutbound");

                return varReturn;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the shared session when it is still connected for this channel. Otherwise it builds
        /// a new one in this order: proxy tunnel or direct connect, optional STARTTLS, then login. Throws
        /// when the port is not an integer.
        /// </summary>
        private Smtp funcGetConnection()
        {
            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Início de Processamento : funcGetOutbound");
            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Verificando se a conexão já esta estabelecida");

            // Reuse needs all three conditions: a client exists, it is still connected, and it was
            // logged in for this very Channel object.
            if (varOutClient != null && varOutClient.Connected == true && object.ReferenceEquals(varOutChannel, this.varclsChannel))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Conexão já se encontra estabelecida");
                return varOutClient;
            }

            // A live session that belongs to another channel is closed before it is replaced, and
            // the owner is cleared first so that an exception later in the rebuild leaves no stale
            // match.
            if (varOutClient != null && varOutClient.Connected == true)
                varOutClient.Close();
            varOutChannel = null;

            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Criando instância do SMTP");

            // The new client replaces the static field before connecting, so if a later step
            // throws, the field holds an unconnected client that the next call replaces again.
            varOutClient = new Smtp();

            /* Inicio da Configuração do PROXY */
            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Obtendo informações de Proxy");
            // A non-null proxy client from clsWebProxy routes the connection through the proxy;
            // null means a direct connection further down.
            Limilabs.Proxy.IProxyClient _Proxy = clsWebProxy.funcGetLimiProxy();
            if (_Proxy != null)
            {
                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Proxy : " + this.varclsConfig.ProxyAddress + ":" + this.varclsConfig.ProxyPort);

                // int.Parse throws FormatException on a port that is not an integer, such as
                // "587a", and that exception propagates out of the public methods. The stream the
                // proxy opens to the mail server is then attached to the SMTP client instead of
                // letting the client connect itself.
                var proxyConnections = _Proxy.Connect(this.varclsChannel.Email_ServerOut, int.Parse(this.varclsChannel.Email_PortOut));

                // After proxy connect the stream is attached (SSL or not):

                if (!string.IsNullOrEmpty(this.varclsChannel.Email_SslOut))  //SSL
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Proxy : Atribuindo conexão SSL");
                    varOutClient.AttachSSL(proxyConnections, this.varclsChannel.Email_ServerOut);
                }
                else                                                        //not SSL
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Proxy : Atribuindo conexão normal");
                    varOutClient.Attach(proxyConnections);
                }
            }

            // |- Proxy Configuration

            //The following connection methods are equivalent from the viewpoint of the client
            if (_Proxy == null)
            {
                if (!string.IsNullOrEmpty(this.varclsChannel.Email_SslOut))  //SSL
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Abrindo conexão SSL com o servidor de e-mail");
                    varOutClient.Connect(this.varclsChannel.Email_ServerOut, int.Parse(this.varclsChannel.Email_PortOut), true);
                }
                else                                                        //not SSL
                {
                    this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Abrindo conexão com o servidor de e-mail");
                    varOutClient.Connect(this.varclsChannel.Email_ServerOut, int.Parse(this.varclsChannel.Email_PortOut));
                }
            }


            //Upgrade existing connection to secure TLS/SSL
            if (!string.IsNullOrEmpty(this.varclsChannel.Email_TlsOut))
            {
                this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Iniciando comunicação utilizando TLS");
                varOutClient.StartTLS();
            }

            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Realizando Login no Servidor de e-mail");
            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> E-mail User ID : " + this.varclsChannel.Email_UserId);
            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> E-mail Password : ************");
            // UseBestLogin picks an authentication method from those the server offers; a rejected
            // login throws, leaving varOutChannel null so the next call rebuilds.
            varOutClient.UseBestLogin(this.varclsChannel.Email_UserId, this.varclsChannel.Email_Password);
            // Recorded only after a complete, logged-in setup, which is what makes the reuse test
            // at the top reliable.
            varOutChannel = this.varclsChannel;

            this.varclsTracer.funcTrace(this.varclsChannel, _clsConstant.enumCategory.EMAIL, "-> Fim de Processamento : funcGetOutbound");

            return varOutClient;
        }

    }
}
