using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// Sends the installation's metered measures to the vendor, who keeps them as what the
    /// installation uses of each plan (the TotalReal that clsBalanceService reads back): the
    /// companies recorded and the megabytes of data kept. Called after a company is added,
    /// changed or removed, before events are sent and at the end of every sync pass.
    /// </summary>
    public class clsMeasureService : clsFiscalApi
    {
        const string consApiService = "v1/measure";

        public class MeasureModel
        {
            public string InsId { get; set; }
            public string MeaDate { get; set; }
            public List<MeasureItem> MeaItems { get; set; } = new List<MeasureItem>();
        }

        public class MeasureItem
        {
            public string MeaMetric { get; set; }
            public decimal MeaValue { get; set; }
        }

        /// <summary>
        /// Measures the local database and posts the figures. An installation not yet registered
        /// at the vendor has nothing to send (a "W" message). A figure that cannot be measured is
        /// left out with a "W" message, so the others still go. On success the vendor's balances,
        /// one per metric, are stored under the value key "Object".
        /// </summary>
        public async Task<clsReturn> funcSyncAsync()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
                if (varConfig == null || clsFunction.IsEmpty(varConfig.InstallId))
                {
                    varclsReturn.AddMessage(new clsMessage("W", "INSTALL", "Instalação ainda não registrada: medições não enviadas."));
                    return varclsReturn;
                }

                MeasureModel varMeasure = await funcGetMeasuresAsync(varConfig, varclsReturn);
                if (varMeasure.MeaItems.Count == 0)
                {
                    return varclsReturn;
                }

                // The token request blocks, so it runs off the caller's thread (the screen's).
                HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
                if (varclientSend == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "A Api não respondeu: medições não enviadas."));
                    return varclsReturn;
                }

                string varContent = JsonConvert.SerializeObject(varMeasure);
                string varUrl = consApiURL + consApiService;
                HttpResponseMessage varResponse = await varclientSend.PostAsync(varUrl, new StringContent(varContent, Encoding.UTF8, "application/json"));

                string varCode = varResponse.StatusCode.ToString();
                string varDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponse.StatusCode));
                if (!varResponse.IsSuccessStatusCode)
                {
                    varclsReturn.AddMessage(new clsMessage("E", varCode, varDescription));
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Metodo PostAsync -> " + varUrl + Environment.NewLine + varContent));
                    return varclsReturn;
                }

                varclsReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                var varBalances = JsonConvert.DeserializeObject<List<clsBalanceService.BalanceModel>>(await varResponse.Content.ReadAsStringAsync());
                varclsReturn.AddValue(new clsValue("Object", varBalances));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// The figures of the local database: the CNPJs recorded (clsBalanceService.consMetFilialOpen)
        /// and the size of the data in megabytes (consMetStorageOpen, as clsBackupService measures
        /// it). Each one has its own try.
        /// </summary>
        private async Task<MeasureModel> funcGetMeasuresAsync(Configuration pConfig, clsReturn pclsReturn)
        {
            MeasureModel varMeasure = new MeasureModel();
            varMeasure.InsId = pConfig.InstallId;
            varMeasure.MeaDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            try
            {
                long varTotalFilial = await new clsDataFilial().funcGetTotalAsync();
                varMeasure.MeaItems.Add(new MeasureItem { MeaMetric = clsBalanceService.consMetFilialOpen, MeaValue = varTotalFilial });
            }
            catch (Exception ex)
            {
                pclsReturn.AddMessage(new clsMessage("W", "9999", "Não foi possível contar as empresas: " + ex.Message, ex));
            }

            try
            {
                // The size is measured on disk or asked of the database server, so it runs off the
                // caller's thread.
                string varSizeMega = await Task.Run(() => new clsBackupService().funcGetDbaSizeInMegaBytes(pConfig));
                varMeasure.MeaItems.Add(new MeasureItem { MeaMetric = clsBalanceService.consMetStorageOpen, MeaValue = decimal.Parse(varSizeMega, NumberStyles.Number, CultureInfo.InvariantCulture) });
            }
            catch (Exception ex)
            {
                pclsReturn.AddMessage(new clsMessage("W", "9999", "Não foi possível medir o banco de dados: " + ex.Message, ex));
            }

            return varMeasure;
        }
    }
}
