// Stand-in for the vendor's marketing service and its billing, which can't be had here: the
// banners, pop-ups and tray notices offered to an installation (GET v1/mktbanner/list/SOFT/INSID,
// GET v1/mktbanner/id/ID), the report of what the installation did with one (POST
// v1/mktbanner/event: OPEN, CLOSE, ACTION, LEAD; kept in Posts("mktbanner")), and the invoices of an
// installation's plan (GET v1/invoice/list/INSID).
// Rules: marketing has no banners and billing answers unpaid, so no invoice is due, unless a test
// (never an HTTP call) gives the server a banner with AddBanner or an invoice with AddInvoice.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.VendorApi
{
    /// <summary>A marketing banner (MktBanner on the wire) and whom it is for.</summary>
    public sealed class MktBannerRecord
    {
        /// <summary>The program it is for (the program's is "MON-DFE"); empty for every program.</summary>
        [JsonIgnore] public string SoftExtId { get; set; }
        /// <summary>The installation it is for; empty for every installation.</summary>
        [JsonIgnore] public string InsId { get; set; }
        public string mbBannerId { get; set; }
        public string mbLocal { get; set; }
        public string mbTitle { get; set; }
        public string mbMessage { get; set; }
        public string mbMeasureExtId { get; set; }
        public string mbImage { get; set; }
        public string mbBackColor { get; set; }
        public string mbActionType { get; set; }
        public string mbRedirectLink { get; set; }
        public string mbPopupBannerId { get; set; }
        public string mbFeatureAction { get; set; }
        public string mbButtonText { get; set; }
        public string mbButtonColor { get; set; }
        public string mbButtonIcon { get; set; }
        public string mbNextAppear { get; set; }
        public string mbHideAppear { get; set; }
        public string mbShowDismiss { get; set; }
        public string mbStatus { get; set; }
        /// <summary>yyyy-MM-dd; a banner whose last day has passed is no longer offered.</summary>
        public string mbBeginDate { get; set; }
        public string mbEndDate { get; set; }
        public string mbPriority { get; set; }
    }

    /// <summary>An invoice of an installation's plan (InvoiceModel on the wire); dates yyyy-MM-dd, InvStatus "OPEN" or "PAID".</summary>
    public sealed class InvoiceRecord
    {
        public string InvId { get; set; }
        public string InvNumber { get; set; }
        public string InvIssueDate { get; set; }
        public string InvDueDate { get; set; }
        public decimal InvValue { get; set; }
        public string InvStatus { get; set; }
        public string InvLink { get; set; }
    }

    public sealed partial class VendorApiServer
    {
        private static readonly string[] BannerEvents = { "OPEN", "CLOSE", "ACTION", "LEAD" };
        private readonly List<MktBannerRecord> _Banners = new List<MktBannerRecord>();
        private readonly Dictionary<string, List<InvoiceRecord>> _Invoices = new Dictionary<string, List<InvoiceRecord>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Offers a banner (one with the same id is replaced). Only a test can do this.</summary>
        public void AddBanner(MktBannerRecord pBanner)
        {
            if (pBanner == null || string.IsNullOrEmpty(pBanner.mbBannerId))
                throw new ArgumentException("A banner with an id is needed.", nameof(pBanner));
            lock (_Sync)
            {
                _Banners.RemoveAll(r => Same(r.mbBannerId, pBanner.mbBannerId));
                _Banners.Add(pBanner);
            }
        }

        /// <summary>Bills an installation (an invoice with the same id is replaced). Only a test can do this.</summary>
        public void AddInvoice(string pInsId, InvoiceRecord pInvoice)
        {
            if (string.IsNullOrEmpty(pInsId) || pInvoice == null || string.IsNullOrEmpty(pInvoice.InvId))
                throw new ArgumentException("An installation id and an invoice with an id are needed.");
            lock (_Sync)
            {
                if (!_Invoices.TryGetValue(pInsId, out List<InvoiceRecord> varList))
                    _Invoices[pInsId] = varList = new List<InvoiceRecord>();
                varList.RemoveAll(r => Same(r.InvId, pInvoice.InvId));
                varList.Add(pInvoice);
            }
        }

        partial void DefineBannerRoutes()
        {
            On("GET", "v1/mktbanner/id/{banner}", Guard.Bearer, BannerGet);
            On("POST", "v1/mktbanner/event", Guard.Bearer, BannerEvent);
            On("GET", "v1/invoice/list/{id}", Guard.Bearer, InvoiceList);
        }

        private Answer BannerGet(Call pCall)
        {
            lock (_Sync)
            {
                MktBannerRecord varBanner = _Banners.FirstOrDefault(r => Same(r.mbBannerId, pCall["banner"]));
                return varBanner == null ? Reply(404, new JObject { ["error"] = "not_found" }) : Reply(200, JObject.FromObject(varBanner));
            }
        }

        /// <summary>
        /// An event of a known installation on a known banner (a lead may name none); the answer
        /// says how many events of that kind the banner has had.
        /// </summary>
        private Answer BannerEvent(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("A banner event is required.");
            string varEvent = Text(varBody["mbEvent"]);
            string varBannerId = Text(varBody["mbBannerId"]);
            if (!BannerEvents.Any(r => Same(r, varEvent)))
                return Invalid("mbEvent must be one of " + string.Join(", ", BannerEvents) + ".");
            lock (_Sync)
            {
                if (!_Installations.Any(r => Same(r.InsId, Text(varBody["InsId"]))))
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                bool varNeedsBanner = !Same(varEvent, "LEAD") || !string.IsNullOrEmpty(varBannerId);
                if (varNeedsBanner && !_Banners.Any(r => Same(r.mbBannerId, varBannerId)))
                    return Reply(404, new JObject { ["error"] = "unknown_banner" });
                _Posts.Add(new KeyValuePair<string, JToken>("mktbanner", varBody));
                int varCount = _Posts.Count(r => r.Key == "mktbanner" && Same(Text(r.Value["mbBannerId"]) ?? string.Empty, varBannerId ?? string.Empty) && Same(Text(r.Value["mbEvent"]), varEvent));
                return Reply(201, new JObject { ["mbBannerId"] = varBannerId, ["mbEvent"] = varEvent.ToUpperInvariant(), ["Count"] = varCount });
            }
        }

        /// <summary>The installation's invoices, paid or not; none unless a test billed it.</summary>
        private Answer InvoiceList(Call pCall)
        {
            lock (_Sync)
            {
                if (!_Installations.Any(r => Same(r.InsId, pCall["id"])))
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                if (!_Invoices.TryGetValue(pCall["id"], out List<InvoiceRecord> varList))
                    varList = new List<InvoiceRecord>();
                return Reply(200, new JArray(varList.Select(r => JObject.FromObject(r))));
            }
        }
    }
}
