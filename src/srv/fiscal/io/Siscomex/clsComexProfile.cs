using System.Security.Cryptography.X509Certificates;

namespace srv.fiscal.io.Siscomex
{
    /// <summary>The company and the digital certificate a session of the Portal Único is opened with.</summary>
    public class clsComexProfile
    {
        public string CNPJ { get; set; }
        public string CrtSerial { get; set; }
        public X509Certificate2 Certificate { get; set; }
    }
}
