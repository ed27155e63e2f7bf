// Stand-in for an external fiscal bookkeeping system (the customer's own ERP / fiscal system),
// which can't be had here: a plain-HTTP server on 127.0.0.1 that answers the bookkeeping query of
// srv.fiscal.io.clsConnectApi. The program reaches it through the address kept in the external
// system's row (ExtSyst.ApiUrl), which frmExtSystManager sets. A test gives it its login (User,
// Password) and the access keys it has booked (Booked); each answer is computed from them:
//   POST api/escrituracao/consulta  {"chaves": [...]} with HTTP Basic login
//        -> {"documentos": [{"chave": KEY, "escriturado": true|false}]}; 401 on a wrong login,
//           400 on a body without "chaves"
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.ExtSyst
{
    public sealed class ExtSystServer : LoopbackHttpServer
    {
        private readonly object _Sync = new object();

        public string User { get; set; } = "fiscal";
        public string Password { get; set; } = "fiscal";
        /// <summary>The access keys the system has booked.</summary>
        public HashSet<string> Booked { get; } = new HashSet<string>();
        /// <summary>The keys asked for, per call, in order.</summary>
        public List<string[]> Queries { get; } = new List<string[]>();

        public ExtSystServer(int port = 0) : base(port) { }

        protected override void Handle(HttpListenerContext pContext)
        {
            HttpListenerRequest varRequest = pContext.Request;
            string varPath = varRequest.Url.AbsolutePath.Trim('/');
            try
            {
                if (varRequest.HttpMethod != "POST" || varPath != "api/escrituracao/consulta")
                {
                    Answer(pContext, 404, "{\"erro\":\"not found\"}");
                    return;
                }

                string varExpected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
                if (varRequest.Headers["Authorization"] != varExpected)
                {
                    Answer(pContext, 401, "{\"erro\":\"login\"}");
                    return;
                }

                string varBody;
                using (var varReader = new StreamReader(varRequest.InputStream, Encoding.UTF8))
                    varBody = varReader.ReadToEnd();
                JArray varKeys = JObject.Parse(varBody)["chaves"] as JArray;
                if (varKeys == null)
                {
                    Answer(pContext, 400, "{\"erro\":\"chaves\"}");
                    return;
                }

                var varDocs = new JArray();
                lock (_Sync)
                {
                    Queries.Add(varKeys.Select(k => (string)k).ToArray());
                    foreach (string varKey in varKeys.Select(k => (string)k))
                        varDocs.Add(new JObject { ["chave"] = varKey, ["escriturado"] = Booked.Contains(varKey) });
                }
                Answer(pContext, 200, new JObject { ["documentos"] = varDocs }.ToString());
            }
            catch (Exception ex)
            {
                Answer(pContext, 500, new JObject { ["erro"] = ex.Message }.ToString());
            }
        }

        private static void Answer(HttpListenerContext pContext, int pStatus, string pJson)
        {
            byte[] varBytes = Encoding.UTF8.GetBytes(pJson);
            pContext.Response.StatusCode = pStatus;
            pContext.Response.ContentType = "application/json";
            pContext.Response.ContentLength64 = varBytes.Length;
            pContext.Response.OutputStream.Write(varBytes, 0, varBytes.Length);
            pContext.Response.Close();
        }
    }
}
