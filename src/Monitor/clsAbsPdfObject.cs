using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Npgsql;
using NpgsqlTypes;
using System.Drawing.Printing;
using System.Net.Mail;
using System.Data.Common;

namespace Monitor
{
    /// <summary>
    /// Base for PDF generators: subclasses build the file and this class finds it under the
    /// branch's folder and copies it out.
    /// </summary>
    public abstract class clsAbsPdfObject
    {
        protected Filial _clsFilial;
        protected intXmlObject _XmlObject;

        /// <summary>
        /// Gera o arquivo PDF e copia para a pasta informada.
        /// </summary>
        /// <param name="pChave">chave que identifica o objeto</param>
        /// <param name="pFolderPath">Path da pasta PDF</param>
        /// <returns></returns>
        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            try
            {
                clsReturn Ret = new clsReturn();
                // The PDF is always regenerated before copying, even if a file already exists.
                this.funcGenerate(pChave);
                string sFileSource = funcGetFilePath(pChave);
                string sFileTarget = pFolderPath + "\\" + pChave + ".pdf";
                sFileTarget = clsFunction.funcFixFilePath(sFileTarget);

                // When generation produced no file the call returns an empty result instead of
                // failing, so callers cannot tell success from absence.
                if (File.Exists(sFileSource) == false)
                {
                    return Ret;
                }

                // Overwrites any file of the same name in the target folder.
                File.Copy(sFileSource, sFileTarget, true);

                return Ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Traz caminho e nome do arquivo PDF
        /// </summary>
        /// <param name="pChave">Chave a ser localizada</param>
        /// <returns></returns>
        public string funcGetFilePath(string pChave)
        {
            clsFileManager clsFileMng = new clsFileManager();
            try
            {
                // The folder depends on the branch CNPJ, so the same key under another branch
                // resolves to a different file.
                return clsFunction.funcFixFilePath(clsFileMng.funcGetFolderPath(_clsFilial.CNPJ, true) + "\\" + pChave + ".pdf");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Informa se o arquivo pdf existe
        /// </summary>
        /// <param name="pChave"></param>
        /// <returns></returns>
        public bool funcPdfExist(string pChave)
        {
            try
            {
                // Only checks the file on disk; it does not generate it.
                if (File.Exists(funcGetFilePath(pChave)))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Gera o pdf - Deve sobreescrever o método na classe filha
        /// </summary>
        /// <param name="pChave">Chave contida no Xml</param>
        public abstract string funcGenerate(string pChave);
    }
}
