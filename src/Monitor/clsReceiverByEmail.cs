/*
 * Pulls the messages of a configured mailbox and hands every attachment of each message to
 * funcProcessFile, then deletes the message or moves it to "Processados". The channel,
 * configuration and tracer come from the constructor into fields of clsAbsInterface. The mail
 * object built by clsEmailFactory does the listing, deleting, moving and closing. Errors are
 * caught at three levels: attachment, message and whole run. Each one becomes an "E"/"9999"
 * message in the returned clsReturn, so the caller reads failures from that object rather than
 * from exceptions.
 */
using Limilabs.Mail.MIME;
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class clsReceiverByEmail : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsReceiverByEmail(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTracer;
        }

        public clsReturn funcExecute(string pFilePath, string pFilialId)
        {
            clsReturn objret = new clsReturn();
            // Declared outside the try so that finally can close the connection. It stays null
            // when the factory call fails, and the null-conditional call then skips closing.
            intEmailType objftype = null;

            try
            {
                // String.Equals is ordinal and case-sensitive, so a type of "email" counts as
                // inactive. A null TypeInt throws, and the outer catch records it. Both early
                // returns still pass through finally.
                if (!varclsChannel.TypeInt.Equals("EMAIL"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                if (!varclsChannel.Proposal.Equals("RECEIV"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Configuração de Entrada incompleta -------------------------- ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Inicio --------------------------------------------------- ");
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> MailBox a Processar : " + varclsChannel.Email_MailBox);

                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Obtendo Objeto de Comunicação " + varclsChannel.Email_Protocol);
                clsEmailFactory objNFe = new clsEmailFactory();

                objftype = objNFe.funcGetClass(varclsConfig, varclsChannel, varclsTracer);

                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Obtendo a Lista de Emails ...");
                List<clsMailInfo> emails = objftype.funcGetMailList();

                // With no messages the run ends here without touching the mailbox, and finally
                // still closes the connection.
                if (emails.Count == 0)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Fim ------------------------------------------------------- ");
                    return objret;
                }

                foreach (clsMailInfo mail in emails)
                {
                    // A failure in one message is recorded and the loop goes on to the next, so
                    // one bad message does not block the rest of the list.
                    try
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Processando o e-mail : " + mail.Email.Subject);
                        varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Total de Anexos : " + mail.Email.Attachments.Count.ToString());

                        foreach (MimeData mime in mail.Email.Attachments)
                        {
                            // Each attachment has its own try. A failing attachment is recorded,
                            // the other attachments of the same message are still processed, and
                            // the message is still deleted or moved afterwards.
                            try
                            {
                                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Processando o anexo : " + mime.FileName);
                                // The attachment is passed as a memory stream together with its
                                // file name, tagged with the source label "Email".
                                funcProcessFile("Email", mime.GetMemoryStream(), mime.FileName);
                            }
                            catch (Exception ex)
                            {

                                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Anexo : " + mime.FileName + ".Erro " + ex.Message + " - " + ex.StackTrace);
                                string strmsg = "Erro na Integração via Email. " + ex.Message;
                                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                            }
                        }

                        //Ao final de todo o processamento do e-mail Verificar o que deve ser feito
                        if (varclsChannel.Email_ActionIn.Equals("DELE"))
                        {
                            // Only the exact value "DELE" deletes. Any other value, empty
                            // included, moves the message with the target name "Processados".
                            objftype.funcDeleteEmail(mail);
                        }
                        else
                        {
                            objftype.funcMoveEmail(mail, "Processados");
                        }
                    }
                    catch (Exception ex)
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> E-mail : " + mail.Email.Subject + ".Erro " + ex.Message + " - " + ex.StackTrace);
                        string strmsg = "Erro na Integração via Email. " + ex.Message;
                        objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Email. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                objftype?.funcCloseConnection(); // POP3 commits its deletions when the session ends
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }
    }
}
