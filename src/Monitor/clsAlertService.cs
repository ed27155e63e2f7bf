/*
 * Keeps the local alert table and the server's alert list in step for the configured contact.
 * funcSync first uploads every local alert, converted to AlertModel by funcGetData, through
 * funcSave. It then downloads the list for this installation's soft ext id and contact id with
 * funcGet. Finally funcSaveLocalData upserts each remote alert by CndId and deletes local rows the
 * server no longer returns. Each step reports through a clsReturn; an error message from one step
 * stops the rest, and exceptions become code 9999 error messages instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Limilabs.Proxy;
using Newtonsoft.Json;

namespace Monitor
{
    public class clsAlertService : clsFiscalApi
    {
        /// <summary>
        /// Used by funcSaveLocalData for lookups, inserts, updates and deletes; funcGetData reads
        /// through its own new clsDataAlert instead.
        /// </summary>
        private Monitor.clsDataAlert varclsDataAlert = new Monitor.clsDataAlert();
        /// <summary>
        /// Appended to consUrlBasePublic from clsFiscalApi; both list calls then add "/list/", and
        /// the GET also adds the soft ext id and contact id.
        /// </summary>
        private const string consApiService = "v1/alert";
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        public clsReturn funcSync()
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                Configuration varConfiguration = _clsDataConfig.funcGetItemByKey();

                // Without a ContactId no GET URL can be built, so nothing is sent and the caller
                // gets an empty clsReturn with no messages and no error.
                if (string.IsNullOrEmpty(varConfiguration.ContactId))
                {
                    return functionReturn;
                }

                List<AlertModel> varList = funcGetData();
                string varSoftExtId = Monitor.clsFunction.funcGetSoftExtId();

                // Executar POST
                functionReturn = funcSave(varList);

                // The upload must come before the download because funcSaveLocalData overwrites
                // CndDisplays and the other fields with the server's values; reading first would
                // replace local display counts before they were sent. A failed upload also skips
                // the download, so local data stays as it was.
                if (functionReturn.HasError) return functionReturn;

                // Executar GET
                functionReturn = funcGet(varSoftExtId, varConfiguration.ContactId);

                if (functionReturn.HasError)
                {
                    return functionReturn;
                }

                // Obter o objeto de retorno da pesquisa
                Object varObjectReturn = functionReturn.GetObject("Object");

                // funcGet stores no "Object" value when the server answers NotFound, so that case
                // ends here with only a success message, and local alerts are neither updated nor
                // deleted.
                if (varObjectReturn == null)
                {
                    return functionReturn;
                }

                // Atualizar dados locais
                functionReturn = funcSaveLocalData((List<AlertModel>)varObjectReturn);
            }
            catch (Exception ex)
            {
                // Also catches failures outside the helpers' own handlers, such as a non-numeric
                // AltHeight string in funcGetData, which Convert.ToInt32 rejects with a
                // FormatException.
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        private clsReturn funcSave(List<AlertModel> pObjectList)
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                // An empty local list sends nothing and returns without messages, so funcSync
                // still goes on to download the server's list.
                if (pObjectList.Count == 0) return functionReturn;

                HttpClient varclientSend = funcGetHttpClient();

                if (varclientSend == null) return functionReturn;

                string varToSend = JsonConvert.SerializeObject(pObjectList);
                StringContent varContent = new StringContent(varToSend, Encoding.UTF8, "application/json");

                HttpResponseMessage varResponseReceive = new HttpResponseMessage();
                string varconsApiService = consUrlBasePublic + consApiService;
                // The whole list goes in one PutAsync to the "/list/" URL; .Result blocks the
                // calling thread until the response arrives.
                varResponseReceive = varclientSend.PutAsync(varconsApiService + "/list/", varContent).Result;

                string varHTTPStatus = varResponseReceive.StatusCode.ToString();
                // StatusCode.ToString() gives the enum name, for example "OK" or "NotFound", which
                // becomes the message code, while GetStatusDescription turns the number, e.g. 500,
                // into its standard reason phrase. On failure a second message records the URL and
                // the exact JSON sent.
                string varHTTPDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponseReceive.StatusCode));

                if (!varResponseReceive.IsSuccessStatusCode)
                {
                    functionReturn.AddMessage(new clsMessage("E", varHTTPStatus, varHTTPDescription, null));
                    functionReturn.AddMessage(new clsMessage("E", "9999", "Metodo PutAsync -> " + varconsApiService + "/list/" + Environment.NewLine + varToSend, null));

                    return functionReturn;
                }

                functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));
                return functionReturn;

            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        public clsReturn funcGet(string pSoftExtId, string pCntId)
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                HttpClient varclientSend = funcGetHttpClient();

                if (varclientSend == null) return functionReturn;

                HttpResponseMessage varResponseReceive = new HttpResponseMessage();
                string varconsApiService = consUrlBasePublic + consApiService;
                varResponseReceive = varclientSend.GetAsync(varconsApiService + "/list/" + pSoftExtId + "/" + pCntId).Result;

                string varHTTPStatus = varResponseReceive.StatusCode.ToString();
                string varHTTPDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponseReceive.StatusCode));

                // A 404 is not treated as an error: it adds a success message and returns without
                // an "Object" value, which funcSync reads as nothing to store. The enum name
                // "NotFound" is upper-cased to "NOTFOUND" before the comparison.
                if (varHTTPStatus.ToUpper().Equals("NOTFOUND"))
                {
                    functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                    return functionReturn;
                }
                if (!varResponseReceive.IsSuccessStatusCode)
                {
                    functionReturn.AddMessage(new clsMessage("E", varHTTPStatus, varHTTPDescription, null));
                    functionReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varconsApiService + "/list/" + pSoftExtId + "/" + pCntId, null));

                    return functionReturn;
                }

                functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                // The body must be a JSON array of AlertModel; malformed JSON throws and is
                // reported below as a 9999 error.
                var varObjectReturn = JsonConvert.DeserializeObject<List<AlertModel>>(varResponseReceive.Content.ReadAsStringAsync().Result);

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
        /// Works in two passes: upsert each remote alert by CndId, then delete every local alert
        /// whose CndId is absent from pObjectList. An empty list therefore removes all local
        /// alerts. If a call throws partway through, rows already written stay and the delete pass
        /// is skipped.
        /// </summary>
        public clsReturn funcSaveLocalData(List<AlertModel> pObjectList)
        {
            clsReturn functionReturn = new clsReturn();

            bool varNew = false;

            try
            {
                foreach (AlertModel varMessageRemote in pObjectList)
                {
                    varNew = false;

                    Alert varMessage = varclsDataAlert.funcGetItemByKey(varMessageRemote.CndId);
                    if (varMessage == null)
                    {
                        varMessage = new Alert();
                        varNew = true;
                    }

                    varMessage.CndId = varMessageRemote.CndId;
                    varMessage.AltPageUrl = varMessageRemote.AltPageUrl;
                    // Local storage keeps the counters as strings; e.g. AltHeight 250 is stored as
                    // "250", and funcGetData converts it back with Convert.ToInt32.
                    varMessage.AltHeight = varMessageRemote.AltHeight.ToString();
                    varMessage.AltTimes = varMessageRemote.AltTimes.ToString();
                    varMessage.CndDisplays = varMessageRemote.CndDisplays.ToString();
                    varMessage.AltBeginDate = varMessageRemote.AltBeginDate;
                    varMessage.AltEndDate = varMessageRemote.AltEndDate;

                    if (varNew)
                    {
                        varclsDataAlert.funcInsert(varMessage);
                    }
                    else
                    {
                        varclsDataAlert.funcUpdate(varMessage);
                    }
                }

                List<Alert> varMessages = varclsDataAlert.funcGetList();

                foreach (Alert varAlertItem in varMessages)
                {
                    // Matching uses a case-sensitive string Equals, so ids that differ only in
                    // case count as different alerts.
                    if (!pObjectList.Any(r => r.CndId.Equals(varAlertItem.CndId)))
                    {
                        varclsDataAlert.funcDelete(varAlertItem);
                    }
                }

            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Builds the upload payload from every local alert, reversing the int-to-string conversion
        /// done in funcSaveLocalData; Convert.ToInt32 turns a null string into 0.
        /// </summary>
        private List<AlertModel> funcGetData()
        {
            List<Alert> varMessages = new clsDataAlert().funcGetList();
            List<AlertModel> outputClass = new List<AlertModel>();

            foreach (Alert varMessage in varMessages)
            {
                AlertModel varclsAlert = new AlertModel();

                varclsAlert.CndId = varMessage.CndId;
                varclsAlert.AltPageUrl = varMessage.AltPageUrl;
                varclsAlert.AltHeight = Convert.ToInt32(varMessage.AltHeight);
                varclsAlert.AltTimes = Convert.ToInt32(varMessage.AltTimes);
                varclsAlert.CndDisplays = Convert.ToInt32(varMessage.CndDisplays);
                varclsAlert.AltBeginDate = varMessage.AltBeginDate;
                varclsAlert.AltEndDate = varMessage.AltEndDate;

                outputClass.Add(varclsAlert);
            }

            return outputClass;
        }
    }

    /// <summary>
    /// Shape of one alert in both the PUT payload and the GET response; Newtonsoft.Json maps these
    /// property names as they stand, and the Display attributes only supply labels.
    /// </summary>
    public class AlertModel
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Código")]
        public string CndId { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "URL")]
        public string AltPageUrl { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Altura")]
        public int AltHeight { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Impressões Previstas")]
        public int AltTimes { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Impressões Realizadas")]
        public int CndDisplays { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Início")]
        public string AltBeginDate { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Fim")]
        public string AltEndDate { get; set; }
    }
}
