/*
 * Uploads one file to the channel's output folder on an FTP server through the object
 * clsFtpFactory builds. It first checks that the channel is of type "FTP" with proposal "SENDER".
 * A false result from the upload and any exception both become "E"/"9999" messages in the returned
 * clsReturn. The caller learns of failures only from that object.
 */
using System;

namespace Monitor
{
    public class clsSenderByFtp : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsSenderByFtp(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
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
                // Ordinal, case-sensitive comparison. Any other type returns an empty result, and
                // the end is still traced in finally.
                if (!varclsChannel.TypeInt.Equals("FTP"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                // Only "SENDER" passes, so a channel with proposal "RECEIV" stops here.
                if (!varclsChannel.Proposal.Equals("SENDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Configuração de Saída incompleta -------------------------- ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Inicio --------------------------------------------------- ");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Arquivo a Processar : " + pFilePath);

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Obtendo Objeto de Comunicação " + varclsChannel.Ftp_Protocol);
                clsFtpFactory objNFe = new clsFtpFactory();
                // A failure building the object skips the upload and lands in the catch below.
                intFtpType objFtype = objNFe.funcGetClass(varclsConfig, varclsChannel, varclsTracer);

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Enviando arquivo para transmissão");
                // pFilialId goes to the upload, and the implementation may use it to build the
                // remote path. A connection or upload failure ends up in the catch below; a remote
                // path that could not be resolved is returned as false.
                if (!objFtype.funcSendFile(varclsChannel.Ftp_FolderOut, pFilePath, pFilialId))
                {
                    // Unlike the catch below, no exception is attached, and the run continues to
                    // the next trace line.
                    objret.AddMessage(new clsMessage("E", "9999", "Erro na Integração via Ftp. Não foi possível definir o diretório de gravação."));
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Arquivo enviado para o Servidor FTP");
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Ftp. " + ex.Message;
                // Connection and upload errors end here as one message; nothing is retried.
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }
    }
}
