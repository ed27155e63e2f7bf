// Stand-in for the vendor's services that the program reaches at placeholder hosts and can't be had
// here: the OAuth token server (auth.service.example, "/connect/token"), the web API
// (api.service.example and the other api.* hosts: "v1/..." routes) with its mail API and its
// SEFAZ relay, and the CRM (a Mautic server, marketing.example: "/api/contacts..."). A plain-HTTP
// server on 127.0.0.1 that answers every route the program's vendor classes call, computing each
// answer from what it holds (a catalogue, installers, partners and alerts a test fills) and from
// what it was sent (installations, contacts, devices, usability posts, CRM contacts).
// Rules: licence and trial requests are always refused; plans and billing answer unpaid unless a
// test (never an HTTP call) gives an installation a paid plan with SetPaidPlan or a balance with SetBalance; marketing has no
// banners. All routes answer under BaseUrl: the token at BaseUrl + "connect/token", the API at
// BaseUrl + "v1/...", the CRM at CrmUrl (= BaseUrl + "api/").
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.VendorApi
{
    public sealed partial class VendorApiServer : LoopbackHttpServer
    {
        private const string Json = "application/json; charset=utf-8";
        private static readonly TimeSpan TokenLife = TimeSpan.FromHours(1);

        private enum Guard { None, Bearer, Basic }

        private sealed class Call
        {
            public string Method;
            public string[] Segments;
            public readonly Dictionary<string, string> Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public NameValueCollection Query;
            public byte[] Body;
            public string ContentType;
            public string Text => Body.Length == 0 ? string.Empty : new UTF8Encoding(false).GetString(Body);
            public string this[string pName] => Args[pName];
        }

        private sealed class Answer
        {
            public int Status;
            public string ContentType = Json;
            public byte[] Body = new byte[0];
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        private sealed class Route
        {
            public string Method;
            public string[] Pattern;
            public Guard Guard;
            public Func<Call, Answer> Handler;
        }

        private sealed class PaidPlan
        {
            public string Product;
        }

        private readonly object _Sync = new object();
        private readonly List<Route> _Routes = new List<Route>();
        private readonly Dictionary<string, DateTime> _Tokens = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        private readonly Dictionary<string, List<PaidPlan>> _PaidPlans = new Dictionary<string, List<PaidPlan>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, decimal[]> _Balances = new Dictionary<string, decimal[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> _Files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly List<InstallationRecord> _Installations = new List<InstallationRecord>();
        private readonly List<ContactRecord> _Contacts = new List<ContactRecord>();
        private readonly List<DeviceRecord> _Devices = new List<DeviceRecord>();
        private readonly List<MailRecord> _Mails = new List<MailRecord>();
        private readonly List<KeyValuePair<string, JToken>> _Posts = new List<KeyValuePair<string, JToken>>();

        /// <summary>Port 0 picks a free port when started.</summary>
        public VendorApiServer(int port = 0) : base(port)
        {
            Crm = new VendorCrm();
            DefineRoutes();
        }

        /// <summary>The CRM's API address (BaseUrl + "api/"), the one MauticApiClient.Net's HttpClientProvider is given.</summary>
        public string CrmUrl => BaseUrl == null ? null : BaseUrl + "api/";

        // ---------------------------------------------------------------- what a test fills
        // Fill these before the program asks (or lock SyncRoot while changing them under load).

        /// <summary>The programs the API knows, each with its products, features and their links.</summary>
        public List<CatalogueSoftware> Catalogue { get; } = new List<CatalogueSoftware>();

        /// <summary>The installer packages offered (GET v1/installer/list/...).</summary>
        public List<CatalogueInstaller> Installers { get; } = new List<CatalogueInstaller>();

        /// <summary>The resellers (GET v1/partner/publickey/KEY).</summary>
        public List<PartnerRecord> Partners { get; } = new List<PartnerRecord>();

        /// <summary>The alerts addressed to contacts (GET and PUT v1/alert/list...).</summary>
        public List<AlertDelivery> Alerts { get; } = new List<AlertDelivery>();

        /// <summary>The lock the server holds while it reads or changes its lists.</summary>
        public object SyncRoot => _Sync;

        /// <summary>The CRM's contacts (the /api/contacts routes).</summary>
        public VendorCrm Crm { get; }

        public void AddSoftware(CatalogueSoftware pSoftware)
        {
            lock (_Sync)
                Catalogue.Add(pSoftware);
        }

        /// <summary>
        /// Gives an installation a paid product (by ProdId or ProdExtId). Only a test can do this: no HTTP
        /// route pays for anything.
        /// </summary>
        public void SetPaidPlan(string pInsId, string pProduct)
        {
            if (string.IsNullOrEmpty(pInsId) || string.IsNullOrEmpty(pProduct))
                throw new ArgumentException("An installation id and a product are needed.");
            lock (_Sync)
            {
                if (!_PaidPlans.TryGetValue(pInsId, out List<PaidPlan> varPlans))
                    _PaidPlans[pInsId] = varPlans = new List<PaidPlan>();
                varPlans.RemoveAll(r => r.Product.Equals(pProduct, StringComparison.OrdinalIgnoreCase));
                varPlans.Add(new PaidPlan { Product = pProduct });
            }
        }

        /// <summary>
        /// Gives an installation's plan an amount of a metered service and what it has used of it.
        /// Only a test can do this; without it every balance is zero (unpaid).
        /// </summary>
        public void SetBalance(string pInsId, string pMetric, decimal pPlan, decimal pUsed)
        {
            lock (_Sync)
                _Balances[pInsId + "/" + pMetric] = new[] { pPlan, pUsed };
        }

        /// <summary>Serves bytes at BaseUrl + "files/" + name (no token needed) and returns that address, e.g. for ItrSetupLink.</summary>
        public string PublishFile(string pName, byte[] pContent)
        {
            if (BaseUrl == null)
                throw new InvalidOperationException("Start the server first.");
            if (string.IsNullOrEmpty(pName) || pName.Contains("/"))
                throw new ArgumentException("A plain file name is needed.", nameof(pName));
            lock (_Sync)
                _Files[pName] = pContent ?? new byte[0];
            return BaseUrl + "files/" + Uri.EscapeDataString(pName);
        }

        // ---------------------------------------------------------------- what a test reads

        /// <summary>The installations registered (POST/PUT v1/installation), copies.</summary>
        public IList<InstallationRecord> Installations
        {
            get { lock (_Sync) return _Installations.Select(Copy).ToList(); }
        }

        /// <summary>The contacts sent (POST/PUT v1/contact), copies.</summary>
        public IList<ContactRecord> Contacts
        {
            get { lock (_Sync) return _Contacts.Select(Copy).ToList(); }
        }

        /// <summary>The computers sent (POST/PUT v1/device), copies.</summary>
        public IList<DeviceRecord> Devices
        {
            get { lock (_Sync) return _Devices.Select(Copy).ToList(); }
        }

        /// <summary>The messages posted to the mail API (v1/Email).</summary>
        public IList<MailRecord> Mails
        {
            get { lock (_Sync) return _Mails.ToList(); }
        }

        /// <summary>
        /// The JSON bodies posted to one kind of route, in arrival order (copies): "usability",
        /// "alert" (the PUT v1/alert/list bodies), "trial" and "dfe" (DFePost and DFeTest).
        /// </summary>
        public IList<JToken> Posts(string pKind)
        {
            lock (_Sync)
                return _Posts.Where(r => r.Key.Equals(pKind, StringComparison.OrdinalIgnoreCase)).Select(r => r.Value.DeepClone()).ToList();
        }

        protected override void Handle(HttpListenerContext pContext)
        {
            HttpListenerRequest varRequest = pContext.Request;
            try
            {
                var varBody = new MemoryStream();
                if (varRequest.HasEntityBody)
                    varRequest.InputStream.CopyTo(varBody);
                string varRaw = varRequest.RawUrl ?? "/";
                if (varRaw.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || varRaw.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    varRaw = new Uri(varRaw).PathAndQuery;
                int varMark = varRaw.IndexOf('?');
                string varPath = varMark < 0 ? varRaw : varRaw.Substring(0, varMark);
                var varCall = new Call
                {
                    Method = varRequest.HttpMethod.ToUpperInvariant(),
                    // Leading slashes are dropped: a base address ending in "/" joined to "/connect/token" still routes.
                    Segments = varPath.TrimStart('/').Split('/').Select(Uri.UnescapeDataString).ToArray(),
                    Query = varRequest.QueryString,
                    Body = varBody.ToArray(),
                    ContentType = varRequest.ContentType ?? string.Empty
                };
                Answer varAnswer = Dispatch(varCall, varRequest.Headers["Authorization"]);
                if (varCall.Method != "GET")
                    SaveRecords();
                pContext.Response.StatusCode = varAnswer.Status;
                pContext.Response.ContentType = varAnswer.ContentType;
                foreach (KeyValuePair<string, string> varHeader in varAnswer.Headers)
                    pContext.Response.AddHeader(varHeader.Key, varHeader.Value);
                pContext.Response.ContentLength64 = varAnswer.Body.Length;
                pContext.Response.OutputStream.Write(varAnswer.Body, 0, varAnswer.Body.Length);
                pContext.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Vendor API stand-in: " + ex);
                try { pContext.Response.Abort(); } catch (Exception) { }
            }
        }

        private Answer Dispatch(Call pCall, string pAuthorization)
        {
            bool varPathKnown = false;
            foreach (Route varRoute in _Routes)
            {
                if (!Match(varRoute.Pattern, pCall))
                    continue;
                varPathKnown = true;
                if (varRoute.Method != pCall.Method)
                    continue;
                if (varRoute.Guard == Guard.Bearer && !BearerValid(pAuthorization))
                {
                    Answer varDenied = Reply(401, new JObject { ["error"] = "invalid_token", ["error_description"] = "A valid bearer token from connect/token is needed." });
                    varDenied.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                    return varDenied;
                }
                if (varRoute.Guard == Guard.Basic && !BasicValid(pAuthorization))
                {
                    Answer varDenied = Reply(401, MauticErrors(401, "API authorization denied."));
                    varDenied.Headers["WWW-Authenticate"] = "Basic realm=\"Mautic\"";
                    return varDenied;
                }
                try
                {
                    return varRoute.Handler(pCall);
                }
                catch (JsonException ex)
                {
                    return Reply(400, new JObject { ["error"] = "invalid_json", ["message"] = ex.Message });
                }
            }
            if (varPathKnown)
                return Reply(405, new JObject { ["error"] = "method_not_allowed", ["message"] = pCall.Method + " is not answered here." });
            return Reply(404, new JObject { ["error"] = "no_route", ["message"] = "/" + string.Join("/", pCall.Segments) + " is not a route of this API." });
        }

        private static bool Match(string[] pPattern, Call pCall)
        {
            if (pPattern.Length != pCall.Segments.Length)
                return false;
            pCall.Args.Clear();
            for (int i = 0; i < pPattern.Length; i++)
            {
                string varPart = pPattern[i];
                if (varPart.StartsWith("{", StringComparison.Ordinal))
                    pCall.Args[varPart.Trim('{', '}')] = pCall.Segments[i];
                else if (!varPart.Equals(pCall.Segments[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        private void On(string pMethod, string pPattern, Guard pGuard, Func<Call, Answer> pHandler)
        {
            _Routes.Add(new Route { Method = pMethod, Pattern = pPattern.Split('/'), Guard = pGuard, Handler = pHandler });
        }

        partial void DefineBannerRoutes();
        partial void DefineUsageRoutes();

        private void DefineRoutes()
        {
            DefineBannerRoutes();
            DefineUsageRoutes();
            On("POST", "connect/token", Guard.None, Token);
            On("GET", "files/{name}", Guard.None, File);

            On("GET", "v1/installation/id/{id}", Guard.Bearer, c => Found(FindInstallation(c["id"])));
            On("GET", "v1/installation/softserialemail/{soft}/{serial}/{email}", Guard.Bearer, InstallationByKey);
            On("POST", "v1/installation", Guard.Bearer, InstallationCreate);
            On("PUT", "v1/installation/{id}", Guard.Bearer, InstallationUpdate);

            On("GET", "v1/contact/id/{id}", Guard.Bearer, c => Found(Locked(() => Copy(_Contacts.FirstOrDefault(r => Same(r.CntId, c["id"]))))));
            On("GET", "v1/contact/email/{email}", Guard.Bearer, c => Found(Locked(() => Copy(_Contacts.FirstOrDefault(r => Same(r.CntEmail, c["email"]))))));
            On("POST", "v1/contact", Guard.Bearer, ContactCreate);
            On("PUT", "v1/contact/{id}", Guard.Bearer, ContactUpdate);

            On("GET", "v1/device/id/{id}", Guard.Bearer, c => Found(Locked(() => Copy(_Devices.FirstOrDefault(r => Same(r.DevId, c["id"]))))));
            On("GET", "v1/device/serial/{serial}", Guard.Bearer, c => Found(Locked(() => Copy(_Devices.FirstOrDefault(r => Same(r.DevSerial, c["serial"]))))));
            On("POST", "v1/device", Guard.Bearer, DeviceCreate);
            On("PUT", "v1/device/{id}", Guard.Bearer, DeviceUpdate);

            On("GET", "v1/software/installation/{id}", Guard.Bearer, Software);

            On("GET", "v1/trial/install/{id}", Guard.Bearer, TrialGet);
            On("POST", "v1/trial", Guard.Bearer, c => Refuse(c, "trial", "trial_refused", "Trials are not granted."));

            On("GET", "v1/installer/list/{soft}/{version}/{email}", Guard.Bearer, InstallerList);
            On("GET", "v1/partner/publickey/{key}", Guard.Bearer, PartnerGet);
            On("GET", "v1/alert/list/{soft}/{contact}", Guard.Bearer, AlertList);
            On("PUT", "v1/alert/list/", Guard.Bearer, AlertPut);
            On("PUT", "v1/alert/list", Guard.Bearer, AlertPut);

            On("POST", "v1/usability", Guard.Bearer, Usability);
            On("GET", "v1/balance/{id}/{metric}", Guard.Bearer, Balance);


            On("POST", "v1/Email", Guard.Bearer, Email);
            On("POST", "v1/DFePost", Guard.Bearer, Relay);
            On("POST", "v1/DFeTest", Guard.Bearer, Relay);

            On("GET", "api/contacts", Guard.Basic, CrmList);
            On("GET", "api/contacts/{id}", Guard.Basic, CrmGet);
            On("POST", "api/contacts/new", Guard.Basic, CrmNew);
            On("PATCH", "api/contacts/{id}/edit", Guard.Basic, c => CrmEdit(c, false));
            On("PUT", "api/contacts/{id}/edit", Guard.Basic, c => CrmEdit(c, true));
        }

        // ---------------------------------------------------------------- token

        private Answer Token(Call pCall)
        {
            NameValueCollection varForm = ParseForm(pCall.Text);
            if (!"client_credentials".Equals(varForm["grant_type"], StringComparison.Ordinal))
                return Reply(400, new JObject { ["error"] = "unsupported_grant_type" });
            // Any non-empty client_id and client_secret get a token, where an OAuth 2.0 token
            // server checks them against its registered clients. The credentials are read only
            // from the form body, so a client that sends them in an HTTP Basic Authorization
            // header gets invalid_client, although OAuth 2.0 has token servers accept that header.
            if (string.IsNullOrEmpty(varForm["client_id"]) || string.IsNullOrEmpty(varForm["client_secret"]))
                return Reply(401, new JObject { ["error"] = "invalid_client" });
            byte[] varRandom = new byte[32];
            using (var varGenerator = RandomNumberGenerator.Create())
                varGenerator.GetBytes(varRandom);
            string varToken = BitConverter.ToString(varRandom).Replace("-", string.Empty).ToLowerInvariant();
            lock (_Sync)
            {
                _Tokens[varToken] = DateTime.UtcNow + TokenLife;
            }
            var varAnswer = new JObject
            {
                ["access_token"] = varToken,
                ["expires_in"] = (int)TokenLife.TotalSeconds,
                ["token_type"] = "Bearer"
            };
            if (!string.IsNullOrEmpty(varForm["scope"]))
                varAnswer["scope"] = varForm["scope"];
            return Reply(200, varAnswer);
        }

        private bool BearerValid(string pAuthorization)
        {
            if (pAuthorization == null || !pAuthorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return false;
            string varToken = pAuthorization.Substring(7).Trim();
            lock (_Sync)
                return _Tokens.TryGetValue(varToken, out DateTime varUntil) && varUntil > DateTime.UtcNow;
        }

        private static bool BasicValid(string pAuthorization)
        {
            if (pAuthorization == null || !pAuthorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                string varPair = Encoding.UTF8.GetString(Convert.FromBase64String(pAuthorization.Substring(6).Trim()));
                int varColon = varPair.IndexOf(':');
                // Any user name with any password passes here. Mautic accepts Basic credentials
                // only for one of its users, and only when Basic authentication is enabled in its
                // API settings.
                return varColon > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private Answer File(Call pCall)
        {
            lock (_Sync)
            {
                if (!_Files.TryGetValue(pCall["name"], out byte[] varContent))
                    return Reply(404, new JObject { ["error"] = "no_file" });
                return new Answer { Status = 200, ContentType = "application/octet-stream", Body = varContent };
            }
        }

        // ---------------------------------------------------------------- installation, contact, device

        private InstallationRecord FindInstallation(string pInsId)
        {
            lock (_Sync)
                return Copy(_Installations.FirstOrDefault(r => Same(r.InsId, pInsId)));
        }

        private Answer InstallationByKey(Call pCall)
        {
            lock (_Sync)
                return Found(Copy(_Installations.FirstOrDefault(r => Same(r.SoftExtId, pCall["soft"]) && Same(r.DevSerial, pCall["serial"]) && Same(r.CntEmail ?? string.Empty, pCall["email"]))));
        }

        private Answer InstallationCreate(Call pCall)
        {
            InstallationRecord varSent = Read<InstallationRecord>(pCall);
            if (varSent == null || string.IsNullOrEmpty(varSent.SoftExtId) || string.IsNullOrEmpty(varSent.DevSerial))
                return Invalid("SoftExtId and DevSerial are required.");
            lock (_Sync)
            {
                InstallationRecord varHeld = _Installations.FirstOrDefault(r => Same(r.SoftExtId, varSent.SoftExtId) && Same(r.DevSerial, varSent.DevSerial) && Same(r.CntEmail ?? string.Empty, varSent.CntEmail ?? string.Empty));
                if (varHeld != null)
                    return Reply(409, Copy(varHeld));
                varSent.InsId = NewId();
                _Installations.Add(varSent);
                return Reply(201, Copy(varSent));
            }
        }

        private Answer InstallationUpdate(Call pCall)
        {
            InstallationRecord varSent = Read<InstallationRecord>(pCall);
            if (varSent == null)
                return Invalid("An installation is required.");
            lock (_Sync)
            {
                int varIndex = _Installations.FindIndex(r => Same(r.InsId, pCall["id"]));
                if (varIndex < 0)
                    return Reply(404, new JObject { ["error"] = "not_found" });
                varSent.InsId = _Installations[varIndex].InsId;
                _Installations[varIndex] = varSent;
                return Reply(200, Copy(varSent));
            }
        }

        private Answer ContactCreate(Call pCall)
        {
            ContactRecord varSent = Read<ContactRecord>(pCall);
            if (varSent == null || string.IsNullOrEmpty(varSent.CntEmail))
                return Invalid("CntEmail is required.");
            lock (_Sync)
            {
                ContactRecord varHeld = _Contacts.FirstOrDefault(r => Same(r.CntEmail, varSent.CntEmail));
                if (varHeld != null)
                    return Reply(409, Copy(varHeld));
                varSent.CntId = NewId();
                _Contacts.Add(varSent);
                return Reply(201, Copy(varSent));
            }
        }

        private Answer ContactUpdate(Call pCall)
        {
            ContactRecord varSent = Read<ContactRecord>(pCall);
            if (varSent == null || string.IsNullOrEmpty(varSent.CntEmail))
                return Invalid("CntEmail is required.");
            lock (_Sync)
            {
                int varIndex = _Contacts.FindIndex(r => Same(r.CntId, pCall["id"]));
                if (varIndex < 0)
                    return Reply(404, new JObject { ["error"] = "not_found" });
                if (_Contacts.Any(r => !Same(r.CntId, pCall["id"]) && Same(r.CntEmail, varSent.CntEmail)))
                    return Reply(409, new JObject { ["error"] = "email_taken", ["message"] = "Another contact has this e-mail." });
                varSent.CntId = _Contacts[varIndex].CntId;
                _Contacts[varIndex] = varSent;
                return Reply(200, Copy(varSent));
            }
        }

        private Answer DeviceCreate(Call pCall)
        {
            DeviceRecord varSent = Read<DeviceRecord>(pCall);
            if (varSent == null || string.IsNullOrEmpty(varSent.DevSerial))
                return Invalid("DevSerial is required.");
            lock (_Sync)
            {
                DeviceRecord varHeld = _Devices.FirstOrDefault(r => Same(r.DevSerial, varSent.DevSerial));
                if (varHeld != null)
                    return Reply(409, Copy(varHeld));
                varSent.DevId = NewId();
                _Devices.Add(varSent);
                return Reply(201, Copy(varSent));
            }
        }

        private Answer DeviceUpdate(Call pCall)
        {
            DeviceRecord varSent = Read<DeviceRecord>(pCall);
            if (varSent == null || string.IsNullOrEmpty(varSent.DevSerial))
                return Invalid("DevSerial is required.");
            lock (_Sync)
            {
                int varIndex = _Devices.FindIndex(r => Same(r.DevId, pCall["id"]));
                if (varIndex < 0)
                    return Reply(404, new JObject { ["error"] = "not_found" });
                varSent.DevId = _Devices[varIndex].DevId;
                _Devices[varIndex] = varSent;
                return Reply(200, Copy(varSent));
            }
        }

        // ---------------------------------------------------------------- catalogue, plans, billing

        /// <summary>The products of a program that an installation has paid for (their ProdIds).</summary>
        private HashSet<string> PaidProducts(string pInsId, CatalogueSoftware pSoftware)
        {
            var varPaid = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!_PaidPlans.TryGetValue(pInsId, out List<PaidPlan> varPlans))
                return varPaid;
            foreach (CatalogueProduct varProduct in pSoftware.Products)
            {
                if (IsFree(varProduct.ProdType))
                    continue;
                if (varPlans.Any(r => Same(r.Product, varProduct.ProdId) || Same(r.Product, varProduct.ProdExtId)))
                    varPaid.Add(varProduct.ProdId ?? string.Empty);
            }
            return varPaid;
        }

        /// <summary>The plan's amount of a metered service, what was used and what is left; zero when unpaid.</summary>
        private Answer Balance(Call pCall)
        {
            lock (_Sync)
            {
                if (!_Installations.Any(r => Same(r.InsId, pCall["id"])))
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                if (!_Balances.TryGetValue(pCall["id"] + "/" + pCall["metric"], out decimal[] varBalance))
                    varBalance = new decimal[] { 0, 0 };
                return Reply(200, new JObject { ["Metric"] = pCall["metric"], ["TotalPlan"] = varBalance[0], ["TotalReal"] = varBalance[1], ["TotalBalc"] = Math.Max(0, varBalance[0] - varBalance[1]) });
            }
        }

        private static bool IsFree(string pType) => "FREE".Equals(pType, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The installation's program as the installation may use it: free products and features
        /// stay "FREE"; a paid one is "PAYED" only when the installation has paid for it (a feature
        /// through a paid product linked to it) and "LOCKED" otherwise. SoftTrial is the catalogue's
        /// trial period in days ("0", none, when it gives none); asking for the trial is refused.
        /// </summary>
        private Answer Software(Call pCall)
        {
            lock (_Sync)
            {
                InstallationRecord varInstallation = _Installations.FirstOrDefault(r => Same(r.InsId, pCall["id"]));
                if (varInstallation == null)
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                CatalogueSoftware varSoftware = Catalogue.FirstOrDefault(r => Same(r.SoftExtId, varInstallation.SoftExtId));
                if (varSoftware == null)
                    return Reply(404, new JObject { ["error"] = "unknown_software" });
                HashSet<string> varPaid = PaidProducts(varInstallation.InsId, varSoftware);
                var varProducts = new JArray();
                foreach (CatalogueProduct varProduct in varSoftware.Products)
                {
                    string varType = IsFree(varProduct.ProdType) ? "FREE" : varPaid.Contains(varProduct.ProdId ?? string.Empty) ? "PAYED" : "LOCKED";
                    varProducts.Add(new JObject
                    {
                        ["ProdId"] = varProduct.ProdId,
                        ["ProdDesc"] = varProduct.ProdDesc,
                        ["ProdExtId"] = varProduct.ProdExtId,
                        ["ProdHtmlHeader"] = varProduct.ProdHtmlHeader,
                        ["ProdType"] = varType
                    });
                }
                var varFeatures = new JArray();
                foreach (CatalogueFeature varFeature in varSoftware.Features)
                {
                    bool varCovered = varSoftware.FeatureProduct.Any(r => Same(r.FeatId, varFeature.FeatId) && varPaid.Contains(r.ProdId ?? string.Empty));
                    string varType = IsFree(varFeature.FeatType) ? "FREE" : varCovered ? "PAYED" : "LOCKED";
                    varFeatures.Add(new JObject
                    {
                        ["FeatId"] = varFeature.FeatId,
                        ["FeatDescFunc"] = varFeature.FeatDescFunc,
                        ["FeatDescTecn"] = varFeature.FeatDescTecn,
                        ["FeatLongText"] = varFeature.FeatLongText,
                        ["FeatExtId"] = varFeature.FeatExtId,
                        ["FeatType"] = varType
                    });
                }
                return Reply(200, new JObject
                {
                    ["SoftId"] = varSoftware.SoftId,
                    ["SoftDesc"] = varSoftware.SoftDesc,
                    ["SoftExtId"] = varSoftware.SoftExtId,
                    ["SoftTrial"] = varSoftware.SoftTrial ?? "0",
                    ["DataSync"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    ["Products"] = varProducts,
                    ["Features"] = varFeatures,
                    ["FeatureProduct"] = new JArray(varSoftware.FeatureProduct.Select(r => new JObject { ["FeatId"] = r.FeatId, ["ProdId"] = r.ProdId }))
                });
            }
        }

        // ---------------------------------------------------------------- trial (refused)

        private Answer TrialGet(Call pCall)
        {
            return Reply(404, new JObject { ["error"] = "no_trial", ["message"] = "No trial is held for this installation." });
        }

        private Answer Refuse(Call pCall, string pKind, string pError, string pMessage)
        {
            JToken varBody;
            try
            {
                varBody = ReadJson(pCall);
            }
            catch (JsonException)
            {
                varBody = new JValue(pCall.Text);
            }
            lock (_Sync)
                _Posts.Add(new KeyValuePair<string, JToken>(pKind, varBody));
            var varAnswer = new JObject { ["error"] = pError, ["message"] = pMessage };
            if (varBody is JObject varObject && varObject["InsId"] != null)
                varAnswer["InsId"] = varObject["InsId"].DeepClone();
            return Reply(403, varAnswer);
        }

        // ---------------------------------------------------------------- installers, partners, alerts

        private Answer InstallerList(Call pCall)
        {
            string varVersion = pCall["version"];
            string varEmail = pCall["email"];
            lock (_Sync)
            {
                var varOffered = Installers.Where(r => Same(r.SoftExtId, pCall["soft"])
                        && CompareVersion(r.ItrVersionInit, varVersion) <= 0
                        && CompareVersion(r.ItrVersionEnd, varVersion) >= 0
                        && (r.Emails == null || r.Emails.Count == 0 || r.Emails.Any(e => Same(e, varEmail))))
                    .Select(r => new JObject
                    {
                        ["ItrId"] = r.ItrId,
                        ["ItrDescription"] = r.ItrDescription,
                        ["ItrVersionInit"] = r.ItrVersionInit,
                        ["ItrVersionEnd"] = r.ItrVersionEnd,
                        ["ItrInstallType"] = r.ItrInstallType,
                        ["ItrArguments"] = r.ItrArguments,
                        ["ItrSetupLink"] = r.ItrSetupLink,
                        ["ItrPageVersion"] = r.ItrPageVersion
                    });
                return Reply(200, new JArray(varOffered));
            }
        }

        private static int CompareVersion(string pLeft, string pRight)
        {
            if (Version.TryParse(pLeft ?? string.Empty, out Version varLeft) && Version.TryParse(pRight ?? string.Empty, out Version varRight))
                return varLeft.CompareTo(varRight);
            return string.CompareOrdinal(pLeft ?? string.Empty, pRight ?? string.Empty);
        }

        private Answer PartnerGet(Call pCall)
        {
            lock (_Sync)
            {
                PartnerRecord varPartner = Partners.FirstOrDefault(r => Same(r.ParPubKey, pCall["key"]));
                return varPartner == null ? Reply(404, new JObject { ["error"] = "not_found" }) : Reply(200, JObject.FromObject(varPartner));
            }
        }

        /// <summary>The alerts of a contact still to be shown: within their dates and shown fewer times than AltTimes.</summary>
        private Answer AlertList(Call pCall)
        {
            string varToday = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            lock (_Sync)
            {
                if (!_Contacts.Any(r => Same(r.CntId, pCall["contact"])))
                    return Reply(404, new JObject { ["error"] = "unknown_contact" });
                var varActive = Alerts.Where(r => Same(r.SoftExtId, pCall["soft"])
                        && (string.IsNullOrEmpty(r.CntId) || Same(r.CntId, pCall["contact"]))
                        && (r.AltTimes <= 0 || r.CndDisplays < r.AltTimes)
                        && (string.IsNullOrEmpty(r.AltBeginDate) || string.CompareOrdinal(r.AltBeginDate, varToday) <= 0)
                        && (string.IsNullOrEmpty(r.AltEndDate) || string.CompareOrdinal(r.AltEndDate, varToday) >= 0))
                    .Select(r => new JObject
                    {
                        ["CndId"] = r.CndId,
                        ["AltPageUrl"] = r.AltPageUrl,
                        ["AltHeight"] = r.AltHeight,
                        ["AltTimes"] = r.AltTimes,
                        ["CndDisplays"] = r.CndDisplays,
                        ["AltBeginDate"] = r.AltBeginDate,
                        ["AltEndDate"] = r.AltEndDate
                    });
                return Reply(200, new JArray(varActive));
            }
        }

        /// <summary>The program reports how often it showed each alert; the counts it sends are kept (never lowered).</summary>
        private Answer AlertPut(Call pCall)
        {
            if (!(ReadJson(pCall) is JArray varList))
                return Invalid("A list of alerts is required.");
            int varUpdated = 0;
            lock (_Sync)
            {
                _Posts.Add(new KeyValuePair<string, JToken>("alert", varList));
                foreach (JObject varItem in varList.OfType<JObject>())
                {
                    AlertDelivery varAlert = Alerts.FirstOrDefault(r => Same(r.CndId, Text(varItem["CndId"])));
                    if (varAlert == null)
                        continue;
                    int varShown = (int)Number(varItem["CndDisplays"]);
                    if (varShown > varAlert.CndDisplays)
                        varAlert.CndDisplays = varShown;
                    varUpdated++;
                }
            }
            return Reply(200, new JObject { ["Updated"] = varUpdated });
        }

        // ---------------------------------------------------------------- usability

        private Answer Usability(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("A usability record is required.");
            var varErrors = new JObject();
            foreach (string varField in new[] { "UstObjId", "UstObjKey" })
                if (string.IsNullOrEmpty(Text(varBody[varField])))
                    varErrors[varField] = new JArray("The " + varField + " field is required.");
            if (!(varBody["UstItems"] is JArray varItems))
                varErrors["UstItems"] = new JArray("The UstItems field is required.");
            else if (varItems.OfType<JObject>().Any(r => string.IsNullOrEmpty(Text(r["UstParam"]))))
                varErrors["UstItems"] = new JArray("Each item needs UstParam.");
            if (varErrors.Count > 0)
                return Reply(400, new JObject { ["title"] = "One or more validation errors occurred.", ["status"] = 400, ["errors"] = varErrors });
            lock (_Sync)
            {
                _Posts.Add(new KeyValuePair<string, JToken>("usability", varBody));
                var varAnswer = (JObject)varBody.DeepClone();
                varAnswer["UstId"] = _Posts.Count(r => r.Key == "usability").ToString(CultureInfo.InvariantCulture);
                return Reply(201, varAnswer);
            }
        }

        // ---------------------------------------------------------------- mail API

        /// <summary>multipart/form-data: a JSON part "MailApiModel" and any number of "file" parts.</summary>
        private Answer Email(Call pCall)
        {
            MimeKit.MimeEntity varEntity;
            try
            {
                varEntity = MimeKit.MimeEntity.Load(MimeKit.ContentType.Parse(pCall.ContentType), new MemoryStream(pCall.Body));
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is MimeKit.ParseException)
            {
                return Invalid("A multipart/form-data body is required: " + ex.Message);
            }
            if (!(varEntity is MimeKit.Multipart varMultipart))
                return Invalid("A multipart/form-data body is required.");
            MailRecord varMail = null;
            var varFiles = new List<KeyValuePair<string, byte[]>>();
            foreach (MimeKit.MimePart varPart in varMultipart.OfType<MimeKit.MimePart>())
            {
                string varName = (varPart.ContentDisposition?.Parameters["name"] ?? string.Empty).Trim('"');
                var varContent = new MemoryStream();
                varPart.Content?.DecodeTo(varContent);
                if (varName.Equals("MailApiModel", StringComparison.OrdinalIgnoreCase))
                    varMail = JsonConvert.DeserializeObject<MailRecord>(Encoding.UTF8.GetString(varContent.ToArray()));
                else if (varName.Equals("file", StringComparison.OrdinalIgnoreCase))
                    varFiles.Add(new KeyValuePair<string, byte[]>((varPart.FileName ?? "file").Trim('"'), varContent.ToArray()));
            }
            if (varMail == null)
                return Invalid("The MailApiModel part is required.");
            varMail.Attachments.AddRange(varFiles);
            string[] varTo = (varMail.maiMailTo ?? string.Empty).Split(';', ',').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
            string[] varBad = varTo.Where(r => !IsEmail(r)).ToArray();
            int varStatus;
            if (varTo.Length == 0)
            {
                varMail.maiResult = "E;MAILTO;Nenhum destinatário informado;maiMailTo";
                varStatus = 400;
            }
            else if (varBad.Length > 0 || !IsEmail(varMail.maiMailFrom ?? string.Empty))
            {
                varMail.maiResult = "E;ADDRESS;Endereço inválido: " + string.Join(", ", varBad.Length > 0 ? varBad : new[] { varMail.maiMailFrom ?? string.Empty }) + ";" + (varBad.Length > 0 ? "maiMailTo" : "maiMailFrom");
                varStatus = 400;
            }
            else
            {
                varMail.maiResult = "V;;Mensagem aceita para " + varTo.Length + " destinatário(s) com " + varFiles.Count + " anexo(s);";
                varStatus = 200;
                lock (_Sync)
                    _Mails.Add(varMail);
            }
            return Reply(varStatus, new JObject
            {
                ["maiMailFrom"] = varMail.maiMailFrom,
                ["maiNameFrom"] = varMail.maiNameFrom,
                ["maiMailTo"] = varMail.maiMailTo,
                ["maiMailCc"] = varMail.maiMailCc,
                ["maiReplyTo"] = varMail.maiReplyTo,
                ["maiSubject"] = varMail.maiSubject,
                ["maiTextBody"] = varMail.maiTextBody,
                ["maiHtmlBody"] = varMail.maiHtmlBody,
                ["maiResult"] = varMail.maiResult
            });
        }

        private static bool IsEmail(string pValue)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(pValue, @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
        }

        // ---------------------------------------------------------------- SEFAZ relay

        /// <summary>
        /// DFePost / DFeTest: the API posts RequestContent (a SOAP envelope) to the web service's
        /// address (clsWebService.WBSADR, e.g. the SEFAZ stand-in) and answers the same model with
        /// ResponseContent; a failure is told in ErrorMessage with a 200, as the program expects.
        /// </summary>
        private Answer Relay(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varModel))
                return Invalid("A DFe model is required.");
            lock (_Sync)
                _Posts.Add(new KeyValuePair<string, JToken>("dfe", varModel.DeepClone()));
            JObject varService = varModel["clsWebService"] as JObject;
            string varAddress = Text(varService?["WBSADR"]);
            string varAction = Text(varService?["WBSACT"]);
            string varRequest = Text(varModel["RequestContent"]);
            varModel["ResponseContent"] = null;
            varModel["ErrorMessage"] = null;
            if (string.IsNullOrEmpty(varAddress) || !Uri.TryCreate(varAddress, UriKind.Absolute, out Uri varUri))
                varModel["ErrorMessage"] = "Web service sem endereço válido (WBSADR).";
            else if (string.IsNullOrEmpty(varRequest))
                varModel["ErrorMessage"] = "Requisição vazia (RequestContent).";
            else
            {
                try
                {
                    using (var varClient = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) })
                    using (var varMessage = new HttpRequestMessage(HttpMethod.Post, varUri))
                    {
                        bool varSoap12 = varRequest.Contains("http://www.w3.org/2003/05/soap-envelope");
                        varMessage.Content = new StringContent(varRequest, new UTF8Encoding(false));
                        varMessage.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(
                            varSoap12 ? "application/soap+xml; charset=utf-8" + (string.IsNullOrEmpty(varAction) ? string.Empty : "; action=\"" + varAction + "\"") : "text/xml; charset=utf-8");
                        if (!varSoap12)
                            varMessage.Headers.TryAddWithoutValidation("SOAPAction", "\"" + (varAction ?? string.Empty) + "\"");
                        using (HttpResponseMessage varResponse = varClient.SendAsync(varMessage).GetAwaiter().GetResult())
                        {
                            varModel["ResponseContent"] = varResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            if (!varResponse.IsSuccessStatusCode)
                                varModel["ErrorMessage"] = "O web service respondeu " + (int)varResponse.StatusCode + " " + varResponse.ReasonPhrase + ".";
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is WebException || ex is IOException)
                {
                    varModel["ErrorMessage"] = "Falha ao chamar o web service: " + (ex.InnerException?.Message ?? ex.Message);
                }
            }
            return Reply(200, varModel);
        }

        // ---------------------------------------------------------------- CRM (Mautic REST API)

        private Answer CrmList(Call pCall)
        {
            int.TryParse(pCall.Query["limit"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int varLimit);
            int.TryParse(pCall.Query["start"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int varStart);
            return Reply(200, Crm.Search(pCall.Query["search"], varLimit, varStart));
        }

        private Answer CrmGet(Call pCall)
        {
            JObject varContact = int.TryParse(pCall["id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int varId) ? Crm.Find(varId) : null;
            return varContact == null ? Reply(404, MauticErrors(404, "Item was not found.")) : Reply(200, new JObject { ["contact"] = varContact });
        }

        private Answer CrmNew(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varFields))
                return Reply(400, MauticErrors(400, "A JSON object of contact fields is required."));
            return Reply(201, new JObject { ["contact"] = Crm.Create(varFields) });
        }

        private Answer CrmEdit(Call pCall, bool pReplace)
        {
            if (!(ReadJson(pCall) is JObject varFields))
                return Reply(400, MauticErrors(400, "A JSON object of contact fields is required."));
            JObject varContact = int.TryParse(pCall["id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out int varId) ? Crm.Edit(varId, varFields, pReplace) : null;
            if (varContact != null)
                return Reply(200, new JObject { ["contact"] = varContact });
            if (!pReplace)
                return Reply(404, MauticErrors(404, "Item was not found."));
            return Reply(201, new JObject { ["contact"] = Crm.Create(varFields) });
        }

        private static JObject MauticErrors(int pCode, string pMessage)
        {
            return new JObject { ["errors"] = new JArray(new JObject { ["code"] = pCode, ["message"] = pMessage, ["details"] = new JArray() }) };
        }

        // ---------------------------------------------------------------- helpers

        private static Answer Reply(int pStatus, object pValue)
        {
            string varText = pValue is JToken varToken ? varToken.ToString(Formatting.None) : JsonConvert.SerializeObject(pValue);
            return new Answer { Status = pStatus, Body = new UTF8Encoding(false).GetBytes(varText) };
        }

        private static Answer Found(object pValue)
        {
            return pValue == null ? Reply(404, new JObject { ["error"] = "not_found" }) : Reply(200, pValue);
        }

        private static Answer Invalid(string pMessage)
        {
            return Reply(400, new JObject { ["error"] = "invalid_request", ["message"] = pMessage });
        }

        private T Locked<T>(Func<T> pRead)
        {
            lock (_Sync)
                return pRead();
        }

        private static JToken ReadJson(Call pCall)
        {
            using (var varReader = new JsonTextReader(new StringReader(pCall.Text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(varReader);
        }

        private static T Read<T>(Call pCall) where T : class
        {
            return ReadJson(pCall) is JObject varObject ? varObject.ToObject<T>() : null;
        }

        private static NameValueCollection ParseForm(string pText)
        {
            var varForm = new NameValueCollection();
            foreach (string varPair in (pText ?? string.Empty).Split('&'))
            {
                if (varPair.Length == 0)
                    continue;
                int varEqual = varPair.IndexOf('=');
                string varName = varEqual < 0 ? varPair : varPair.Substring(0, varEqual);
                string varValue = varEqual < 0 ? string.Empty : varPair.Substring(varEqual + 1);
                varForm[Uri.UnescapeDataString(varName.Replace('+', ' '))] = Uri.UnescapeDataString(varValue.Replace('+', ' '));
            }
            return varForm;
        }

        private static bool Same(string pLeft, string pRight)
        {
            return pLeft != null && pRight != null && pLeft.Equals(pRight, StringComparison.OrdinalIgnoreCase);
        }

        private static string NewId() => Guid.NewGuid().ToString("D");

        private static string Text(JToken pToken)
        {
            if (pToken == null || pToken.Type == JTokenType.Null || pToken.Type == JTokenType.Undefined)
                return null;
            return pToken is JValue varValue ? Convert.ToString(varValue.Value, CultureInfo.InvariantCulture) : pToken.ToString(Formatting.None);
        }

        private static decimal Number(JToken pToken)
        {
            return decimal.TryParse(Text(pToken), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue) ? varValue : 0m;
        }

        private static InstallationRecord Copy(InstallationRecord p) => p == null ? null : (InstallationRecord)JObject.FromObject(p).ToObject(typeof(InstallationRecord));
        private static ContactRecord Copy(ContactRecord p) => p == null ? null : (ContactRecord)JObject.FromObject(p).ToObject(typeof(ContactRecord));
        private static DeviceRecord Copy(DeviceRecord p) => p == null ? null : (DeviceRecord)JObject.FromObject(p).ToObject(typeof(DeviceRecord));
    }
}
