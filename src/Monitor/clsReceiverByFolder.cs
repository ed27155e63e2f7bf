/*
 * Scans the configured input folder for XML files, runs each through funcProcessFile, then deletes
 * it or moves it to a "Processados" subfolder. funcExecute drives the loop and picks
 * funcDeleteFile or funcMoveFile from Folder_ActionIn. Both helpers report failure by returning
 * false instead of throwing. funcExecute turns a false into an IOException so the failure lands in
 * the per-file catch. Every error ends as an "E"/"9999" message in the returned clsReturn, and one
 * bad file does not stop the rest.
 */
using System;
using System.IO;

namespace Monitor
{
    public class clsReceiverByFolder : clsAbsInterface, intInterfaceType
    {
        /// <summary>
        /// Constructor da Class
        /// </summary>
        /// <param name="pclsConfig">Objeto de Configuração</param>
        /// <param name="pclsChannel">Objeto de Configuração do Processo</param>
        public clsReceiverByFolder(Configuration pclsConfig, Channel pclsChannel, clsTraceService pclsTracer)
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
                // Ordinal, case-sensitive check. A different type returns an empty clsReturn, and
                // finally still writes the closing trace.
                if (!varclsChannel.TypeInt.Equals("FOLDER"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Inativa --------------------------------------------------- ");
                    return objret;
                }

                if (!varclsChannel.Proposal.Equals("RECEIV"))
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Configuração de Entrada incompleta ------------------------ ");
                    return objret;
                }

                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Inicio ---------------------------------------------------");
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Diretório a Processar : " + varclsChannel.Folder_FolderIn);

                // GetFiles lists only the top folder, so files already moved into "Processados"
                // are not read again. A missing or invalid folder throws, and the outer catch
                // records one error for the whole run.
                foreach (string file in Directory.GetFiles(varclsChannel.Folder_FolderIn, "*.xml"))
                {
                    try
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Processando o arquivo : " + file);
                        // When processing reports false, the file is left in the input folder
                        // untouched, so the next call lists it again.
                        if (!funcProcessFile("Diretório", file)) { continue; }

                        // Realiza a Ação porterior ao processamento com os arquivos da pasta Entrada / Entradas
                        bool blnDone;
                        // Only the exact value "DELE" deletes; any other value moves.
                        if (varclsChannel.Folder_ActionIn.Equals("DELE")) { blnDone = funcDeleteFile(file); }
                        else { blnDone = funcMoveFile(file); }
                        // Turning the false into an exception sends it through the catch below, so
                        // a file that stayed in place is recorded as an error in the result.
                        if (!blnDone) { throw new IOException("Não foi possível mover ou excluir o arquivo após o processamento: " + file); }
                    }
                    catch (Exception ex)
                    {
                        varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "-> Arquivo : " + file + ".Erro " + ex.Message + " - " + ex.StackTrace);
                        string strmsg = "Erro na Integração via Diretório. " + ex.Message;
                        objret.AddMessage(new clsMessage("E", "9999", strmsg, ex));
                    }
                }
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

        private bool funcMoveFile(string pFileName)
        {
            //Identifica se a pasta de mover o processado já existe caso não exista cria e depois movimenta o arquivo
            varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Procurando pasta [Processados]");
            // The target is the subfolder "Processados" of the input folder; for example, "C:\In"
            // gives "C:\In\Processados" before funcFixFilePath.
            string strFolderPath = varclsChannel.Folder_FolderIn + "\\Processados";
            strFolderPath = clsFunction.funcFixFilePath(strFolderPath);
            if (!Directory.Exists(strFolderPath))
            {
                // If the folder cannot be created, the move fails with false and the file stays
                // where it is.
                try
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Criando pasta [Processados]. " + strFolderPath);
                    Directory.CreateDirectory(strFolderPath);
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Pasta criada com sucesso");
                }
                catch (Exception ex)
                {
                    varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Erro ao criar a pasta. " + ex.Message);
                    return false;
                }
            }

            try
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Movendo arquivo para pasta [Processados]. " + strFolderPath);
                System.IO.FileInfo objFileInfo = new System.IO.FileInfo(pFileName);
                string strFilePath = strFolderPath + @"\" + objFileInfo.Name;

                // File.Move does not overwrite. If "Processados" already holds a file of the same
                // name, it throws, this method returns false, and funcExecute records the file as
                // an error.
                File.Move(pFileName, strFilePath);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Arquivo movido com sucesso !!!");
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Erro ao mover o arquivo. " + ex.Message);
                return false;
            }

            return true;
        }

        private bool funcDeleteFile(string pFileName)
        {
            varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Excluindo arquivo após processamento");
            try
            {
                // File.Delete does not throw when the file is already gone, so a missing file
                // still yields true. A locked or read-only file throws and gives false.
                File.Delete(pFileName);
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Arquivo excluido com sucesso.");
                return true;
            }
            catch (Exception ex)
            {
                varclsTracer.funcTrace(varclsChannel, "Integração via Diretório", "--> Erro ao excluir o arquivo. " + ex.Message);
                return false;
            }
        }
    }
}
