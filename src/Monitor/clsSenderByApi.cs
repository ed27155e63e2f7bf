/*
 * Checks that the channel is of type "API" with proposal "SENDER" and, when both match, only
 * writes start and notice trace lines. Any exception is recorded as an "E"/"9999" message in the
 * returned clsReturn. finally traces the end on every path, early returns included.
 */
using System;

namespace Monitor
{
    public class clsSenderByApi : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsSenderByApi(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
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
                // Ordinal, case-sensitive comparison. A null TypeInt throws, and the catch records
                // it instead of returning quietly.
                if (!varclsChannel.TypeInt.Equals("API"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                // Only "SENDER" passes, so a receive channel of type "API" ends here with an empty
                // result.
                if (!varclsChannel.Proposal.Equals("SENDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Configuração de Entrada incompleta ------------------------ ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Inicio --------------------------------------------------- ");

                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Interface não implementada. Será liberada numa versão futura ");
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the trace, and the exception itself goes into
                // the clsMessage.
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Web Api. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }
    }
}
