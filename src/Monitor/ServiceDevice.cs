/*
 * Registers this machine with a remote device API, matching first by a stored id and then by a
 * serial taken from clsFingerPrint. funcSync reads the model from funcGetData and asks funcGet for
 * the stored id. If no device comes back, it retries funcGet by serial, adopts whatever id the API
 * reports and hands the model to funcSave. funcSave posts or puts the JSON and stores the returned
 * id in configuration's DeviceId, which the next funcSync reads back. Results and exceptions
 * travel in clsReturn objects.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Web;

namespace Monitor {
    public class clsDeviceService : clsFiscalApi {
        /// <summary>
        /// Path segment appended to consApiURL for every device call.
        /// </summary>
        private const string consApiService = "v1/device";

        //############################################################################
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        /// <summary>
        /// funcSyncAsync above runs this on a pool thread. With no stored id, the first lookup is
        /// skipped and the serial lookup runs; a stored id that the API reports as NotFound leads
        /// to the same fallback.
        /// </summary>
        public clsReturn funcSync() {
            clsReturn varclsReturn = new clsReturn();
            try {

                DeviceModel varModel = funcGetData();

                // Starts empty so that, when DevId is empty, the HasError and Object checks below
                // find no messages and no Object.
                clsReturn varclsReturnSave = new clsReturn();
                if (!string.IsNullOrEmpty(varModel.DevId)) {
                    varclsReturnSave = funcGet(varModel.DevId, string.Empty);
                }
                if (varclsReturnSave.HasError) {
                    return varclsReturnSave;
                }

                object varObject = varclsReturnSave.GetObject("Object");
                if (varObject == null) {
                    varModel.DevId = string.Empty;
                    // Clearing DevId first keeps a stale id from reaching funcSave if the serial
                    // lookup also finds nothing.
                    varclsReturnSave = funcGet(string.Empty, varModel.DevSerial);
                }

                if (varclsReturnSave.HasError) {
                    return varclsReturnSave;
                }

                varObject = varclsReturnSave.GetObject("Object");
                // The id always comes from the response, so a device found by serial is updated by
                // PUT under the API's id, and a device not found at all is created by POST.
                if (varObject != null) {
                    varModel.DevId = ((DeviceModel)varObject).DevId;
                } else {
                    varModel.DevId = string.Empty;
                }

                varclsReturn = funcSave(varModel);
                return varclsReturn;
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        private clsReturn funcSave(DeviceModel pObject) {
            // Same POST-or-PUT choice as the contact save, decided by DevId; being private, it is
            // reached only through funcSync.
            clsReturn varclsReturn = new clsReturn();
            try {
                var varHttpClient = this.funcGetHttpClient();
                if (varHttpClient == null) {
                    return varclsReturn;
                }

                string varContent = JsonConvert.SerializeObject(pObject);
                var varBuffer = new StringContent(varContent, Encoding.UTF8, "application/json");
                var varHttpResponseMessage = new HttpResponseMessage();
                var varApiFunction = string.Empty;

                if (string.IsNullOrEmpty(pObject.DevId)) {
                    varApiFunction = consApiURL + consApiService;
                    varHttpResponseMessage = varHttpClient.PostAsync(varApiFunction, varBuffer).Result;
                } else {
                    varApiFunction = consApiURL + consApiService + "/" + pObject.DevId;
                    varHttpResponseMessage = varHttpClient.PutAsync(varApiFunction, varBuffer).Result;
                }

                var varStatusCode = varHttpResponseMessage.StatusCode.ToString();
                var varReasonPhrase = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));
                // A failure adds the status message plus one with the verb, URL and JSON body, and
                // returns before configuration is touched.
                if (!varHttpResponseMessage.IsSuccessStatusCode) {
                    varclsReturn.AddMessage(new clsMessage("E", varStatusCode, varReasonPhrase, null));
                    if (string.IsNullOrEmpty(pObject.DevId)) {
                        varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varApiFunction + Environment.NewLine + varContent, null));
                    } else {
                        varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PutAsync -> " + varApiFunction + Environment.NewLine + varContent, null));
                    }
                    return varclsReturn;
                }
                varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));

                //Salva o id de retorno
                DeviceModel varResponse = JsonConvert.DeserializeObject<DeviceModel>(varHttpResponseMessage.Content.ReadAsStringAsync().Result);
                // Persists the returned DevId, so the next sync looks the device up by id first.
                if (varResponse != null) {
                    Configuration varConfig = _clsDataConfig.funcGetItemByKey();
                    varConfig.DeviceId = varResponse.DevId;
                    _clsDataConfig.funcUpdate(varConfig);
                }
                return varclsReturn;
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        public clsReturn funcGet(string pId, string pSerial) {
            // The id takes precedence over the serial. With neither, or without an HTTP client, it
            // returns an empty clsReturn with no messages or Object.
            clsReturn varclsReturn = new clsReturn();
            try {
                var varHttpClient = this.funcGetHttpClient();
                if (varHttpClient == null) {
                    return varclsReturn;
                }

                var varHttpResponseMessage = new HttpResponseMessage();
                if (!string.IsNullOrEmpty(pId)) {
                    varHttpResponseMessage = varHttpClient.GetAsync(consApiURL + consApiService + "/id/" + pId).Result;
                } else if (!string.IsNullOrEmpty(pSerial)) {
                    varHttpResponseMessage = varHttpClient.GetAsync(consApiURL + consApiService + "/serial/" + pSerial).Result;
                } else {
                    return varclsReturn;
                }

                var varStatusCode = varHttpResponseMessage.StatusCode.ToString();
                var varReasonPhrase = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));
                // NotFound adds an "S" message and no Object, which is the condition funcSync
                // checks before falling back to the serial lookup or to a POST.
                if (varStatusCode.ToUpper().Equals("NOTFOUND")) {
                    varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));
                    return varclsReturn;
                }

                if (!varHttpResponseMessage.IsSuccessStatusCode) {
                    varclsReturn.AddMessage(new clsMessage("E", varStatusCode, varReasonPhrase, null));
                    return varclsReturn;
                }
                varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));

                DeviceModel varResponse = JsonConvert.DeserializeObject<DeviceModel>(varHttpResponseMessage.Content.ReadAsStringAsync().Result);
                varclsReturn.AddValue(new clsValue("Object", varResponse));

                return varclsReturn;
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        private DeviceModel funcGetData() {
            // Collects identity data at call time: stored id, clsFingerPrint serial, machine name,
            // OS version string, internal IP, user domain and user name; DevExtIp is left unset.
            Configuration varConfig = _clsDataConfig.funcGetItemByKey();
            DeviceModel varModel = new DeviceModel {
                DevId = varConfig.DeviceId,
                DevSerial = clsFingerPrint.Value(),
                DevDesc = Environment.MachineName,
                DevOsVer = Environment.OSVersion.VersionString,
                DevIntIp = clsFunction.funcGetInternalIp(),
                DevDomain = Environment.UserDomainName,
                DevUserId = Environment.UserName
            };
            return varModel;
        }
    }
    /// <summary>
    /// Payload for the device API; DevExtIp still appears in the JSON, as null, because
    /// Newtonsoft.Json includes null properties by default.
    /// </summary>
    public class DeviceModel {
        public string DevId { get; set; }
        public string DevSerial { get; set; }
        public string DevDesc { get; set; }
        public string DevOsVer { get; set; }
        public string DevIntIp { get; set; }
        public string DevExtIp { get; set; }
        public string DevDomain { get; set; }
        public string DevUserId { get; set; }
    }
}
