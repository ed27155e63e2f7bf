/*
 * Finds and prepares a writable profile folder and the files kept under it, and manages the
 * application's shortcut in the Windows Startup folder. funcGetFolderPath is the central path: it
 * tries the folder saved in the registry, then the candidates from funcGetFolderList without and
 * then with creating a profile subfolder. It saves the result back to the registry and appends a
 * named subfolder. funcHasAccessToReadWrite judges access by writing and deleting a probe file; if
 * that fails, funcHasFinalAccess has funcSetRuleFullControl grant the current user full control
 * and probes again.
 */
#define Debug

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;


namespace Monitor
{
    public class clsFileManager
    {
        /// <summary>
        /// Returns the full path of a file beside the executable, or empty when that folder fails
        /// the read/write probe, the file does not exist or any exception occurs; the probe may
        /// also try to change the folder's access rules.
        /// </summary>
        public string funcGetAppPathFile(string pFileName)
        {
            try
            {
                string strPathPadrao = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (funcHasFinalAccess(strPathPadrao))
                {
                    string strFileFinal = strPathPadrao + "\\" + pFileName;
                    if (System.IO.File.Exists(strFileFinal))
                    {
                        return strFileFinal;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only when the shortcut file exists in the user's Startup folder; its target and
        /// arguments are not checked, and any error reads as false.
        /// </summary>
        public static bool HasAutoStartup()
        {
            try
            {
                if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\Monitor de Documentos Fiscais.lnk"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the shortcut; a missing file or a failed delete is ignored, so callers cannot
        /// tell whether anything was removed.
        /// </summary>
        public static void RemoveApplicationFromStartup()
        {
            try
            {
                System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Startup)
                                            + "\\Monitor de Documentos Fiscais.lnk");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Discards both the success flag and any exception from the helper, so a failed shortcut
        /// creation leaves no trace.
        /// </summary>
        public static void AddApplicationToStartup()
        {
            try
            {
                AddApplicationToStartupCreatingLink();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Creates or overwrites the Startup shortcut through the Windows Script Host COM object
        /// and returns false on any failure.
        /// </summary>
        private static bool AddApplicationToStartupCreatingLink()
        {
            try
            {
                string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                shortcutPath += "\\Monitor de Documentos Fiscais.lnk";

                string shortcutIcon = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                shortcutIcon += "\\favicon.ico";

                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                IWshRuntimeLibrary.IWshShortcut lnkShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                lnkShortcut.TargetPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                lnkShortcut.Description = "Monitor de Documentos Fiscais";
                // Every launch through this shortcut passes /startup on the command line.
                lnkShortcut.Arguments = "/startup";
                lnkShortcut.IconLocation = shortcutIcon;
                lnkShortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                lnkShortcut.Save();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the candidate folders in priority order and returns the first SLFProfile
        /// subfolder, with a trailing backslash, that passes the access check, or empty when none
        /// does. With pCreateIfNotExist false a missing subfolder is only probed and fails; with
        /// true it is created first.
        /// </summary>
        private string funcGetActualProfilePahtList(bool pCreateIfNotExist)
        {
            // carrega lista de caminhos
            List<string> ListPath = funcGetFolderList();
            string strPath = string.Empty;
            foreach (string item in ListPath)
            {
                strPath = string.Empty;
                string strCurrentFolder = item;
                // A base folder must itself be usable before its subfolder is tried; an empty
                // entry, as GetFolderPath returns for an unavailable special folder, is skipped.
                if (!string.IsNullOrEmpty(strCurrentFolder) && funcHasFinalAccess(strCurrentFolder))
                {
                    strCurrentFolder = item + "\\SLFProfile\\";
                    // Se nao existe cria...
                    if (!Directory.Exists(strCurrentFolder) & pCreateIfNotExist)
                    {
                        try
                        {
                            // A failed creation moves on to the next candidate instead of ending
                            // the search.
                            System.IO.Directory.CreateDirectory(strCurrentFolder);
                        }
                        catch
                        {
                            // NAO PASSOU, ENTAO NAO CONSEGUE
                            continue;
                        }
                    }

                    // ok, exixte, entao tenta pegar acesso real
                    if (funcHasFinalAccess(strCurrentFolder))
                    {
                        // strPath is cleared at the top of each iteration, so only a folder that
                        // passed this check is returned.
                        strPath = strCurrentFolder;
                        break;
                    }
                }
            }
            return strPath;
        }

        /// <summary>
        /// Probes, tries to grant full control on failure, then probes once more; only the second
        /// probe decides, so a rule change that still leaves the folder unwritable gives false.
        /// </summary>
        private bool funcHasFinalAccess(string pFolderPath)
        {
            if (!funcHasAccessToReadWrite(pFolderPath))
            {
                funcSetRuleFullControl(pFolderPath);
            }

            if (funcHasAccessToReadWrite(pFolderPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the stored profile path only while it still passes the access check; an unusable
        /// stored path yields empty, so funcGetFolderPath searches the candidate list again.
        /// </summary>
        private string funcGetActualProfileRegistry()
        {

            // PEGA NO REGISTRO
            string RegisterValue = clsFunction.funcGetRegisterValue("SLFProfilePath");

            if (string.IsNullOrEmpty(RegisterValue))
            {
                return string.Empty;
            }
            else
            {
                // checa se tem acesso
                if (funcHasFinalAccess(RegisterValue))
                {
                    return RegisterValue;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private bool funcSetActualProfileRegistry(string pSLFProfilePath)
        {
            return clsFunction.funcSetRegisterValue("SLFProfilePath", pSLFProfilePath);
        }

        /// <summary>
        /// Order sets priority: the program folder with "Zalsaria" replaced, Documents, common and
        /// local application data, then the program folder as found.
        /// </summary>
        private List<string> funcGetFolderList()
        {
            List<string> funcGetFolderList = new List<string>();

            // A PASTA DRAVITRO DENTRO DO ZALSARIA
            string PathFolder_FinalMonitor = System.IO.Path.GetDirectoryName
                                                (System.Reflection.Assembly.GetExecutingAssembly().Location);
            // When the path has no "Zalsaria" this entry is the same as the last one.
            PathFolder_FinalMonitor = PathFolder_FinalMonitor.Replace("Zalsaria", "DraviTro");
            // Index 0 is tried first by funcGetActualProfilePahtList, so a usable folder here wins
            // over Documents and the data folders.
            funcGetFolderList.Add(PathFolder_FinalMonitor);

            // A PASTA DOCUMENTOS
            funcGetFolderList.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // OUTRAS PASTAS
            // C:\programdata
            funcGetFolderList.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            funcGetFolderList.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

            // ANTIGO ENTAO COMO ÚLTIMA OPÇÃO
            // C:\ProgramData
            funcGetFolderList.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            // A PASTA PROGRAMAS
            funcGetFolderList.Add(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

            return funcGetFolderList;
        }

        public string funcGetDataBaseName()
        {
            try
            {
                clsFileManager FileManager = new clsFileManager();
                // funcGetFolderPath returns the subfolder with a trailing backslash, or empty when
                // no profile folder is usable; in that case the path passed on is just a backslash
                // and the file name.
                string pFilePath = FileManager.funcGetFolderPath("Database", true) + "\\DorveMex.sqlite";
                return clsFunction.funcFixFilePath(pFilePath);
            }
            catch ( Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// An empty pFolderName returns the profile folder itself; otherwise the result is the
        /// subfolder path with a trailing backslash.
        /// </summary>
        public string funcGetFolderPath(string pFolderName, bool pCreateIfNotExit = true)
        {
            // consulta se ja salvo localmente
            string strFolderPath = funcGetActualProfileRegistry();
            if (string.IsNullOrEmpty(strFolderPath))
            {
                strFolderPath = funcGetActualProfilePahtList(false);
            }
            if (string.IsNullOrEmpty(strFolderPath))
            {
                // This second pass may create SLFProfile under a candidate, so a folder is created
                // only when no existing profile folder is usable.
                strFolderPath = funcGetActualProfilePahtList(true);
            }
            if (string.IsNullOrEmpty(strFolderPath))
            {

                return string.Empty;
            }
            // Saved on every successful call, so later calls take the registry route first; the
            // result of the save is ignored.
            funcSetActualProfileRegistry(strFolderPath);

            // se nao passou o nome da pasta, retorna apenas SLFProfile
            if (string.IsNullOrEmpty(pFolderName))
            {
                return strFolderPath;
            }

            // se passou o nome da pasta, retorna o caminho contendo a pasta
            strFolderPath = strFolderPath + "\\" + pFolderName + "\\";
            // Creation failures are swallowed and the path is still returned, so a caller may
            // receive a folder that does not exist.
            if (!Directory.Exists(strFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(strFolderPath);
                }
                catch
                {
                }
            }

            // se nao possuir permissao, ajusta a rule
            if (!funcHasAccessToReadWrite(strFolderPath))
            {
                // Tries to grant access when the probe fails, but the path is returned whatever
                // the outcome.
                funcSetRuleFullControl(strFolderPath);
            }

            return strFolderPath;
        }

        public string funcGetSqlScriptFilePath()
        {
            try
            {
                clsFileManager FileManager = new clsFileManager();
                string fileName = "\\SqlScript_" + Application.ProductVersion;
                fileName = fileName.Replace(".", "") + ".txt";
                // An empty folder name makes funcGetFolderPath return the profile folder itself
                // rather than a subfolder.
                string pFilePath = FileManager.funcGetFolderPath("", true) + fileName;
                return clsFunction.funcFixFilePath(pFilePath);
            }
            catch ( Exception )
            {
                throw;
            }
        }

        public string funcGetFiscalFile()
        {
            // Cria o arquivo texto no Temp para checar depois se esta em nuvem ou local
            try
            {
                clsFileManager FileManager = new clsFileManager();
                string pFilePath = FileManager.funcGetFolderPath("Temp", true);
                pFilePath += "\\Zalsaria.txt";
                pFilePath = clsFunction.funcFixFilePath(pFilePath);
                // Caso exista remove primeiro
                if (System.IO.File.Exists(pFilePath))
                {
                    System.IO.File.Delete(pFilePath);
                }

                // Cria o arquivo e retorna o nome
                StreamWriter swDoc = System.IO.File.CreateText(pFilePath);
                swDoc.Write("Arquivo gerado pelo Monitor de Documentos Fiscais." + Environment.NewLine + "Plataforma: Zalsaria ( https://plataforma.example )");
                swDoc.Close();
                return pFilePath;
            }
            catch ( Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Judges access by actually creating, writing and deleting a randomly named file in the
        /// folder; a missing folder or any exception, including one from a null or empty path,
        /// gives false.
        /// </summary>
        public bool funcHasAccessToReadWrite(string pFolderPath)
        {
            try
            {
                // pasta nao acessivel
                DirectoryInfo di = new DirectoryInfo(pFolderPath);
                if (!di.Exists)
                {
                    return false;
                }

                // ok, aqui exixte, checa pastas zero
                System.IO.FileInfo FileNameTest = new System.IO.FileInfo(System.IO.Path.GetRandomFileName());
                string pFilePath = pFolderPath + "\\" + FileNameTest.Name;
                if (System.IO.File.Exists(pFilePath))
                {
                    System.IO.File.Delete(pFilePath);
                }

                // le e escreve
                StreamWriter swDoc = System.IO.File.CreateText(pFilePath);
                swDoc.Write("Test of Read and Write File");
                swDoc.Close();
                // This delete is cleanup; if it throws, the catch still turns the result into
                // false even though the write succeeded.
                if (System.IO.File.Exists(pFilePath))
                {
                    System.IO.File.Delete(pFilePath);
                }

                // acesso completo
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds an allow rule giving the current Windows user full control, inherited by subfolders
        /// and files, and returns true once the rule is written without probing again. It returns
        /// false if the folder is missing or the rule cannot be set.
        /// </summary>
        private bool funcSetRuleFullControl(string pFolderPath)
        {
            // Pega Diretorio
            try
            {
                // pasta nao acessivel
                DirectoryInfo di = new DirectoryInfo(pFolderPath);
                if (!di.Exists)
                {
                    return false;
                }

                // verifica se ja tem acesso ja é direto?
                if (funcHasAccessToReadWrite(pFolderPath))
                {
                    return true;
                }

                // ok, aqui exixte, agora precisa me liberar...
                System.Security.Principal.WindowsIdentity CurrentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.AccessControl.DirectorySecurity Security = di.GetAccessControl();
                System.Security.AccessControl.FileSystemAccessRule AccessRule
                                                    = new System.Security.AccessControl.FileSystemAccessRule
                                                    (
                                                        CurrentUser.Name,
                                                        System.Security.AccessControl.FileSystemRights.FullControl,
                                                        System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                                                        System.Security.AccessControl.PropagationFlags.None,
                                                        System.Security.AccessControl.AccessControlType.Allow
                                                    );
                Security.AddAccessRule(AccessRule);
                di.SetAccessControl(Security);

                // acesso completo
                return true;
            }
            catch
            {
                // nao tem privilegiso para trocar rules.
                return false;
            }
        }
    }
}
