/*
 * Lists the files of the configured remote folder through an object from clsFtpFactory, downloads
 * each into a local "FtpCache" folder and runs it through funcProcessFile. After a successful
 * process, the remote file is deleted or moved to "Processados" and the local copy is removed.
 * Download and processing have separate try blocks, so a failed download skips the file without
 * touching the server. Every error goes into the returned clsReturn as an "E"/"9999" message while
 * the loop moves on. funcIsInsideFolder rejects names whose local path resolves outside the cache
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Monitor
{
    public class clsReceiverByFtp : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsReceiverByFtp(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTracer;
        }

        public clsReturn funcExecute(string pFilePath, string pFilialId)
        {
            clsReturn objret = new clsReturn();
            clsFileManager objFileManager = new clsFileManager();

            try
            {

                if (!varclsChannel.TypeInt.Equals("FTP"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                if (!varclsChannel.Proposal.Equals("RECEIV"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Configuração de Entrada incompleta -------------------------- ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Inicio --------------------------------------------------- ");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Diretório a Processar : " + varclsChannel.Ftp_FolderIn);

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Obtendo Objeto de Comunicação " + varclsChannel.Ftp_Protocol);
                clsFtpFactory objNFe = new clsFtpFactory();
                intFtpType objFtype = objNFe.funcGetClass(varclsConfig, varclsChannel, varclsTracer);

                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Obtendo a Lista de arquivos no Diretório : " + varclsChannel.Ftp_FolderIn);
                // A failure here, like one in the factory call above, reaches the outer catch and
                // ends the whole run with one recorded error.
                List<String> files = objFtype.funcGetFileList(varclsChannel.Ftp_FolderIn);

                // With no files, the method returns before the cache folder is requested.
                if (files.Count == 0)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim ------------------------------------------------------- ");
                    return objret;
                }

                //Após obter a lista de arquivos pegar o caminho da pasta temporaria do arquivo
                string filfolder = objFileManager.funcGetFolderPath("FtpCache", true);

                foreach (String file in files)
                {
                    // The remote name is joined to the cache folder. A name that climbs out of it,
                    // for example with "..", resolves above the folder and is rejected by
                    // funcIsInsideFolder below.
                    string filpath = filfolder + @"\" + file;
                    filpath = clsFunction.funcFixFilePath(filpath);

                    //Baixa o arquivo do servidor Ftp para gravação na pasta temporario local
                    try
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Baixando arquivo : " + file);
                        if (!funcIsInsideFolder(filfolder, filpath))
                        {
                            throw new InvalidOperationException("Nome de arquivo inválido : " + file);
                        }
                        objFtype.funcReceiveFile(varclsChannel.Ftp_FolderIn, filpath);
                    }
                    catch (Exception ex)
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Arquivo : " + file + ".Erro " + ex.Message + " - " + ex.StackTrace);
                        string strmsg = "Erro na Integração via Diretório. " + ex.Message;
                        objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                        // continue skips processing and the server actions, so the remote file
                        // stays in place after a failed download.
                        continue;
                    }

                    try
                    {
                        //Processa o arquivo baixado na pasta temporaria
                        if (!funcProcessFile("Ftp", filpath)) { continue; }

                        //Tira o arquivo do servidor Ftp de acordo com a Ação Pós desejada
                        if (varclsChannel.Ftp_ActionIn.Equals("DELE")) { objFtype.funcDeleteFile(varclsChannel.Ftp_FolderIn, file, pFilialId); }
                        else { objFtype.funcMoveFile(varclsChannel.Ftp_FolderIn, file, "Processados"); }

                        //Elimina o arquivo da pasta Temporaria
                        try
                        {
                            // A failure to remove the cache copy is ignored; the server action has
                            // already run by this point.
                            if (File.Exists(filpath)) { File.Delete(filpath); }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Arquivo : " + file + ".Erro " + ex.Message + " - " + ex.StackTrace);
                        string strmsg = "Erro na Integração via Ftp. " + ex.Message;
                        objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Erro " + ex.Message + " - " + ex.StackTrace);
                string strmsg = "Erro na Integração via Ftp. " + ex.Message;
                objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
            }
            finally
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim ------------------------------------------------------- ");
            }

            return objret;
        }

        private static bool funcIsInsideFolder(string pFolder, string pFilePath)
        {
            // Example: pFolder "C:\cache\" becomes "C:\cache" plus the separator. On Windows,
            // "C:\cache\a.xml" passes while "C:\cache2\a.xml" and "C:\a.xml" fail. The appended
            // separator is what stops the sibling-folder match. An empty pFolder means the current
            // directory.
            string strbase = Path.GetFullPath(string.IsNullOrEmpty(pFolder) ? "." : pFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string strfull = Path.GetFullPath(pFilePath);
            // Case is ignored, matching Windows path rules.
            return strfull.StartsWith(strbase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
