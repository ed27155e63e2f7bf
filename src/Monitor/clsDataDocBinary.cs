/*
 * Stores files in the DocBinary table and fetches them back, keyed by the file name alone, with
 * the folder dropped. The synchronous methods reduce a path with FileInfo.Name and block on
 * funcGetBinary or funcPutBinary with .Result. The async methods pass paths through
 * clsFunction.funcFixFilePath and funcGetDocName before they touch the database or the disk. A
 * stored name can be written back to a local path, which is created or overwritten, and the stored
 * row can be deleted.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsDataDocBinary : clsAbsDataAccess
    {
        public bool funcIsExist(string pFileName)
        {            
            FileInfo varFileInfo = new FileInfo(pFileName);

            // The name is lower-cased and has its quotes doubled, so C:\x\Report.xml is looked up
            // as DocName = 'report.xml'.
            var strWhere = $"DocName = '{varFileInfo.Name.ToLower().Replace("'", "''")}'";
            if (funcGetTotalAsync("DocBinary", strWhere, "").Result > 0) { return true; }

            return false;
        }
        public MemoryStream funcGet(string pFileName)
        {
            try
            {
                FileInfo varFileInfo = new FileInfo(pFileName);
                // Only the file name is used for the lookup; the path itself is not read from
                // disk.
                return funcGetBinary(varFileInfo.Name).Result;
            }
            catch { throw; }
        }
        public string funcGetInLocal(string pFileName)
        {
            try
            {
                var strFilePath = clsFunction.funcFixFilePath(pFileName);
                // A file already present on disk is returned as it is, without checking whether
                // the stored copy differs.
                if (File.Exists(strFilePath)) { return strFilePath; }
                FileInfo varFileInfo = new FileInfo(strFilePath);
                MemoryStream varMemoryStream = funcGetBinary(varFileInfo.Name).Result;
                // When nothing is stored under the name, the path is returned with no file
                // written.
                if (varMemoryStream == null) { return strFilePath; }
                if (varMemoryStream.Length == 0) { return strFilePath; }
                varMemoryStream.Position = 0;
                // FileMode.Create overwrites a file that appears between the Exists check and this
                // point.
                using (FileStream fileOut = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                {
                    varMemoryStream.CopyTo(fileOut);
                }

                // Returns the fixed path used for writing.
                return strFilePath;
            }
            catch { throw; }
        }
        public int funcPut(string pFileName)
        {
            try
            {
                FileInfo varFileInfo = new FileInfo(pFileName);
                MemoryStream varMemoryStream = new MemoryStream();
                // The whole file is read into memory before storing; the stream is left positioned
                // at its end.
                using (FileStream varFileStream = File.OpenRead(pFileName))
                {
                    varFileStream.CopyTo(varMemoryStream);
                }
                return funcPutBinary(varFileInfo.Name, varMemoryStream).Result;
            }
            catch { throw; }
        }
        public int funcPut(string pFileName, XmlDocument pXmlDocument)
        {
            try
            {
                FileInfo varFileInfo = new FileInfo(pFileName);
                MemoryStream varMemoryStream = new MemoryStream();
                // pFileName only supplies the stored name; the document is saved from memory, and
                // no file at that path is read or needs to exist.
                pXmlDocument.Save(varMemoryStream);
                return funcPutBinary(varFileInfo.Name, varMemoryStream).Result;
            }
            catch { throw; }
        }        
        public int funcPut(string pFileName, MemoryStream pMemoryStream)
        {
            try
            {
                FileInfo varFileInfo = new FileInfo(pFileName);
                // The caller's stream is passed on as it is; only its name part is derived from
                // pFileName.
                return funcPutBinary(varFileInfo.Name, pMemoryStream).Result;
            }
            catch { throw; }
        }
        /// <summary>
        /// The name a file is kept under: its file name, without the folder ("" for an empty
        /// path).
        /// </summary>
        public string funcGetDocName(string pPath)
        {
            return Path.GetFileName(clsFunction.funcFixFilePath(pPath ?? string.Empty));
        }
        /// <summary>
        /// Keeps the file under its name; 0 when the name is already kept (nothing is replaced).
        /// </summary>
        public async Task<int> funcPutAsync(string pPath)
        {
            MemoryStream varMemoryStream = new MemoryStream();
            using (FileStream varFileStream = File.OpenRead(clsFunction.funcFixFilePath(pPath)))
            {
                await varFileStream.CopyToAsync(varMemoryStream);
            }
            return await funcPutBinary(funcGetDocName(pPath), varMemoryStream);
        }
        /// <summary>
        /// Writes the kept file pDocName to pPath (its folder made when missing) and gives that
        /// path; "" when nothing is kept under the name.
        /// </summary>
        public async Task<string> funcGetInLocalAsync(string pDocName, string pPath)
        {
            MemoryStream varMemoryStream = await funcGetBinary(pDocName);
            if (varMemoryStream == null || varMemoryStream.Length == 0) { return string.Empty; }
            var strFilePath = clsFunction.funcFixFilePath(pPath);
            // Creates the destination folder and any missing parents; it does nothing when the
            // folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));
            // WriteAllBytes replaces any existing file at the path with the stored content.
            File.WriteAllBytes(strFilePath, varMemoryStream.ToArray());
            return strFilePath;
        }
        /// <summary>
        /// Removes the kept file pDocName; the number of rows removed.
        /// </summary>
        public async Task<int> funcDeleteAsync(string pDocName)
        {
            // An empty name returns 0 without running any SQL.
            if (clsFunction.IsEmpty(pDocName)) { return 0; }
            // The name is lower-cased to match how names are stored, and it is passed as a Dapper
            // parameter rather than spliced into the SQL.
            return await _clsDataBase.funcExecuteAsync("DELETE FROM DocBinary WHERE DocName = @DocName", new { DocName = pDocName.ToLower() });
        }
    }
}
