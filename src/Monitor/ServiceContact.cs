/*
 * Keeps the contact held in local configuration in step with a remote contact API reached through
 * the inherited HTTP client. funcSync builds a ContactModel from configuration and checks any
 * saved id with funcGet. When the id is missing or its e-mail no longer matches, it falls back to
 * a lookup by e-mail, then calls funcSave. funcSave posts a new contact or puts an existing one
 * and writes the returned id back into configuration, so the next sync starts from it. Every step
 * reports through a clsReturn, and exceptions become messages with code 9999 instead of being
 * thrown.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Web;

namespace Monitor {
    public class clsContactService : clsFiscalApi {
        /// <summary>
        /// Path segment appended to the inherited consApiURL for every call in this class.
        /// </summary>
        private const string consApiService = "v1/contact";

        //############################################################################
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        /// <summary>
        /// funcSyncAsync above runs this blocking method on a pool thread. The result is that of
        /// the last step reached, and any error from a lookup ends the sync before the save.
        /// </summary>
        public clsReturn funcSync() {
            clsReturn varclsReturn = new clsReturn();
            try {
                ContactModel varModel = funcGetData();

                if (!string.IsNullOrEmpty(varModel.CntId)) {
                    varclsReturn = funcGet(varModel.CntId, string.Empty);
                    if (varclsReturn.HasError) {
                        return varclsReturn;
                    }
                    // A NotFound lookup attaches no Object, so funcGetObject yields an empty
                    // model. Its null CntEmail never equals the local e-mail, so the saved id is
                    // dropped and re-resolved by e-mail.
                    ContactModel varResponse = funcGetObject(varclsReturn);
                    // The comparison is ordinal and case-sensitive, and funcFixEmail has been
                    // applied only to the local side, so any difference in spelling or case also
                    // clears the id.
                    if (!varModel.CntEmail.Equals(varResponse.CntEmail)) {
                        varModel.CntId = string.Empty;
                    }
                }

                // Reached both when no id was saved and when the id was cleared above. A contact
                // found by e-mail lends its CntId; otherwise the id stays empty and funcSave
                // creates a new contact.
                if (string.IsNullOrEmpty(varModel.CntId)) {
                    varclsReturn = funcGet(string.Empty, varModel.CntEmail);
                    if (varclsReturn.HasError) {
                        return varclsReturn;
                    }
                    ContactModel varResponse = funcGetObject(varclsReturn);
                    if (!string.IsNullOrEmpty(varResponse.CntId)) {
                        varModel.CntId = varResponse.CntId;
                    }
                }
                // The save result replaces the lookup result, so the returned messages describe
                // only the save.
                varclsReturn = funcSave(varModel);
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        public clsReturn funcSave(ContactModel pObject) {
            // Sends the model as UTF-8 JSON: an empty CntId selects POST to the collection URL,
            // any other value PUT to that URL plus "/" plus the id. With no HTTP client it returns
            // an empty clsReturn without calling the API.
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

                if (string.IsNullOrEmpty(pObject.CntId)) {
                    varApiFunction = consApiURL + consApiService;

                    varHttpResponseMessage = varHttpClient.PostAsync(varApiFunction, varBuffer).Result;

                } else {
                    varApiFunction = consApiURL + consApiService + "/" + pObject.CntId;
                    varHttpResponseMessage = varHttpClient.PutAsync(varApiFunction, varBuffer).Result;
                }

                var varStatusCode = varHttpResponseMessage.StatusCode.ToString();
                // StatusCode.ToString() gives the enum name, e.g. "NotFound", while
                // GetStatusDescription maps the numeric code to its standard reason phrase, e.g.
                // 404 to "Not Found"; both go into each message.
                var varReasonPhrase = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));
                if (!varHttpResponseMessage.IsSuccessStatusCode) {
                    // A failure adds the status message and then a second one holding the verb,
                    // URL and request body. It returns before configuration is touched.
                    varclsReturn.AddMessage(new clsMessage("E", varStatusCode, varReasonPhrase, null));
                    if (string.IsNullOrEmpty(pObject.CntId)) {
                        varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varApiFunction + Environment.NewLine + varContent, null));
                    } else {
                        varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PutAsync -> " + varApiFunction + Environment.NewLine + varContent, null));
                    }
                    return varclsReturn;
                }
                varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));

                //Salva o id de retorno
                ContactModel varResponse = JsonConvert.DeserializeObject<ContactModel>(varHttpResponseMessage.Content.ReadAsStringAsync().Result);
                // Writes the returned id into ContactId, so later syncs start with a GET by id; a
                // null response body leaves configuration unchanged.
                if (varResponse != null) {
                    Configuration varConfig = _clsDataConfig.funcGetItemByKey();
                    varConfig.ContactId = varResponse.CntId;
                    _clsDataConfig.funcUpdate(varConfig);
                }
                return varclsReturn;
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        public clsReturn funcGet(string pCntId, string pCntEmail) {
            // Looks up by id when pCntId is given and by e-mail otherwise. With neither, or with
            // no HTTP client, it returns an empty clsReturn with no messages. A found contact is
            // attached as the value "Object".
            clsReturn varclsReturn = new clsReturn();
            try {

                if (string.IsNullOrEmpty(pCntId) && string.IsNullOrEmpty(pCntEmail)) {
                    return varclsReturn;
                }

                var varHttpClient = this.funcGetHttpClient();
                if (varHttpClient == null) {
                    return varclsReturn;
                }

                var varHttpResponseMessage = new HttpResponseMessage();
                if (!string.IsNullOrEmpty(pCntId)) {
                    varHttpResponseMessage = varHttpClient.GetAsync(consApiURL + consApiService + "/id/" + pCntId).Result;
                } else {
                    varHttpResponseMessage = varHttpClient.GetAsync(consApiURL + consApiService + "/email/" + pCntEmail).Result;
                }

                var varStatusCode = varHttpResponseMessage.StatusCode.ToString();
                var varReasonPhrase = HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));
                // NotFound is recorded with type "S", where other failures below use "E", and no
                // Object is attached.
                if (varStatusCode.ToUpper().Equals("NOTFOUND")) {
                    varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));
                    return varclsReturn;
                }

                if (!varHttpResponseMessage.IsSuccessStatusCode) {
                    varclsReturn.AddMessage(new clsMessage("E", varStatusCode, varReasonPhrase, null));
                    return varclsReturn;
                }
                varclsReturn.AddMessage(new clsMessage("S", varStatusCode, varReasonPhrase, null));

                ContactModel varResponse = JsonConvert.DeserializeObject<ContactModel>(varHttpResponseMessage.Content.ReadAsStringAsync().Result);
                varclsReturn.AddValue(new clsValue("Object", varResponse));

                return varclsReturn;
            } catch (Exception varExc) {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varExc.Message, varExc));
            }
            return varclsReturn;
        }

        //############################################################################
        private ContactModel funcGetData() {
            // Builds the model from the single configuration item; only the e-mail passes through
            // funcFixEmail, and the other fields are copied as stored.
            Configuration varConfig = _clsDataConfig.funcGetItemByKey();
            ContactModel varModel = new ContactModel {
                CntId = varConfig.ContactId,
                CntEmail = clsFunction.funcFixEmail(varConfig.UserEmail),
                CntName = varConfig.UserName,
                CntPosition = varConfig.UserPosition,
                CntCompany = varConfig.UserCompany,
                CntBusiness = varConfig.UserBusiness,
                CntMautic = varConfig.MauticId
            };
            return varModel;
        }

        //############################################################################
        private ContactModel funcGetObject(clsReturn pclsReturn) {
            // Returns the "Object" value cast to ContactModel, or a new empty model when the
            // result carries none, so callers can read its properties without checking the model
            // for null.
            object varObject = pclsReturn.GetObject("Object");
            if (varObject != null) {
                return (ContactModel)varObject;
            }
            return new ContactModel();
        }
    }

    /// <summary>
    /// Request and response body for the contact API, serialised by Newtonsoft.Json under its
    /// property names.
    /// </summary>
    public class ContactModel {
        public string CntId { get; set; }
        public string CntEmail { get; set; }
        public string CntName { get; set; }
        public string CntPosition { get; set; }
        public string CntCompany { get; set; }
        public string CntBusiness { get; set; }
        public string CntMautic { get; set; }
    }
}
