using System;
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
        }

        /// <summary>
        /// The installation's balance of the metric, or null when it has no installation or the
        /// API does not answer.
        /// </summary>
        public async Task<BalanceModel> funcGetBalanceAsync(string pMetric)
        {
            Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
            HttpClient varclientSend = funcGetHttpClient();
            if (varclientSend == null || string.IsNullOrEmpty(varConfig.InstallId))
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
