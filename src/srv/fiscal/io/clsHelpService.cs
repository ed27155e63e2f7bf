using System;
using System.Diagnostics;
using System.Threading.Tasks;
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

        /// <summary>
        /// Opens the vendor page kept in the registry setting of that name (e.g. "HelpCenterUrl");
        /// with no address set, nothing opens.
        /// </summary>
        private static bool funcOpenSetting(string pSetting, string pCampaign, IWin32Window pOwner = null, string pSuffix = "")
        {
            string varUrl = clsFunction.funcGetRegisterValue(pSetting);
            return !clsFunction.IsEmpty(varUrl) && funcOpenUrl(varUrl + pSuffix, pCampaign, pOwner, "monitor");
        }

        public static Task<bool> funcCallProductPricePageAsync(IWin32Window pOwner)
        {
            return Task.FromResult(funcOpenSetting("HelpPriceUrl", "product_price", pOwner));
        }

        public static Task<bool> funcCallHelpCenterAsync()
        {
            return Task.FromResult(funcOpenSetting("HelpCenterUrl", "help_center"));
        }

        public static Task<bool> funcCallChatWebPageAsync()
        {
            return Task.FromResult(funcOpenSetting("HelpChatUrl", "help_chat"));
        }

        public static bool funcCallYoutubeChannel()
        {
            return funcOpenSetting("HelpVideoUrl", "help_videos");
        }

        /// <summary>The notes of the version, its number after the setting's address.</summary>
        public static Task<bool> funcCallVersionControlAsync(string pVersion)
        {
            return Task.FromResult(funcOpenSetting("HelpVersionUrl", "version_control", null, Uri.EscapeDataString(clsFunction.funcGetValue(pVersion))));
        }

        /// <summary>The help center's article on the report of NF-e waiting for their CT-e.</summary>
        public static Task<bool> funcCallTipReportNFePendTransportAsync()
        {
            return Task.FromResult(funcOpenSetting("HelpCenterUrl", "tip_report_nfe_pend_transport"));
        }

        /// <summary>The help center's article on the report of NF-e charged in more than one CT-e.</summary>
        public static Task<bool> funcCallTipReportCTeCobrancDuplicAsync()
        {
            return Task.FromResult(funcOpenSetting("HelpCenterUrl", "tip_report_cte_cobranc_duplic"));
        }

        /// <summary>The tip of the indirect export report (remittances with the purpose of export).</summary>
        public static Task<bool> funcCallTipReportExportIndirectAsync()
        {
            return Task.FromResult(funcOpenSetting("HelpCenterUrl", "tip_report_export_indirect"));
        }

        /// <summary>The help center's article on the gatehouse's process control.</summary>
        public static bool funcCallPortariaHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_portaria");
        }

        public static bool funcCallExtendTrial()
        {
            return funcOpenSetting("HelpTrialUrl", "extend_trial");
        }

        /// <summary>The page about the plan's storage limit.</summary>
        public static Task<bool> funcCallStorageLimitAsync(IWin32Window pOwner)
        {
            return Task.FromResult(funcOpenSetting("HelpStorageUrl", "storage_limit", pOwner));
        }

        /// <summary>The help center's article on the SEFAZ's "consumo indevido" (queries too often).</summary>
        public static bool funcCallConsumoIndevidoHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_consumo_indevido");
        }

        /// <summary>The help center's article on the documents' status queries.</summary>
        public static bool funcCallConsStatusDFeHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_cons_status_dfe");
        }

        /// <summary>The help center's article on the EDI Proceda files.</summary>
        public static bool funcCallEdiProcedaHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_edi_proceda");
        }

        /// <summary>The help center's article on the recipient's manifestations.</summary>
        public static bool funcCallEventManifestDFeHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_event_manifest_dfe");
        }

        /// <summary>The help center's article on the plugins.</summary>
        public static bool funcCallPluginHelp()
        {
            return funcOpenSetting("HelpCenterUrl", "tip_plugin");
        }

        /// <summary>The vendor's licence manager (the account's plan and balances).</summary>
        public static Task<bool> funcCallLicenseManagerAsync(IWin32Window pOwner)
        {
            return Task.FromResult(funcOpenSetting("HelpLicenseUrl", "license_manager", pOwner));
        }

        /// <summary>The prices of the credits, for a balance used up.</summary>
        public static Task<bool> funcCallCreditPricePageAsync(IWin32Window pOwner)
        {
            return Task.FromResult(funcOpenSetting("HelpPriceUrl", "credit_price", pOwner));
        }

        /// <summary>
        /// The help center's search for a term: the setting's address (e.g. "https://help.vendor/search?q=")
        /// followed by the term.
        /// </summary>
        public static bool funcCallHelpSearch(string pTerm, IWin32Window pOwner)
        {
            return !clsFunction.IsEmpty(pTerm) && funcOpenSetting("HelpSearchUrl", "help_search", pOwner, Uri.EscapeDataString(pTerm.Trim()));
        }
    }
}
