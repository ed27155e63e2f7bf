using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using srv.fiscal.io.Siscomex;

namespace Monitor
{
    public static partial class clsMonGeral
    {
        /// <summary>
        /// The profile the Portal Único is reached with for the company: the one given while it
        /// holds the company's certificate, else one with the certificate the company names (its
        /// serial number or CNPJ) from the certificate stores. Null, after telling the user, when
        /// the company has no certificate there.
        /// </summary>
        public static async Task<clsComexProfile> funcGetCertComexAsync(Form pOwner, clsComexProfile pclsComexProfile, FilialView pFilial)
        {
            X509Certificate2 varCertificate = await Task.Run(() => clsSingleCertificates.Instance.funcGetItem(pFilial, false));
            if (varCertificate == null)
            {
                MessageBox.Show(pOwner, "A empresa " + pFilial.CNPJ + " não tem certificado digital válido instalado para acessar o Portal Único.", "Portal Único", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            if (pclsComexProfile != null && clsFunction.IsEqual(pclsComexProfile.CrtSerial, varCertificate.SerialNumber, true))
            {
                return pclsComexProfile;
            }
            return new clsComexProfile { CNPJ = pFilial.CNPJ, CrtSerial = varCertificate.SerialNumber, Certificate = varCertificate };
        }
    }
}
