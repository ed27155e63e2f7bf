using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using Monitor;
using srv.fiscal.io;

namespace srv.fiscal.io.Siscomex
{
    /// <summary>
    /// Opens the Portal Único's pages of a DU-E in the user's browser: its consultation and its
    /// LPCO (licences, permits, certificates). The portal is the "ComexApiUrl" setting (see
    /// clsComexApi).
    /// </summary>
    public class clsComexEmailService
    {
        public bool funcCallDueLink(string pDueNum)
        {
            return funcOpen("due/consulta?numero=" + Uri.EscapeDataString(clsFunction.funcGetValue(pDueNum)));
        }

        public Task<bool> funcCallLpcoLinkAsync(string pDueNum)
        {
            return Task.FromResult(funcOpen("lpco/consulta?due=" + Uri.EscapeDataString(clsFunction.funcGetValue(pDueNum))));
        }

        /// <summary>An address that can't be opened is shown so it can be copied.</summary>
        private static bool funcOpen(string pPath)
        {
            string varUrl = clsComexApi.funcGetPortalUrl() + pPath;
            try
            {
                Process.Start(new ProcessStartInfo(varUrl) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Não foi possível abrir o navegador. Acesse o endereço:" + Environment.NewLine + varUrl, "Portal Único", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }
    }
}
