/*
 * Base for the mail classes: it holds configuration, channel and tracer fields for derived classes
 * to set, and a certificate callback that accepts a server only when its TLS check reports no
 * policy errors.
 */
using Limilabs.Client;
using Limilabs.Mail;
using System.Net.Mail;
using System.Threading;

namespace Monitor
{
    public abstract class clsAbsEmail
    {
        protected Configuration varclsConfig;

        protected Channel varclsChannel;

        protected clsTraceService varclsTracer;

        protected static void funcCertificateValidator(object sender, ServerCertificateValidateEventArgs e)
        {
            if (e.SslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                e.IsValid = true;
                return;
            }
            e.IsValid = false;
        }
    }
}
