// Stand-in for the Portal Único (Siscomex) DU-E API of the Brazilian government, which can't be had
// here: a plain-HTTP server on 127.0.0.1 that answers the calls of srv.fiscal.io.clsComexApi, which
// reaches it through the registry setting "ComexApiUrl". A test gives it the DU-E (Dues) and the
// companies that may open a session (Companies); each answer is computed from them:
//   POST portal/api/autenticar            role IMPEXP and a known company: tokens in the headers
//                                         "Set-Token" and "X-CSRF-Token"; else 401 / 403
//   GET  due/api/ext/due?nota-fiscal=KEY  links to the DU-E that cite the NF-e (as export NF-e or
//                                         as remittance) and the session's company may see
//   GET  due/api/ext/due/numero-da-due/N  the DU-E as JSON; 404 when unknown or not the company's
//   GET  due/consulta?numero=N, lpco/consulta?due=N   a small HTML page of the DU-E
// The real portal tells the company by the TLS client certificate; on plain HTTP the client names
// it in the header "X-Certificate-Cnpj". A company sees the DU-E it declared and those that export
// its remittances (the CNPJ in the remittance's access key).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.ComexPortal
{
    public sealed class ComexPortalServer : LoopbackHttpServer
    {
        public sealed class Remittance
        {
            public string Key;
            public string Item;
            public decimal Quantity;
        }

        public sealed class DueItemRecord
        {
            public string Number;
            public string ExportKey;
            public string ExportItem;
            public List<Remittance> Remittances = new List<Remittance>();
        }

        public sealed class DueRecord
        {
            public string Number;
            public string Key;
            public string Declarant;
            public string Situation;
            public string Channel;
            public string Country;
            public string FiscalDocType;
            public string Nature;
            public string Way;
            public string Registered;
            public string Shipped;
            public string Endorsed;
            public string BillNumber;
            public string BillType;
            public string BillDate;
            public string BillDocType;
            public string LpcoSituation;
            public int Dossiers;
            public List<DueItemRecord> Items = new List<DueItemRecord>();
        }

        private readonly object _Sync = new object();
        private readonly Dictionary<string, string> _Sessions = new Dictionary<string, string>();

        public List<DueRecord> Dues { get; } = new List<DueRecord>();
        public List<string> Companies { get; } = new List<string>();
        /// <summary>The calls received, "METHOD path?query", in order.</summary>
        public List<string> Calls { get; } = new List<string>();

        public ComexPortalServer(int port = 0) : base(port) { }

        protected override void Handle(HttpListenerContext pContext)
        {
            HttpListenerRequest varRequest = pContext.Request;
            string varPath = varRequest.Url.AbsolutePath.Trim('/');
            lock (_Sync) { Calls.Add(varRequest.HttpMethod + " " + varPath + varRequest.Url.Query); }
            try
            {
                if (varRequest.HttpMethod == "POST" && varPath == "portal/api/autenticar")
                {
                    Authenticate(pContext);
                    return;
                }
                if (varPath == "due/consulta" || varPath == "lpco/consulta")
                {
                    DueRecord varDue = Find(varRequest.QueryString["numero"] ?? varRequest.QueryString["due"]);
                    Reply(pContext, varDue == null ? 404 : 200, "text/html; charset=utf-8", varDue == null ? "<html><body>DU-E não encontrada</body></html>"
                        : "<html><body><h1>DU-E " + WebUtility.HtmlEncode(varDue.Number) + "</h1><p>" + WebUtility.HtmlEncode(varPath == "lpco/consulta" ? "LPCO: " + varDue.LpcoSituation : varDue.Situation + " / " + varDue.Channel) + "</p></body></html>");
                    return;
                }
                string varCompany;
                lock (_Sync) { _Sessions.TryGetValue(varRequest.Headers["Authorization"] ?? string.Empty, out varCompany); }
                // Sessions here last as long as the server and never expire, and the X-CSRF-Token
                // only has to be present, not equal to the one handed out at sign-in, whereas the
                // Portal Único lets the tokens of a session expire.
                if (varCompany == null || string.IsNullOrEmpty(varRequest.Headers["X-CSRF-Token"]))
                {
                    Reply(pContext, 401, "text/plain", "Token de acesso inválido ou expirado");
                    return;
                }
                if (varRequest.HttpMethod == "GET" && varPath == "due/api/ext/due")
                {
                    string varKey = varRequest.QueryString["nota-fiscal"] ?? string.Empty;
                    var varLinks = new JArray(Visible(varCompany)
                        .Where(d => d.Items.Any(i => i.ExportKey == varKey || i.Remittances.Any(r => r.Key == varKey)))
                        .Select(d => new JObject { ["rel"] = "due", ["href"] = BaseUrl + "due/api/ext/due/numero-da-due/" + d.Number }));
                    Reply(pContext, 200, "application/json", varLinks.ToString());
                    return;
                }
                const string varPrefix = "due/api/ext/due/numero-da-due/";
                if (varRequest.HttpMethod == "GET" && varPath.StartsWith(varPrefix))
                {
                    DueRecord varDue = Visible(varCompany).FirstOrDefault(d => d.Number == varPath.Substring(varPrefix.Length));
                    Reply(pContext, varDue == null ? 404 : 200, "application/json", varDue == null ? "{\"message\":\"DU-E não encontrada\"}" : ToJson(varDue).ToString());
                    return;
                }
                Reply(pContext, 404, "text/plain", "Recurso não encontrado");
            }
            catch (Exception ex)
            {
                Reply(pContext, 500, "text/plain", ex.Message);
            }
        }

        private void Authenticate(HttpListenerContext pContext)
        {
            string varCompany = pContext.Request.Headers["X-Certificate-Cnpj"] ?? string.Empty;
            if (pContext.Request.Headers["Role-Type"] != "IMPEXP")
            {
                Reply(pContext, 403, "text/plain", "Perfil não autorizado");
                return;
            }
            bool varKnown;
            lock (_Sync) { varKnown = Companies.Contains(varCompany); }
            if (!varKnown)
            {
                Reply(pContext, 401, "text/plain", "Certificado não habilitado no Portal Único");
                return;
            }
            string varToken = Guid.NewGuid().ToString("N");
            lock (_Sync) { _Sessions[varToken] = varCompany; }
            pContext.Response.Headers["Set-Token"] = varToken;
            pContext.Response.Headers["X-CSRF-Token"] = Guid.NewGuid().ToString("N");
            Reply(pContext, 200, "text/plain", string.Empty);
        }

        private List<DueRecord> Visible(string pCompany)
        {
            lock (_Sync)
            {
                return Dues.Where(d => d.Declarant == pCompany || d.Items.Any(i => i.Remittances.Any(r => r.Key != null && r.Key.Length >= 20 && r.Key.Substring(6, 14) == pCompany))).ToList();
            }
        }

        private DueRecord Find(string pNumber)
        {
            lock (_Sync) { return Dues.FirstOrDefault(d => d.Number == pNumber); }
        }

        private static JObject ToJson(DueRecord pDue)
        {
            return new JObject
            {
                ["numero"] = pDue.Number, ["chaveDeAcesso"] = pDue.Key, ["situacao"] = pDue.Situation, ["canal"] = pDue.Channel,
                ["paisImportador"] = new JObject { ["nome"] = pDue.Country }, ["tipoDocumentoFiscal"] = pDue.FiscalDocType,
                ["naturezaDaOperacao"] = pDue.Nature, ["viaDeTransporte"] = pDue.Way, ["dataDeRegistro"] = pDue.Registered,
                ["dataDeEmbarque"] = pDue.Shipped, ["dataDeAverbacao"] = pDue.Endorsed, ["situacaoLpco"] = pDue.LpcoSituation,
                ["conhecimento"] = new JObject { ["numero"] = pDue.BillNumber, ["tipo"] = pDue.BillType, ["data"] = pDue.BillDate, ["tipoDocumento"] = pDue.BillDocType },
                ["dossies"] = new JArray(Enumerable.Range(1, pDue.Dossiers).Select(n => new JObject { ["numero"] = n })),
                ["itens"] = new JArray(pDue.Items.Select(i => new JObject
                {
                    ["numero"] = i.Number,
                    ["notaFiscal"] = new JObject { ["chaveDeAcesso"] = i.ExportKey, ["item"] = i.ExportItem },
                    ["notasDeRemessa"] = new JArray(i.Remittances.Select(r => new JObject { ["chaveDeAcesso"] = r.Key, ["item"] = r.Item, ["quantidade"] = r.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture) }))
                }))
            };
        }

        private static void Reply(HttpListenerContext pContext, int pStatus, string pContentType, string pText)
        {
            byte[] varBody = new UTF8Encoding(false).GetBytes(pText);
            pContext.Response.StatusCode = pStatus;
            pContext.Response.ContentType = pContentType;
            pContext.Response.ContentLength64 = varBody.Length;
            pContext.Response.OutputStream.Write(varBody, 0, varBody.Length);
            pContext.Response.Close();
        }
    }
}
