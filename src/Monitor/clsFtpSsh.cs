/*
 * Gives the monitor SFTP access through an SSH.NET SftpClient, so it can list, download, upload,
 * delete and move remote files through the same bool-returning calls as its other transfer types.
 * Each public method first gets a client from funcGetConnection, then passes it to a private
 * overload that does the work and traces every step to the channel. funcGetConnection reuses the
 * client held in varFtpClient while it reports connected, and otherwise builds a new one from the
 * channel's server, port and credentials, going through an HTTP proxy when the configuration names
 * one. Upload and delete find their remote folder through funcGetFolderPath, which expands "#"
 * placeholders and creates missing folders. The connection stays open between calls until
 * funcDisconnect closes it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Renci.SshNet.Common;
namespace Monitor
{
    /// <summary>
    /// Implements intFtpType over SFTP. The config, channel and tracer fields set in the
    /// constructor are not declared here, so they come from the base class clsAbsFtp.
    /// </summary>
    public class clsFtpSsh : clsAbsFtp, intFtpType
    {
        /// <summary>
        /// The one client shared by the public calls: funcGetConnection assigns it and reuses it
        /// while IsConnected is true, and the public funcDisconnect closes it.
        /// </summary>
        SftpClient varFtpClient;

        /// <summary>
        /// Only stores the configuration (proxy settings), the channel (server, port, user,
        /// password, trace target) and the tracer; no connection is opened until the first public
        /// call.
        /// </summary>
        public clsFtpSsh(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTraceService)
        {
            varclsConfig = pclsConfig;
            varclsChannel = pclsChannel;
            varclsTracer = pclsTraceService;
        }

        /// <summary>
        /// Returns true whenever no exception escapes, including when there was no client or it was
        /// already closed.
        /// </summary>
        public bool funcDisconnect()
        {
            try
            {
                funcDisconnect(varFtpClient);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The file is moved into the Processados subfolder of pFtpDirectory; a missing folder is
        /// created first.
        /// </summary>
        public bool funcMoveFile(string pFtpDirectory, string pFileName, string pFtpDestination)
        {
            try
            {
                varFtpClient = funcGetConnection();
                funcMoveFile(varFtpClient, pFtpDirectory, pFileName, pFtpDestination);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// pFilialId is passed through to placeholder expansion of the folder path, so a "#"
        /// directory resolves the same way it did for the upload.
        /// </summary>
        public bool funcDeleteFile(string pFtpDirectory, string pFileName, string pFilialId)
        {
            try
            {
                SftpClient varFtpClient = funcGetConnection();
                funcDeleteFile(varFtpClient, pFtpDirectory, pFileName, pFilialId);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns bare names, not full paths, of the regular files in pFtpDirectory.
        /// </summary>
        public List<string> funcGetFileList(string pFtpDirectory)
        {
            try
            {
                varFtpClient = funcGetConnection();
                return this.funcGetFileList(varFtpClient, pFtpDirectory);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads the remote file whose name matches the last part of pFilePath from
        /// pFtpDirectory, writing it to pFilePath and replacing any local file already there.
        /// </summary>
        public bool funcReceiveFile(string pFtpDirectory, string pFilePath)
        {
            try
            {
                varFtpClient = funcGetConnection();
                funcReceiveFile(varFtpClient, pFtpDirectory, pFilePath);
                return true;
            }
            catch
            {
                throw;
            }
        }

        public bool funcSendFile(string pFtpDirectory, string pFilePath, string pFilialId)
        {
            try
            {
                varFtpClient = funcGetConnection();
                // The result is the negation of HasError on the clsReturn from the private upload.
                // A failed folder resolution is added there as message 9999 instead of being
                // thrown, while failures of the upload itself are thrown.
                return !funcSendFile(varFtpClient, pFtpDirectory, pFilePath, pFilialId).HasError;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Probes write access by uploading the file path returned by
        /// clsFileManager.funcGetFiscalFile and then deleting it again. Any failure surfaces as an
        /// exception, so the method returns true or throws.
        /// </summary>
        public bool funcTestDirectory(string pFtpDirectory)
        {
            try
            {
                clsFileManager varclsFileManager = new clsFileManager();
                SftpClient varFtpClient = funcGetConnection();
                string Filename = varclsFileManager.funcGetFiscalFile();
                funcSendFile(varFtpClient, pFtpDirectory, Filename, string.Empty);
                // FileInfo.Name drops the local directory, so the delete targets the same bare
                // name the upload wrote under pFtpDirectory.
                FileInfo varFileInfo = new FileInfo(Filename);
                funcDeleteFile(varFtpClient, pFtpDirectory, varFileInfo.Name, string.Empty);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A server that cannot be reached makes Connect throw, so this rethrows instead of
        /// returning false.
        /// </summary>
        public bool funcTestConnection()
        {
            try
            {
                varFtpClient = funcGetConnection();
                return varFtpClient.IsConnected;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Handles three cases: a connected client is disconnected; a client that is null or
        /// already disconnected is only traced as closed. The returned clsReturn gets no messages
        /// here.
        /// </summary>
        private clsReturn funcDisconnect(SftpClient pFtpClient)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcDisconnect");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Verificando se a conexão esta aberta");
                if (pFtpClient != null)
                {
                    if (pFtpClient.IsConnected)
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Encerrando conexão");
                        pFtpClient.Disconnect();
                        pFtpClient = null;
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Conexão Ftp encerrada");
                    }
                    else
                    {
                        pFtpClient = null;
                        varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> A conexão já se encontra encerrada");
                    }
                }
                else
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> A conexão já se encontra encerrada");
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcDisconnect");
                return varclsReturn;
            }
            catch
            {
                throw;
            }
        }

        private List<string> funcGetFileList(SftpClient pFtpClient, string pFtpDirectory)
        {
            try
            {
                List<string> varLstFiles = new List<string>();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcGetFileList");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Listando arquivos do diretório :" + pFtpDirectory);
                // Example: listing "/in" that holds a.txt and the folder Processados yields
                // ["a.txt"].
                var varLstItens = pFtpClient.ListDirectory(pFtpDirectory);
                // Only files: the listing also holds ".", ".." and the folders, such as Processados
                foreach (var varFile in varLstItens.Where(r => r.IsRegularFile))
                {
                    varLstFiles.Add(varFile.Name);
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcGetFileList");
                return varLstFiles;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The remote source is pFtpDirectory plus the local file's name. For example,
        /// pFtpDirectory "/in" and pFilePath "C:\tmp\a.xml" read "/in//a.xml" and write to
        /// C:\tmp\a.xml.
        /// </summary>
        private clsReturn funcReceiveFile(SftpClient pFtpClient, string pFtpDirectory, string pFilePath)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcReceiveFile");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Definindo destino do arquivo a receber");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Arquivo será gravado em " + pFilePath);
                FileInfo varFileInfo = new FileInfo(pFilePath);
                string varTargetPath = pFtpDirectory + "//" + varFileInfo.Name;
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Arquivo será transferido de " + varTargetPath);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Exclui o arquivo no destino ( se ja existir )");
                if (File.Exists(pFilePath))
                {
                    File.Delete(pFilePath);
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Criando nome do arquivo destino");
                FileStream varFileStream = new FileStream(pFilePath, FileMode.Create);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Transferindo arquivo do origem para o destino");
                // BufferSize is set on the shared client, so the 4 KB value stays in effect for
                // its later transfers.
                pFtpClient.BufferSize = 4 * 1024;
                pFtpClient.DownloadFile(varTargetPath, varFileStream);
                varFileStream.Close();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcReceiveFile");
                return varclsReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves the remote folder, then streams the local file to it under the file's own name.
        /// A folder-resolution error is recorded in the returned clsReturn, and the upload still
        /// goes ahead to the unresolved "directory//" path.
        /// </summary>
        private clsReturn funcSendFile(SftpClient pFtpClient, string pFtpDirectory, string pFilePath, string pFilialId)
        {
            try
            {
                clsReturn varclsReturn = new clsReturn(); varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcSendFile");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Arquivo a enviar : " + pFilePath);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Definindo o Diretório de Gravação");
                // When the directory has no "#", funcGetFolderPath returns this value unchanged,
                // so "/out" ends up as the remote file "/out////a.txt" after the name is added
                // below.
                string varFtpDirectory = pFtpDirectory + "//";
                try
                {
                    varFtpDirectory = funcGetFolderPath(pFtpClient, varFtpDirectory, pFilePath, pFilialId);
                }
                catch (Exception varError)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Erro " + varError.Message + " - " + varError.StackTrace);
                    string varMessage = "Erro na Integração via Diretório. " + varError.Message;
                    varclsReturn.AddMessage(new clsMessage("E", "9999", varMessage, varError));
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Diretório de gravação " + varFtpDirectory);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Lendo conteúdo do arquivo a transmitir");
                FileStream varFileStream = new FileStream(pFilePath, FileMode.Open);
                if (varFileStream == null)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Não foi possível abrir o arquivo : " + pFilePath);
                    return varclsReturn;
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Definindo o nome do arquivo remoto");
                // FileInfo.Name keeps only the last part of the local path, so the local folder
                // structure is not copied to the server.
                FileInfo fi = new FileInfo(pFilePath);
                string remoteFileName = varFtpDirectory + "//" + fi.Name;
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Enviando arquivo ao Servidor Ftp");
                pFtpClient.BufferSize = 4 * 1024;
                pFtpClient.UploadFile(varFileStream, remoteFileName);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Finalizado o envio do arquivo ao Servidor Ftp");
                varFileStream.Close();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcSendFile");
                return varclsReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Without a "#" the destination is returned as given. Otherwise backslashes become "//"
        /// and clsFunction.funcDynamicValue fills the placeholders from the file path and
        /// pFilialId. If the resulting path does not exist on the server, it is rebuilt from the
        /// root one segment at a time, and each missing level is created on the way.
        /// </summary>
        public string funcGetFolderPath(SftpClient pFtpClient, string pDestination, string pFilePath, string pFilialId)
        {
            try
            {
                string varTargetPath = pDestination;
                if (!varTargetPath.Contains("#"))
                {
                    return varTargetPath;
                }
                // Converting backslashes lets the Split('/') below break up Windows-style paths.
                // Empty pieces from doubled slashes are skipped there.
                varTargetPath = varTargetPath.Replace(@"\", "//");
                varTargetPath = clsFunction.funcDynamicValue(varTargetPath, pFilePath, pFilialId);
                if (pFtpClient.Exists(varTargetPath))
                {
                    return varTargetPath;
                }
                else
                {
                    // Example: if the expanded path is "out//A//B", Split gives "out", "", "A",
                    // "", "B". The loop then builds "/out/", "/out/A/" and "/out/A/B/" and creates
                    // each one that is missing.
                    string[] varTargetSplit = varTargetPath.Split('/');
                    varTargetPath = string.Empty;
                    foreach (string varItem in varTargetSplit)
                    {
                        if (!string.IsNullOrEmpty(varItem))
                        {
                            if (string.IsNullOrEmpty(varTargetPath))
                            {
                                // The first segment gets a leading "/", so the rebuilt path is
                                // rooted even when the expanded path was relative.
                                varTargetPath = @"/" + varItem + @"/";
                            }
                            else
                            {
                                varTargetPath = varTargetPath + varItem + @"/";
                            }
                            // Each level is checked and created in order, parents first, because
                            // an SFTP mkdir makes only a single directory.
                            if (!pFtpClient.Exists(varTargetPath))
                            {
                                pFtpClient.CreateDirectory(varTargetPath);
                            }
                        }
                    }
                    // At this point the rebuilt path ends in "/", and it is passed to
                    // clsFunction.funcFixFilePath before being returned.
                    varTargetPath = clsFunction.funcFixFilePath(varTargetPath);
                }
                return varTargetPath;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same folder resolution as the upload, so a file sent to a "#" folder is deleted
        /// from that same folder. A resolution error is recorded and the delete uses the unresolved
        /// path; a failed DeleteFile is traced and rethrown.
        /// </summary>
        private clsReturn funcDeleteFile(SftpClient pFtpClient, string pFtpDirectory, string pFileName, string pFilialId)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcDeleteFile");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Definindo o Diretório do Arquivo");
                string varWorkingDirectory = pFtpDirectory + "//";
                try
                {
                    varWorkingDirectory = funcGetFolderPath(pFtpClient, varWorkingDirectory, pFileName, pFilialId);
                }
                catch (Exception varError)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Erro " + varError.Message + " - " + varError.StackTrace);
                    string varMessage = "Erro na Integração via Ftp. " + varError.Message;
                    varclsReturn.AddMessage(new clsMessage("E", "9999", varMessage, varError));
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Diretório " + varWorkingDirectory);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Definindo o nome do arquivo remoto");
                // Example: pFtpDirectory "/in" with no "#" and pFileName "a.txt" give
                // "/in////a.txt".
                string varFileToDelete = varWorkingDirectory + "//" + pFileName;
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Excluindo arquivo : " + varFileToDelete);
                pFtpClient.DeleteFile(varFileToDelete);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcDeleteFile");
                return varclsReturn;
            }
            catch (Exception varError)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Erro ao excluir o arquivo. " + varError.Message);
                throw;
            }
        }

        /// <summary>
        /// Works as a copy followed by a delete: the source is read from the server and uploaded
        /// again into Processados. The source is deleted only after that upload finishes, so a
        /// failure partway through leaves the original file in place.
        /// </summary>
        private clsReturn funcMoveFile(SftpClient pFtpClient, string pFtpDirectory, string pFileName, string pFtpDestination)
        {
            clsReturn varclsReturn = new clsReturn();
            varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Procurando pasta [" + pFtpDestination + "]");
            // The target is always "Processados" under pFtpDirectory. Creation errors are traced
            // and rethrown, so no copy is attempted without the folder.
            var varTargetPath = pFtpDirectory + @"//Processados";
            if (!pFtpClient.Exists(varTargetPath))
            {
                try
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Criando pasta " + varTargetPath);
                    pFtpClient.CreateDirectory(varTargetPath);
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Pasta criada com sucesso");
                }
                catch (Exception varError)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Erro ao criar a pasta. " + varError.Message);
                    throw;
                }
            }
            try
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Definindo o caminho dos arquivos");
                // FileInfo.Name reduces pFileName to its bare name, so a caller may pass either a
                // name or a path.
                FileInfo varFileInfo = new FileInfo(pFileName);
                string varSourceFile = pFtpDirectory + @"//" + varFileInfo.Name;
                string varTargetFile = varTargetPath + @"//" + varFileInfo.Name;
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Transferindo arquivo para pasta " + varTargetPath);
                // The using block closes the read stream before DeleteFile runs, so the source is
                // no longer open when it is removed.
                using (Stream stream = pFtpClient.OpenRead(varSourceFile))
                {
                    pFtpClient.UploadFile(stream, varTargetFile);
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Excluindo o arquivo na pasta " + pFtpDirectory);
                pFtpClient.DeleteFile(varSourceFile);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Arquivo movido com sucesso !!!");
            }
            catch (Exception varErrors)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "--> Erro ao mover o arquivo. " + varErrors.Message);
                throw;
            }
            return varclsReturn;
        }

        /// <summary>
        /// Returns the shared client if it is still connected. Otherwise it builds a new SftpClient
        /// with password authentication, stores it in varFtpClient, connects it and returns it.
        /// </summary>
        private SftpClient funcGetConnection()
        {
            try
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Início de Processamento : funcGetConnection");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Verificando se a conexão já esta estabelecida");
                if (varFtpClient != null && varFtpClient.IsConnected)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Conexão já se encontra estabelecida");
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcGetConnection");
                    return varFtpClient;
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Definindo os parâmetros de conexão");
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Ftp User ID : " + varclsChannel.Ftp_UserId);
                // The password is written to the trace only as asterisks.
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Ftp Password : ************");
                var varOption = new PasswordAuthenticationMethod(varclsChannel.Ftp_UserId, varclsChannel.Ftp_Password);
                ConnectionInfo varConnectionInfo = null;
                // An empty or null ProxyAddress means a direct connection; any other value routes
                // through an HTTP proxy.
                if (!string.IsNullOrEmpty(varclsConfig.ProxyAddress))
                {
                    int varPort = 0;
                    try
                    {
                        // A proxy port that does not parse falls back to 0 (for example "abc"
                        // gives 0). The server port below uses int.Parse with no fallback, so a
                        // bad Ftp_Port throws.
                        varPort = int.Parse(varclsConfig.ProxyPort);
                    }
                    catch
                    {
                        varPort = 0;
                    }
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Proxy : " + varclsConfig.ProxyAddress + ":" + varclsConfig.ProxyPort);
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Servidor : " + varclsChannel.Ftp_Server + ":" + varclsChannel.Ftp_Port);
                    // The proxy is authenticated with the configuration's UserID and Senha,
                    // separately from the channel's SFTP user and password.
                    varConnectionInfo = new ConnectionInfo(varclsChannel.Ftp_Server, int.Parse(varclsChannel.Ftp_Port), varclsChannel.Ftp_UserId, ProxyTypes.Http, varclsConfig.ProxyAddress, varPort, varclsConfig.UserID, varclsConfig.Senha, varOption);
                }
                else
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Servidor : " + varclsChannel.Ftp_Server + ":" + varclsChannel.Ftp_Port);
                    varConnectionInfo = new ConnectionInfo(varclsChannel.Ftp_Server, int.Parse(varclsChannel.Ftp_Port), varclsChannel.Ftp_UserId, varOption);
                }
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Criando instância do SFtp Client");
                // The new client is stored before Connect, so it stays in varFtpClient even if
                // Connect throws; the next call finds it not connected and builds another.
                varFtpClient = new SftpClient(varConnectionInfo);
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Abrindo conexão com o servidor remoto");
                varFtpClient.Connect();
                varclsTracer.funcTrace(varclsChannel, "Integração via Ftp", "-> Fim de Processamento : funcGetConnection");
                return varFtpClient;
            }
            catch
            {
                throw;
            }
        }
    }
}
