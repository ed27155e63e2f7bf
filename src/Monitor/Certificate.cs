/*
 * Holds one cached signing certificate for clsSingleCertificates: the X509Certificate2, its holder
 * data and type, its serial number, whether it is expired, and the store it came from.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Monitor
{
    public class Certificate
    {
        public X509Certificate2 CertificadoInfo { get; set; }
        public string Titular { get; set; }
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public string Email { get; set; }
        public string Cidade { get; set; }
        public string CodUf { get; set; }
        public string CodPais { get; set; }
        public ETipoCertificado Tipo { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// True when the current time is outside NotBefore–NotAfter, and Titular then also carries
        /// both dates.
        /// </summary>
        public bool Expirado { get; set; }
        public bool PrivateKeyLoaded { get; set; }
        public string StoreName { get; set; }
        public string StoreLocation { get; set; }
    }
}
