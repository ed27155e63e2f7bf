/*
 * Keeps the trial period of this installation in step with a remote API and copies its begin and
 * end dates into the local configuration. funcSync looks the trial up by install id and, if none
 * exists, may create one on the API, either when asked or when local dates already exist; when
 * asked and the API still gives nothing, it builds one locally. The HTTP helpers hand their
 * results to funcSync inside a clsReturn, whose value named "Object" carries the parsed
 * TrialModel. Exceptions raised inside funcSync and the HTTP helpers are caught and recorded as
 * messages rather than thrown.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace Monitor
{
    public class clsTrialService : clsFiscalApi
    {
        /// <summary>
        /// Path appended to the inherited base URL; funcGet adds /install/{id} after it.
        /// </summary>
        const string consApiService = "v1/trial";

        /// <summary>
        /// Runs funcSync on a thread-pool thread so a caller can await it.
        /// </summary>
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync(bool pRequestTrial = false) => System.Threading.Tasks.Task.Run(() => funcSync(pRequestTrial));
        public clsReturn funcSync(bool pRequestTrial = false) 
        {
            clsReturn rclsReturn = new clsReturn();

            try
            {
                //Verifica se tem o id em controle
                Configuration clsConfig = _clsDataConfig.funcGetItemByKey();
                // A 404 or a failed call leaves no Object value, so trial comes back null from
                // funcObjItem.
                rclsReturn = funcGet(clsConfig.InstallId);
                TrialModel trial = funcObjItem(rclsReturn);
                // Creates the trial remotely only when none was found and the caller asked for
                // one.
                if (trial == null & pRequestTrial)
                {
                    //Cria na API
                    trial = new TrialModel { InsId = clsConfig.InstallId };
                    rclsReturn = funcPost(trial);
                    trial = funcObjItem(rclsReturn);
                }

                // Even without a request, a trial already started locally is posted so the API
                // learns of it; the posted model carries only the install id, not the local dates.
                if (trial == null && !string.IsNullOrEmpty(clsConfig.TrialBeginDate))
                {
                    //Faz carga inicial do trial que esta no banco local
                    trial = new TrialModel { InsId = clsConfig.InstallId };
                    rclsReturn = funcPost(trial);
                    trial = funcObjItem(rclsReturn);
                }

                //Faz controle de trial local
                if (trial == null & pRequestTrial)
                {
                    // Messages from the API attempts are cleared before the local fallback
                    // supplies the trial.
                    rclsReturn.ClearMessages();
                    trial = funcGetLocalTrial();
                }

                // Whichever source supplied the trial, its dates overwrite the stored ones; with
                // no trial the stored dates stay as they were.
                if (trial != null)
                {
                    //Salva o controle local
                    clsConfig.TrialBeginDate = clsFunction.funcGetValue(trial.CotBeginDate);
                    clsConfig.TrialEndDate = clsFunction.funcGetValue(trial.CotEndDate);
                    new clsDataConfig().funcUpdate(clsConfig);
                }

                return rclsReturn;
            }
            catch (Exception err)
            {
                // Any exception becomes an error message with code 9999 holding the exception, and
                // the return built so far is still handed back.
                rclsReturn.AddMessage(new clsMessage("E", "9999", err.Message, err));
            }

            return rclsReturn;
        }

        /// <summary>
        /// Builds a trial without the API: stored dates win; otherwise it starts today and lasts
        /// the software's trial days, 30 by default. Example: with SoftTrial "15" the end is today
        /// plus 15 days, both written as yyyy-MM-dd.
        /// </summary>
        private TrialModel funcGetLocalTrial()
        {
            int pTrialValidDays = 30;

            Configuration clsConfig = _clsDataConfig.funcGetItemByKey();
            TrialModel trial = new TrialModel();

            //Pega as datas da local
            if (!string.IsNullOrEmpty(clsConfig.TrialBeginDate))
            {
                trial.CotBeginDate = clsConfig.TrialBeginDate;
            }
            if (!string.IsNullOrEmpty(clsConfig.TrialEndDate))
            {
                trial.CotEndDate = clsConfig.TrialEndDate;
            }
            
            //Verifica se ja tem a data na local
            if (!string.IsNullOrEmpty(trial.CotBeginDate))
            {
                return trial;
            }

            //Pega as informações locais
            Software software = new clsDataSoftware().funcGetItemByExtId(clsFunction.funcGetSoftExtId());
            if (software != null && !string.IsNullOrEmpty(software.SoftTrial)) 
            {
                pTrialValidDays = clsFunction.funcConvStrToInt(software.SoftTrial);
            }            

            //Não tem nada preenchido
            //Convencionado que 30 dias de inicio da base local
            trial.CotBeginDate = DateTime.Now.ToString("yyyy-MM-dd");
            trial.CotEndDate = DateTime.Now.AddDays(pTrialValidDays).ToString("yyyy-MM-dd");

            return trial;
        }

        /// <summary>
        /// Null when the return holds no Object value; otherwise the value is cast, so a value of
        /// another type throws here and is caught by funcSync.
        /// </summary>
        private TrialModel funcObjItem(clsReturn pclsReturn) 
        {
            object objReturn = pclsReturn.GetObject("Object");
            if (objReturn == null)
            {
                return null;
            }

            return (TrialModel)objReturn;
        }

        /// <summary>
        /// Posts the model as JSON to the trial path and parses the response body into a TrialModel
        /// stored under Object.
        /// </summary>
        private clsReturn funcPost(TrialModel pObject)
        {
            clsReturn rclsReturn = new clsReturn();

            //Cria os parametros
            try
            {
                HttpClient clienteHttp = funcGetHttpClient();
                // Without a client the return is empty, with no messages, which funcSync reads as
                // no trial.
                if (clienteHttp == null)
                {
                    return rclsReturn;
                }

                string jsonBody = JsonConvert.SerializeObject(pObject);
                var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                string baseURL = consApiURL + consApiService;

                HttpResponseMessage responseHttp = clienteHttp.PostAsync(baseURL, content).Result;
                string httpStatusCode = responseHttp.StatusCode.ToString();
                // httpStatusCode is the enum name, such as NotFound, while httpStatusMessage is
                // the description looked up from the numeric code.
                string httpStatusMessage = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(responseHttp.StatusCode));

                // A non-success status records the status and, as a second error, the URL together
                // with the JSON that was sent.
                if (!responseHttp.IsSuccessStatusCode)
                {
                    rclsReturn.AddMessage(new clsMessage("E", httpStatusCode, httpStatusMessage));
                    rclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + baseURL + Environment.NewLine + jsonBody));
                }

                //Pega os registros retornados
                rclsReturn.AddMessage(new clsMessage("S", httpStatusCode, httpStatusMessage));
                TrialModel objRetorno = JsonConvert.DeserializeObject<TrialModel>(responseHttp.Content.ReadAsStringAsync().Result);
                rclsReturn.AddValue(new clsValue("Object", objRetorno));
                
                return rclsReturn;
            }
            catch (Exception err)
            {
                rclsReturn.AddMessage(new clsMessage("E", "9999", err.Message, err));
            }

            return rclsReturn;
        }

        /// <summary>
        /// Fetches the trial of one install id with GET; NotFound counts as success with no Object,
        /// while other failures add error messages and also return no Object.
        /// </summary>
        public clsReturn funcGet(string pInstallId)
        {
            clsReturn rclsReturn = new clsReturn();

            //Cria os parametros
            try
            {
                HttpClient clienteHttp = funcGetHttpClient();
                if (clienteHttp == null)
                {
                    return rclsReturn;
                }

                string baseURL = consApiURL + consApiService + "/install/" + pInstallId;
                
                HttpResponseMessage responseHttp = clienteHttp.GetAsync(baseURL).Result;
                string httpStatusCode = responseHttp.StatusCode.ToString();
                string httpStatusMessage = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(responseHttp.StatusCode));
                
                // Compares the enum name in upper case, so only status 404 takes this branch.
                if (httpStatusCode.ToUpper().Equals("NOTFOUND"))
                {
                    rclsReturn.AddMessage(new clsMessage("S", httpStatusCode, httpStatusMessage));
                    return rclsReturn;
                }

                if (!responseHttp.IsSuccessStatusCode)
                {
                    rclsReturn.AddMessage(new clsMessage("E", httpStatusCode, httpStatusMessage));
                    rclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + baseURL));
                    return rclsReturn;
                }

                //Pega os registros retornados
                rclsReturn.AddMessage(new clsMessage("S", httpStatusCode, httpStatusMessage));
                TrialModel objRetorno = JsonConvert.DeserializeObject<TrialModel>(responseHttp.Content.ReadAsStringAsync().Result);
                rclsReturn.AddValue(new clsValue("Object", objRetorno));
                
                return rclsReturn;
            }
            catch (Exception err)
            {
                rclsReturn.AddMessage(new clsMessage("E", "9999", err.Message, err));
            }

            return rclsReturn;
        }
    }

    /// <summary>
    /// Shape of a trial as sent to and read from the API: install id plus begin and end dates as
    /// strings; funcGetLocalTrial fills them as yyyy-MM-dd.
    /// </summary>
    public class TrialModel 
    {
        public string InsId { get; set; }
        public string CotBeginDate { get; set; }
        public string CotEndDate { get; set; }
    }
}
