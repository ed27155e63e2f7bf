/*
 * Checks that the channel is of type "SOCKET" with proposal "RECEIV" and, when it is, writes start
 * and notice trace lines; no data is read. The returned clsReturn holds a message only if an
 * exception was caught. The closing trace is written in finally on every path.
 */
using System;

namespace Monitor
{
    public class clsReceiverBySocket : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsReceiverBySocket(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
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
                // Ordinal, case-sensitive check. Another type returns early, and finally still
                // traces the end. A null field raises an exception, which the catch records.
                if (!varclsChannel.TypeInt.Equals("SOCKET"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                // Only "RECEIV" passes, so a channel set up for sending stops here.
                if (!varclsChannel.Proposal.Equals("RECEIV"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Configuração de Entrada incompleta ------------------------ ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Inicio --------------------------------------------------- ");

                varclsTracer.funcTrace(varclsChannel, "Integração via Socket Api", "-> Interface não implementada. Será liberada numa versão futura ");
            }
            catch (Exception ex)
            {
                // Any exception becomes one "E"/"9999" message carrying the exception.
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
