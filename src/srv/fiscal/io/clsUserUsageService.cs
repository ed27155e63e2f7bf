using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Monitor;
using Newtonsoft.Json;

namespace srv.fiscal.io
{
    /// <summary>
    /// Registers the user's use of the program, per day: how many times a session of use was
    /// opened and for how many minutes the program was in use (the figures of MarketUserUsage).
    /// The day is kept in the parameters, so a restart goes on counting it, and is sent to the
    /// vendor whenever a session opens or closes.
    /// </summary>
    public class clsUserUsageService : clsFiscalApi
    {
        const string consApiService = "v1/userusage";

        /// <summary>The day being counted, as MarketUserUsage in JSON.</summary>
        public const string consParUsageDay = "USER_USAGE_DAY";

        /// <summary>When the open session was last registered (yyyy-MM-dd HH:mm:ss); empty when none is open.</summary>
        public const string consParUsageMark = "USER_USAGE_MARK";

        /// <summary>
        /// The main form registers every 30 seconds while it runs; a longer silence than this means
        /// the program was not running (it was ended without closing), so that time is not counted
        /// and the next registration opens a new session.
        /// </summary>
        public static readonly TimeSpan consMaxGap = TimeSpan.FromMinutes(5);

        private const string consMarkFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>The screen's timer and its closing may register at once; one at a time reads and writes the day.</summary>
        private static readonly SemaphoreSlim _Lock = new SemaphoreSlim(1, 1);

        private readonly clsDataParameter _clsDataParam = new clsDataParameter();

        public class UserUsageModel
        {
            public string InsId { get; set; }
            public string UsuDate { get; set; }
            public double UsuMinutes { get; set; }
            public int UsuOpens { get; set; }
        }

        /// <summary>
        /// Without pClosing the program is in use now: the first registration of a session counts
        /// an opening and is sent; the later ones (the screen's timer) add the minutes since the
        /// previous one, locally. With pClosing the minutes up to now are added, the session is
        /// closed and the day is sent. When the day changes, the finished day is sent too. The
        /// figures are kept even when the vendor cannot be reached; the day after registering is
        /// stored under the value key "Object".
        /// </summary>
        public async Task<clsReturn> funcRegisterAsync(bool pClosing = false)
        {
            clsReturn varclsReturn = new clsReturn();
            await _Lock.WaitAsync();
            try
            {
                DateTime varNow = DateTime.Now;
                string varToday = varNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                MarketUserUsage varDay = funcReadDay(await _clsDataParam.funcGetAsync(consParUsageDay));
                DateTime? varMark = funcReadMark(await _clsDataParam.funcGetAsync(consParUsageMark));
                bool varSessionOpen = varMark.HasValue && varMark.Value <= varNow && varNow - varMark.Value <= consMaxGap;

                MarketUserUsage varFinishedDay = null;
                if (varDay == null || varDay.mktdateday != varToday)
                {
                    varFinishedDay = varDay;
                    varDay = new MarketUserUsage { mktdateday = varToday };
                }

                if (varSessionOpen)
                {
                    // Time before midnight belongs to the finished day.
                    DateTime varMidnight = varNow.Date;
                    if (varMark.Value < varMidnight && varFinishedDay != null)
                    {
                        varFinishedDay.mktminutes = Math.Round(varFinishedDay.mktminutes + (varMidnight - varMark.Value).TotalMinutes, 2);
                        varMark = varMidnight;
                    }
                    varDay.mktminutes = Math.Round(varDay.mktminutes + (varNow - varMark.Value).TotalMinutes, 2);
                }

                bool varSend;
                string varNewMark;
                if (pClosing)
                {
                    varNewMark = string.Empty;
                    varSend = varSessionOpen;
                }
                else
                {
                    varNewMark = varNow.ToString(consMarkFormat, CultureInfo.InvariantCulture);
                    varSend = !varSessionOpen;
                    if (!varSessionOpen)
                    {
                        varDay.mktscopens++;
                    }
                }

                await Task.Run(() =>
                {
                    _clsDataParam.funcSet(consParUsageDay, JsonConvert.SerializeObject(varDay));
                    _clsDataParam.funcSet(consParUsageMark, varNewMark);
                });
                varclsReturn.AddValue(new clsValue("Object", varDay));

                if (varFinishedDay == null && !varSend)
                {
                    return varclsReturn;
                }

                Configuration varConfig = await _clsDataConfig.funcGetItemByKeyAsync();
                if (varConfig == null || clsFunction.IsEmpty(varConfig.InstallId))
                {
                    varclsReturn.AddMessage(new clsMessage("W", "INSTALL", "Instalação ainda não registrada: uso do programa guardado apenas localmente."));
                    return varclsReturn;
                }
                if (varFinishedDay != null)
                {
                    varclsReturn.AddRange((await funcSendAsync(varConfig.InstallId, varFinishedDay)).Messages);
                }
                varclsReturn.AddRange((await funcSendAsync(varConfig.InstallId, varDay)).Messages);
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            finally
            {
                _Lock.Release();
            }
            return varclsReturn;
        }

        /// <summary>
        /// Posts one day's figures; the vendor keeps the day's latest figures.
        /// </summary>
        private async Task<clsReturn> funcSendAsync(string pInsId, MarketUserUsage pDay)
        {
            clsReturn varclsReturn = new clsReturn();

            // The token request blocks, so it runs off the caller's thread (the screen's).
            HttpClient varclientSend = await Task.Run(() => funcGetHttpClient());
            if (varclientSend == null)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "A Api não respondeu: uso do programa de " + pDay.mktdateday + " guardado apenas localmente."));
                return varclsReturn;
            }

            UserUsageModel varUsage = new UserUsageModel
            {
                InsId = pInsId,
                UsuDate = pDay.mktdateday,
                UsuMinutes = pDay.mktminutes,
                UsuOpens = pDay.mktscopens
            };
            string varContent = JsonConvert.SerializeObject(varUsage);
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
            return varclsReturn;
        }

        /// <summary>A day that is not stored or does not read counts as none.</summary>
        private static MarketUserUsage funcReadDay(string pValue)
        {
            if (clsFunction.IsEmpty(pValue))
            {
                return null;
            }
            try
            {
                MarketUserUsage varDay = JsonConvert.DeserializeObject<MarketUserUsage>(pValue);
                return varDay == null || clsFunction.IsEmpty(varDay.mktdateday) ? null : varDay;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static DateTime? funcReadMark(string pValue)
        {
            if (DateTime.TryParseExact(clsFunction.funcGetValue(pValue), consMarkFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime varMark))
            {
                return varMark;
            }
            return null;
        }
    }
}
