/*
 * Checks that the channel is of type "SOCKET" with proposal "SENDER" and, when both match, writes
 * start and notice trace lines; nothing is sent. Any exception is caught and returned as an
 * "E"/"9999" message in clsReturn. finally writes the closing trace on every path, early returns
 * included.
 */
using System;

namespace Monitor
{
    public class clsSenderBySocket : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsSenderBySocket(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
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
                // Ordinal, case-sensitive check. A null TypeInt throws, and the catch records it
                // as an error rather than an early return.
                if (!varclsChannel.TypeInt.Equals("SOCKET"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                // Only "SENDER" passes, so a receive channel of this type returns an empty result.
                if (!varclsChannel.Proposal.Equals("SENDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Configuração de Entrada incompleta ------------------------ ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Inicio --------------------------------------------------- ");

                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Interface não implementada. Será liberada numa versão futura ");
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the trace, and the clsMessage keeps the
                // exception itself.
                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Socket Api. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }
    }
}
