/*
 * Manages self-update installers for the running application through state kept on each stored
 * Installer row. DownloadAction and DownloadCounter track fetching the setup file; InstallAction
 * and InstallCounter track running it. funcSync fetches the installer list for this installation,
 * version and user e-mail, merges it into local storage, downloads pending setup files and then
 * deletes files of installers that already have an InstallAction. Separately, funcGetNextInstaller
 * first lets funcCheckActualVersion retire rows that no longer apply or failed too often, then
 * picks one ready to run, which funcStartInstaller launches through msiexec and counts as an
 * attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using Limilabs.Proxy;
using Newtonsoft.Json;

namespace Monitor
{
    public class clsInstallerService : clsFiscalApi
    {
        /// <summary>
        /// Used by most methods; funcDownloadInstaller and funcRemoveInstalledTempFiles declare a
        /// local instance under the same name, which hides this field inside them.
        /// </summary>
        private Monitor.clsDataInstaller varclsDataInstaller = new clsDataInstaller();
        private const string consApiService = "v1/installer";
        public clsReturn funcCheckActualVersion()
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                List<Installer> varInstallers = varclsDataInstaller.funcGetList();

                // Application.ProductVersion is the version of the application now running, so the
                // range test is against what is installed.
                string varTargetVersion = Application.ProductVersion;

                foreach (Installer varInstaller in varInstallers)
                {
                    // The running version is below ItrVersionInit, so this installer does not
                    // apply. Marking it "DONE" keeps funcGetNextInstaller from offering it and
                    // lets funcRemoveInstalledTempFiles delete its file; the next branch does the
                    // same when the version is above ItrVersionEnd.
                    if (funcCompareVersion(varInstaller.ItrVersionInit, varTargetVersion) > 0)
                    {
                        varInstaller.InstallAction = "DONE";
                        varclsDataInstaller.funcUpdate(varInstaller);
                    }
                    else if (funcCompareVersion(varInstaller.ItrVersionEnd, varTargetVersion) < 0)
                    {
                        varInstaller.InstallAction = "DONE";
                        varclsDataInstaller.funcUpdate(varInstaller);
                    }
                    else
                    {
                        int varAttempts = Monitor.clsFunction.funcConvStrToInt(varInstaller.InstallCounter);
                        string varCurrentStatus = Monitor.clsFunction.funcGetValue(varInstaller.InstallAction);
                        // More than five means at least six recorded starts, since
                        // funcStartInstaller adds one to InstallCounter on each launch.
                        if (varAttempts > 5 && !varCurrentStatus.Equals("DONE"))
                        {
                            varInstaller.InstallAction = "ERROR";
                            varclsDataInstaller.funcUpdate(varInstaller);
                            funcSendEmailToSupport(varInstaller);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// When both strings parse, they are compared as System.Version values, so "1.10" ranks
        /// above "1.9". Otherwise the method falls back to culture-sensitive string comparison,
        /// where "1.10" sorts before "1.9". The result is negative, zero or positive, like
        /// CompareTo.
        /// </summary>
        private static int funcCompareVersion(string pVersionA, string pVersionB)
        {
            Version varVersionA, varVersionB;
            if (Version.TryParse(pVersionA, out varVersionA) && Version.TryParse(pVersionB, out varVersionB))
                return varVersionA.CompareTo(varVersionB);
            return pVersionA.CompareTo(pVersionB);
        }
        /// <summary>
        /// Builds a plain-text report of the installer's state and appends the msiexec verbose log
        /// when it can be read. It wraps the report with application and system data from
        /// clsFunction and sends it through clsEmailService over the Limilabs proxy, passing the
        /// configured UserEmail with the fixed recipients.
        /// </summary>
        private void funcSendEmailToSupport(Installer pclsInstaller)
        {
            Configuration varConfiguration = new clsDataConfig().funcGetItemByKey();

            // Instanciar Proxy
            IProxyClient varProxy = clsWebProxy.funcGetLimiProxy();

            string varSubject = "System Error - Automatic E-mail";

            string varMessage = clsFunction.funcGetStrAppUserData();

            varMessage += "Não possivel instalar a versão " + clsFunction.funcGetValue(pclsInstaller.ItrDescription) + " do Monitor em 5 tentativas";

            varMessage += "Installer ID = " + pclsInstaller.ItrId + " - " + pclsInstaller.ItrDescription + Environment.NewLine;
            varMessage += "Installer Local Path = " + pclsInstaller.LocalInstaller + Environment.NewLine;
            varMessage += "Installer Logger Path = " + pclsInstaller.InstallLogger + Environment.NewLine;
            varMessage += "Installer Download Status = " + pclsInstaller.DownloadAction + Environment.NewLine;
            varMessage += "Installer Download Counter = " + pclsInstaller.DownloadCounter + Environment.NewLine;
            varMessage += "Installer ShowLog Status = " + pclsInstaller.ShowLogAction + Environment.NewLine;
            varMessage += "Installer ShowLog Counter = " + pclsInstaller.ShowLogCounter + Environment.NewLine;
            varMessage += "Installer Install Status = " + pclsInstaller.InstallAction + Environment.NewLine;
            varMessage += "Installer Install Counter = " + pclsInstaller.InstallCounter + Environment.NewLine;
            try
            {
                varMessage += "---------------------------------------------------" + Environment.NewLine;
                // InstallLogger is the /l*v log path given to msiexec; if the log is missing or
                // locked, the empty catch ignores the failure so the e-mail still goes out.
                varMessage += System.IO.File.ReadAllText(pclsInstaller.InstallLogger);
            }
            catch { }

            varMessage += clsFunction.funcGetStrAppSystemData();

            clsEmailService varclsEmailService = new clsEmailService(varProxy);
            varclsEmailService.funcSendEmail("error@support.example", "error@support.example", varConfiguration.UserEmail, varSubject, varMessage);
        }
        /// <summary>
        /// Returns under "Object" the first stored installer that meets three conditions: it has no
        /// InstallAction, its reminder delay has passed, and its setup is ready. Ready means
        /// downloaded ("DONE") or with more than five failed downloads, in which case
        /// funcStartInstaller installs straight from ItrSetupLink. "Object" is null when no row
        /// qualifies.
        /// </summary>
        public clsReturn funcGetNextInstaller()
        {
            clsReturn functionReturn = new clsReturn();
            Installer varInstaller = null;

            try
            {
                // Retiring out-of-range and repeatedly failing installers first means the list
                // read below already carries their new InstallAction and skips them.
                functionReturn = funcCheckActualVersion();

                if (functionReturn.HasError) return functionReturn;

                List<Installer> varInstallers = varclsDataInstaller.funcGetList();

                string varTargetVersion = Application.ProductVersion;

                foreach (Installer varInstallerItem in varInstallers)
                {
                    if (string.IsNullOrEmpty(varInstallerItem.InstallAction) && funcCheckReminderTime(varInstallerItem))
                    {
                        int varAttempts = Monitor.clsFunction.funcConvStrToInt(varInstallerItem.DownloadCounter);
                        string varCurrentStatus = Monitor.clsFunction.funcGetValue(varInstallerItem.DownloadAction);

                        if (varAttempts > 5)
                        {
                            varInstaller = varInstallerItem;
                            break;
                        }
                        else if (varCurrentStatus.Equals("DONE"))
                        {
                            varInstaller = varInstallerItem;
                            break;
                        }
                    }
                }

                functionReturn.AddValue(new clsValue("Object", varInstaller));
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Decides whether the user's postponement has run out. Example: InstallRemLast 10:00, now
        /// 10:45 and type "IN_01_HOUR" give 0.75 hours, below 1, so the result is false. Any other
        /// type, including empty, counts as no postponement and returns true.
        /// </summary>
        private bool funcCheckReminderTime(Installer pclsInstaller)
        {
            string varInstallRemType = clsFunction.funcGetValue(pclsInstaller.InstallRemType);
            DateTime varInstalLastReminder = clsFunction.funcGetDateTime(pclsInstaller.InstallRemLast);
            DateTime varCurrentTime = DateTime.Now;

            if (varInstallRemType.Equals("IN_30_MIN"))
            {
                TimeSpan varTimeDifference = varCurrentTime.Subtract(varInstalLastReminder);
                if (varTimeDifference.TotalMinutes < 30) return false;
                else return true;
            }
            else if (varInstallRemType.Equals("IN_01_HOUR"))
            {
                TimeSpan varTimeDifference = varCurrentTime.Subtract(varInstalLastReminder);
                if (varTimeDifference.TotalHours < 1) return false;
                else return true;
            }
            else if (varInstallRemType.Equals("IN_02_HOUR"))
            {
                TimeSpan varTimeDifference = varCurrentTime.Subtract(varInstalLastReminder);
                if (varTimeDifference.TotalHours < 2) return false;
                else return true;
            }
            else if (varInstallRemType.Equals("IN_06_HOUR"))
            {
                TimeSpan varTimeDifference = varCurrentTime.Subtract(varInstalLastReminder);
                if (varTimeDifference.TotalHours < 6) return false;
                else return true;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Launches msiexec for the installer without waiting for it to finish; the outcome is
        /// judged later from InstallCounter and the version range. Nothing happens, and no attempt
        /// is counted, unless the download is "DONE" or has failed more than five times.
        /// </summary>
        public clsReturn funcStartInstaller(Installer pclsInstaller)
        {
            clsReturn functionReturn = new clsReturn();
            clsFileManager varclsFileManager = new clsFileManager();
            try
            {
                // Prefers msiexec in the 32-bit system folder, then the native system folder, and
                // finally the bare name, which Windows resolves through its search path.
                string varMsiExePath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + @"\msiexec.exe";
                if (!File.Exists(varMsiExePath))
                    varMsiExePath = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\msiexec.exe";
                if (!File.Exists(varMsiExePath))
                    varMsiExePath = "msiexec";

                int varDownloadAttempts = clsFunction.funcConvStrToInt(pclsInstaller.DownloadCounter);
                string varCopyFrom = string.Empty;

                if (clsFunction.funcGetValue(pclsInstaller.DownloadAction).Equals("DONE"))
                {
                    varCopyFrom = clsFunction.funcGetValue(pclsInstaller.LocalInstaller);
                    // If a downloaded file has since been removed, the remote link is used instead
                    // and passed to msiexec /i as it is.
                    if (!File.Exists(varCopyFrom))
                        varCopyFrom = clsFunction.funcGetValue(pclsInstaller.ItrSetupLink);
                }
                else if (varDownloadAttempts > 5)
                {
                    varCopyFrom = clsFunction.funcGetValue(pclsInstaller.ItrSetupLink);
                }
                else
                {
                    return functionReturn;
                }

                // A log path is created when missing and saved with the row below, so later
                // attempts reuse the same log and funcSendEmailToSupport can read it.
                if (string.IsNullOrEmpty(pclsInstaller.InstallLogger))
                    pclsInstaller.InstallLogger = funcGetInstallerLogger();

                string varMsiExeAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string varMsiExeAppDir = " TARGETDIR=\"" + varMsiExeAppPath + "\"";
                // Builds e.g. TARGETDIR="<folder of the running assembly>" /i "<setup file or
                // link>", then adds ItrArguments when present and /l*v "<log file>".
                string varMsiExeParams = varMsiExeAppDir + " /i \"" + varCopyFrom + "\"";

                string varInstallerArgs = clsFunction.funcGetValue(pclsInstaller.ItrArguments);
                if (!string.IsNullOrEmpty(varInstallerArgs))
                {
                    varMsiExeParams += " " + varInstallerArgs;
                }

                varMsiExeParams += " /l*v \"" + pclsInstaller.InstallLogger + "\"";

                System.Diagnostics.Process varMsiexec = new System.Diagnostics.Process();
                varMsiexec.StartInfo.FileName = varMsiExePath;
                varMsiexec.StartInfo.Arguments = varMsiExeParams;
                try
                {
                    varMsiexec.Start();
                }
                catch (Exception ex)
                {
                    // A failed start is reported, but the counter below is still raised, so
                    // repeated start failures also lead to "ERROR".
                    functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
                }

                // Raises and saves InstallCounter, e.g. from "2" to "3"; funcCheckActualVersion
                // compares this count with 5.
                int varAttempts = clsFunction.funcConvStrToInt(pclsInstaller.InstallCounter) + 1;
                pclsInstaller.InstallCounter = varAttempts.ToString();
                varclsDataInstaller.funcUpdate(pclsInstaller);
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        public System.Threading.Tasks.Task<clsReturn> funcSyncAsync() => System.Threading.Tasks.Task.Run(() => funcSync());
        /// <summary>
        /// The order matters: the server list is merged first so new installers exist as rows
        /// before funcDownloadInstaller reads them, and the cleanup of installed setup files runs
        /// last. An error in any step stops the steps after it.
        /// </summary>
        public clsReturn funcSync()
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                Configuration varConfiguration = new clsDataConfig().funcGetItemByKey();

                // Only a missing configuration row stops the sync; no configuration field has to
                // be filled for the request to be made.
                if (varConfiguration == null)
                {
                    return functionReturn;
                }

                string varSoftExtId = clsFunction.funcGetSoftExtId();
                string varVersion = Application.ProductVersion;
                string varUserEmail = clsFunction.funcFixEmail(varConfiguration.UserEmail);

                // Executar GET
                functionReturn = funcGet(varSoftExtId, varVersion, varUserEmail);

                if (functionReturn.HasError)
                {
                    return functionReturn;
                }

                // Obter o objeto de retorno da pesquisa
                Object varObjectReturn = functionReturn.GetObject("Object");

                // A NotFound reply from funcGet carries no "Object", so the method ends without
                // merging, downloading or deleting anything.
                if (varObjectReturn == null)
                {
                    return functionReturn;
                }

                // Atualizar dados locais
                functionReturn = funcSaveLocalData((List<InstallerModel>)varObjectReturn);

                if (functionReturn.HasError)
                    return functionReturn;

                // Download Installers
                functionReturn = funcDownloadInstaller().Result;

                if (functionReturn.HasError)
                    return functionReturn;

                // Remove Installed Files
                functionReturn = funcRemoveInstalledTempFiles();

                if (functionReturn.HasError)
                    return functionReturn;
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Downloads each setup file whose DownloadAction is empty and whose DownloadCounter is at
        /// most 5, so a file gets up to six tries, counter 0 through 5. After that,
        /// funcGetNextInstaller and funcStartInstaller use the remote link instead. Each row is
        /// saved right after its attempt, so progress survives a later failure.
        /// </summary>
        public async System.Threading.Tasks.Task<clsReturn> funcDownloadInstaller()
        {
            clsReturn functionReturn = new clsReturn();
            clsDataInstaller varclsDataInstaller = new clsDataInstaller();
            clsFileManager varclsFileManager = new clsFileManager();

            try
            {
                string varInstallerPath = funcGetInstallerPath();

                // Without a local Installer folder there is nowhere to store files, so the method
                // returns without messages.
                if (string.IsNullOrEmpty(varInstallerPath)) return functionReturn;

                // A princípio o HttpClient segue redirecionamento automaticamente
                HttpClient varHttpClient = funcGetHttpClient();
                if (varHttpClient == null) return functionReturn;

                List<Installer> varInstallers = varclsDataInstaller.funcGetList();

                foreach (Installer varInstaller in varInstallers)
                {
                    if (string.IsNullOrEmpty(varInstaller.DownloadAction))
                    {
                        int varDownloadCounter = Monitor.clsFunction.funcConvStrToInt(varInstaller.DownloadCounter);

                        if (varDownloadCounter <= 5)
                        {
                            string varInstallerFile = funcGetInstallerFile(varInstaller);
                            if (!string.IsNullOrEmpty(varInstallerFile))
                            {
                                // The file name comes from funcGetInstallerFile and begins with
                                // "Setup" plus ItrId, which keeps the files of different
                                // installers apart.
                                varInstaller.LocalInstaller = Monitor.clsFunction.funcFixFilePath(varInstallerPath + @"\" + varInstallerFile);

                                if (File.Exists(varInstaller.LocalInstaller))
                                {
                                    try
                                    {
                                        File.Delete(varInstaller.LocalInstaller);
                                    }
                                    catch (IOException)
                                    {
                                        // A locked file is skipped for this run without counting
                                        // an attempt. Only IOException is caught here; other
                                        // delete failures end the whole loop through the outer
                                        // catch.
                                        continue;
                                    }
                                }

                                // Every download attempt gets a fresh random log path, replacing
                                // any earlier one.
                                varInstaller.InstallLogger = funcGetInstallerLogger();
                                try
                                {
                                    // With ResponseHeadersRead the call returns once the headers
                                    // arrive, so the body is streamed to disk rather than held in
                                    // memory. EnsureSuccessStatusCode turns a non-2xx reply into
                                    // an exception, which is handled as a failed attempt.
                                    using (HttpResponseMessage varHttpResponse = await varHttpClient.GetAsync(varInstaller.ItrSetupLink, HttpCompletionOption.ResponseHeadersRead))
                                    using (Stream varStreamToReadFrom = await varHttpResponse.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                                    using (Stream streamToWriteTo = File.Open(varInstaller.LocalInstaller, FileMode.Create))
                                    {
                                        await varStreamToReadFrom.CopyToAsync(streamToWriteTo);
                                    }
                                    varInstaller.DownloadAction = "DONE";
                                }
                                catch (Exception)
                                {
                                    // A failed attempt leaves DownloadAction empty so the row
                                    // stays pending, and raises the counter; once it reaches "6"
                                    // the row is no longer downloaded. A partly written file stays
                                    // on disk until the next attempt deletes it.
                                    varInstaller.DownloadAction = string.Empty;
                                    varInstaller.DownloadCounter = (varDownloadCounter + 1).ToString();
                                }
                                varclsDataInstaller.funcUpdate(varInstaller);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Path.GetRandomFileName supplies a random file name; the FileInfo is used only for its
        /// Name, which is joined to the Installer folder.
        /// </summary>
        private string funcGetInstallerLogger()
        {
            FileInfo varRandomFile = new FileInfo(Path.GetRandomFileName());

            return Monitor.clsFunction.funcFixFilePath(funcGetInstallerPath() + @"\" + varRandomFile.Name);
        }
        private string funcGetInstallerPath()
        {
            clsFileManager varclsFileManager = new clsFileManager();
            return varclsFileManager.funcGetFolderPath("Installer", true);
        }
        /// <summary>
        /// An empty link gives an empty name, which makes funcDownloadInstaller skip the row. new
        /// Uri throws for a relative or malformed link, and funcDownloadInstaller's outer catch
        /// then ends its loop.
        /// </summary>
        private string funcGetInstallerFile(Installer pclsInstaller)
        {
            if (string.IsNullOrEmpty(pclsInstaller.ItrSetupLink))
                return string.Empty;

            Uri varUriLinkDownload = new Uri(pclsInstaller.ItrSetupLink);

            string varDestinationDownloadFileName = Monitor.clsFunction.funcGetFileFromUri(varUriLinkDownload.AbsolutePath);
            // Example: with ItrId "12", if funcGetFileFromUri yields "app.msi", the result is
            // "Setup12_app.msi".
            varDestinationDownloadFileName = "Setup" + pclsInstaller.ItrId + "_" + varDestinationDownloadFileName;

            return varDestinationDownloadFileName;
        }
        /// <summary>
        /// Deletes the local setup file of every installer with any InstallAction, "DONE" or
        /// "ERROR"; rows without one keep their file for a later start. The first failing delete
        /// stops the loop and is reported as error 9999.
        /// </summary>
        public clsReturn funcRemoveInstalledTempFiles()
        {
            clsReturn functionReturn = new clsReturn();
            clsDataInstaller varclsDataInstaller = new clsDataInstaller();
            try
            {
                List<Installer> varInstallers = varclsDataInstaller.funcGetList();
                foreach (Installer varInstaller in varInstallers)
                {
                    if (!string.IsNullOrEmpty(varInstaller.InstallAction) && File.Exists(varInstaller.LocalInstaller))
                    {
                        File.Delete(varInstaller.LocalInstaller);
                    }
                }
                return functionReturn;
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Works like the other services' GETs: NotFound is a success without "Object", and other
        /// non-2xx codes add the status and the full URL with running version and e-mail as error
        /// messages. On success the method stores the deserialised List&lt;InstallerModel&gt; under
        /// "Object".
        /// </summary>
        public clsReturn funcGet(string pSoftExtId, string pVersion, string pUserEmail)
        {
            clsReturn functionReturn = new clsReturn();

            try
            {
                HttpClient varclientSend = funcGetHttpClient();

                if (varclientSend == null) return functionReturn;

                HttpResponseMessage varResponseReceive = new HttpResponseMessage();
                string varconsApiService = consUrlBasePublic + consApiService;
                varResponseReceive = varclientSend.GetAsync(varconsApiService + "/list/" + pSoftExtId + "/" + pVersion + "/" + pUserEmail).Result;

                string varHTTPStatus = varResponseReceive.StatusCode.ToString();
                string varHTTPDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponseReceive.StatusCode));

                if (varHTTPStatus.ToUpper().Equals("NOTFOUND"))
                {
                    functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                    return functionReturn;
                }
                if (!varResponseReceive.IsSuccessStatusCode)
                {
                    functionReturn.AddMessage(new clsMessage("E", varHTTPStatus, varHTTPDescription, null));
                    functionReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varconsApiService + "/list/" + pSoftExtId + "/" + pVersion + "/" + pUserEmail, null));

                    return functionReturn;
                }

                functionReturn.AddMessage(new clsMessage("S", varHTTPStatus, varHTTPDescription, null));

                var varObjectReturn = JsonConvert.DeserializeObject<List<InstallerModel>>(varResponseReceive.Content.ReadAsStringAsync().Result);

                functionReturn.AddValue(new clsValue("Object", varObjectReturn));

                return functionReturn;
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
        /// <summary>
        /// Merges the server list by ItrId, copying only the Itr fields. Existing rows therefore
        /// keep their download and install progress, and new rows start with an empty
        /// DownloadAction, so funcDownloadInstaller treats them as pending. Rows missing from the
        /// server list are deleted, but their downloaded files are not removed here.
        /// </summary>
        public clsReturn funcSaveLocalData(List<InstallerModel> pObjectList)
        {
            clsReturn functionReturn = new clsReturn();

            bool varNew = false;

            try
            {
                foreach (InstallerModel varInstallerRemote in pObjectList)
                {
                    varNew = false;

                    Installer varInstaller = varclsDataInstaller.funcGetItemByKey(varInstallerRemote.ItrId);
                    if (varInstaller == null)
                    {
                        varInstaller = new Installer();
                        varNew = true;
                    }

                    varInstaller.ItrId = varInstallerRemote.ItrId;
                    varInstaller.ItrDescription = varInstallerRemote.ItrDescription;
                    varInstaller.ItrVersionInit = varInstallerRemote.ItrVersionInit;
                    varInstaller.ItrVersionEnd = varInstallerRemote.ItrVersionEnd;
                    varInstaller.ItrInstallType = varInstallerRemote.ItrInstallType;
                    varInstaller.ItrArguments = varInstallerRemote.ItrArguments;
                    varInstaller.ItrSetupLink = varInstallerRemote.ItrSetupLink;
                    varInstaller.ItrPageVersion = varInstallerRemote.ItrPageVersion;

                    if (varNew)
                    {
                        varclsDataInstaller.funcInsert(varInstaller);
                    }
                    else
                    {
                        varclsDataInstaller.funcUpdate(varInstaller);
                    }
                }

                List<Installer> varInstallers = varclsDataInstaller.funcGetList();
                foreach (Installer varInstallerItem in varInstallers)
                {
                    if (!pObjectList.Any(r => r.ItrId.Equals(varInstallerItem.ItrId)))
                    {
                        varclsDataInstaller.funcDelete(varInstallerItem);
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return functionReturn;
        }
    }
}
