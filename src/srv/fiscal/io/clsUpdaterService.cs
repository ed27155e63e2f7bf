using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Monitor;
using Scheduler = Microsoft.Win32.TaskScheduler;

namespace srv.fiscal.io
{
    /// <summary>
    /// The monitor's side of its updates. The installer's custom action
    /// (WIXSetupCustomAction.clsUpdaterService) registers the task FISCAL-MONITOR-UPDATER, which
    /// starts the updater at logon and every hour; the vendor's API lists update packages that
    /// clsInstallerService stores and downloads. These members ask for the update now instead of
    /// waiting for the next hour. The main form runs the update before its database is open: the
    /// task and the updater program need no database, and only the package step, taken where
    /// neither exists, reads it (a database not open yet is then told as an error message).
    /// </summary>
    public class clsUpdaterService
    {
        /// <summary>The task the installer registers (WIXSetupCustomAction.clsUpdaterService).</summary>
        internal const string consUpdaterTask = "FISCAL-MONITOR-UPDATER";

        /// <summary>The updater's program beside the monitor; the main form waits while a process of this name runs.</summary>
        internal const string consUpdaterFile = "updater.exe";

        /// <summary>The switches the installer's task gives the updater: install what it finds, silently, whenever asked.</summary>
        private const string consArgsSilent = "/silentall -nofreqcheck";

        /// <summary>The task's switch without /silentall: the updater looks now and shows the user what it finds.</summary>
        private const string consArgsUserCheck = "-nofreqcheck";

        private static readonly object _Sync = new object();

        /// <summary>Packages started by this process, so the two start-up calls do not start one twice.</summary>
        private static readonly System.Collections.Generic.HashSet<string> _PackagesStarted = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Runs the update now, silently: the installer's updater task when Windows has it, else the
        /// updater program beside the monitor with the task's switches, else the update package
        /// downloaded from the vendor that is due (clsInstallerService.funcGetNextInstaller), which
        /// only Windows can install (msiexec). Where nothing can run, a "W" message says why.
        /// </summary>
        public clsReturn funcRunNow()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (funcRunTask(varclsReturn))
                {
                    return varclsReturn;
                }
                if (funcStartUpdater(consArgsSilent, varclsReturn))
                {
                    return varclsReturn;
                }
                funcStartPackage(varclsReturn);
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>
        /// The user asked to look for updates: the updater program (the one the installer's task
        /// starts, or the one beside the monitor) is started so the user sees what it finds, and
        /// the caller waits while it runs. Without an updater the vendor's package list is synced
        /// and downloaded now (clsInstallerService.funcSync) and the due package is installed as in
        /// funcRunNow. Where nothing can run, a "W" message says why.
        /// </summary>
        public clsReturn funcUserCheckNow()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                if (funcStartUpdater(consArgsUserCheck, varclsReturn))
                {
                    return varclsReturn;
                }

                // funcSync waits on its download; on a worker thread that wait cannot hold the
                // screen's thread that the download would need.
                clsReturn varclsReturnSync = System.Threading.Tasks.Task.Run(() => new clsInstallerService().funcSync()).Result;
                varclsReturn.AddRange(varclsReturnSync.Messages);
                if (varclsReturnSync.HasError)
                {
                    return varclsReturn;
                }
                funcStartPackage(varclsReturn);
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        private static bool funcIsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        /// <summary>Asks the Task Scheduler to run the installer's task now; false when there is no such task.</summary>
        private bool funcRunTask(clsReturn pclsReturn)
        {
            if (!funcIsWindows())
            {
                return false;
            }
            try
            {
                Scheduler.Task varTask = Scheduler.TaskService.Instance.GetTask(consUpdaterTask);
                if (varTask == null || !varTask.Enabled)
                {
                    return false;
                }
                // A task that is already running is left to finish.
                if (varTask.State != Scheduler.TaskState.Running)
                {
                    varTask.Run();
                }
                pclsReturn.AddMessage(new clsMessage("S", "TASK", "Atualizador iniciado pela tarefa " + consUpdaterTask + "."));
                return true;
            }
            catch (Exception ex)
            {
                pclsReturn.AddMessage(new clsMessage("W", "TASK", "A tarefa " + consUpdaterTask + " não pôde ser executada: " + ex.Message, ex));
                return false;
            }
        }

