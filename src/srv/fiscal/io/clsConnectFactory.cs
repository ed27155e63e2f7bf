/*
 * Picks, by an external system's connection type, the object that checks documents against that
 * system; for type "API" it asks the system's web API which access keys are booked. funcGetClass
 * gives a clsConnectApi for that type and null otherwise. funcExecuteAsync sends one POST with the
 * distinct keys, and funcSetBooked turns each answered item into an insert or a delete of the
 * DOC_FISCAL_BOOKED status row of every matching document. Failures come back as "E" messages in
 * the returned clsReturn instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;
using Newtonsoft.Json.Linq;

namespace srv.fiscal.io
{
    /// <summary>A connection to an external system: checks the documents against it.</summary>
    public interface intConnectType
    {
        Task<clsReturn> funcExecuteAsync(List<Document> pDocList);
    }

    /// <summary>
    /// Gives the connection class of an external system by its ConnType; null for a type it
    /// does not know.
    /// </summary>
    public class clsConnectFactory
    {
        public const string consConnTypeApi = "API";

        public intConnectType funcGetClass(ExtSyst pclsExtSyst, clsTraceService pclsTracer)
        {
            // A null system gives null just as an unknown type does, so callers must check the
            // result before calling funcExecuteAsync.
            if (pclsExtSyst != null && clsFunction.IsEqual(pclsExtSyst.ConnType, consConnTypeApi, true))
            {
                return new clsConnectApi(pclsExtSyst, pclsTracer);
            }

            return null;
        }
    }

    /// <summary>
    /// The bookkeeping query of an external system's web API: posts the documents' access keys
    /// ({"chaves": [...]}) to ApiUrl + "api/escrituracao/consulta" with the system's login (HTTP
    /// Basic) and reads {"documentos": [{"chave", "escriturado"}]}. A document the system has
    /// booked gets the DOC_FISCAL_BOOKED status; one it has not loses it.
    /// </summary>
    public class clsConnectApi : intConnectType
    {
        public const string consApiService = "api/escrituracao/consulta";

        private readonly ExtSyst _clsExtSyst;
        private readonly clsTraceService _clsTracer;

        public clsConnectApi(ExtSyst pclsExtSyst, clsTraceService pclsTracer)
        {
            _clsExtSyst = pclsExtSyst;
            _clsTracer = pclsTracer;
        }

        public async Task<clsReturn> funcExecuteAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            string varSource = "Sistema Externo " + _clsExtSyst.Name;

            // This is checked before the list, so a system without ApiUrl reports 9001 even for an
            // empty document list.
            if (clsFunction.IsEmpty(_clsExtSyst.ApiUrl))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9001", $"{_clsExtSyst.Name} : endereço da API não informado."));
                return varclsReturn;
            }

            // A null or empty list gives an empty result, and no request is sent.
            if (pDocList == null || pDocList.Count == 0)
            {
                return varclsReturn;
            }

            try
            {
                string varUrl = _clsExtSyst.ApiUrl.TrimEnd('/') + "/" + consApiService;
                _clsTracer?.funcTrace("ExtSyst-" + _clsExtSyst.ID, varSource, "-> Consulta de " + pDocList.Count + " documentos em " + varUrl);

                // Distinct sends each key once even when several documents share it; funcSetBooked
                // later applies the answer to all of them.
                JObject varBody = new JObject { ["chaves"] = new JArray(pDocList.Select(r => r.Chave).Distinct()) };

                // A request that runs past 60 seconds throws inside the try and ends as message
                // 9003.
                using (HttpClient varClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
                using (HttpRequestMessage varRequest = new HttpRequestMessage(HttpMethod.Post, varUrl))
                {
                    // The HTTP Basic credentials are the base64 of the UTF-8 text "user:password",
                    // built from the system's ApiUser and ApiPassword.
                    string varLogin = Convert.ToBase64String(Encoding.UTF8.GetBytes(clsFunction.funcGetValue(_clsExtSyst.ApiUser) + ":" + clsFunction.funcGetValue(_clsExtSyst.ApiPassword)));
                    varRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", varLogin);
                    varRequest.Content = new StringContent(varBody.ToString(), Encoding.UTF8, "application/json");

                    using (HttpResponseMessage varResponse = await varClient.SendAsync(varRequest))
                    {
                        // The body is read before the status check so that a refused call can
                        // trace what the server said.
                        string varText = await varResponse.Content.ReadAsStringAsync();
                        if (!varResponse.IsSuccessStatusCode)
                        {
                            _clsTracer?.funcTrace("ExtSyst-" + _clsExtSyst.ID, varSource, "-> Erro HTTP " + (int)varResponse.StatusCode + " " + varText);
                            varclsReturn.AddMessage(new clsMessage("E", "9002", $"{_clsExtSyst.Name} : consulta recusada ({(int)varResponse.StatusCode} {varResponse.ReasonPhrase})."));
                            return varclsReturn;
                        }

                        // A body that is not JSON makes Parse throw, which gives 9003; a body
                        // without a "documentos" array passes null, which changes no status.
                        funcSetBooked(pDocList, JObject.Parse(varText)["documentos"] as JArray);
                    }
                }
            }
            catch (Exception ex)
            {
                _clsTracer?.funcTrace("ExtSyst-" + _clsExtSyst.ID, varSource, "-> Erro " + ex.Message);
                varclsReturn.AddMessage(new clsMessage("E", "9003", $"{_clsExtSyst.Name} : erro na consulta de escrituração. " + ex.Message, ex));
            }

            return varclsReturn;
        }

        private void funcSetBooked(List<Document> pDocList, JArray pAnswer)
        {
            clsDataDocStatus varclsDataDocStat = new clsDataDocStatus();

            // Only keys present in the answer are touched; a document the answer leaves out keeps
            // its status as it was.
            foreach (JToken varItem in pAnswer ?? new JArray())
            {
                string varChave = (string)varItem["chave"];
                // A missing or null "escriturado" counts as not booked, so it removes an existing
                // booked status.
                bool varIsBooked = (bool?)varItem["escriturado"] ?? false;

                foreach (Document varDoc in pDocList.Where(r => clsFunction.IsEqual(r.Chave, varChave)))
                {
                    // The status row is looked up by company and key, so documents with the same
                    // key in different companies each get their own row.
                    DocStatus varStatus = varclsDataDocStat.funcGetItemByKey(varDoc.Filial, varDoc.Chave, clsAbsAnalizer.consDOC_FISCAL_BOOKED);
                    // The row is inserted only when absent and deleted only when present, so
                    // repeating the same answer changes nothing.
                    if (varIsBooked && varStatus == null)
                    {
                        varclsDataDocStat.funcInsert(new DocStatus { Filial = varDoc.Filial, Chave = varDoc.Chave, Status = clsAbsAnalizer.consDOC_FISCAL_BOOKED, Reason = _clsExtSyst.Name });
                    }
                    else if (!varIsBooked && varStatus != null)
                    {
                        varclsDataDocStat.funcDelete(varStatus);
                    }
                }
            }
        }
    }
}
