/*
 * Sends one file, given by path, through the mail object that clsEmailFactory builds, after
 * checking that the channel is of type "EMAIL" with proposal "SENDER". Any failure, from the
 * factory or the send, is caught and returned as an "E"/"9999" message in clsReturn rather than
 * thrown.
 */
using System;

namespace Monitor
{
    public class clsSenderByEmail : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsSenderByEmail(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTracer;
        }

        public clsReturn funcExecute(string pFilePath, string pFilialId)
        {
            clsReturn objret = new clsReturn();

            try
            {
                // Ordinal, case-sensitive check. A mismatch returns an empty clsReturn after one
                // trace line, and finally still traces the end.
                if (!varclsChannel.TypeInt.Equals("EMAIL"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                if (!varclsChannel.Proposal.Equals("SENDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Configuração de Saída incompleta -------------------------- ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Inicio --------------------------------------------------- ");
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Arquivo a Processar : " + pFilePath);
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Obtendo Objeto de Comunicação " + varclsChannel.Email_Protocol);
                clsEmailFactory objEmail = new clsEmailFactory();
                intEmailType objftype = objEmail.funcGetClass(varclsConfig, varclsChannel, varclsTracer);

                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Enviando arquivo por e-mail");
                // Only the path is passed. The factory call above received the configuration and
                // channel, and the trace below names Email_MailBox as the target.
                objftype.funcSendFile(pFilePath);
                // Reached only when funcSendFile returns without throwing.
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "--> Arquivo enviado para o e-mail [ " + varclsChannel.Email_MailBox + " ]");
            }
            catch (Exception ex)
            {
                // Factory and send failures both end here as a single message; nothing is retried.
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Email. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Email", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }
    }
}