        /// <summary>
        /// The updater's program: the one the installer's task starts, or updater.exe beside the
        /// monitor; empty when there is none.
        /// </summary>
        private string funcGetUpdaterPath()
        {
            if (funcIsWindows())
            {
                try
                {
                    Scheduler.Task varTask = Scheduler.TaskService.Instance.GetTask(consUpdaterTask);
                    string varTaskPath = varTask?.Definition.Actions.OfType<Scheduler.ExecAction>().Select(r => r.Path).FirstOrDefault();
                    if (!clsFunction.IsEmpty(varTaskPath) && File.Exists(varTaskPath))
                    {
                        return varTaskPath;
                    }
                }
                catch (Exception)
                {
                    // Without the Task Scheduler the program beside the monitor is looked for.
                    Trace.TraceWarning("Task Scheduler indisponível ao procurar o atualizador.");
                }
            }
            string varLocalPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), consUpdaterFile);
            return File.Exists(varLocalPath) ? varLocalPath : string.Empty;
        }

        /// <summary>Starts the updater with the switches; false when there is no updater to start.</summary>
        private bool funcStartUpdater(string pArguments, clsReturn pclsReturn)
        {
            string varUpdaterPath = funcGetUpdaterPath();
            if (clsFunction.IsEmpty(varUpdaterPath))
            {
                return false;
            }
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(varUpdaterPath)).Length > 0)
            {
                pclsReturn.AddMessage(new clsMessage("S", "UPDATER", "O atualizador já está em execução."));
                return true;
            }
            if (!funcIsWindows())
            {
                pclsReturn.AddMessage(new clsMessage("W", "UPDATER", "O atualizador " + varUpdaterPath + " é um programa do Windows e não foi executado neste sistema (" + Environment.OSVersion + ")."));
                return true;
            }
            Process.Start(new ProcessStartInfo(varUpdaterPath, pArguments) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(varUpdaterPath) });
            pclsReturn.AddMessage(new clsMessage("S", "UPDATER", "Atualizador iniciado: " + varUpdaterPath + " " + pArguments));
            return true;
        }

        /// <summary>
        /// Installs the downloaded package that is due. Its attempts are counted by
        /// clsInstallerService only when msiexec was really started, so a system that cannot
        /// install it does not use up the attempts that lead to the report to support.
        /// </summary>
        private void funcStartPackage(clsReturn pclsReturn)
        {
            clsInstallerService varclsInstallerService = new clsInstallerService();
            clsReturn varclsReturnNext = varclsInstallerService.funcGetNextInstaller();
            pclsReturn.AddRange(varclsReturnNext.Messages);
            if (varclsReturnNext.HasError)
            {
                return;
            }

            Installer varInstaller = varclsReturnNext.GetObject("Object") as Installer;
            if (varInstaller == null)
            {
                pclsReturn.AddMessage(new clsMessage("S", "UPDATE", "Nenhuma atualização a instalar agora."));
                return;
            }

            string varPackage = clsFunction.funcGetValue(varInstaller.LocalInstaller, varInstaller.ItrSetupLink);
            if (!funcIsWindows())
            {
                pclsReturn.AddMessage(new clsMessage("W", "UPDATE", "A atualização " + clsFunction.funcGetValue(varInstaller.ItrDescription, varInstaller.ItrId) + " (" + varPackage + ") é um pacote do Windows Installer; o msiexec não existe neste sistema (" + Environment.OSVersion + ") e a instalação não foi iniciada."));
                return;
            }

            lock (_Sync)
            {
                if (!_PackagesStarted.Add(varInstaller.ItrId))
                {
                    pclsReturn.AddMessage(new clsMessage("S", "UPDATE", "A atualização " + varInstaller.ItrDescription + " já foi iniciada."));
                    return;
                }
            }
            clsReturn varclsReturnStart = varclsInstallerService.funcStartInstaller(varInstaller);
            pclsReturn.AddRange(varclsReturnStart.Messages);
            if (!varclsReturnStart.HasError)
            {
                pclsReturn.AddMessage(new clsMessage("S", "UPDATE", "Instalação da atualização " + varInstaller.ItrDescription + " iniciada: " + varPackage));
            }
        }
    }
}
