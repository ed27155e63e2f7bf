/*
 * Sends a DFeModel as JSON to two endpoints of the fiscal API and turns the HTTP reply into a
 * clsReturn. Both methods take the same path. They get the HttpClient from clsFiscalApi and post
 * to clsConects.consApiUrlBase plus the endpoint. They record the status as an "S" or "E" message,
 * and on success deserialize the body back into a DFeModel stored as the "Object" value. No
 * exception reaches the caller: anything thrown inside becomes an "E" message with code 9999.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace Monitor
{
    public class clsDFeService : clsFiscalApi
    {
        /// <summary>
        /// Url Api DFe Post Method
        /// </summary>
        private const string consApiServicePost = "v1/DFePost";
        /// <summary>
        /// Posts pObject to v1/DFePost. Callers read the outcome from the messages and the returned
        /// DFeModel from the "Object" value. The messages are "S" for a 200–299 reply, and "E" for
        /// any other status or when the reply's ErrorMessage is set.
        /// </summary>
        async public Task<clsReturn> funcPostAsync(DFeModel pObject)
        {
            clsReturn varclsReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = funcGetHttpClient();

                // Without a client no request is sent, and the result comes back with no message
                // and no value added.
                if (varHttpClient == null)
                {
                    return varclsReturn;
                }

                // The whole model is sent, including ResponseContent and ErrorMessage, using
                // Newtonsoft's default settings.
                string varSerialObject = Newtonsoft.Json.JsonConvert.SerializeObject(pObject);

                StringContent varStringContent = new StringContent(varSerialObject, Encoding.UTF8, "application/json");

                HttpResponseMessage varHttpResponseMessage = new HttpResponseMessage();
                // The URL is built by plain concatenation, so consApiUrlBase must end where
                // "v1/DFePost" can follow directly as a path.
                string varApiRequestUrl = clsConects.consApiUrlBase + consApiServicePost;
                varHttpResponseMessage = await varHttpClient.PostAsync(varApiRequestUrl, varStringContent);

                // For a 404 reply, the code is the enum name "NotFound" and the description is the
                // standard text "Not Found".
                string varResponseCode = varHttpResponseMessage.StatusCode.ToString();
                string varResponseMessage =
                          System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));

                // On a status outside 200–299, two E messages are added: the status itself, and a
                // 9999 entry holding the URL and the JSON that was sent. The body is never read.
                if (varHttpResponseMessage.IsSuccessStatusCode == false)
                {
                    //Others Errors
                    varclsReturn.AddMessage(new clsMessage("E", varResponseCode, varResponseMessage));
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " +
                                                            varApiRequestUrl + Environment.NewLine +
                                                            varSerialObject));
                    return varclsReturn;
                }

                if (varclsReturn.HasError == true)
                {
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varResponseCode, varResponseMessage));

                // The body is read only after a successful status. A null deserialization result
                // is still stored as "Object", which is why the null check below guards the
                // ErrorMessage read.
                string varResponseContent = await varHttpResponseMessage.Content.ReadAsStringAsync();
                DFeModel varMailObjectRet =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<DFeModel>(varResponseContent);

                varclsReturn.AddValue(new clsValue("Object", varMailObjectRet));
                // A 2xx reply can still carry an API error. The return then holds both the S
                // status message and an E "APIError" message.
                if (varMailObjectRet != null && !string.IsNullOrEmpty(varMailObjectRet.ErrorMessage))
                {
                    varclsReturn.AddMessage(new clsMessage("E", "APIError", varMailObjectRet.ErrorMessage));
                }
            }
            catch (Exception ex)
            {
                // The exception object is kept in the message along with its text. This covers
                // network failures, client timeouts and JSON that fails to parse.
                varclsReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return varclsReturn;
        }

        /// <summary>
        /// Url Api DFe Test Method
        /// </summary>
        private const string consApiServiceTest = "v1/DFeTest";
        /// <summary>
        /// Follows the same steps as funcPostAsync but against v1/DFeTest; the reply is handled in
        /// exactly the same way.
        /// </summary>
        async public Task<clsReturn> funcTestAsync(DFeModel pObject)
        {
            clsReturn varclsReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = funcGetHttpClient();

                if (varHttpClient == null)
                {
                    return varclsReturn;
                }

                string varSerialObject = Newtonsoft.Json.JsonConvert.SerializeObject(pObject);

                StringContent varStringContent = new StringContent(varSerialObject, Encoding.UTF8, "application/json");

                HttpResponseMessage varHttpResponseMessage = new HttpResponseMessage();
                // The endpoint is the only difference from funcPostAsync.
                string varApiRequestUrl = clsConects.consApiUrlBase + consApiServiceTest;
                varHttpResponseMessage = await varHttpClient.PostAsync(varApiRequestUrl, varStringContent);

                string varResponseCode = varHttpResponseMessage.StatusCode.ToString();
                string varResponseMessage =
                         System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));

                if (varHttpResponseMessage.IsSuccessStatusCode == false)
                {
                    //Others Errors
                    varclsReturn.AddMessage(new clsMessage("E", varResponseCode, varResponseMessage));
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " +
                                                            varApiRequestUrl + Environment.NewLine +
                                                            varSerialObject));
                    return varclsReturn;
                }

                if (varclsReturn.HasError == true)
                {
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varResponseCode, varResponseMessage));

                string varResponseContent = await varHttpResponseMessage.Content.ReadAsStringAsync();
                DFeModel varMailObjectRet =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<DFeModel>(varResponseContent);

                varclsReturn.AddValue(new clsValue("Object", varMailObjectRet));
                if (varMailObjectRet != null && !string.IsNullOrEmpty(varMailObjectRet.ErrorMessage))
                {
                    varclsReturn.AddMessage(new clsMessage("E", "APIError", varMailObjectRet.ErrorMessage));
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return varclsReturn;
        }        

    }
}
