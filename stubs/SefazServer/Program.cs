// Console runner of the stand-in for the SEFAZ web services (stubs/Sefaz/SefazServer.cs):
// serves the documents of a folder on 127.0.0.1 until Enter or Ctrl+C.
using System;
using System.Threading;
using Stubs.Sefaz;

namespace SefazServerRunner
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !int.TryParse(args[1], out _)))
            {
                Console.Error.WriteLine("usage: SefazServer.exe <folder> [port]");
                return 2;
            }
            var varStop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; varStop.Set(); };
            using (var varServer = new SefazServer(args[0], args.Length == 2 ? int.Parse(args[1]) : 0))
            {
                varServer.Start();
                Console.WriteLine(varServer.BaseUrl);
                // Enter stops it; with no console input (started in the background) only Ctrl+C or a signal does.
                new Thread(() => { if (Console.ReadLine() != null) varStop.Set(); }) { IsBackground = true }.Start();
                varStop.WaitOne();
            }
            return 0;
        }
    }
}
