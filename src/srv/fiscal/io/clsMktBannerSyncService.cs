using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using data.fiscal.io;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// Brings the vendor's marketing banners for this installation into the MktBanner table with
    /// their pictures and button icons, keeping what the installation did with each (last and
    /// next show), and removes the banners the vendor no longer sends.
    /// </summary>
    public class clsMktBannerSyncService : clsFiscalApi
    {
        const string consApiService = "v1/mktbanner";

        private readonly clsDataMktBanner _clsDataMktBanner = new clsDataMktBanner();

        /// <summary>
        /// Synchronises one banner (the special command "banner:ID"): the stored banner is under the
        /// value key "Object", left out when the vendor does not know the id.
        /// </summary>
        public async Task<clsReturn> funcSyncByIdAsync(string pBannerId)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (clsFunction.IsEmpty(pBannerId))
                {
                    return varclsReturn;
                }

                clsReturn varclsGet = await funcGetAsync<MktBanner>(consApiURL + consApiService + "/id/" + Uri.EscapeDataString(pBannerId.Trim()));
                varclsReturn.AddRange(varclsGet.Messages);
                if (varclsGet.HasError || !(varclsGet.GetObject("Object") is MktBanner varRemote) || clsFunction.IsEmpty(varRemote.mbBannerId))
                {
                    return varclsReturn;
                }

                await funcSaveLocalDataAsync(varRemote);
                varclsReturn.AddValue(new clsValue("Object", await _clsDataMktBanner.funcGetItemByBannerIdAsync(varRemote.mbBannerId)));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// Stores the vendor's banner over the local one, keeping the local show dates, and
        /// downloads its picture and icon when their address is new.
        /// </summary>
        private async Task funcSaveLocalDataAsync(MktBanner pRemote)
        {
            pRemote.mbBannerId = pRemote.mbBannerId.Trim();
            MktBanner varLocal = await _clsDataMktBanner.funcGetItemByBannerIdAsync(pRemote.mbBannerId);
            pRemote.mbLastShow = varLocal?.mbLastShow;
            pRemote.mbNextShow = varLocal?.mbNextShow;
            pRemote.mbDataSync = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            await _clsDataMktBanner.funcSaveAsync(pRemote);

            await funcDownloadAsync(pRemote.mbBannerId, clsMktBannerSqlHelper.consBinaryImage, pRemote.mbImage);
            await funcDownloadAsync(pRemote.mbBannerId, clsMktBannerSqlHelper.consBinaryIcon, pRemote.mbButtonIcon);
        }

        /// <summary>
        /// A picture is fetched without the API's token, since it may live on any host; one that
        /// can't be fetched is left out and asked for again at the next synchronisation.
        /// </summary>
        private async Task funcDownloadAsync(string pBannerId, string pKind, string pUrl)
        {
            if (clsFunction.IsEmpty(pUrl) || await _clsDataMktBanner.funcHasBinaryAsync(pBannerId, pKind, pUrl))
            {
                return;
            }

            try
            {
                using (HttpClient varClient = new HttpClient(new HttpClientHandler { Proxy = clsWebProxy.funcGetWebProxy() }))
                {
                    HttpResponseMessage varResponse = await varClient.GetAsync(pUrl.Trim());
                    if (!varResponse.IsSuccessStatusCode)
                    {
                        return;
                    }

                    byte[] varContent = await varResponse.Content.ReadAsByteArrayAsync();
                    if (varContent.Length > 0)
                    {
                        await _clsDataMktBanner.funcPutBinaryAsync(pBannerId, pKind, pUrl, varContent);
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException || ex is TaskCanceledException || ex is UriFormatException)
            {
                return;
            }
        }

        /// <summary>
        /// GETs the address: the answer's object is under "Object"; "not found" is no error and
        /// leaves it out.
        /// </summary>
        private async Task<clsReturn> funcGetAsync<T>(string pUrl) where T : class
        {
            clsReturn varclsReturn = new clsReturn();
            HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
            if (varclientSend == null)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "A Api não respondeu: banners não sincronizados."));
                return varclsReturn;
            }

            HttpResponseMessage varResponse = await varclientSend.GetAsync(pUrl);
            if (varResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                varclsReturn.AddMessage(new clsMessage("S", varResponse.StatusCode.ToString(), "Banner não encontrado."));
                return varclsReturn;
            }
            if (!varResponse.IsSuccessStatusCode)
            {
                varclsReturn.AddMessage(new clsMessage("E", varResponse.StatusCode.ToString(), "Metodo GetAsync -> " + pUrl));
                return varclsReturn;
            }

            varclsReturn.AddMessage(new clsMessage("S", varResponse.StatusCode.ToString(), "OK"));
            varclsReturn.AddValue(new clsValue("Object", JsonConvert.DeserializeObject<T>(await varResponse.Content.ReadAsStringAsync())));
            return varclsReturn;
        }
    }
}
