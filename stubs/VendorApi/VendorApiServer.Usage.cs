// Stand-in for the vendor API's routes that record how an installation is used, which can't be
// had here: the metered measures (POST v1/measure: number of companies, database size), the
// user's use of the program per day (POST v1/userusage: minutes and screen openings), the error
// reports of the program's screens (POST v1/softerror) and the images sent from the special
// commands (POST v1/image). Each body is checked as the API would, kept in Posts(kind) ("measure",
// "userusage", "softerror", "image") and answered from what the stand-in holds: a measure becomes
// the used amount of that metric's balance (GET v1/balance), a day of use replaces the earlier
// figures of the same day, never lowering them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.VendorApi
{
    public sealed partial class VendorApiServer
    {
        /// <summary>The days of use kept per installation: InsId + "/" + yyyy-MM-dd.</summary>
        private readonly Dictionary<string, JObject> _UsageDays = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private int _ReportCount;
        private int _ImageCount;

        partial void DefineUsageRoutes()
        {
            On("POST", "v1/measure", Guard.Bearer, Measure);
            On("POST", "v1/userusage", Guard.Bearer, UserUsage);
            On("POST", "v1/softerror", Guard.Bearer, SoftError);
            On("POST", "v1/image", Guard.Bearer, Image);
        }

        /// <summary>The days of use an installation has sent (copies, oldest day first).</summary>
        public IList<JObject> UsageDays(string pInsId)
        {
            lock (_Sync)
                return _UsageDays.Where(r => r.Key.StartsWith(pInsId + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(r => r.Key, StringComparer.Ordinal)
                    .Select(r => (JObject)r.Value.DeepClone()).ToList();
        }

        // ---------------------------------------------------------------- measures

        /// <summary>
        /// { InsId, MeaDate, MeaItems: [ { MeaMetric, MeaValue } ] }: each value is what the
        /// installation uses of the metric now, so it becomes the balance's TotalReal; the plan's
        /// amount stays as a test set it (zero, unpaid, otherwise). The answer is the balances.
        /// </summary>
        private Answer Measure(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("A measure record is required.");
            string varInsId = Text(varBody["InsId"]);
            if (string.IsNullOrEmpty(varInsId))
                return Invalid("InsId is required.");
            if (!(varBody["MeaItems"] is JArray varItems) || varItems.Count == 0)
                return Invalid("MeaItems needs at least one measure.");
            foreach (JToken varItem in varItems)
            {
                if (string.IsNullOrEmpty(Text(varItem["MeaMetric"])))
                    return Invalid("Each measure needs MeaMetric.");
                if (!decimal.TryParse(Text(varItem["MeaValue"]), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue) || varValue < 0)
                    return Invalid("MeaValue of " + Text(varItem["MeaMetric"]) + " must be a number not below zero.");
            }
            lock (_Sync)
            {
                if (!_Installations.Any(r => Same(r.InsId, varInsId)))
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                _Posts.Add(new KeyValuePair<string, JToken>("measure", varBody.DeepClone()));
                var varAnswer = new JArray();
                foreach (JToken varItem in varItems)
                {
                    string varMetric = Text(varItem["MeaMetric"]);
                    string varKey = varInsId + "/" + varMetric;
                    if (!_Balances.TryGetValue(varKey, out decimal[] varBalance))
                        varBalance = new decimal[] { 0, 0 };
                    varBalance = new[] { varBalance[0], Number(varItem["MeaValue"]) };
                    _Balances[varKey] = varBalance;
                    varAnswer.Add(new JObject { ["Metric"] = varMetric, ["TotalPlan"] = varBalance[0], ["TotalReal"] = varBalance[1], ["TotalBalc"] = Math.Max(0, varBalance[0] - varBalance[1]) });
                }
                return Reply(200, varAnswer);
            }
        }

        // ---------------------------------------------------------------- user usage

        /// <summary>
        /// { InsId, UsuDate (yyyy-MM-dd), UsuMinutes, UsuOpens }: the day's figures so far. The day
        /// is kept with the larger of what it held and what was sent; the answer is the day kept
        /// and the installation's totals over every day.
        /// </summary>
        private Answer UserUsage(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("A usage record is required.");
            string varInsId = Text(varBody["InsId"]);
            string varDate = Text(varBody["UsuDate"]);
            if (string.IsNullOrEmpty(varInsId))
                return Invalid("InsId is required.");
            if (!DateTime.TryParseExact(varDate ?? string.Empty, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _))
                return Invalid("UsuDate must be a day as yyyy-MM-dd.");
            decimal varMinutes = Number(varBody["UsuMinutes"]);
            decimal varOpens = Number(varBody["UsuOpens"]);
            if (varMinutes < 0 || varMinutes > 24 * 60 || varOpens < 0)
                return Invalid("UsuMinutes must be within a day and UsuOpens not below zero.");
            lock (_Sync)
            {
                if (!_Installations.Any(r => Same(r.InsId, varInsId)))
                    return Reply(404, new JObject { ["error"] = "unknown_installation" });
                _Posts.Add(new KeyValuePair<string, JToken>("userusage", varBody.DeepClone()));
                string varKey = varInsId + "/" + varDate;
                if (_UsageDays.TryGetValue(varKey, out JObject varHeld))
                {
                    varMinutes = Math.Max(varMinutes, Number(varHeld["UsuMinutes"]));
                    varOpens = Math.Max(varOpens, Number(varHeld["UsuOpens"]));
                }
                var varDay = new JObject { ["InsId"] = varInsId, ["UsuDate"] = varDate, ["UsuMinutes"] = varMinutes, ["UsuOpens"] = varOpens };
                _UsageDays[varKey] = varDay;
                var varDays = _UsageDays.Where(r => r.Key.StartsWith(varInsId + "/", StringComparison.OrdinalIgnoreCase)).Select(r => r.Value).ToList();
                var varAnswer = (JObject)varDay.DeepClone();
                varAnswer["UsuDays"] = varDays.Count;
                varAnswer["UsuTotalMinutes"] = varDays.Sum(r => Number(r["UsuMinutes"]));
                varAnswer["UsuTotalOpens"] = varDays.Sum(r => Number(r["UsuOpens"]));
                return Reply(200, varAnswer);
            }
        }

        // ---------------------------------------------------------------- error reports

        /// <summary>
        /// { SerSource, InsId, SoftExtId, SerVersion, SerMachine, SerSystem, SerDate, SerItems: [
        /// { SerType, SerNumber, SerMessage, SerDetail } ] }: a report needs its source and at least
        /// one message; the installation may be unknown (a program that failed before it
        /// registered). The answer numbers the report.
        /// </summary>
        private Answer SoftError(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("An error report is required.");
            if (string.IsNullOrEmpty(Text(varBody["SerSource"])))
                return Invalid("SerSource is required.");
            if (!(varBody["SerItems"] is JArray varItems) || varItems.Count == 0 || varItems.Any(r => string.IsNullOrEmpty(Text(r["SerMessage"]))))
                return Invalid("SerItems needs at least one message, each with SerMessage.");
            lock (_Sync)
            {
                _Posts.Add(new KeyValuePair<string, JToken>("softerror", varBody.DeepClone()));
                _ReportCount++;
                return Reply(201, new JObject
                {
                    ["SerId"] = _ReportCount.ToString(CultureInfo.InvariantCulture),
                    ["SerSource"] = varBody["SerSource"].DeepClone(),
                    ["SerItems"] = varItems.Count
                });
            }
        }

        // ---------------------------------------------------------------- images

        /// <summary>
        /// { imaType, imaText, imaImage (base64) }: the image must decode and be a PNG, JPEG, GIF or
        /// BMP file. The answer is the record without the image, with its id, kind and size.
        /// </summary>
        private Answer Image(Call pCall)
        {
            if (!(ReadJson(pCall) is JObject varBody))
                return Invalid("An image record is required.");
            string varType = Text(varBody["imaType"]);
            string varText = Text(varBody["imaText"]);
            if (string.IsNullOrEmpty(varType) || string.IsNullOrEmpty(varText))
                return Invalid("imaType and imaText are required.");
            byte[] varImage;
            try
            {
                varImage = Convert.FromBase64String(Text(varBody["imaImage"]) ?? string.Empty);
            }
            catch (FormatException)
            {
                return Invalid("imaImage must be base64 text.");
            }
            string varFormat = ImageFormat(varImage);
            if (varFormat == null)
                return Invalid("imaImage is not a PNG, JPEG, GIF or BMP image.");
            lock (_Sync)
            {
                _Posts.Add(new KeyValuePair<string, JToken>("image", varBody.DeepClone()));
                _ImageCount++;
                return Reply(201, new JObject
                {
                    ["imaId"] = _ImageCount.ToString(CultureInfo.InvariantCulture),
                    ["imaType"] = varType,
                    ["imaText"] = varText,
                    ["imaFormat"] = varFormat,
                    ["imaSize"] = varImage.Length
                });
            }
        }

        /// <summary>The kind of image the bytes start with, or null.</summary>
        private static string ImageFormat(byte[] pImage)
        {
            bool StartsWith(params byte[] pMagic) => pImage.Length >= pMagic.Length && pMagic.Select((b, i) => pImage[i] == b).All(r => r);
            if (StartsWith(0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A))
                return "png";
            if (StartsWith(0xFF, 0xD8, 0xFF))
                return "jpeg";
            if (StartsWith(0x47, 0x49, 0x46, 0x38))
                return "gif";
            if (StartsWith(0x42, 0x4D))
                return "bmp";
            return null;
        }
    }
}
