/*
 * Maps an interface name to a sender or receiver for a channel by substring tests. The name must
 * contain a transport word (PASTA, FTP, SOCKET, API or EMAIL) and a direction word, where SAIDA
 * selects a sender and ENTRADA a receiver.
 */
using System;
using System.Linq;

namespace Monitor
{
    public class clsInterfaceFactory
    {
        public intInterfaceType funcGetClass(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer, string pInterface)
        {
            // Tests run top to bottom and the first match wins, so a name with several transport
            // words takes the earlier one: "EMAIL_FTP_SAIDA" yields clsSenderByFtp. Matching is
            // case-sensitive.
            if (pInterface.Contains("PASTA") && pInterface.Contains("SAIDA"))
                return new clsSenderByFolder(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("PASTA") && pInterface.Contains("ENTRADA"))
                return new clsReceiverByFolder(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("FTP") && pInterface.Contains("SAIDA"))
                return new clsSenderByFtp(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("FTP") && pInterface.Contains("ENTRADA"))
                return new clsReceiverByFtp(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("SOCKET") && pInterface.Contains("SAIDA"))
                return new clsSenderBySocket(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("SOCKET") && pInterface.Contains("ENTRADA"))
                return new clsReceiverBySocket(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("API") && pInterface.Contains("SAIDA"))
                return new clsSenderByApi(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("API") && pInterface.Contains("ENTRADA"))
                return new clsReceiverByApi(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("EMAIL") && pInterface.Contains("SAIDA"))
                return new clsSenderByEmail(pclsConfig, pclsChannel, pclsTracer);
            else if (pInterface.Contains("EMAIL") && pInterface.Contains("ENTRADA"))
                return new clsReceiverByEmail(pclsConfig, pclsChannel, pclsTracer);

            // Null when no pair matches, for example "pasta_saida" in lowercase; a null pInterface
            // throws at the first Contains call.
            return null;
        }
    }
}
