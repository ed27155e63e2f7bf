using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// One image for the vendor's image library (the special command "image:FOLDER" sends every
    /// file of a folder): its kind, its text and the file's bytes in base64.
    /// </summary>
    public class ImagePostModel
    {
        /// <summary>Kind of image, e.g. "RECTV".</summary>
        public string imaType { get; set; }

        /// <summary>The text the image stands for (the file's name without extension).</summary>
        public string imaText { get; set; }

        /// <summary>The image file, base64.</summary>
        public string imaImage { get; set; }
    }

    /// <summary>
    /// Posts images to the vendor's image library.
    /// </summary>
    public class clsImageService : clsFiscalApi
    {
        const string consApiService = "v1/image";

        /// <summary>
        /// Sends one image. An image without kind, text or content is refused here with an "E"
        /// message and nothing is sent. On success the vendor's record (without the image) is
        /// stored under the value key "Object" and its id under "imaId".
        /// </summary>
        public async Task<clsReturn> funcPostAsync(ImagePostModel pImage)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (pImage == null || clsFunction.IsEmpty(pImage.imaType) || clsFunction.IsEmpty(pImage.imaText) || clsFunction.IsEmpty(pImage.imaImage))
                {
                    varclsReturn.AddMessage(new clsMessage("E", "IMAGE", "Imagem sem tipo, texto ou conteúdo: não enviada."));
                    return varclsReturn;
                }

                // The token request blocks, so it runs off the caller's thread (the screen's).
                HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
                if (varclientSend == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "A Api não respondeu: imagem " + pImage.imaText + " não enviada."));
                    return varclsReturn;
                }

                string varUrl = consApiURL + consApiService;
                HttpResponseMessage varResponse = await varclientSend.PostAsync(varUrl, new StringContent(JsonConvert.SerializeObject(pImage), Encoding.UTF8, "application/json"));

                string varCode = varResponse.StatusCode.ToString();
                string varDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));
                string varAnswer = await varResponse.Content.ReadAsStringAsync();
                if (!varResponse.IsSuccessStatusCode)
                {
                    varclsReturn.AddMessage(new clsMessage("E", varCode, varDescription));
                    // The image itself is left out: only which one was refused, and the reason.
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Imagem " + pImage.imaText + " recusada -> " + varUrl + Environment.NewLine + varAnswer));
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                Newtonsoft.Json.Linq.JObject varRecord = Newtonsoft.Json.Linq.JObject.Parse(varAnswer);
                varclsReturn.AddValue(new clsValue("Object", varRecord));
                varclsReturn.AddValue(new clsValue("imaId", clsFunction.funcGetValue((object)varRecord["imaId"])));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }
    }
}
