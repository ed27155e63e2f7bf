using Monitor.Models;
using Monitor.Services;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// The program's start: one instance per database (clsNamedPipeService), then the main form.
    /// </summary>
    internal static class Program
    {
        /// <summary>Started by the auto-start entry, which passes "/startup".</summary>
        public static bool LaunchedViaStartup;
        /// <summary>The start offers the local database migration (frmLocalMigration).</summary>
        public static bool MustRunDbaOptimize;
        /// <summary>The documents are not loaded until the user refreshes.</summary>
        public static bool NotLoadDataInStart;

        [STAThread]
        private static void Main(string[] pArgs)
        {
            LaunchedViaStartup = pArgs.Any(r => clsFunction.IsEqual(r, "/startup", true));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Mono's WinForms posts every await's continuation to the thread that first made its synchronisation
            // context: this one, before the single-instance service shows its dialogs on threads of their own.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);

            // The service holds the instance's lock and serves the later starts until the form closes.
            using (clsNamedPipeService varclsNamedPipeService = new clsNamedPipeService())
            {
                if (varclsNamedPipeService.funcHandleStartup(clsNamedPipeService.funcGetConnectionLockId()).GetAwaiter().GetResult() != StartupResult.Run)
                {
                    return;
                }
                Application.Run(new frmMonitor());
            }
        }
    }
}
