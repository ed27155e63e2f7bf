/*
 * Picks the mail client class for a channel from its Email_Protocol text. Exact, case-sensitive
 * matches of "IMAP", "POP3" and "SMTP" each get their own class, so "imap" or any other value
 * returns null, which callers must check.
 */
namespace Monitor
{
    public class clsEmailFactory
    {
        public intEmailType funcGetClass(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            if (pclsChannel.Email_Protocol.Equals("IMAP"))
            {
                return new clsEmailImap(pclsConfig, pclsChannel, pclsTracer);
            }
            else if (pclsChannel.Email_Protocol.Equals("POP3"))
            {
                return new clsEmailPop3(pclsConfig, pclsChannel, pclsTracer);
            }
            else if (pclsChannel.Email_Protocol.Equals("SMTP"))
            {
                return new clsEmailSmtp(pclsConfig, pclsChannel, pclsTracer);
            }
            else
            {
                return null;
            }



        }
    }
}
