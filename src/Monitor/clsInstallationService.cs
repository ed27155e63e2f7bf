/*
 * Builds an installation record from the local configuration, finds the matching record on the web
 * service and saves it there. funcSync drives the flow: funcGetData fills the payload, then
 * funcGet looks up by stored id, or by software id, device serial and email when there is no id or
 * nothing was found. funcSave then sends the payload. Every call returns a clsReturn with "E" or
 * "S" messages and, on a successful lookup, an "Object" value holding the deserialized model. Each
 * HTTP call waits on .Result, so the calling thread waits for the reply.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Web;

namespace Monitor
{
    /// <summary>
    /// Registers this installation with the web service: looks it up by stored id, falls back to
    /// software, device serial and email, then creates or updates it.
    /// </summary>
    public class clsInstallationService : clsFiscalApi
    {
        private const string consApiService = "v1/installation";

        /// <summary>
        /// Runs the whole sync on a thread-pool thread. funcSync catches every exception into its
        /// result, so the task completes with error messages and does not fault.
        /// </summary>
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        /// <summary>
        /// Lookup errors end the sync early with an empty, error-free result, so callers cannot
        /// tell this case from success.
        /// </summary>
        public clsReturn funcSync()
        {
            clsReturn varReturn = new clsReturn();
            try
            {
                InstallationModel varInstallationModel = this.funcGetData();

                // Starts as a result with no "Object" value, so an empty stored id falls through
                // to the natural-key search below.
                clsReturn varResult = new clsReturn();
                if (!string.IsNullOrEmpty(varInstallationModel.InsId))
                {
                    varResult = this.funcGet(varInstallationModel.InsId);

                    // varReturn is still empty here, and the lookup's messages in varResult are
                    // not copied into it.
                    if (varResult.HasError)
                        return varReturn;
                }

                object varObject = varResult.GetObject("Object");
                // A missing id or a NotFound by id clears InsId and retries with the natural key,
                // which re-links a reinstalled copy to its record.
                if (varObject == null)
                {
                    varInstallationModel.InsId = string.Empty;
                    varResult = this.funcGet(varInstallationModel.SoftExtId, varInstallationModel.DevSerial, varInstallationModel.CntEmail);

                    if (varResult.HasError)
                        return varReturn;
                }

                // Read again because varResult may have been replaced by the natural-key lookup.
                varObject = varResult.GetObject("Object");
                // Example: stored id "A" gets NotFound and the key lookup returns a record with
                // InsId "B", so the payload takes "B" and funcSave sends a PUT to
                // .../installation/B.
                if (varObject != null)
                    varInstallationModel.InsId = ((InstallationModel)varObject).InsId;
                else
                    varInstallationModel.InsId = string.Empty;

                // An empty InsId causes a POST that creates a new record. A found id causes a PUT.
                varReturn = funcSave(varInstallationModel);

                return varReturn;
            }
            catch (System.Exception varerr)
            {
                // Any exception, including one from reading the configuration, becomes an
                // "E"/"9999" message carrying the exception.
                varReturn.AddMessage(new clsMessage("E", "9999", varerr.Message, varerr));
            }
            return varReturn;
        }

        public clsReturn funcSave(InstallationModel pObject)
        {
            clsReturn varReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = this.funcGetHttpClient();
                // With no HTTP client the result has no messages at all, so the caller sees
                // neither error nor success.
                if (varHttpClient == null)
                    return varReturn;

                // The whole model is serialized as the JSON body, InsId included.
                String varJsonObject = JsonConvert.SerializeObject(pObject);
                StringContent varContent = new StringContent(varJsonObject, Encoding.UTF8, "application/json");

                HttpResponseMessage varResponse = new HttpResponseMessage();

                string varStringUri = string.Empty;

                if (string.IsNullOrEmpty(pObject.InsId))
                {
                    varStringUri = consApiURL + "v1/installation";
                    varResponse = varHttpClient.PostAsync(varStringUri, varContent).Result;
                }
                else
                {
                    varStringUri = consApiURL + "v1/installation/" + pObject.InsId;
                    varResponse = varHttpClient.PutAsync(varStringUri, varContent).Result;
                }

                // The code is the status enum name, such as "Created" or "NotFound", not the
                // numeric value.
                string varMessageCode = varResponse.StatusCode.ToString();
                // The description comes from the numeric code, so 404 gives "Not Found".
                string varMessageText = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));

                if (!varResponse.IsSuccessStatusCode)
                {
                    // Failure adds two messages: the status, then the verb, URI and JSON body that
                    // were sent.
                    varReturn.AddMessage(new clsMessage("E", varMessageCode, varMessageText, null));
                    if (string.IsNullOrEmpty(pObject.InsId))
                        varReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varStringUri + Environment.NewLine + varJsonObject, null));
                    else
                        varReturn.AddMessage(new clsMessage("E", "9999", "Metodo PutAsync -> " + varStringUri + Environment.NewLine + varJsonObject, null));

                    return varReturn;
                }

                varReturn.AddMessage(new clsMessage("S", varMessageCode, varMessageText, null));

                // Both POST and PUT read the response body as an InstallationModel.
                InstallationModel varResultObject = JsonConvert.DeserializeObject<InstallationModel>(varResponse.Content.ReadAsStringAsync().Result);

                // A body that deserializes to null leaves the stored configuration unchanged.
                if (varResultObject != null)
                {
                    // The id returned by the service is written back to the local configuration so
                    // the next sync can look it up directly.
                    Configuration varclsConfig = this._clsDataConfig.funcGetItemByKey();
                    // The configuration is read fresh from storage, so only InstallId differs from
                    // what is saved.
                    varclsConfig.InstallId = varResultObject.InsId;

                    new clsDataConfig().funcUpdate(varclsConfig);
                }

                return varReturn;
            }
            catch (System.Exception varerr)
            {
                // Network or deserialization exceptions end here as an "E"/"9999" message.
                varReturn.AddMessage(new clsMessage("E", "9999", varerr.Message, varerr));
            }
            return varReturn;
        }

        public clsReturn funcGet(string pInsId)
        {
            clsReturn varReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = this.funcGetHttpClient();
                if (varHttpClient == null)
                    return varReturn;

                // The id is appended unencoded after the "id/" path segment.
                string varStringUri = consApiURL + "v1/installation/id/" + pInsId;
                HttpResponseMessage varResponse = varHttpClient.GetAsync(varStringUri).Result;

                string varMessageCode = varResponse.StatusCode.ToString();
                string varMessageText = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));

                // NotFound is reported as success with no "Object" value, and funcSync reads that
                // as "look elsewhere".
                if (varMessageCode.ToUpper().Equals("NOTFOUND"))
                {
                    varReturn.AddMessage(new clsMessage("S", varMessageCode, varMessageText, null));
                    return varReturn;
                }

                // Any other non-success status gives two "E" messages, the status and then the
                // verb with the URI.
                if (!varResponse.IsSuccessStatusCode)
                {
                    varReturn.AddMessage(new clsMessage("E", varMessageCode, varMessageText, null));
                    varReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varStringUri, null));
                    return varReturn;
                }

                varReturn.AddMessage(new clsMessage("S", varMessageCode, varMessageText, null));

                InstallationModel varresultObject = JsonConvert.DeserializeObject<InstallationModel>(varResponse.Content.ReadAsStringAsync().Result);

                // The "Object" key is the one funcSync reads back with GetObject.
                varReturn.AddValue(new clsValue("Object", varresultObject));

                return varReturn;
            }
            catch (System.Exception varerr)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", varerr.Message, varerr));
            }
            return varReturn;
        }

        /// <summary>
        /// Same result contract as the id lookup, keyed by software id, device serial and email.
        /// </summary>
        public clsReturn funcGet(string pSoft, string pSerial, string pEmail)
        {
            clsReturn varReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = this.funcGetHttpClient();
                if (varHttpClient == null)
                    return varReturn;

                // The parts are joined without URL encoding, so a '/' or '?' in the email or
                // serial changes the path.
                string varStringUri = consApiURL + "v1/installation/softserialemail/" + pSoft + "/" + pSerial + "/" + pEmail;
                HttpResponseMessage varResponse = varHttpClient.GetAsync(varStringUri).Result;

                string varMessageCode = varResponse.StatusCode.ToString();
                string varMessageText = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));

                // NotFound again counts as success with no object, so funcSync leaves InsId empty
                // and funcSave creates a new record with POST.
                if (varMessageCode.ToUpper().Equals("NOTFOUND"))
                {
                    varReturn.AddMessage(new clsMessage("S", varMessageCode, varMessageText, null));
                    return varReturn;
                }

                if (!varResponse.IsSuccessStatusCode)
                {
                    varReturn.AddMessage(new clsMessage("E", varMessageCode, varMessageText, null));
                    varReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varStringUri, null));
                    return varReturn;
                }

                varReturn.AddMessage(new clsMessage("S", varMessageCode, varMessageText, null));

                InstallationModel varresultObject = JsonConvert.DeserializeObject<InstallationModel>(varResponse.Content.ReadAsStringAsync().Result);

                // The deserialized model can be null when the body is empty, and funcSync then
                // treats it as not found.
                varReturn.AddValue(new clsValue("Object", varresultObject));

                return varReturn;
            }
            catch (System.Exception varerr)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", varerr.Message, varerr));
            }

            return varReturn;
        }

        /// <summary>
        /// Builds the payload from the local configuration. The device serial comes from the
        /// machine fingerprint, and the last access date is today in yyyy-MM-dd form.
        /// </summary>
        private InstallationModel funcGetData()
        {
            // InstallId read here is the value funcSave wrote back after the last successful save.
            Configuration varclsConfig = this._clsDataConfig.funcGetItemByKey();

            // InsUninstallDate is always sent empty, and ParPubKey carries the configured partner
            // code.
            var varclsInstallationModel = new InstallationModel()
            {
                InsId = varclsConfig.InstallId,
                DevSerial = clsFingerPrint.Value(),
                SoftExtId = "MON-DFE",
                CntEmail = clsFunction.funcFixEmail(varclsConfig.UserEmail),
                InsSoftVer = System.Windows.Forms.Application.ProductVersion,
                InsLastAccess = DateTime.Now.ToString("yyyy-MM-dd"),
                InsUninstallDate = string.Empty,
                ParPubKey = varclsConfig.PartnerCode
            };

            return varclsInstallationModel;
        }
    }
}
