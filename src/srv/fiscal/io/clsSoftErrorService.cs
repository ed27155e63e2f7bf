using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Monitor;
using Newtonsoft.Json;
using NLog;

namespace srv.fiscal.io
{
    /// <summary>
    /// Reports the errors a part of the program met (the main form's start-up: source "Screen") to
    /// the vendor's support, and writes them to the program's log. A result without errors is not
    /// reported.
    /// </summary>
    public class clsSoftErrorService : clsFiscalApi
    {
        const string consApiService = "v1/softerror";

        internal class SoftErrorModel
        {
            public string SerSource { get; set; }
            public string InsId { get; set; }
            public string SoftExtId { get; set; }
            public string SerVersion { get; set; }
            public string SerMachine { get; set; }
            public string SerSystem { get; set; }
            public string SerDate { get; set; }
            public List<SoftErrorItem> SerItems { get; set; } = new List<SoftErrorItem>();
        }

        internal class SoftErrorItem
        {
            public string SerType { get; set; }
            public string SerNumber { get; set; }
            public string SerMessage { get; set; }
            public string SerDetail { get; set; }
        }

        /// <summary>
        /// The "E" messages of pclsReturn, each with its exception when it has one, are logged under
        /// pSource and posted as one report. The report goes even when the database cannot be read
        /// (a failed start-up is what most needs reporting); the installation is then left out.
        /// The report's number at the vendor is stored under the value key "SerId".
        /// </summary>
        public async Task<clsReturn> funcCreateAsync(string pSource, clsReturn pclsReturn)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (pclsReturn == null || !pclsReturn.HasError)
                {
                    return varclsReturn;
                }

                string varSource = clsFunction.funcGetValue(pSource, "Monitor");
                List<clsMessage> varErrors = pclsReturn.Messages.Where(r => clsFunction.IsEqual(r.Type, "E", true)).ToList();

                Logger varLogger = new clsLogService().funcGetLogger(varSource);
                foreach (clsMessage varError in varErrors)
                {
                    varLogger.Error(varError.TExpection, "{0} - {1}", varError.Number, varError.Message);
                }

                SoftErrorModel varReport = new SoftErrorModel
                {
                    SerSource = varSource,
                    InsId = await funcGetInstallIdAsync(),
                    SoftExtId = clsFunction.funcGetSoftExtId(),
                    SerVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    SerMachine = Environment.MachineName,
                    SerSystem = Environment.OSVersion.ToString(),
                    SerDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                };
                foreach (clsMessage varError in varErrors)
                {
                    varReport.SerItems.Add(new SoftErrorItem
                    {
                        SerType = varError.Type,
                        SerNumber = varError.Number,
                        SerMessage = clsFunction.funcGetValue(varError.Message, clsFunction.funcGetExceptionMessage(varError.TExpection)),
                        SerDetail = varError.TExpection == null ? null : varError.TExpection.ToString()
                    });
                }

                // The token request blocks, so it runs off the caller's thread (the screen's).
                HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
                if (varclientSend == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "A Api não respondeu: erros de " + varSource + " registrados apenas no log."));
                    return varclsReturn;
                }

                string varContent = JsonConvert.SerializeObject(varReport);
                string varUrl = consApiURL + consApiService;
                HttpResponseMessage varResponse = await varclientSend.PostAsync(varUrl, new StringContent(varContent, Encoding.UTF8, "application/json"));

                string varCode = varResponse.StatusCode.ToString();
                string varDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));
                if (!varResponse.IsSuccessStatusCode)
                {
                    varclsReturn.AddMessage(new clsMessage("E", varCode, varDescription));
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varUrl));
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                var varAnswer = JsonConvert.DeserializeAnonymousType(await varResponse.Content.ReadAsStringAsync(), new { SerId = string.Empty });
                varclsReturn.AddValue(new clsValue("SerId", varAnswer?.SerId));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>Empty when the configuration cannot be read (the database is not open).</summary>
        private async Task<string> funcGetInstallIdAsync()
        {
            try
            {
                Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
                return varConfig == null ? string.Empty : clsFunction.funcGetValue(varConfig.InstallId);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
