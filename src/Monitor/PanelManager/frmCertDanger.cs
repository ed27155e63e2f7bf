using System.Drawing;

namespace Monitor.PanelManager
{
    /// <summary>
    /// Notice of the companies whose digital certificate has expired (between pDaysFrom and pDaysTo
    /// days from today, negative: e.g. -40 to -1): the documents of these companies can no longer be
    /// fetched from SEFAZ until a new certificate is set.
    /// </summary>
    public class frmCertDanger : frmCertAlert
    {
        public frmCertDanger(int pDaysFrom, int pDaysTo) : base(pDaysFrom, pDaysTo)
        {
            BackColor = Color.FromArgb(253, 237, 237);
            lbTitle.ForeColor = lbCompanies.ForeColor = Color.FromArgb(95, 33, 32);
        }

        protected override string funcGetTitle(int pDaysFrom, int pDaysTo)
        {
            return "Certificado digital vencido: a busca na SEFAZ está parada até a troca.";
        }
    }
}
