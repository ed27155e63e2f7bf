using System;
using System.IO;
using Monitor;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace srv.fiscal.io
{
    /// <summary>
    /// The program's log, on NLog: one file a day in the profile's "Log" folder, kept for
    /// consKeepDays days. The main form asks for its logger when it starts, which sets the log up
    /// before anything else writes to it.
    /// </summary>
    public class clsLogService
    {
        internal const string consLogFolder = "Log";
        internal const string consFilePrefix = "Monitor_";
        internal const int consKeepDays = 30;
        private const string consTargetName = "monitor-file";

        private static readonly object _Sync = new object();

        /// <summary>
        /// The logger of that name. On the first call the log is set up: a configuration the
        /// installation brings of its own (an NLog.config beside the program) is left as it is;
        /// otherwise messages from Info up (Debug up for an administrator) go to
        /// Log\Monitor_yyyy-MM-dd.log, and files older than consKeepDays days are removed.
        /// </summary>
        public Logger funcGetLogger(string pName)
        {
            lock (_Sync)
            {
                LoggingConfiguration varConfig = LogManager.Configuration;
                if (varConfig == null || varConfig.AllTargets.Count == 0)
                {
                    funcConfigure();
                }
            }
            return LogManager.GetLogger(clsFunction.funcGetValue(pName, "Monitor"));
        }

        private void funcConfigure()
        {
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(consLogFolder, true));
            if (clsFunction.IsEmpty(varFolder))
            {
                // No writable profile folder: the program's temporary folder keeps the log.
                varFolder = Path.Combine(Path.GetTempPath(), consLogFolder);
                Directory.CreateDirectory(varFolder);
            }
            funcRemoveOldFiles(varFolder);

            FileTarget varFile = new FileTarget(consTargetName)
            {
                FileName = Path.Combine(varFolder, consFilePrefix + "${shortdate}.log"),
                Layout = "${longdate} | ${level:uppercase=true} | ${logger} | ${message}${onexception:${newline}${exception:format=tostring}}",
                Encoding = System.Text.Encoding.UTF8,
                KeepFileOpen = false
            };

            LoggingConfiguration varConfig = new LoggingConfiguration();
            varConfig.AddTarget(varFile);
            varConfig.AddRule(clsFunction.IsAdmin ? LogLevel.Debug : LogLevel.Info, LogLevel.Fatal, varFile);
            LogManager.Configuration = varConfig;
        }

        /// <summary>A file that is in use or protected stays for the next start.</summary>
        private void funcRemoveOldFiles(string pFolder)
        {
            DateTime varLimit = DateTime.Now.AddDays(-consKeepDays);
            foreach (string varFile in Directory.GetFiles(pFolder, consFilePrefix + "*.log"))
            {
                try
                {
                    if (File.GetLastWriteTime(varFile) < varLimit)
                    {
                        File.Delete(varFile);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }
            }
        }
    }
}
