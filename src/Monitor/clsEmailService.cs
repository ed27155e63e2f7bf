/*
 * Sends an e-mail either through a Limilabs SMTP client or through clsMailApiService, and switches
 * to the other channel when the first one fails. Both public methods pack their arguments into a
 * private EmailModel and pass it to the private dispatcher. The dispatcher reads the "MailChannel"
 * parameter to pick the starting channel and saves whichever channel succeeded, so later calls
 * start with it. The SMTP path connects directly or through the proxy given to the constructor,
 * starts TLS and logs in before sending. The API path flattens recipients into
 * semicolon-terminated strings, and send failures on either path come back as error messages in a
 * clsReturn.
 */
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using Limilabs.Proxy;

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsEmailService
    {
        /// <summary>
        /// Optional proxy. When it is null, funcSendEmailLocalAsync connects straight to the SMTP
        /// server; otherwise it opens the socket through this proxy.
        /// </summary>
        protected IProxyClient _LimiProxy;

        /// <summary>
        /// Sender address and display name used only by the list overload of funcSendEmailAsync.
        /// The single-recipient funcSendEmail takes its sender from the caller and leaves the
        /// display name null.
        /// </summary>
        private const string cntFROM = "doc@mailer.example";
        private const string cntFROMNAME = "Documento Fiscal";
        /// <summary>
        /// Credentials passed to UseBestLogin after StartTLS on the SMTP path; the API path does
        /// not use them.
        /// </summary>
        private const string cntSMTP_USERNAME = "<SMTP_USERNAME>";
        private const string cntSMTP_PASSWORD = "<SMTP_PASSWORD>";

        /// <summary>
        /// The SMTP server: the "MailSmtpHost" and "MailSmtpPort" settings of the registry, so a
        /// run can point them at this machine; without them, the mail provider's server.
        /// </summary>
        private static string cntHOST => clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("MailSmtpHost"), "email-smtp.us-east-1.amazonaws.com");
        /// <summary>
        /// Read again on every access. A missing, empty or non-numeric setting fails TryParse and
        /// gives 587, while a value such as "2525" gives port 2525.
        /// </summary>
        private static int cntPORT => int.TryParse(clsFunction.funcGetRegisterValue("MailSmtpPort"), out int varPort) ? varPort : 587;

        /// <summary>
        /// Construtor da Classe
        /// </summary>
        /// <param name="pLimiProxy"></param>
        public clsEmailService(IProxyClient pLimiProxy)
        {
            // Stored as given; null selects the direct connection in funcSendEmailLocalAsync.
            this._LimiProxy = pLimiProxy;
        }

        /// <summary>
        /// Método que envia email.
        /// </summary>
        public async Task<clsReturn> funcSendEmail(string pFrom, string pTo, string pReplyTo, string pSubject, string pBody)
        {
            clsReturn varReturn = new clsReturn();

            // Each address goes through funcFixEmail here, and both send paths apply it again to
            // the same values.
            string vardclFrom = clsFunction.funcFixEmail(pFrom);
            string vardclTo = clsFunction.funcFixEmail(pTo);
            string vardclReplyTo = clsFunction.funcFixEmail(pReplyTo);

            // The model's own CC and attachment lists stay empty and NameFrom stays null, so this
            // sends a plain-text message to a single recipient.
            var varEmailModel = new EmailModel();
            varEmailModel.MailFrom = vardclFrom;
            varEmailModel.MailToList.Add(vardclTo);
            varEmailModel.ReplyTo = vardclReplyTo;
            varEmailModel.Subject = pSubject;
            varEmailModel.TextBody = pBody;

            return await funcSendEmailAsync(varEmailModel);
        }

        /// <summary>
        /// MÉtodo assíncrono que envia email.
        /// </summary>
        public async Task<clsReturn> funcSendEmailAsync(List<string> pToList, List<string> pCcList, string pReplyTo, string pSubject, string pHtmlView, List<string> pAttachList)
        {
            var varclsReturnFunc = new clsReturn();

            var varEmailModel = new EmailModel();
            varEmailModel.MailFrom = cntFROM;
            varEmailModel.NameFrom = cntFROMNAME;
            // The caller's lists replace the model's empty defaults. A null list here makes the
            // foreach loops in either send path throw, which their catch blocks turn into an error
            // message.
            varEmailModel.MailToList = pToList;
            varEmailModel.MailCcList = pCcList;
            varEmailModel.ReplyTo = pReplyTo;
            varEmailModel.Subject = pSubject;
            // Only HtmlBody is set here, so TextBody stays null for this overload.
            varEmailModel.HtmlBody = pHtmlView;
            varEmailModel.AttachList = pAttachList;

            return await funcSendEmailAsync(varEmailModel);
        }

        /// <summary>
        /// Método envia email, por rest ou por SMTP.
        /// </summary>
        private async Task<clsReturn> funcSendEmailAsync(EmailModel pEmailModel)
        {
            var varReturn = new clsReturn();

            var varclsDataParameter = new clsDataParameter();
            // An unset parameter starts with SMTP. Any stored value other than "SendByLocal"
            // starts with the API.
            var varMailChannel = varclsDataParameter.funcGet("MailChannel", false);
            if (string.IsNullOrEmpty(varMailChannel))
            {
                varMailChannel = "SendByLocal";
            }

            // Envio Email primeira opção
            if (varMailChannel.Equals("SendByLocal"))
            {
                varReturn = await funcSendEmailLocalAsync(pEmailModel);
            }
            else
            {
                varReturn = await funcSendEmailByApiAsync(pEmailModel);
            }

            // Se não montou mensagem de erro, retorna.
            if (!varReturn.HasError)
            {
                // Saving the channel that worked makes the next call try it first.
                varclsDataParameter.funcSet("MailChannel", varMailChannel);
                return varReturn;
            }

            // Inverter canal de envio
            if (varMailChannel.Equals("SendByLocal"))
            {
                // After a failure the other channel is tried once. For example, a stored
                // "SendByLocal" whose SMTP send fails moves to "SendByApiMail", and if the API
                // then succeeds that value is saved.
                varMailChannel = "SendByApiMail";
            }
            else
            {
                varMailChannel = "SendByLocal";
            }

            // Envio Email segunda opção.
            if (varMailChannel.Equals("SendByLocal"))
            {
                varReturn = await funcSendEmailLocalAsync(pEmailModel);
            }
            else
            {
                varReturn = await funcSendEmailByApiAsync(pEmailModel);
            }

            // Se não montou mensagem de erro, retorna.
            if (!varReturn.HasError)
            {
                varclsDataParameter.funcSet("MailChannel", varMailChannel);
                return varReturn;
            }

            // When both channels fail, the second attempt's result is returned and the first
            // attempt's messages are dropped. The stored channel is left unchanged in that case.
            return varReturn;
        }

        /// <summary>
        /// Método que envia email por api mail.
        /// </summary>
        private async Task<clsReturn> funcSendEmailByApiAsync(EmailModel pEmailModel)
        {
            var varclsReturn = new clsReturn();

            try
            {
                var varclsDataConfig = new clsDataConfig();
                varclsDataConfig.funcGetItemByKey();

                // Cria a Instancia de API
                var varMailApiModel = new MailApiModel();
                varMailApiModel.maiMailFrom = clsFunction.funcFixEmail(pEmailModel.MailFrom);
                varMailApiModel.maiNameFrom = pEmailModel.NameFrom;
                // Empty entries are skipped, and each kept address is appended to maiMailTo
                // followed by a semicolon, so addresses a and b add "a;b;". The CC loop below
                // builds maiMailCc the same way.
                foreach (var varTo in pEmailModel.MailToList)
                {
                    if (!string.IsNullOrEmpty(varTo))
                    {
                        varMailApiModel.maiMailTo += clsFunction.funcFixEmail(varTo) + ";";
                    }
                }
                foreach (var varCc in pEmailModel.MailCcList)
                {
                    if (!string.IsNullOrEmpty(varCc))
                    {
                        varMailApiModel.maiMailCc += clsFunction.funcFixEmail(varCc) + ";";
                    }
                }
                varMailApiModel.maiReplyTo = clsFunction.funcFixEmail(pEmailModel.ReplyTo);
                varMailApiModel.maiSubject = pEmailModel.Subject;
                varMailApiModel.maiHtmlBody = pEmailModel.HtmlBody;
                varMailApiModel.maiTextBody = pEmailModel.TextBody;

                var varMailApiService = new clsMailApiService();
                // Attachments travel as a separate path list beside the API model rather than
                // inside it.
                varclsReturn = await varMailApiService.funcPostEmailAsync(varMailApiModel, pEmailModel.AttachList);
            }
            catch (Exception ex)
            {
                // Any exception in building or posting becomes an E/9999 message instead of
                // propagating, which lets the dispatcher switch to the other channel.
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro durante o envio do e-mail", ex));
            }

            return varclsReturn;
        }

        /// <summary>
        /// Método assíncrono que envia email.
        /// </summary>
        private async Task<clsReturn> funcSendEmailLocalAsync(EmailModel pEmailModel)
        {
            var varclsReturnFunc = new clsReturn();

            try
            {
                var varEmailBuilder = new MailBuilder();
                varEmailBuilder.Subject = pEmailModel.Subject;

                //from
                var varFrom = new MailBox(clsFunction.funcFixEmail(pEmailModel.MailFrom), pEmailModel.NameFrom);
                varEmailBuilder.From.Add(varFrom);

                //to
                foreach (var varMailTo in pEmailModel.MailToList)
                {
                    if (!string.IsNullOrEmpty(varMailTo))
                    {
                        var varTo = new MailBox(clsFunction.funcFixEmail(varMailTo));
                        varEmailBuilder.To.Add(varTo);
                    }
                }

                //cc
                foreach (var varMailCc in pEmailModel.MailCcList)
                {
                    if (!string.IsNullOrEmpty(varMailCc))
                    {
                        var varCc = new MailBox(clsFunction.funcFixEmail(varMailCc));
                        varEmailBuilder.Cc.Add(varCc);
                    }
                }

                //ReplyTo
                var varMailReplyTo = clsFunction.funcFixEmail(pEmailModel.ReplyTo);
                varEmailBuilder.ReplyTo.Add(new MailBox(varMailReplyTo));

                //body
                varEmailBuilder.Html = pEmailModel.HtmlBody;
                // Both bodies are assigned, but for either public method one of them is null.
                varEmailBuilder.Text = pEmailModel.TextBody;

                //attachments
                foreach (var varAttachFile in pEmailModel.AttachList)
                {
                    if (!string.IsNullOrEmpty(varAttachFile))
                    {
                        // Each non-empty entry is handed to AddAttachment as a file path.
                        varEmailBuilder.AddAttachment(varAttachFile);
                    }
                }

                //email
                IMail varEmailObj = varEmailBuilder.Create();

                // Connecting, StartTLS and login run synchronously on the calling thread; only
                // sending and closing are moved onto Task.Run below.
                Smtp varSmtpClient = new Smtp();
                if (this._LimiProxy != null)
                {
                    // With a proxy, the client is attached to the proxied socket instead of
                    // connecting directly.
                    Socket varSocket = this._LimiProxy.Connect(cntHOST, cntPORT);
                    varSmtpClient.Attach(varSocket);
                }
                else
                {
                    varSmtpClient.Connect(cntHOST, cntPORT);
                }
                // TLS is started before UseBestLogin so that the credentials travel over the
                // encrypted connection.
                varSmtpClient.StartTLS();
                varSmtpClient.UseBestLogin(cntSMTP_USERNAME, cntSMTP_PASSWORD);

                varclsReturnFunc = await Task.Run(() =>
                {
                    var varclsReturn = new clsReturn();

                    // Errors inside the task are caught here and returned as its result. Errors
                    // while building the message, connecting or logging in reach the outer catch
                    // instead.
                    try
                    {
                        varSmtpClient.SendMessage(varEmailObj);
                        varSmtpClient.Close();
                    }
                    catch (Exception ex)
                    {
                        varclsReturn.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro durante o envio do e-mail", ex));
                    }

                    return varclsReturn;
                });
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro durante o envio do e-mail", ex));
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Carries one message between the public methods and the send paths. The list fields start
        /// empty, so a model built by funcSendEmail can be iterated without null checks.
        /// </summary>
        private class EmailModel
        {
            public string MailFrom;
            public string NameFrom;
            public string ReplyTo { get; set; }
            public List<string> MailToList = new List<string>();
            public List<string> MailCcList = new List<string>();
            public string Subject { get; set; }
            public string TextBody { get; set; }
            public string HtmlBody { get; set; }
            public List<string> AttachList = new List<string>();
        }
    }
}
