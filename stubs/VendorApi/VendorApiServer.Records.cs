// Stand-in for the vendor's database behind its API (see VendorApiServer.cs): the records a
// server keeps across its restarts. Given a records file (KeepRecords; the runner's third argument,
// which start.sh names), the stand-in reads there what an earlier run recorded, and writes there
// what it records after each request that may change it (any but a GET): the installations,
// contacts and devices, the mails, the posted bodies, the days of use, the balances (the plan's
// amounts and the measures), the counts of error reports and images, how often each alert was shown
// and the CRM's contacts. Tokens are not kept (the program asks for one at each call), nor what a
// test gives in-process (paid plans, invoices, banners).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.VendorApi
{
    public sealed partial class VendorApiServer
    {
        private sealed class Records
        {
            public List<InstallationRecord> Installations = new List<InstallationRecord>();
            public List<ContactRecord> Contacts = new List<ContactRecord>();
            public List<DeviceRecord> Devices = new List<DeviceRecord>();
            public List<MailRecord> Mails = new List<MailRecord>();
            public List<KeyValuePair<string, JToken>> Posts = new List<KeyValuePair<string, JToken>>();
            public Dictionary<string, JObject> UsageDays = new Dictionary<string, JObject>();
            public Dictionary<string, decimal[]> Balances = new Dictionary<string, decimal[]>();
            public Dictionary<string, int> AlertDisplays = new Dictionary<string, int>();
            public int ReportCount;
            public int ImageCount;
            public JObject Crm;
        }

        private string _RecordsFile;

        /// <summary>
        /// Keeps the server's records in a file: what the file holds (from an earlier run) is read
        /// now, and what the server records is written there from now on.
        /// </summary>
        public void KeepRecords(string pFile)
        {
            lock (_Sync)
            {
                if (System.IO.File.Exists(pFile))
                {
                    Records varHeld = JsonConvert.DeserializeObject<Records>(System.IO.File.ReadAllText(pFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    _Installations.AddRange(varHeld.Installations);
                    _Contacts.AddRange(varHeld.Contacts);
                    _Devices.AddRange(varHeld.Devices);
                    _Mails.AddRange(varHeld.Mails);
                    _Posts.AddRange(varHeld.Posts);
                    foreach (KeyValuePair<string, JObject> varDay in varHeld.UsageDays)
                        _UsageDays[varDay.Key] = varDay.Value;
                    foreach (KeyValuePair<string, decimal[]> varBalance in varHeld.Balances)
                        _Balances[varBalance.Key] = varBalance.Value;
                    foreach (AlertDelivery varAlert in Alerts.Where(r => r.CndId != null && varHeld.AlertDisplays.ContainsKey(r.CndId)))
                        varAlert.CndDisplays = varHeld.AlertDisplays[varAlert.CndId];
                    _ReportCount = varHeld.ReportCount;
                    _ImageCount = varHeld.ImageCount;
                    if (varHeld.Crm != null)
                        Crm.Restore(varHeld.Crm);
                }
                _RecordsFile = pFile;
            }
        }

        /// <summary>Writes the records to the records file, when there is one (whole, through a file beside it).</summary>
        private void SaveRecords()
        {
            lock (_Sync)
            {
                if (_RecordsFile == null)
                    return;
                var varRecords = new Records
                {
                    Installations = _Installations, Contacts = _Contacts, Devices = _Devices, Mails = _Mails, Posts = _Posts,
                    UsageDays = _UsageDays, Balances = _Balances, ReportCount = _ReportCount, ImageCount = _ImageCount, Crm = Crm.Records(),
                    AlertDisplays = Alerts.Where(r => r.CndId != null).GroupBy(r => r.CndId).ToDictionary(r => r.Key, r => r.First().CndDisplays),
                };
                string varTemp = _RecordsFile + ".tmp";
                System.IO.File.WriteAllText(varTemp, JsonConvert.SerializeObject(varRecords, Formatting.Indented));
                if (System.IO.File.Exists(_RecordsFile))
                    System.IO.File.Replace(varTemp, _RecordsFile, null);
                else
                    System.IO.File.Move(varTemp, _RecordsFile);
            }
        }
    }
}
