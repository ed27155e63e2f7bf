/*
 * Chooses the transfer class from the channel's Ftp_Protocol by exact, case-sensitive match: "SSH"
 * gives clsFtpSsh, "FTP" gives clsFtpFluent, and any other value gives null.
 */
using System;
using static Monitor._clsConstant;

namespace Monitor
{
    public class clsFtpFactory
    {
        public intFtpType funcGetClass(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            if (pclsChannel.Ftp_Protocol.Equals("SSH"))
                return new clsFtpSsh(pclsConfig, pclsChannel, pclsTracer);
            else if (pclsChannel.Ftp_Protocol.Equals("FTP"))
                return new clsFtpFluent(pclsConfig, pclsChannel, pclsTracer);

            return null;
        }
    }
}
