/*
 * Certificate checks for .NET networking: the legacy ICertificatePolicy hook plus two
 * callback-shaped methods that accept a server certificate only when no SSL policy error is
 * reported.
 */
#define Debug

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace Monitor
{
    public class clsValidadeCertificatePolicy : System.Net.ICertificatePolicy
    {
        public bool CheckValidationResult(System.Net.ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Net.WebRequest req, int problem)
        {
            // problem is 0 when the framework found nothing wrong; any other code rejects the
            // certificate.
            return problem == 0;
        }

        // PADRAO VERIFICA SE TEM ERRO DE POLICITICA
        public static bool ValidateServerCertficate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return (policyErrors == SslPolicyErrors.None);
        }

        public static bool NotValidServerCertficate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return (policyErrors == SslPolicyErrors.None);
        }
    }
}
