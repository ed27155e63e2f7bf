using SharpCompress.Common;
using SharpCompress.Writers;
using System;
using System.Collections.Generic;
using System.IO;

namespace Monitor
{
    /// <summary>
    /// Packs a list of files into a single zip in the Zipped work folder and returns its path.
    /// </summary>
    public class clsZipService
    {
        /// <summary>
        /// Recebe uma Lista de arquivos e monta um ZIP
        /// </summary>
        /// <param name="pFileList">Lista com os arquivos do ZIP</param>
        /// <returns></returns>
        public string funcZipContent(List<string> pFileList)
        {
            try
            {
                //Monta o caminho do arquivo ZIP
                string zippath = funcGetZipPath();

                var stream = System.IO.File.OpenWrite(zippath);

                // If Open or Write throws, the stream is not disposed and the file stays locked
                // until it is collected.
                var zipWriter = WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Zip, new WriterOptions(SharpCompress.Common.CompressionType.Deflate));

                foreach (var file in pFileList)
                {
                    // Missing files are skipped without notice. Entries are named by file name
                    // only, so two files with the same name give duplicate entries.
                    if (System.IO.File.Exists(file))
                    {
                        zipWriter.Write(System.IO.Path.GetFileName(file), file);
                    }
                }

                stream.Flush();
                // The writer must be disposed before the stream so that the zip central directory
                // is written. Without it the archive would be unreadable.
                zipWriter.Dispose();
                stream.Dispose();

                return zippath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Monta o caminho onde o arquivo ZIP será gravado
        /// </summary>
        /// <returns></returns>
        private string funcGetZipPath()
        {
            try
            {
                clsFileManager objfilemanager = new clsFileManager();

                //Recebe o caminho onde o arquivo ZIP será gravado.
                string zippath = objfilemanager.funcGetFolderPath("Zipped", true);
                zippath += @"\" + "doc-fiscal-io.zip";
                zippath = clsFunction.funcFixFilePath(zippath);

                //Se o arquivo existir elimina o mesmo
                if (File.Exists(zippath)) { File.Delete(zippath); }

                return zippath;
            }
            catch { throw; }
        }
    }
}
