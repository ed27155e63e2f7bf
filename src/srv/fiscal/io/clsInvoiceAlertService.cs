using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;
using Newtonsoft.Json;
using util.fiscal.io;

namespace srv.fiscal.io
{
    /// <summary>
    /// An invoice of the installation's plan as the vendor's billing sends it (dates yyyy-MM-dd).
    /// InvStatus "OPEN" waits for payment; "PAID" is settled.
    /// </summary>
    public class InvoiceModel
    {
        public string InvId { get; set; }
        public string InvNumber { get; set; }
        public string InvIssueDate { get; set; }
        public string InvDueDate { get; set; }
        public decimal InvValue { get; set; }
        public string InvStatus { get; set; }
        public string InvLink { get; set; }
    }

    /// <summary>
    /// The invoice panels above the tabs: asks the vendor's billing for the installation's open
    /// invoices, tells which panel is due (overdue invoices first, then newly issued ones), and
    /// records the invoices a panel covered so they are not offered again.
    /// </summary>
    public class clsInvoiceAlertService : clsFiscalApi
    {
        const string consApiService = "v1/invoice";
        public const string consStatusOpen = "OPEN";
        public const string consBannerIssued = "INVOICEALERTISSUED";
        public const string consBannerOverdue = "INVOICEALERTOVERDUE";

        /// <summary>Issued panel: open invoices issued from 0 to 10 days ago and not yet due.</summary>
        public const int consIssuedStartDays = 0;
        public const int consIssuedEndDays = 10;
        /// <summary>Overdue panel: open invoices from 1 to 60 days past their due date.</summary>
        public const int consOverdueStartDays = 1;
        public const int consOverdueEndDays = 60;

        private readonly Configuration _clsConfig;
        private readonly clsDataInvoiceAlert _clsDataInvoiceAlert = new clsDataInvoiceAlert();
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();

        public clsInvoiceAlertService(Configuration pclsConfig)
        {
            _clsConfig = pclsConfig;
        }

        /// <summary>
        /// The panel to show now, or null: the overdue panel when open invoices are past due, else
        /// the issued panel for newly issued invoices no issued panel covered yet. A panel closed
        /// by the user waits until the next-show time it stored.
        /// </summary>
        public async Task<clsTaskStatus> funcGetBannerToShowAsync(Configuration pclsConfig)
        {
            Configuration varConfig = pclsConfig ?? _clsConfig;
            if (varConfig == null || clsFunction.IsEmpty(varConfig.InstallId))
            {
                return null;
            }

            List<InvoiceModel> varInvoices = await funcGetInvoiceListAsync(varConfig.InstallId);
            if (varInvoices.Count == 0)
            {
                return null;
            }

            string varOverdueId = funcGetBannerId(consBannerOverdue, consOverdueStartDays, consOverdueEndDays);
            if (await funcIsTimeToShowAsync(varOverdueId)
                && (await funcFilterAsync(varInvoices, consBannerOverdue, consOverdueStartDays, consOverdueEndDays, varOverdueId)).Count > 0)
            {
                clsTaskStatus varStatus = new clsTaskStatus(true);
                varStatus.FormName = enPanelName.TabInvoiceOverdue;
                varStatus.ParameterList = new List<object>() { consOverdueStartDays, consOverdueEndDays };
                return varStatus;
            }

            string varIssuedId = funcGetBannerId(consBannerIssued, consIssuedStartDays, consIssuedEndDays);
            if (await funcIsTimeToShowAsync(varIssuedId)
                && (await funcFilterAsync(varInvoices, consBannerIssued, consIssuedStartDays, consIssuedEndDays, varIssuedId)).Count > 0)
            {
                clsTaskStatus varStatus = new clsTaskStatus(true);
                varStatus.FormName = enPanelName.TabInvoiceIssued;
                varStatus.ParameterList = new List<object>() { consIssuedStartDays, consIssuedEndDays, varConfig };
                return varStatus;
            }

            return null;
        }

        /// <summary>
        /// The open invoices of one panel kind whose day count lies from pStartDays to pEndDays
        /// (issued: days since issue, and not due yet; overdue: days past due), leaving out those
        /// already recorded under pBannerId.
        /// </summary>
        public async Task<List<InvoiceModel>> funcGetInvListBetweenDaysAsync(string pBannerIdent, int pStartDays, int pEndDays, string pBannerId)
        {
            if (_clsConfig == null || clsFunction.IsEmpty(_clsConfig.InstallId))
            {
                return new List<InvoiceModel>();
            }

            List<InvoiceModel> varInvoices = await funcGetInvoiceListAsync(_clsConfig.InstallId);
            return await funcFilterAsync(varInvoices, pBannerIdent, pStartDays, pEndDays, pBannerId);
        }

        /// <summary>Records the invoices as covered by the banner; gives how many were recorded.</summary>
        public async Task<int> funcInsertAsync(List<InvoiceModel> pInvoiceList, string pBannerId)
        {
            int varCount = 0;
            if (pInvoiceList == null || clsFunction.IsEmpty(pBannerId))
            {
                return varCount;
            }

            string varDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            foreach (InvoiceModel varInvoice in pInvoiceList.Where(r => !clsFunction.IsEmpty(r.InvId)))
            {
                varCount += await _clsDataInvoiceAlert.funcInsertAsync(new InvoiceAlert { IvaBannerId = pBannerId, IvaInvId = varInvoice.InvId, IvaDate = varDate });
            }
            return varCount;
        }

