/*
 * Fetches the configured partner's details from the v1/partner endpoint and stores them in the
 * local configuration. funcSync reads PartnerCode, looks the partner up by that public key through
 * funcGet, and hands the PartnerModel to funcSaveLocalData, which overwrites the partner fields of
 * the configuration row. funcGet can also be called alone, as clsFiscalApiManager.funcGetPartner
 * does, to look up any key without saving.
 */
using System;
using System.Net.Http;
using Limilabs.Proxy;
using Newtonsoft.Json;

namespace Monitor
{
    public class clsPartnerService : clsFiscalApi
    {
        private const string consApiService = "v1/partner";
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        public clsReturn funcSync()
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                Configuration varConfiguration = _clsDataConfig.funcGetItemByKey();

                // Without a PartnerCode there is no key to look up; the method returns an empty
                // result and leaves the configuration untouched.
                if (string.IsNullOrEmpty(varConfiguration.PartnerCode))
                {
                    return functionReturn;
                }

                // Executar GET
                functionReturn = funcGet(varConfiguration.PartnerCode);

                if (functionReturn.HasError)
                {
                    return functionReturn;
                }

                // Obter o objeto de retorno da pesquisa
                Object varObjectReturn = functionReturn.GetObject("Object");

                // A NotFound reply leaves "Object" unset, so an unknown key ends the sync with a
                // success message and the stored partner data stays as it was.
                if (varObjectReturn == null)
                {
                    return functionReturn;
                }

                // Atualizar dados locais
                functionReturn = funcSaveLocalData((PartnerModel)varObjectReturn);
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        public System.Threading.Tasks.Task<clsReturn> funcGetAsync(string pPubKey) => System.Threading.Tasks.Task.Run(() => funcGet(pPubKey));
        public clsReturn funcGet(string pPubKey)
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                // An empty key returns before any request is made, with no messages.
                if (string.IsNullOrEmpty(pPubKey)) return functionReturn;

                HttpClient varclientSend = funcGetHttpClient();

                if (varclientSend == null) return functionReturn;

                string varconsApiService = consUrlBasePublic + consApiService;
                string varUrl = varconsApiService + "/publickey/" + pPubKey;

                HttpResponseMessage varResponseReceive = new HttpResponseMessage();
                varResponseReceive = varclientSend.GetAsync(varUrl).Result;

                string varHTTPStatus = varResponseReceive.StatusCode.ToString();
                string varHTTPDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponseReceive.StatusCode));

                // A 404 counts as success without a result; other non-2xx codes add the status and
                // the requested URL as error messages.
                if (varHTTPStatus.ToUpper().Equals("NOTFOUND"))
                {
                    functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                    return functionReturn;
                }
                if (!varResponseReceive.IsSuccessStatusCode)
                {
                    functionReturn.AddMessage(new clsMessage("E", varHTTPStatus, varHTTPDescription, null));
                    functionReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varUrl, null));

                    return functionReturn;
                }

                functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                var varObjectReturn = JsonConvert.DeserializeObject<PartnerModel>(varResponseReceive.Content.ReadAsStringAsync().Result);

                functionReturn.AddValue(new clsValue("Object", varObjectReturn));

                return functionReturn;
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// A null model, which Newtonsoft.Json returns for a JSON null body, leaves the
        /// configuration unchanged.
        /// </summary>
        public clsReturn funcSaveLocalData(PartnerModel pObject)
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                if (pObject == null) return functionReturn;

                Configuration varConfiguration = _clsDataConfig.funcGetItemByKey();

                // PartnerCode is replaced by the returned ParPubKey, so the next funcSync looks
                // the partner up by that key. ParId and ParIdent are not stored.
                varConfiguration.PartnerCode = pObject.ParPubKey;
                varConfiguration.PartnerName = pObject.ParName;
                varConfiguration.PartnerEmail = Monitor.clsFunction.funcFixEmail(pObject.ParEmail);
                varConfiguration.PartnerPhone = pObject.ParPhone;
                varConfiguration.PartnerSite = pObject.ParSite;
                varConfiguration.PartnerSecKey = pObject.ParSecKey;

                _clsDataConfig.funcUpdate(varConfiguration);
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
    }
    /// <summary>
    /// Target for deserialising the publickey response; Newtonsoft.Json matches JSON properties to
    /// these names.
    /// </summary>
    public class PartnerModel
    {
        public string ParId { get; set; }
        public string ParIdent { get; set; }
        public string ParName { get; set; }
        public string ParEmail { get; set; }
        public string ParPhone { get; set; }
        public string ParSite { get; set; }
        public string ParPubKey { get; set; }
        public string ParSecKey { get; set; }
    }
}
