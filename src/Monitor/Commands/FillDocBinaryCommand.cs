using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Monitor;
using NLog;
using srv.fiscal.io;

namespace Commands
{
    /// <summary>
    /// The "filldocbinary" command: the XML files of the selected tab's documents (the checked
    /// ones, or all when none is checked) that are in their company's folder but not in the
    /// DocBinary table are kept there. "filldocbinarylog" also writes each file kept to the log.
    /// </summary>
    public class FillDocBinaryCommand
    {
        private readonly bool _WriteLog;

        public clsPanelManager varclsPanelManager { get; set; }
        public clsTabManager varclsTabManager { get; set; }

        public FillDocBinaryCommand(bool pWriteLog)
        {
            _WriteLog = pWriteLog;
        }

        public async Task<clsReturn> RunAsync()
        {
            clsReturn varclsReturn = new clsReturn();
            intDocTabData varDocTabData = varclsTabManager?.Selected();
            if (varDocTabData is null) { return varclsReturn; }

            varclsPanelManager?.funcSet(new clsTaskStatus("Gravando os XMLs dos documentos no banco de dados..."));
            Logger varLogger = _WriteLog ? new clsLogService().funcGetLogger("FillDocBinaryCommand") : null;

            List<Document> varDocList = await varDocTabData.funcGetDocListAsync(false, true, true);
            if (varDocList.Count == 0) { varDocList = await varDocTabData.funcGetDocListAsync(false, false, true); }

            clsDataDocBinary varclsDataDocBinary = new clsDataDocBinary();
            clsFileManager varclsFileManager = new clsFileManager();
            int varKept = 0;
            foreach (Document varDoc in varDocList)
            {
                string varFilePath = clsFunction.funcFixFilePath(varclsFileManager.funcGetFolderPath(varDoc.Filial, true) + "\\" + varDoc.Chave + ".xml");
                if (!File.Exists(varFilePath) || varclsDataDocBinary.funcIsExist(varFilePath)) { continue; }

                varKept += await varclsDataDocBinary.funcPutAsync(varFilePath);
                varLogger?.Info($"filldocbinary: {varFilePath} gravado no banco de dados");
            }

            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varKept} arquivo(s) XML gravado(s) no banco de dados."));
            varclsPanelManager?.funcSet(new clsTaskStatus(false));
            return varclsReturn;
        }
    }
}
