/*
 * Copies one file into the channel's output folder, resolving that folder first with
 * funcGetFolderPath. funcGetFolderPath leaves a path without "#" as it is. Otherwise it
 * substitutes dynamic values through clsFunction.funcDynamicValue and creates every missing level.
 * A failure in resolving the folder is recorded, but the copy is still tried against the
 * unresolved path. A failure in the copy is recorded by the outer catch.
 */
using System;
using System.IO;
using System.Linq;

namespace Monitor
{
    public class clsSenderByFolder : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsSenderByFolder(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTracer;
        }
        public clsReturn funcExecute(string pFilePath, string pFilialId)
        {
            clsReturn objret = new clsReturn();

            try
            {
                if (!varclsChannel.TypeInt.Equals("FOLDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                if (!varclsChannel.Proposal.Equals("SENDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Configuração de Saída incompleta -------------------------- ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Inicio ---------------------------------------------------");
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Arquivo a Processar : " + pFilePath);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Definindo o Diretório de Gravação");
                // The trailing backslash is part of the value funcGetFolderPath receives. When
                // there is no "#" in it, this string is the one used below.
                var strdestiny = varclsChannel.Folder_FolderOut + @"\";
                // If resolving throws, strdestiny keeps the raw Folder_FolderOut plus backslash
                // and the error is added to the result. The copy below still runs with that path.
                try { strdestiny = funcGetFolderPath(strdestiny, pFilePath, pFilialId); }
                catch (Exception ex)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                    string strmsg = "Erro na Integração via Diretório. " + ex.Message;
                    objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Diretório de gravação " + strdestiny);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Definindo nome do arquivo do diretório");
                // Only the file name is kept, so the source folder structure is not carried over.
                string strName = new FileInfo(pFilePath).Name;
                strdestiny = strdestiny + @"\" + strName;
                strdestiny = clsFunction.funcFixFilePath(strdestiny);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Arquivo de gravação " + strdestiny);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Copiando arquivo para o diretório de destino");
                // Overwrite is on, so an existing file of the same name in the target is replaced.
                File.Copy(pFilePath, strdestiny, true);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Arquivo copiado de [ " + pFilePath + " ] para [ " + strdestiny + " ]");
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Diretório. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }

        public string funcGetFolderPath(string pDestination, string pFilePath, string pFilialId)
        {
            try
            {
                string strdestinyreturn = pDestination;
                // Without "#", nothing is substituted or created: "D:\Out\" comes back unchanged
                // even if the folder is missing.
                if (!strdestinyreturn.Contains("#")) { return strdestinyreturn; }

                // Pairs of forward slashes become single backslashes, since the split below splits
                // on backslashes only.
                strdestinyreturn = strdestinyreturn.Replace("//", @"\");
                strdestinyreturn = clsFunction.funcDynamicValue(strdestinyreturn, pFilePath, pFilialId);
                if (Directory.Exists(clsFunction.funcFixFilePath(strdestinyreturn))) { return strdestinyreturn; }

                // CreateDirectory makes every missing level of the share path in one call, and the
                // path is returned as substituted.
                if (strdestinyreturn.StartsWith(@"\\"))
                {
                    Directory.CreateDirectory(strdestinyreturn);
                    return strdestinyreturn;
                }

                // Empty segments are skipped; a UNC path beginning with two backslashes is
                // created above. Each level is created from left to right.
                string[] strdestiny = strdestinyreturn.Split('\\');
                // Example: suppose substitution gives "D:\Out\A\". The split yields "D:", "Out",
                // "A" and an empty last piece. The loop builds and creates "D:\", then "D:\Out\",
                // then "D:\Out\A\", skipping the empty piece.
                string strdestinyrev = string.Empty;
                foreach (var item in strdestiny)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (string.IsNullOrEmpty(strdestinyrev)) { strdestinyrev = item + @"\"; }
                        else { strdestinyrev = strdestinyrev + item + @"\"; }

                        if (!Directory.Exists(clsFunction.funcFixFilePath(strdestinyrev)))
                        {
                            Directory.CreateDirectory(clsFunction.funcFixFilePath(strdestinyrev));
                        }
                    }
                }

                // The result ends with a backslash whenever at least one segment was non-empty,
                // unlike the early returns, which come back as substituted.
                strdestinyrev = clsFunction.funcFixFilePath(strdestinyrev);
                return strdestinyrev;
            }
            catch { throw; }
        }
    }
}
