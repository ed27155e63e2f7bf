using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace Monitor
{
    /// <summary>
    // Model que deverá ser preenchido para enviar para a Api --> Namespace --> Monitor (Post)
    /// </summary>
    public class MailApiModel
    {
        /// <summary>
        /// E-mail que ira enviar o e-mail
        /// </summary>
        public string maiMailFrom { get; set; }

        /// <summary>
        /// Nome que irá no E-mail
        /// </summary>
        public string maiNameFrom { get; set; }

        /// <summary>
        /// Destinatarios
        /// </summary>
        public string maiMailTo { get; set; }

        /// <summary>
        /// Destinatarios com cópia
        /// </summary>
        public string maiMailCc { get; set; }

        /// <summary>
        /// E-mail que irá receber a confirmação da leitura
        /// </summary>
        public string maiReplyTo { get; set; }

        /// <summary>
        /// Assunto do e-mail
        /// </summary>
        public string maiSubject { get; set; }

        /// <summary>
        /// Texto Simples da mensagem do e-mail
        /// </summary>
        public string maiTextBody { get; set; }

        /// <summary>
        /// Texto formatado da mensagem
        /// </summary>
        public string maiHtmlBody { get; set; }

        /// <summary>
        /// Putor Verificacao <V|E|I>;<XTipErr>;<XMensagem>;<PtrErro>
        /// </summary>
        public string maiResult { get; set; }
    }
    /// <summary>
    /// Sends an e-mail and its attachments to the fiscal API as one multipart form request.
    /// </summary>
    public class clsMailApiService : clsFiscalApi
    {
        /// <summary>
        /// Url Api Mail Post Method
        /// </summary>
        private const string consApiService = "v1/Email";
        /// <summary>
        /// pFileList must not be null, or the loop throws and the error is returned as a "9999"
        /// message; paths that do not exist are skipped without notice.
        /// </summary>
        async public Task<clsReturn> funcPostEmailAsync(MailApiModel pMailObject, List<string> pFileList)
        {
            clsReturn varclsReturn = new clsReturn();

            try
            {
                HttpClient varHttpClient = funcGetHttpClient();

                if (varHttpClient == null)
                {
                    return varclsReturn;
                }
                
                MultipartFormDataContent multipart = new MultipartFormDataContent();

                foreach (string varStr in pFileList)
                {
                    if (System.IO.File.Exists(varStr))
                    {
                        System.IO.FileInfo varFile = new System.IO.FileInfo(varStr);
                        // Each stream is handed to the multipart content, read when the request is
                        // sent and closed with it; FileMode.Open throws if the file vanished after
                        // the Exists check.
                        System.IO.FileStream varfileStream = System.IO.File.Open(varStr, System.IO.FileMode.Open);
                        // Every attachment uses the same quoted form field name "file", with the
                        // file name taken from the path.
                        multipart.Add(new StreamContent(varfileStream), "\"file\"", varFile.Name);
                    }
                }

                string varSerialObject = Newtonsoft.Json.JsonConvert.SerializeObject(pMailObject);

                StringContent varStringContent = new StringContent(varSerialObject, Encoding.UTF8, "application/json");

                // The mail model travels as a JSON part named "MailApiModel" next to the files,
                // not as the request body itself.
                multipart.Add(varStringContent, "MailApiModel");

                HttpResponseMessage varHttpResponseMessage = new HttpResponseMessage();

                string varApiRequestUrl = clsConects.consApiUrlBase + consApiService;
                varHttpResponseMessage = await varHttpClient.PostAsync(varApiRequestUrl, multipart);
                multipart.Dispose();
               
                string varResponseCode = varHttpResponseMessage.StatusCode.ToString();

                string varResponseMessage =
                          System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varHttpResponseMessage.StatusCode));

                if (varHttpResponseMessage.IsSuccessStatusCode == false)
                {
                    //Others Errors
                    varclsReturn.AddMessage(new clsMessage("E", varResponseCode, varResponseMessage));
                    // The logged payload holds only the mail JSON; attachment contents are not
                    // included.
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " +
                                                            varApiRequestUrl + Environment.NewLine +
                                                            varSerialObject));
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varResponseCode, varResponseMessage));

                string varResponseContent = await varHttpResponseMessage.Content.ReadAsStringAsync();
                MailApiModel varMailObjectRet =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<MailApiModel>(varResponseContent);

                varclsReturn.AddValue(new clsValue("Object", varMailObjectRet));

            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return varclsReturn;
        }

        private clsDataAlert varclsDataAlert = new clsDataAlert();

    }
}