        /// <summary>The installation's invoices from the vendor; empty when it has none or the API does not answer.</summary>
        public async Task<List<InvoiceModel>> funcGetInvoiceListAsync(string pInstallId)
        {
            // The token request blocks, so it runs off the caller's thread (the screen's).
            HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
            if (varclientSend == null || clsFunction.IsEmpty(pInstallId))
            {
                return new List<InvoiceModel>();
            }

            try
            {
                HttpResponseMessage varResponse = await varclientSend.GetAsync(consApiURL + consApiService + "/list/" + Uri.EscapeDataString(pInstallId));
                if (!varResponse.IsSuccessStatusCode)
                {
                    return new List<InvoiceModel>();
                }
                List<InvoiceModel> varList = JsonConvert.DeserializeObject<List<InvoiceModel>>(await varResponse.Content.ReadAsStringAsync()) ?? new List<InvoiceModel>();
                _HasLocker = funcIsLocker(varList);
                return varList;
            }
            catch (HttpRequestException)
            {
                return new List<InvoiceModel>();
            }
        }

        public static string funcGetBannerId(string pBannerIdent, int pStartDays, int pEndDays)
        {
            return $"{pBannerIdent}-{pStartDays}-{pEndDays}";
        }

        private async Task<List<InvoiceModel>> funcFilterAsync(List<InvoiceModel> pInvoices, string pBannerIdent, int pStartDays, int pEndDays, string pBannerId)
        {
            HashSet<string> varCovered = new HashSet<string>((await _clsDataInvoiceAlert.funcGetListByBannerAsync(pBannerId)).Select(r => r.IvaInvId));
            bool varOverdue = consBannerOverdue.Equals(pBannerIdent);
            DateTime varToday = DateTime.Today;
            List<InvoiceModel> varList = new List<InvoiceModel>();

            foreach (InvoiceModel varInvoice in pInvoices)
            {
                if (!consStatusOpen.Equals(varInvoice.InvStatus, StringComparison.OrdinalIgnoreCase) || varCovered.Contains(varInvoice.InvId))
                {
                    continue;
                }

                DateTime varIssue = funcGetDate(varInvoice.InvIssueDate);
                DateTime varDue = funcGetDate(varInvoice.InvDueDate);
                int varDays;
                if (varOverdue)
                {
                    if (varDue == DateTime.MinValue) continue;
                    varDays = (varToday - varDue).Days;
                }
                else
                {
                    // An issued invoice already past due belongs to the overdue panel.
                    if (varIssue == DateTime.MinValue || (varDue != DateTime.MinValue && varDue < varToday)) continue;
                    varDays = (varToday - varIssue).Days;
                }

                if (varDays >= pStartDays && varDays <= pEndDays)
                {
                    varList.Add(varInvoice);
                }
            }
            return varList;
        }

        /// <summary>False while the next-show time a closed panel stored lies ahead.</summary>
        private async Task<bool> funcIsTimeToShowAsync(string pBannerId)
        {
            string varNext = await _clsDataParam.funcGetAsync(clsMktBannerMetadata.funcGetLegacyNextShowParamKey(pBannerId));
            return clsFunction.IsEmpty(varNext) || clsFunction.funcGetDateTime(varNext) <= DateTime.Now;
        }

        private static DateTime funcGetDate(string pValue)
        {
            return DateTime.TryParseExact(clsFunction.funcGetValue(pValue).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime varDate)
                ? varDate
                : clsFunction.funcGetDateTime(pValue).Date;
        }

        /// <summary>The locker: an open invoice this many days past due, after the overdue panel's days.</summary>
        public const int consLockerDays = consOverdueEndDays + 1;
        /// <summary>What the billing's last answer said of the locker; null until one came.</summary>
        private static bool? _HasLocker;

        /// <summary>
        /// True while the billing's last answer held an open invoice consLockerDays or more past
        /// due. The invoices are asked for once when no answer came yet (the banner timer and the
        /// invoice tabs ask again); a billing that does not answer leaves the last state as it was.
        /// </summary>
        public static bool funcHasLocker()
        {
            if (_HasLocker == null)
            {
                try
                {
                    Configuration varConfig = new clsDataConfig().funcGetItemByKey();
                    Task.Run(() => new clsInvoiceAlertService(varConfig).funcGetInvoiceListAsync(varConfig?.InstallId)).Wait();
                }
                catch (Exception)
                {
                    // No answer (e.g. the request timed out): nothing is known of the locker yet.
                }
                _HasLocker = _HasLocker ?? false;
            }
            return _HasLocker == true;
        }

        private static bool funcIsLocker(List<InvoiceModel> pInvoices)
        {
            return pInvoices.Any(r => consStatusOpen.Equals(r.InvStatus, StringComparison.OrdinalIgnoreCase)
                && funcGetDate(r.InvDueDate) != DateTime.MinValue && (DateTime.Today - funcGetDate(r.InvDueDate)).Days >= consLockerDays);
        }
    }
}
