// Stand-in for the MauticApiClient.Net library (a client of the Mautic CRM's REST API, served by
// no package registry): only what the program calls. HttpClientProvider holds the API's address
// (e.g. "https://marketing.example/api/", or VendorApiServer.CrmUrl here), the Basic login and the
// proxy; ContactService makes real HTTP calls to its contacts routes and answers Newtonsoft JSON
// as `dynamic`:
//   GetList(search, limit, start) -> GET  contacts?search=&limit=&start=  -> { total, contacts: { id: contact } }
//   GetById(id)                   -> GET  contacts/ID                      -> the contact (null when there is none)
//   New(fields)                   -> POST contacts/new                     -> the contact created
//   Edit(id, fields)              -> PATCH contacts/ID/edit                -> the contact changed
// A contact is { id, dateAdded, dateModified, tags: [ { tag } ], fields: { all: { ... } }, ... }.
// Any other failure throws MauticApiClient.Net.Objects.MauticApiException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MauticApiClient.Net.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MauticApiClient.Net
{
    /// <summary>The connection to one Mautic server: its API address, Basic login and proxy.</summary>
    public class HttpClientProvider : IDisposable
    {
        private readonly HttpClient _HttpClient;

        /// <param name="baseUrl">The API's address, ending in "api/" (a missing final "/" is added).</param>
        /// <param name="userName">Basic login user.</param>
        /// <param name="password">Basic login password.</param>
        /// <param name="proxy">Proxy for the calls; null for none.</param>
        public HttpClientProvider(string baseUrl, string userName, string password, IWebProxy proxy = null)
        {
            if (string.IsNullOrEmpty(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));
            BaseUrl = baseUrl.EndsWith("/", StringComparison.Ordinal) ? baseUrl : baseUrl + "/";
            var varHandler = new HttpClientHandler();
            if (proxy != null)
            {
                varHandler.Proxy = proxy;
                varHandler.UseProxy = true;
            }
            else
            {
                varHandler.UseProxy = false;
            }
            _HttpClient = new HttpClient(varHandler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(100) };
            _HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string varLogin = Convert.ToBase64String(Encoding.UTF8.GetBytes((userName ?? string.Empty) + ":" + (password ?? string.Empty)));
            _HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", varLogin);
        }

        public string BaseUrl { get; }

        /// <summary>The client every service of this provider uses (base address and login set).</summary>
        public HttpClient HttpClient => _HttpClient;

        public void Dispose()
        {
            _HttpClient.Dispose();
        }
    }

    /// <summary>The contacts of a Mautic server.</summary>
    public class ContactService
    {
        private readonly HttpClientProvider _Provider;

        public ContactService(HttpClientProvider httpClientProvider)
        {
            _Provider = httpClientProvider ?? throw new ArgumentNullException(nameof(httpClientProvider));
        }

        /// <summary>One page of the contacts a search finds: { total, contacts: { "ID": contact, ... } }.</summary>
        public dynamic GetList(string search = "", int limit = 30, int start = 0)
        {
            string varQuery = "contacts?search=" + Uri.EscapeDataString(search ?? string.Empty)
                + "&limit=" + limit.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "&start=" + start.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Send(HttpMethod.Get, varQuery, null, false);
        }

        /// <summary>The contact with this id, or null when the server has none.</summary>
        public dynamic GetById(string id)
        {
            JToken varAnswer = Send(HttpMethod.Get, "contacts/" + Uri.EscapeDataString(id ?? string.Empty), null, true);
            return varAnswer?["contact"];
        }

        public dynamic GetById(int id)
        {
            return GetById(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Creates a contact from a field map (a JObject or any object whose properties are fields); answers the contact created.</summary>
        public dynamic New(object fields)
        {
            return Send(HttpMethod.Post, "contacts/new", Fields(fields), false)?["contact"];
        }

        /// <summary>Changes the fields sent of a contact (the others stay); answers the contact changed.</summary>
        public dynamic Edit(string id, object fields)
        {
            return Send(new HttpMethod("PATCH"), "contacts/" + Uri.EscapeDataString(id ?? string.Empty) + "/edit", Fields(fields), false)?["contact"];
        }

        public dynamic Edit(int id, object fields)
        {
            return Edit(id.ToString(System.Globalization.CultureInfo.InvariantCulture), fields);
        }

        private static JObject Fields(object pFields)
        {
            if (pFields == null)
                return new JObject();
            if (pFields is JObject varObject)
                return varObject;
            if (pFields is JToken)
                throw new ArgumentException("Contact fields must be a JSON object.", "fields");
            return JObject.FromObject(pFields);
        }

        private JToken Send(HttpMethod pMethod, string pPath, JObject pBody, bool pNotFoundIsNull)
        {
            return Task.Run(() => SendAsync(pMethod, pPath, pBody, pNotFoundIsNull)).GetAwaiter().GetResult();
        }

        private async Task<JToken> SendAsync(HttpMethod pMethod, string pPath, JObject pBody, bool pNotFoundIsNull)
        {
            using (var varRequest = new HttpRequestMessage(pMethod, pPath))
            {
                if (pBody != null)
                    varRequest.Content = new StringContent(pBody.ToString(Formatting.None), new UTF8Encoding(false), "application/json");
                using (HttpResponseMessage varResponse = await _Provider.HttpClient.SendAsync(varRequest).ConfigureAwait(false))
                {
                    string varText = varResponse.Content == null ? string.Empty : await varResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (varResponse.StatusCode == HttpStatusCode.NotFound && pNotFoundIsNull)
                        return null;
                    JToken varAnswer = null;
                    if (!string.IsNullOrWhiteSpace(varText))
                    {
                        try
                        {
                            using (var varReader = new JsonTextReader(new StringReader(varText)) { DateParseHandling = DateParseHandling.None })
                                varAnswer = JToken.ReadFrom(varReader);
                        }
                        catch (JsonReaderException)
                        {
                            if (varResponse.IsSuccessStatusCode)
                                throw new MauticApiException((int)varResponse.StatusCode, "The server's answer is not JSON: " + varText, null);
                        }
                    }
                    if (!varResponse.IsSuccessStatusCode)
                        throw new MauticApiException((int)varResponse.StatusCode, pMethod + " " + pPath + " answered " + (int)varResponse.StatusCode + " " + varResponse.ReasonPhrase, Errors(varAnswer));
                    return varAnswer;
                }
            }
        }

        private static List<MauticError> Errors(JToken pAnswer)
        {
            var varErrors = new List<MauticError>();
            if (pAnswer is JObject varObject && varObject["errors"] is JArray varArray)
                foreach (JToken varItem in varArray)
                    varErrors.Add(new MauticError { Code = (int?)varItem["code"] ?? 0, Message = (string)varItem["message"] });
            return varErrors;
        }
    }
}

namespace MauticApiClient.Net.Objects
{
    /// <summary>One entry of the "errors" list a Mautic server answers with.</summary>
    public class MauticError
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>A call the server refused or failed (its HTTP status and the errors it gave).</summary>
    public class MauticApiException : Exception
    {
        public MauticApiException(int statusCode, string message, IList<MauticError> errors)
            : base(message)
        {
            StatusCode = statusCode;
            Errors = errors ?? new List<MauticError>();
        }

        public int StatusCode { get; }
        public IList<MauticError> Errors { get; }
    }
}
