using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// What the installation did with a banner, as the vendor's marketing service takes it: the
    /// banner, the installation, the event ("OPEN", "CLOSE", "ACTION" or "LEAD") and its time; a
    /// lead also names the feature and the texts the user saw.
    /// </summary>
    public class MktBannerEventModel
    {
        public string mbBannerId { get; set; }
        public string InsId { get; set; }
        public string mbEvent { get; set; }
        public string mbEventDate { get; set; }
        public string FeatExtId { get; set; }
        public string mbTitle { get; set; }
        public string mbMessage { get; set; }
    }

    /// <summary>
    /// Chooses the stored banner to show in a place and reports to the vendor's marketing service
    /// when one is opened, closed or acted on.
    /// </summary>
    public class clsMktBannerService : clsFiscalApi
    {
        const string consApiService = "v1/mktbanner";
        public const string consEventOpen = "OPEN";
        public const string consEventClose = "CLOSE";
        public const string consEventAction = "ACTION";
        public const string consEventLead = "LEAD";

        private readonly clsDataMktBanner _clsDataMktBanner = new clsDataMktBanner();
        private readonly clsDataParameter _clsDataParam = new clsDataParameter();

        /// <summary>
        /// The first banner of the place ("BANNER", "POPUP", "NOTIFY"), in priority order, that is
        /// not locked, not marked "não mostrar novamente" and whose next-show time has come (or
        /// was never set), under the value key "Object"; no banner leaves "Object" out.
        /// </summary>
        public async Task<clsReturn> funcGetBannerToShowAsync(string pLocal)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                foreach (MktBanner varBanner in await _clsDataMktBanner.funcGetListByLocalAsync(pLocal))
                {
                    if (clsMktBannerMetadata.funcIsMktLocked(varBanner))
                    {
                        continue;
                    }

                    if (!clsFunction.IsEmpty(varBanner.mbNextShow) && clsFunction.funcGetDateTime(varBanner.mbNextShow) > DateTime.Now)
                    {
                        continue;
                    }

                    if (clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync(clsMktBannerMetadata.funcGetNotShowAgainParamKey(varBanner.mbBannerId))))
                    {
                        continue;
                    }

                    varclsReturn.AddValue(new clsValue("Object", varBanner));
                    break;
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        public Task<clsReturn> funcRegisterOpenAsync(string pBannerId)
        {
            return funcPostEventAsync(new MktBannerEventModel { mbBannerId = pBannerId, mbEvent = consEventOpen });
        }

        public Task<clsReturn> funcRegisterCloseAsync(string pBannerId)
        {
            return funcPostEventAsync(new MktBannerEventModel { mbBannerId = pBannerId, mbEvent = consEventClose });
        }

        public Task<clsReturn> funcRegisterActionAsync(string pBannerId)
        {
            return funcPostEventAsync(new MktBannerEventModel { mbBannerId = pBannerId, mbEvent = consEventAction });
        }

        /// <summary>The user asked to buy the feature the sales screen offered (the banner may be empty).</summary>
        public Task<clsReturn> funcRegisterLeadAsync(string pBannerId, string pFeatExtId, string pTitle, string pMessage)
        {
            return funcPostEventAsync(new MktBannerEventModel { mbBannerId = pBannerId, mbEvent = consEventLead, FeatExtId = pFeatExtId, mbTitle = pTitle, mbMessage = pMessage });
        }

        /// <summary>
        /// Posts the event; without an installation or an answering API nothing is sent and the
        /// result says why with a "W" message, since a lost count must not stop the screen.
        /// </summary>
        private async Task<clsReturn> funcPostEventAsync(MktBannerEventModel pEvent)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (clsFunction.IsEmpty(pEvent.mbBannerId) && !consEventLead.Equals(pEvent.mbEvent))
                {
                    return varclsReturn;
                }

                Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
                if (varConfig == null || clsFunction.IsEmpty(varConfig.InstallId))
                {
                    varclsReturn.AddMessage(new clsMessage("W", "MKTBANNER", "Instalação sem registro: evento do banner não enviado."));
                    return varclsReturn;
                }

                pEvent.InsId = varConfig.InstallId;
                pEvent.mbEventDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

                HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
                if (varclientSend == null)
                {
                    varclsReturn.AddMessage(new clsMessage("W", "9999", "A Api não respondeu: evento do banner não enviado."));
                    return varclsReturn;
                }

                HttpResponseMessage varResponse = await varclientSend.PostAsync(consApiURL + consApiService + "/event", new StringContent(JsonConvert.SerializeObject(pEvent), Encoding.UTF8, "application/json"));
                if (!varResponse.IsSuccessStatusCode)
                {
                    varclsReturn.AddMessage(new clsMessage("W", varResponse.StatusCode.ToString(), "Evento do banner recusado: " + await varResponse.Content.ReadAsStringAsync()));
                    return varclsReturn;
                }
                varclsReturn.AddMessage(new clsMessage("S", varResponse.StatusCode.ToString(), "Evento do banner enviado."));
            }
            catch (Exception ex)
            {
                varclsReturn.AddMessage(new clsMessage("W", "9999", ex.Message, ex));
            }
            return varclsReturn;
        }
    }
}
