using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>Companies as the services look them up.</summary>
    public static class clsSrvGeral
    {
        /// <summary>The company of that CNPJ (from the buffered list with pBuffer), or null.</summary>
        public static async Task<FilialView> funcGetFilialAsync(string pCNPJ, bool pBuffer = true)
        {
            return (await new clsDataFilial().funcGetListAsync(pBuffer)).FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, pCNPJ));
        }

        /// <summary>
        /// The certificate of a certificate file kept in the database (its content opened with its
        /// password, kept encrypted): type, holder and validity, as the store certificates are read.
        /// </summary>
        public static Task<Certificate> funcGetCertificateAsync(CertContent pCertContent)
        {
            return Task.Run(() =>
            {
                var varX509 = new X509Certificate2(pCertContent.Content.ToArray(), new clsSecurity().funcDecryptSymetric(pCertContent.Password, false), X509KeyStorageFlags.Exportable);
                var varData = new clsBaseAssinatura();
                varData.funcGetData(varX509);
                return new Certificate
                {
                    CertificadoInfo = varX509, Tipo = varData.funcGetTipo(varX509), CPF = varData.ECPF, CNPJ = varData.ECNPJ,
                    Titular = varData.Titular, Email = varData.Email, Cidade = varData.Cidade, CodUf = varData.CodUf, CodPais = varData.CodPais,
                    SerialNumber = varX509.SerialNumber, Expirado = varX509.NotAfter < DateTime.Now || varX509.NotBefore > DateTime.Now, PrivateKeyLoaded = varX509.HasPrivateKey
                };
            });
        }
    }
}
