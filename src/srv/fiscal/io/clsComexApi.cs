/*
 * Opens a session on the Portal Único with a company's certificate and keeps its two tokens in
 * this instance, so every later client built by funcGetClient sends them; funcConnectAsync must
 * therefore run before any read. Reads then go through funcGetJsonAsync, which turns the portal's
 * status codes into null, an error message or parsed JSON, and clears IsConnected when the portal
 * refuses the tokens. funcGetDataByDocKeyLinkAsync turns an NF-e key into DU-E numbers, and
 * funcGetDataByDueKeyLinkAsync reads one DU-E and saves its header, items, remittance items and,
 * optionally, endorsement events. funcGetDataByNFeDueListScanAsync chains the two, reading every
 * DU-E the lookup returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;
using Newtonsoft.Json.Linq;
using srv.fiscal.io.Siscomex;

namespace srv.fiscal.io
{
    /// <summary>
    /// The DU-E API of the Portal Único (Siscomex): a session opened with the company's
    /// certificate (POST portal/api/autenticar, role IMPEXP; the portal answers the tokens
    /// "Set-Token" and "X-CSRF-Token" that every later call sends), the DU-E that cite an NF-e
    /// (GET due/api/ext/due?nota-fiscal=KEY, links ending in the DU-E's number) and a DU-E
    /// (GET due/api/ext/due/numero-da-due/NUM), kept as DueHeader, DueItem and DueItemRem rows. The
    /// portal's address is the registry setting "ComexApiUrl" (the government's otherwise).
    /// </summary>
    public class clsComexApi
    {
        /// <summary>A DU-E found for a company.</summary>
        public class clsDueObject
        {
            public FilialView Filial { get; set; }
            public string DueNum { get; set; }
        }

        /// <summary>
        /// Set only by a successful funcConnectAsync; while it is empty, funcGetClient adds neither
        /// the Authorization nor the CSRF header.
        /// </summary>
        private string _Token;
        private string _CsrfToken;
        private clsComexProfile _clsComexProfile;

        /// <summary>
        /// Set false at the start of each connect and again when a GET is refused with 401 or 403;
        /// set true only after the portal answers Set-Token.
        /// </summary>
        public bool IsConnected { get; set; }

        public static string funcGetPortalUrl()
        {
            string varUrl = clsFunction.funcGetValue(clsFunction.funcGetRegisterValue("ComexApiUrl"), "https://portalunico.siscomex.gov.br/");
            return varUrl.EndsWith("/") ? varUrl : varUrl + "/";
        }

        private HttpClient funcGetClient()
        {
            // A new handler and client for each call, so the current profile's certificate and
            // tokens apply; each caller disposes the client in a using block.
            var varHandler = new HttpClientHandler();
            if (_clsComexProfile?.Certificate != null) { varHandler.ClientCertificates.Add(_clsComexProfile.Certificate); }
            var varClient = new HttpClient(varHandler) { BaseAddress = new Uri(funcGetPortalUrl()), Timeout = TimeSpan.FromSeconds(60) };
            // The authenticate request is sent while the tokens are still null, so it goes out
            // with the certificate alone.
            if (!clsFunction.IsEmpty(_Token))
            {
                varClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", _Token);
                varClient.DefaultRequestHeaders.TryAddWithoutValidation("X-CSRF-Token", _CsrfToken);
            }
            return varClient;
        }

        /// <summary>Opens the session with the profile's certificate; a refusal is an authentication error.</summary>
        public async Task<clsReturn> funcConnectAsync(clsComexProfile pclsComexProfile)
        {
            clsReturn varclsReturn = new clsReturn();
            // The old tokens and state are cleared before the attempt, so a failed connect leaves
            // no session of the earlier profile behind.
            IsConnected = false;
            _Token = _CsrfToken = null;
            // The profile is stored before funcGetClient runs, because that method reads the
            // certificate from it.
            _clsComexProfile = pclsComexProfile;
            try
            {
                using (HttpClient varClient = funcGetClient())
                using (var varRequest = new HttpRequestMessage(HttpMethod.Post, "portal/api/autenticar"))
                {
                    varRequest.Headers.TryAddWithoutValidation("Role-Type", "IMPEXP");
                    varRequest.Headers.TryAddWithoutValidation("X-Certificate-Serial", pclsComexProfile?.CrtSerial);
                    varRequest.Headers.TryAddWithoutValidation("X-Certificate-Cnpj", pclsComexProfile?.CNPJ);
                    using (HttpResponseMessage varResponse = await varClient.SendAsync(varRequest))
                    {
                        // A success status that lacks the Set-Token header also counts as a
                        // refusal; the status number and body go into the message.
                        if (!varResponse.IsSuccessStatusCode || !varResponse.Headers.Contains("Set-Token"))
                        {
                            varclsReturn.AddMessage(new clsMessage("E", "0401", "Falha na Autenticação no Portal Único com o certificado " + pclsComexProfile?.CrtSerial + ": " + (int)varResponse.StatusCode + " " + await varResponse.Content.ReadAsStringAsync()));
                            return varclsReturn;
                        }
                        _Token = varResponse.Headers.GetValues("Set-Token").First();
                        // The CSRF token is optional: when the header is absent an empty string is
                        // kept and still sent.
                        _CsrfToken = varResponse.Headers.TryGetValues("X-CSRF-Token", out IEnumerable<string> varCsrf) ? varCsrf.First() : string.Empty;
                        IsConnected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A network or TLS failure lands here with code 9999, and IsConnected stays false.
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Portal Único indisponível: " + ex.Message, ex));
            }
            return varclsReturn;
        }

        /// <summary>The portal's JSON answer to a GET; null for "not found"; an error in the result otherwise.</summary>
        private async Task<JToken> funcGetJsonAsync(string pPath, clsReturn pclsReturn)
        {
            using (HttpClient varClient = funcGetClient())
            using (HttpResponseMessage varResponse = await varClient.GetAsync(pPath))
            {
                // The body is read before the status checks so that it can be quoted in the error
                // messages.
                string varText = await varResponse.Content.ReadAsStringAsync();
                // Not found gives null with no message; callers decide what that means: an empty
                // list for the link lookup, a warning for a DU-E read.
                if (varResponse.StatusCode == HttpStatusCode.NotFound) { return null; }
                if (varResponse.StatusCode == HttpStatusCode.Unauthorized || varResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    // A refused token marks the session as lost; a new funcConnectAsync is needed
                    // to get fresh tokens.
                    IsConnected = false;
                    pclsReturn.AddMessage(new clsMessage("E", "0401", "Falha na Autenticação no Portal Único: " + varText));
                    return null;
                }
                if (!varResponse.IsSuccessStatusCode)
                {
                    // Any other failure uses the HTTP status number as the message code, for
                    // example 500 becomes "500".
                    pclsReturn.AddMessage(new clsMessage("E", ((int)varResponse.StatusCode).ToString(), "Portal Único: " + varText));
                    return null;
                }
                // A body that is not JSON makes Parse throw, which the callers' catch turns into
                // an exception in the result.
                return JToken.Parse(varText);
            }
        }

        /// <summary>The DU-E that cite the NF-e (value "Object": List of clsDueObject of the company).</summary>
        public async Task<clsReturn> funcGetDataByDocKeyLinkAsync(FilialView pFilial, string pDocKey)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                JToken varLinks = await funcGetJsonAsync("due/api/ext/due?nota-fiscal=" + Uri.EscapeDataString(clsFunction.funcGetValue(pDocKey)), varclsReturn);
                // Each link's last path segment is taken as the DU-E number: "…/due/ABC/" loses
                // the trailing slash and yields "ABC". Empty segments are dropped, duplicates are
                // removed, and an answer that is not an array (null on 404 or error) yields an
                // empty list.
                List<clsDueObject> varList = (varLinks as JArray ?? new JArray())
                    .Select(r => ((string)r["href"] ?? string.Empty).TrimEnd('/').Split('/').Last())
                    .Where(r => !clsFunction.IsEmpty(r)).Distinct()
                    .Select(r => new clsDueObject { Filial = pFilial, DueNum = r }).ToList();
                varclsReturn.AddValue(new clsValue("Object", varList));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Reads the DU-E and keeps it for the company: its header, its items with the export NF-e
        /// item each declares and the remittance items each exports. With pWithEvents an endorsed
        /// DU-E also keeps, for each remittance item, the endorsement (Event790700) the SEFAZ gives
        /// the remittance NF-e. A DU-E the portal doesn't know is a warning.
        /// </summary>
        public async Task<clsReturn> funcGetDataByDueKeyLinkAsync(FilialView pFilial, string pDueNum, bool pWithEvents)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                JToken varDue = await funcGetJsonAsync("due/api/ext/due/numero-da-due/" + Uri.EscapeDataString(clsFunction.funcGetValue(pDueNum)), varclsReturn);
                // An error is checked before the null test, so a refused or failed call is not
                // reported as "not found".
                if (varclsReturn.HasError) { return varclsReturn; }
                if (varDue == null)
                {
                    varclsReturn.AddMessage(new clsMessage("W", "0404", "DU-E " + pDueNum + " não encontrada no Portal Único."));
                    return varclsReturn;
                }

                // The number the portal returns, not pDueNum, keys the header, the items, the
                // remittance items and the events.
                string varNum = (string)varDue["numero"];
                await new clsDataDueHeader().funcSaveAsync(new DueHeader
                {
                    Filial = pFilial.CNPJ,
                    Num = varNum,
                    Chave = (string)varDue["chaveDeAcesso"],
                    Status = (string)varDue["situacao"],
                    Canal = (string)varDue["canal"],
                    PaisDestName = (string)varDue.SelectToken("paisImportador.nome"),
                    TipoDoc = (string)varDue["tipoDocumentoFiscal"],
                    DataDue = (string)varDue["dataDeRegistro"],
                    DataAverb = (string)varDue["dataDeAverbacao"],
                    NatOper = (string)varDue["naturezaDaOperacao"],
                    ConEmbNum = (string)varDue.SelectToken("conhecimento.numero"),
                    ConEmbTipo = (string)varDue.SelectToken("conhecimento.tipo"),
                    ConEmbData = (string)varDue.SelectToken("conhecimento.data"),
                    LpcoStat = (string)varDue["situacaoLpco"],
                    HasDossie = ((varDue["dossies"] as JArray)?.Count ?? 0) > 0 ? "X" : string.Empty,
                    TipoDocTrans = (string)varDue.SelectToken("conhecimento.tipoDocumento"),
                    ViaTransCode = (string)varDue["viaDeTransporte"]
                });

                var varItemList = new List<DueItem>();
                var varItemRemList = new List<DueItemRem>();
                // A DU-E without "itens" iterates an empty array, so only its header and empty
                // item lists are saved.
                foreach (JToken varItem in varDue["itens"] ?? new JArray())
                {
                    string varItemNum = (string)varItem["numero"];
                    varItemList.Add(new DueItem { Filial = pFilial.CNPJ, Num = varNum, Item = varItemNum, ExpNFe = (string)varItem.SelectToken("notaFiscal.chaveDeAcesso"), ExpNFeItem = (string)varItem.SelectToken("notaFiscal.item") });
                    foreach (JToken varRem in varItem["notasDeRemessa"] ?? new JArray())
                    {
                        var varItemRem = new DueItemRem { Filial = pFilial.CNPJ, Num = varNum, Item = varItemNum, RemNFe = (string)varRem["chaveDeAcesso"], RemNFeItem = (string)varRem["item"], RemNFeItemQuant = (string)varRem["quantidade"] };
                        varItemRemList.Add(varItemRem);
                        // Events are written only for an endorsed DU-E (it has a dataDeAverbacao),
                        // one per remittance item, each with event type 790700 and sequence "1",
                        // inserted while the loop runs.
                        if (pWithEvents && !clsFunction.IsEmpty((string)varDue["dataDeAverbacao"]))
                        {
                            new clsDataEvent790700().funcInsert(new Event790700
                            {
                                Chave = varItemRem.RemNFe, tpEvento = "790700", nSeqEvento = "1", nDue = varNum, nItem = varItemRem.RemNFeItem, nItemDue = varItemNum,
                                qItem = varItemRem.RemNFeItemQuant, dtEmbarque = (string)varDue["dataDeEmbarque"], dtAverbacao = (string)varDue["dataDeAverbacao"]
                            });
                        }
                    }
                }
                // Both lists are saved only after the loops finish, with the company and DU-E
                // number passed alongside the rows.
                await new clsDataDueItem().funcSaveListAsync(pFilial.CNPJ, varNum, varItemList);
                await new clsDataDueItemRem().funcSaveListAsync(pFilial.CNPJ, varNum, varItemRemList);
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>Reads and keeps every DU-E that cites the remittance NF-e, with the endorsements of its items.</summary>
        public async Task<clsReturn> funcGetDataByNFeDueListScanAsync(FilialView pFilial, string pDocKey)
        {
            // The link lookup's result object becomes the returned one, so its "Object" value and
            // messages stay in it, and each DU-E read's result is appended with AddRange.
            clsReturn varclsReturn = await funcGetDataByDocKeyLinkAsync(pFilial, pDocKey);
            // When the result holds no list, the fallback empty list makes the loop run zero
            // times.
            foreach (clsDueObject varDue in varclsReturn.GetObject<List<clsDueObject>>("Object") ?? new List<clsDueObject>())
            {
                varclsReturn.AddRange(await funcGetDataByDueKeyLinkAsync(pFilial, varDue.DueNum, true));
            }
            return varclsReturn;
        }
    }
}
