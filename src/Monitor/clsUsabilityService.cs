/*
 * Builds a usage report for this installation and posts it as JSON to the usability endpoint.
 * funcSync turns a MetricModel into a UsabilityModel through funcSetMetricData, then hands it to
 * funcSave, which sends it and records the HTTP status as an "S" or "E" message. The report has
 * one item for each MetricModel property whose name does not contain "LIST", plus up to three
 * counters per monitored feature. Exceptions in either step come back as "E"/"9999" messages in
 * the returned clsReturn, and funcSyncAsync runs the same work on a thread-pool thread.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace Monitor
{
    /// <summary>
    /// Sends usage metrics for this installation to the usability endpoint.
    /// </summary>
    public class clsUsabilityService : clsFiscalApi
    {
        const string consApiService = "v1/usability";

        //--------------------------------------------------------------------
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync(MetricModel pclsMetricData) => System.Threading.Tasks.Task.Run(() => funcSync(pclsMetricData));
        /// <summary>
        /// On success funcSave's result is returned as is; an exception while building the payload
        /// is caught here.
        /// </summary>
        public clsReturn funcSync(MetricModel pclsMetricData)
        {
            var varReturn = new clsReturn();
            try
            {
                UsabilityModel varUstData = funcSetMetricData(pclsMetricData);

                varReturn = funcSave(varUstData);

                return varReturn;
            }
            catch (Exception ex)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }
            return varReturn;
        }

        //--------------------------------------------------------------------
        private clsReturn funcSave(UsabilityModel pObject)
        {
            var varReturn = new clsReturn();
            try
            {
            
                var varHttpClient = funcGetHttpClient();

                // With no client nothing is sent, and an empty result with no messages is
                // returned.
                if (varHttpClient == null)
                {
                    return varReturn;
                }

                // convert project object to jason string
                string content = JsonConvert.SerializeObject(pObject);

                // The body is the serialized model with its property names as JSON keys, sent as
                // UTF-8 JSON.
                var varStringContent = new StringContent(content, Encoding.UTF8, "application/json");

                var responseMessage = new HttpResponseMessage();

                string varUrl = consApiURL + "v1/usability";

                // perform POST method
                responseMessage = varHttpClient.PostAsync(varUrl, varStringContent).Result;

                // get message with status code and description
                string varCode = responseMessage.StatusCode.ToString();
                // The reason phrase comes from the numeric status, for example "Bad Request" for
                // 400.
                string varDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(responseMessage.StatusCode));

                if (!responseMessage.IsSuccessStatusCode)
                {                    
                    varReturn.AddMessage(new clsMessage("E", varCode, varDescription));
                    // The full JSON body is put into the error message so a rejected payload can
                    // be inspected.
                    varReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varUrl + Environment.NewLine + content));
                }
                else
                {
                    // A success adds one "S" message carrying the status name and its description.
                    varReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                }

                return varReturn;
            }
            catch (Exception ex)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }
            return varReturn;
        }

        /// <summary>
        /// Prepara os dados para enviar via WEB.
        /// </summary>
        /// <param name="pclsMetricData"></param>
        /// <returns></returns>
        private UsabilityModel funcSetMetricData(MetricModel pclsMetricData)
        {
            // The installation id in the local configuration becomes UstObjId, with UstObjKey
            // fixed to "Installation".
            Configuration varclsConfig = _clsDataConfig.funcGetItemByKey();

            UsabilityModel varUstData = new UsabilityModel();
            varUstData.UstObjKey = "Installation";
            varUstData.UstObjId = varclsConfig.InstallId;

            List<UsabilityItem> varListUstItm = new List<UsabilityItem>();

            // Itens padrão
            foreach (PropertyInfo prop in typeof(MetricModel).GetProperties())
            {
                // Names are upper-cased before the test, so a property containing "list" in any
                // letter case, such as FeatureList, is skipped; every other property becomes one
                // item named after it, holding the value funcGetValue gives.
                if (!prop.Name.ToUpper().Contains("LIST"))
                {
                    UsabilityItem varUsb = new UsabilityItem();
                    varUsb.UstParam = prop.Name;
                    varUsb.UstValue = clsFunction.funcGetValue(prop.GetValue(pclsMetricData));
                    varListUstItm.Add(varUsb); 
                }
            }

            // Recursos Monitorados.
            foreach (MetricModelItem varItem in pclsMetricData.FeatureList)
            {
                // Empty counters are omitted; a feature with FeatExtId "F1" and FeatClicks "5"
                // yields the item "F1_clicks" = "5".
                if (!String.IsNullOrEmpty(varItem.FeatClicks))
                {
                    UsabilityItem varUsb = new UsabilityItem();
                    varUsb.UstParam = varItem.FeatExtId + "_clicks";
                    varUsb.UstValue = varItem.FeatClicks;
                    varListUstItm.Add(varUsb);
                }
                if (!String.IsNullOrEmpty(varItem.FeatQuants))
                {
                    UsabilityItem varUsb = new UsabilityItem();
                    varUsb.UstParam = varItem.FeatExtId + "_quants";
                    varUsb.UstValue = varItem.FeatQuants;
                    varListUstItm.Add(varUsb);
                }
                if (!String.IsNullOrEmpty(varItem.FeatValues))
                {
                    UsabilityItem varUsb = new UsabilityItem();
                    varUsb.UstParam = varItem.FeatExtId + "_values";
                    varUsb.UstValue = varItem.FeatValues;
                    varListUstItm.Add(varUsb);
                }
            }

            // The list keeps the property items first, followed by the feature counters in
            // FeatureList order.
            varUstData.UstItems = varListUstItm;
            
            return varUstData;
        }
    }

    /// <summary>
    /// The payload that funcSave serializes; the Required attributes are not checked anywhere in
    /// this code before sending.
    /// </summary>
    public class UsabilityModel
    {
        [Required]
        public string UstObjId { get; set; }
        [Required]
        public string UstObjKey { get; set; }
        [Required]
        public List<UsabilityItem> UstItems { get; set; }
    }

    /// <summary>
    /// One name/value pair, either a MetricModel property or a feature counter such as "F1_clicks".
    /// </summary>
    public class UsabilityItem
    {
        [Required]
        [Display(Name = "Campo")]
        public string UstParam { get; set; }        
        [Display(Name = "Valor")]
        public string UstValue { get; set; }
    }
}
