using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// Client for the vendor's balance endpoint: how much of a metered service the installation's
    /// plan holds, has used and has left.
    /// </summary>
    public class clsBalanceService : clsFiscalApi
    {
        const string consApiService = "v1/balance";

        /// <summary>Documents downloaded without a manifestation event (specific queries).</summary>
        public const string consMetDowQuerySpec = "MET-DOW-QUERY-SPEC";

        /// <summary>Companies (CNPJs) recorded in the installation.</summary>
        public const string consMetFilialOpen = "MET-FILIAL-OPEN";

        /// <summary>Megabytes of data the installation keeps (database and stored XML files).</summary>
        public const string consMetStorageOpen = "MET-STORAGE-OPEN";

        public class BalanceModel
        {
            public string Metric { get; set; }
            public decimal TotalPlan { get; set; }
            public decimal TotalReal { get; set; }
            public decimal TotalBalc { get; set; }
            /// <summary>The share of the plan used, in percent (TotalReal of TotalPlan); 0 for a plan of 0.</summary>
            public decimal TotalPerc => TotalPlan == 0 ? 0 : TotalReal * 100 / TotalPlan;
            /// <summary>The unit written before the figures (say "R$ "); empty for a count.</summary>
            public string MeaUnit { get; set; }
            /// <summary>How the figures are written (funcGetValStr).</summary>
            public string MeaType { get; set; }
            /// <summary>The limit is the local database server's own, not the plan's.</summary>
            public bool IsLocalDbaLimit { get; set; }
            /// <summary>For a local database's limit: the user is to be alerted.</summary>
            public bool MustAlert { get; set; }
            /// <summary>The storage alert level, set by clsFeatureService.funcIsToShowBannerStorageAsync.</summary>
            public string AlertIdent { get; set; }
            public bool HasBalance => TotalBalc > 0;

            /// <summary>The colour of the used part's bar: red with 95% used or nothing left, orange from 70%, green below.</summary>
            public Color funcGetUserColor()
            {
                return (TotalBalc <= 0 || TotalPerc >= 95) ? Color.Red : (TotalPerc >= 70) ? Color.Orange : Color.SeaGreen;
            }
        }

        /// <summary>The last balance read of each metric, for the callers that don't ask the API again.</summary>
        private static readonly ConcurrentDictionary<string, BalanceModel> _BufferBalance = new ConcurrentDictionary<string, BalanceModel>();

        /// <summary>
        /// As funcGetBalanceAsync(pMetric); unless pAlwaysRequest, the metric's last balance read
        /// is answered when there is one.
        /// </summary>
        public async Task<BalanceModel> funcGetBalanceAsync(string pMetric, bool pAlwaysRequest)
        {
            if (!pAlwaysRequest && _BufferBalance.TryGetValue(pMetric, out BalanceModel varBuffered))
            {
                return varBuffered;
            }
            BalanceModel varBalance = await funcGetBalanceAsync(pMetric);
            if (varBalance != null)
            {
                _BufferBalance[pMetric] = varBalance;
            }
            return varBalance;
        }

        /// <summary>A balance's figure as text for its measure type: "DECIMAL" with two decimals, otherwise whole.</summary>
        public string funcGetValStr(string pMeaType, decimal pValue)
        {
            return pValue.ToString("DECIMAL".Equals(pMeaType) ? "N2" : "N0", new CultureInfo("pt-BR"));
        }

        /// <summary>
        /// The installation's balance of the metric, or null when it has no installation or the
        /// API does not answer.
        /// </summary>
        public async Task<BalanceModel> funcGetBalanceAsync(string pMetric)
        {
            Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
            if (string.IsNullOrEmpty(varConfig?.InstallId))
            {
                return null;
            }
            HttpClient varclientSend = funcGetHttpClient();
            if (varclientSend == null)
            {
                return null;
            }
            try
            {
                HttpResponseMessage varResponse = await varclientSend.GetAsync(consApiURL + consApiService + "/" + Uri.EscapeDataString(varConfig.InstallId) + "/" + pMetric);
                if (!varResponse.IsSuccessStatusCode)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<BalanceModel>(await varResponse.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
