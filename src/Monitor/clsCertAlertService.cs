using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Tells whether a company's digital certificate expires (or expired) within a range of days,
    /// for the expiry banners: 30, 15 and 5 days before, on the day, and up to 40 days after.
    /// </summary>
    public class clsCertAlertService
    {
        /// <summary>
        /// True when the certificate of a company expires between pDaysFrom and pDaysTo days from
        /// today, both included; negative days are days since it expired.
        /// </summary>
        public Task<bool> funcIsToCertBannerAsync(int pDaysFrom, int pDaysTo)
        {
            return Task.Run(() => new clsDataFilial().funcGetList().Where(r => !string.IsNullOrEmpty(r.Certificado)).Any(r =>
            {
                X509Certificate2 varCertificate = clsSingleCertificates.Instance.funcGetItem(r, true);
                if (varCertificate == null)
                {
                    return false;
                }
                int varDays = (varCertificate.NotAfter.Date - DateTime.Today).Days;
                return varDays >= pDaysFrom && varDays <= pDaysTo;
            }));
        }

        /// <summary>
        /// The companies whose certificate expires between pDaysFrom and pDaysTo days from today
        /// (both included; negative days are days since it expired), with the certificate's last
        /// day, soonest first.
        /// </summary>
        public Task<List<KeyValuePair<Filial, DateTime>>> funcGetCertListAsync(int pDaysFrom, int pDaysTo)
        {
            return Task.Run(() => new clsDataFilial().funcGetList().Where(r => !string.IsNullOrEmpty(r.Certificado))
                .Select(r => new { Filial = r, Certificate = clsSingleCertificates.Instance.funcGetItem(r, true) })
                .Where(r => r.Certificate != null)
                .Select(r => new KeyValuePair<Filial, DateTime>(r.Filial, r.Certificate.NotAfter.Date))
                .Where(r => (r.Value - DateTime.Today).Days >= pDaysFrom && (r.Value - DateTime.Today).Days <= pDaysTo)
                .OrderBy(r => r.Value).ToList());
        }
    }
}
