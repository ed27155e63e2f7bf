using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Monitor
{
    /// <summary>
    /// The "ngen" command of the special console: the program's assemblies compiled to native
    /// images by the .NET Framework's ngen.exe (found in the runtime's folder), so they start
    /// faster. Where the runtime has no ngen.exe (Mono) nothing runs and the return says so.
    /// </summary>
    public class clsNgenService
    {
        public static clsReturn funcExecuteNgenProcess()
        {
            clsReturn varclsReturn = new clsReturn();
            string varNgenPath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
            if (!File.Exists(varNgenPath))
            {
                varclsReturn.AddMessage(new clsMessage("W", "999", "Otimizador ngen.exe não encontrado em " + RuntimeEnvironment.GetRuntimeDirectory()));
                return varclsReturn;
            }

            string varAppFolder = AppDomain.CurrentDomain.BaseDirectory;
            string varExePath = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            ProcessStartInfo varStartInfo = new ProcessStartInfo(varNgenPath, $"install \"{varExePath}\" /AppBase:\"{varAppFolder.TrimEnd('\\')}\" /nologo")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                WorkingDirectory = varAppFolder
            };
            using (Process varProcess = Process.Start(varStartInfo))
            {
                string varOutput = varProcess.StandardOutput.ReadToEnd();
                varProcess.WaitForExit();
                if (varProcess.ExitCode != 0)
                {
                    varclsReturn.AddMessage(new clsMessage("E", varProcess.ExitCode.ToString(), varOutput));
                }
            }
            return varclsReturn;
        }
    }
}
