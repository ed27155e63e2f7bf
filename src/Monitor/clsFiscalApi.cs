/*
 * Base for classes that call the fiscal API over HTTP with an OAuth client-credentials token. The
 * constructor sets process-wide ServicePointManager options and builds one proxied
 * HttpClientHandler. funcGetHttpClient then fetches a fresh token through funcGetTokenAsync and
 * returns a client that carries it as a Bearer header, or null when no token can be obtained.
 * Every client shares that handler, and the base addresses are read from the registry each time
 * they are accessed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Monitor
{
    public abstract class clsFiscalApi
    {
        /// <summary>
        /// Shared by the token request and by every client from funcGetHttpClient, so its proxy
        /// applies to all of them.
        /// </summary>
        protected HttpClientHandler _Handler;
        protected IWebProxy _WebProxy;
        protected clsDataConfig _clsDataConfig;

        /// <summary>The token server: the "ApiAuthUrl" setting of the registry, or the vendor's.</summary>
        protected static string consApiAuthSrv => clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("ApiAuthUrl"), "https://auth.service.example");
        protected const string consApiServer = "https://api.service.example";
        protected const string consApiScope = "api.service.example";
        protected const string consMonClientId = "<CLIENT_ID>";
        protected const string consMonPassword = "<CLIENT_SECRET>";

        /// <summary>
        /// Base addresses of the API's private and public services: the "ApiUrl" and
        /// "ApiUrlPublic" settings of the registry, so a run can point them at a stand-in; without
        /// them, the vendor's server.
        /// </summary>
        protected static string consApiURL => clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("ApiUrl"), consApiServer + "/");
        protected static string consUrlBasePublic => clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("ApiUrlPublic"), consApiServer + "/");

        /// <summary>
        /// Usa a diretiva da classe clsValidadeCertificatePolicy
        /// </summary>
        public clsFiscalApi()
        {
            _clsDataConfig = new clsDataConfig();

            // These ServicePointManager settings are global to the process, and each new instance
            // adds the callback again.
            ServicePointManager.ServerCertificateValidationCallback += clsValidadeCertificatePolicy.NotValidServerCertficate;           
            ServicePointManager.Expect100Continue = true;
            _Handler = new HttpClientHandler();
            _Handler.Proxy = clsWebProxy.funcGetWebProxy();
        }
        /// <summary>
        /// The date of the API's server: the Date header of its answer to the API's base address
        /// (whatever the answer's status); null when the answer carries none.
        /// </summary>
        public static async System.Threading.Tasks.Task<DateTimeOffset?> funcGetServerDateAsync()
        {
            // The method is static, so it cannot use _Handler and builds its own proxied handler;
            // errors from the request are not caught and reach the caller.
            using (HttpClient varClient = new HttpClient(new HttpClientHandler { Proxy = clsWebProxy.funcGetWebProxy() }))
            using (HttpResponseMessage varResponse = await varClient.GetAsync(consApiURL))
            {
                return varResponse.Headers.Date;
            }
        }

        protected HttpClient funcGetHttpClient()
        {
            try
            {
                // A token is requested on every call with no caching, so each client costs one
                // round trip to the token server.
                var vToken = funcGetTokenAsync();
                if (String.IsNullOrEmpty(vToken))
                    return null;

                var vHTTPClient = new HttpClient(_Handler);

                vHTTPClient.DefaultRequestHeaders.Add("Get", "application/json");
                vHTTPClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", vToken);

                return vHTTPClient;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs synchronously despite its name, blocking on .Result; a failed post, a non-JSON
        /// answer or one without access_token all give null, and a token that is present is
        /// returned as read.
        /// </summary>
        private string funcGetTokenAsync()
        {
            var vToken = String.Empty;
            try
            {
                var vHTTPClient = new HttpClient(_Handler);
                var vContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "client_credentials"),
                    new KeyValuePair<string, string>("scope", consApiScope),
                    new KeyValuePair<string, string>("client_id", consMonClientId),
                    new KeyValuePair<string, string>("client_secret", consMonPassword)
                });
                // The status of the answer is not checked; an error body simply fails the parse
                // below and yields null.
                var vResponse = vHTTPClient.PostAsync(consApiAuthSrv + "/connect/token", vContent).Result.Content.ReadAsStringAsync().Result;
                try
                {
                    vToken = JObject.Parse(vResponse)["access_token"].Value<string>();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
            return vToken;
        }
    }
}
