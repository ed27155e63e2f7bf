using System;
using System.Diagnostics;
using System.Windows.Forms;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Opens the vendor's pages (help, prices, banner links) in the user's browser.
    /// </summary>
    public static class clsHelpService
    {
        /// <summary>
        /// Opens the address with the campaign marks the vendor's site reads (utm_source=monitor,
        /// utm_medium = pSource, utm_campaign = pCampaign), unless it already carries its own. An
        /// address that can't be opened is shown to the user so it can be copied; gives whether the
        /// browser was started.
        /// </summary>
        public static bool funcOpenUrl(string pUrl, string pCampaign, IWin32Window pOwner, string pSource)
        {
            if (clsFunction.IsEmpty(pUrl))
            {
                return false;
            }

            string varUrl = funcAddCampaign(pUrl.Trim(), pCampaign, pSource);
            try
            {
                Process.Start(new ProcessStartInfo(varUrl) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show(pOwner, "Não foi possível abrir o navegador. Acesse o endereço:" + Environment.NewLine + varUrl,
                    "Fiscal.io Monitor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        /// <summary>
        /// Example: ("https://vendor.example/planos", "mktbanner_MKT1", "mktbanner_link") gives
        /// "https://vendor.example/planos?utm_source=monitor&amp;utm_medium=mktbanner_link&amp;utm_campaign=mktbanner_MKT1".
        /// </summary>
        public static string funcAddCampaign(string pUrl, string pCampaign, string pSource)
        {
            if (pUrl.IndexOf("utm_", StringComparison.OrdinalIgnoreCase) >= 0 || !pUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return pUrl;
            }

            int varHash = pUrl.IndexOf('#');
            string varFragment = varHash < 0 ? String.Empty : pUrl.Substring(varHash);
            string varBase = varHash < 0 ? pUrl : pUrl.Substring(0, varHash);
            string varQuery = "utm_source=monitor";
            if (!clsFunction.IsEmpty(pSource)) varQuery += "&utm_medium=" + Uri.EscapeDataString(pSource.Trim());
            if (!clsFunction.IsEmpty(pCampaign)) varQuery += "&utm_campaign=" + Uri.EscapeDataString(pCampaign.Trim());
            return varBase + (varBase.Contains("?") ? "&" : "?") + varQuery + varFragment;
        }
    }
}
