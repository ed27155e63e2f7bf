/*
 * Carries a DFe request to the fiscal API and back: clsDFeService serializes it as the JSON body
 * and deserializes the reply into it, reading ErrorMessage for API errors.
 */
using Newtonsoft.Json;

namespace Monitor
{
    public class DFeModel
    {
        public WebService clsWebService
        {
            get;
            set;
        }

        public string RequestContent
        {
            get;
            set;
        }

        public string ResponseContent
        {
            get;
            set;
        }

        /// <summary>
        /// Mensagem de Erro que retorna da API.
        /// </summary>
        public string ErrorMessage
        {
            get;
            set;
        }
    }
}
