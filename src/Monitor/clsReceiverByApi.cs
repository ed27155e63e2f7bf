/*
 * Handles receive requests for API channels without transferring anything. After checking the
 * channel's type and purpose, it traces a start line and a fixed notice and returns an empty
 * clsReturn.
 */
using System;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.Zip;

namespace Monitor
{
    public class clsReceiverByApi : clsAbsInterface, intInterfaceType
    {
        public clsReceiverByApi(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTracer;
        }

        public clsReturn funcExecute(string pFilePath, string pFilialId)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                // A channel of another type, or one whose Proposal is not RECEIV, also returns an
                // empty result. These cases can be told apart from a normal run only through the
                // trace.
                if (!varclsChannel.TypeInt.Equals("API"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Inativa --------------------------------------------------- ");
                    return varclsReturn;
                }
                if (!varclsChannel.Proposal.Equals("RECEIV"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Configuração de Entrada incompleta ------------------------ ");
                    return varclsReturn;
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Inicio --------------------------------------------------- ");
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Interface não implementada. Será liberada numa versão futura ");
                return varclsReturn;
            }
            catch (Exception varError)
            {
                // Exceptions, such as a null TypeInt or Proposal, are turned into an error message
                // with code 9999 instead of being thrown.
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Erro " + varError.Message + " - " + varError.StackTrace);
                string varMessage = "Erro na Integração via Web Api. " + varError.Message;
                varclsReturn.AddMessage(new clsMessage("E", "9999", varMessage, varError));
                return varclsReturn;
            }
            finally
            {
                // Runs on every exit, including the early returns, so each call closes its trace
                // block.
                varclsTracer.funcTrace(varclsChannel, "Integração via Web Api", "-> Fim ------------------------------------------------------- ");
            }
        }
    }
}
