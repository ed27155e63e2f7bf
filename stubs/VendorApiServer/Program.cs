// Console runner of the stand-in for the vendor's web API, token server and CRM
// (stubs/VendorApi/VendorApiServer.cs): serves on 127.0.0.1 until Enter or Ctrl+C. With a records
// file, it reads there what an earlier run recorded and keeps there what it records
// (VendorApiServer.KeepRecords), so that a restarted stand-in knows the same installations.
// The optional JSON file fills what a test would fill: { "Catalogue": [ CatalogueSoftware ... ],
// "Installers": [ ... ], "Partners": [ ... ], "Alerts": [ ... ] }. Paid plans can't be given here:
// only a test can (VendorApiServer.SetPaidPlan).
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs.VendorApi;

namespace VendorApiServerRunner
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int varPort = 0;
            if (args.Length > 3 || (args.Length >= 1 && !int.TryParse(args[0], out varPort)) || (args.Length >= 2 && !File.Exists(args[1])))
            {
                Console.Error.WriteLine("usage: VendorApiServer.exe [port] [catalogue.json [records.json]]");
                return 2;
            }
            var varStop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; varStop.Set(); };
            using (var varServer = new VendorApiServer(varPort))
            {
                if (args.Length >= 2)
                {
                    JObject varFile = JObject.Parse(File.ReadAllText(args[1]));
                    varServer.Catalogue.AddRange(varFile["Catalogue"]?.ToObject<CatalogueSoftware[]>() ?? new CatalogueSoftware[0]);
                    varServer.Installers.AddRange(varFile["Installers"]?.ToObject<CatalogueInstaller[]>() ?? new CatalogueInstaller[0]);
                    varServer.Partners.AddRange(varFile["Partners"]?.ToObject<PartnerRecord[]>() ?? new PartnerRecord[0]);
                    varServer.Alerts.AddRange(varFile["Alerts"]?.ToObject<AlertDelivery[]>() ?? new AlertDelivery[0]);
                }
                if (args.Length == 3)
                    varServer.KeepRecords(args[2]);
                varServer.Start();
                Console.WriteLine("API and token server: " + varServer.BaseUrl);
                Console.WriteLine("CRM (Mautic API):     " + varServer.CrmUrl);
                // Enter stops it; with no console input (started in the background) only Ctrl+C or a signal does.
                new Thread(() => { if (Console.ReadLine() != null) varStop.Set(); }) { IsBackground = true }.Start();
                varStop.WaitOne();
            }
            return 0;
        }
    }
}
