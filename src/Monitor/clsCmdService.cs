using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The repairs the special command console (frmSpecialCmd) runs on the stored documents:
    /// tomador, emissor, cancel status, the HasXml flag, duplicated events, the auditor's table,
    /// the tasks of Ciência + Download and of the download of the XML, and the documents of
    /// companies that are not registered.
    /// </summary>
    public class clsCmdService
    {
        private readonly clsDataDoc _clsDataDoc = new clsDataDoc();
        private readonly clsDataEvent _clsDataEvent = new clsDataEvent();
        private readonly clsDFeCodes _clsDFeCodes = new clsDFeCodes();
        private readonly Dictionary<string, Filial> _FilialBuffer = new Dictionary<string, Filial>();

        /// <summary>
        /// The tomador of each document made right: a document received by the company (not
        /// issued by it) has the company as tomador; an issued one has its destinatário, when it
        /// has one. Only documents whose tomador changes are saved.
        /// </summary>
        public async Task<clsReturn> funcFixTomadorAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            int varFixed = 0;
            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                try
                {
                    string varTomaID = varDoc.TomaID;
                    string varTomaNome = varDoc.TomaNome;
                    if (funcIsIssued(varDoc))
                    {
                        if (clsFunction.IsEmpty(varDoc.DestinID)) { continue; }
                        varTomaID = varDoc.DestinID;
                        varTomaNome = varDoc.DestinNome;
                    }
                    else
                    {
                        Filial varFilial = funcGetFilial(varDoc.Filial);
                        varTomaID = varDoc.Filial;
                        varTomaNome = varFilial?.Nome ?? varDoc.TomaNome;
                    }
                    if (clsFunction.IsEqual(varTomaID, varDoc.TomaID) && clsFunction.IsEqual(varTomaNome, varDoc.TomaNome)) { continue; }

                    varDoc.TomaID = varTomaID;
                    varDoc.TomaNome = varTomaNome;
                    await Task.Run(() => _clsDataDoc.funcUpdate(varDoc));
                    varFixed++;
                }
                catch (Exception ex)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "999", $"Erro ao corrigir o tomador do documento {varDoc.Chave}: {ex.Message}", ex));
                }
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varFixed} documento(s) com tomador corrigido."));
            return varclsReturn;
        }

        /// <summary>
        /// The tomador fixed for the stored documents of that type ("NFe", "CTe", ...), at most
        /// pPageSize of them (0: all).
        /// </summary>
        public async Task<clsReturn> funcFixTomadorAsync(string pDocType, long pPageSize)
        {
            string varModel = funcGetModel(pDocType);
            if (clsFunction.IsEmpty(varModel))
            {
                clsReturn varclsReturn = new clsReturn();
                varclsReturn.AddMessage(new clsMessage("E", "999", $"Tipo de documento {pDocType} não identificado."));
                return varclsReturn;
            }
            List<Document> varDocList = await _clsDataDoc.funcGetListByFullSqlAsync("SELECT * FROM Document WHERE Model = @Model", pPageSize, new { Model = varModel });
            return await funcFixTomadorAsync(varDocList);
        }

        /// <summary>
        /// The cancel status of each document set again from its events: a stored cancel event
        /// (110111) cancels it (cStat 101); without one, a document marked cancelled is no longer.
        /// </summary>
        public async Task<clsReturn> funcFixDocCancelAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            int varFixed = 0;
            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                List<Event> varEventList = await Task.Run(() => _clsDataEvent.funcGetListByDoc(varDoc));
                bool varIsCancel = varEventList.Any(r => _clsDFeCodes.IsDocCancel(r.tpEvento));
                if (varIsCancel == !clsFunction.IsEmpty(varDoc.Canceled)) { continue; }

                if (varIsCancel)
                {
                    varDoc.Canceled = "X";
                    varDoc.cStat = "101";
                    varDoc.xMotivo = _clsDFeCodes.GetStatusDesc(varDoc.Model, varDoc.cStat);
                }
                else
                {
                    varDoc.Canceled = string.Empty;
                }
                await Task.Run(() => _clsDataDoc.funcUpdate(varDoc));
                varFixed++;
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varFixed} documento(s) com status corrigido."));
            return varclsReturn;
        }

        /// <summary>
        /// HasXml of each document set from where the XML files are kept (the company folder or
        /// the database): "X" when its "&lt;chave&gt;.xml" is there, empty when not.
        /// </summary>
        public async Task<clsReturn> funcFixHasXmlAsync(List<Document> pDocList, bool pWriteLog)
        {
            clsReturn varclsReturn = new clsReturn();
            Logger varLogger = pWriteLog ? new clsLogService().funcGetLogger("clsCmdService") : null;
            Configuration varConfig = await new clsDataConfig().funcGetItemByKeyAsync("");
            bool varInFolder = clsFunction.funcGetDbaFileStore(varConfig).Equals("FOLDER");
            clsDataDocBinary varclsDataDocBinary = new clsDataDocBinary();
            int varFixed = 0;

            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                string varFilePath = funcGetXmlFilePath(varDoc);
                bool varHasXml = varInFolder ? File.Exists(varFilePath) : await Task.Run(() => varclsDataDocBinary.funcIsExist(varFilePath));
                if (varHasXml == !clsFunction.IsEmpty(varDoc.HasXml)) { continue; }

                varDoc.HasXml = varHasXml ? "X" : string.Empty;
                await Task.Run(() => _clsDataDoc.funcUpdate(varDoc));
                varFixed++;
                varLogger?.Info($"fixhasxml: {varDoc.Chave} HasXml = '{varDoc.HasXml}'");
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varFixed} documento(s) com [HasXML] corrigido."));
            return varclsReturn;
        }

        /// <summary>
        /// The events of each document registered more than once under the same type and protocol
        /// removed; the one of the lowest sequence stays.
        /// </summary>
        public async Task<clsReturn> funcFixDuplEventAsync(List<Document> pDocList, bool pWriteLog)
        {
            clsReturn varclsReturn = new clsReturn();
            Logger varLogger = pWriteLog ? new clsLogService().funcGetLogger("clsCmdService") : null;
            int varRemoved = 0;

            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                List<Event> varEventList = await Task.Run(() => _clsDataEvent.funcGetListByDoc(varDoc));
                var varGroupList = varEventList.Where(r => !clsFunction.IsEmpty(r.Protc))
                    .GroupBy(r => r.tpEvento + "|" + r.Protc).Where(g => g.Count() > 1);
                foreach (var varGroup in varGroupList)
                {
                    foreach (Event varEvent in varGroup.OrderBy(r => clsFunction.funcConvStrToLong(r.nSeqEvento)).Skip(1))
                    {
                        await Task.Run(() => _clsDataEvent.funcDelete(varEvent));
                        varRemoved++;
                        varLogger?.Info($"fixduplevent: {varEvent.Chave} {varEvent.tpEvento} seq {varEvent.nSeqEvento} removido");
                    }
                }
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varRemoved} evento(s) duplicado(s) removido(s)."));
            return varclsReturn;
        }

        /// <summary>
        /// The auditor's table (DocStatus, the analyser's statuses of the documents) made again:
        /// dropped and created by the database's own script.
        /// </summary>
        public async Task<clsReturn> funcFixAuditTablesAsync()
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                intDatabase varclsDataBase = clsSingleTDataBase.Instance();
                await varclsDataBase.funcExecuteAsync("DROP TABLE DocStatus", null);
                varclsReturn.AddRange(await varclsDataBase.funcInitializeAsync(true, true));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>A CIENCIA+DOWNLOAD task for each document that has none yet.</summary>
        public async Task<clsReturn> funcAddEventCienciaDownAsync(List<Document> pDocList)
        {
            return await funcAddTaskAsync(pDocList, "CIENCIA+DOWNLOAD", r => { r.Frequency = "60"; r.Times = "144"; });
        }

        /// <summary>A DOWNLOAD-XML task (the download by the SEFAZ web service) for each document that has none yet.</summary>
        public async Task<clsReturn> funcAddEventDownloadWbsAsync(List<Document> pDocList)
        {
            return await funcAddTaskAsync(pDocList, "DOWNLOAD-XML", r => { r.Times = "3"; r.SystemAct = "X"; });
        }

        /// <summary>
        /// The emissor of each document set from its access key (the CNPJ at positions 7 to 20),
        /// and Emitida marked when that is the company's.
        /// </summary>
        public async Task<clsReturn> funcFixEmissorAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            int varFixed = 0;
            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                string varChave = clsFunction.funcGetValue(varDoc.Chave);
                if (varChave.Length != 44) { continue; }

                string varEmitID = varChave.Substring(6, 14);
                string varEmitida = clsFunction.IsEqual(varEmitID, varDoc.Filial) ? "X" : string.Empty;
                if (clsFunction.IsEqual(varEmitID, varDoc.EmitID) && clsFunction.IsEqual(varEmitida, clsFunction.funcGetValue(varDoc.Emitida))) { continue; }

                if (!clsFunction.IsEqual(varEmitID, varDoc.EmitID))
                {
                    Partner varPartner = await Task.Run(() => new clsDataPartner().funcGetItemByKey(varEmitID));
                    varDoc.EmitNome = varPartner?.Name ?? (varEmitida == "X" ? funcGetFilial(varDoc.Filial)?.Nome : string.Empty);
                }
                varDoc.EmitID = varEmitID;
                varDoc.Emitida = varEmitida;
                await Task.Run(() => _clsDataDoc.funcUpdate(varDoc));
                varFixed++;
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varFixed} documento(s) com emissor corrigido."));
            return varclsReturn;
        }

        /// <summary>The stored documents of companies that are not registered removed.</summary>
        public async Task<clsReturn> funcDeleteDocsWithWrongFilial()
        {
            clsReturn varclsReturn = new clsReturn();
            int varDeleted = await clsSingleTDataBase.Instance().funcExecuteAsync(
                "DELETE FROM Document WHERE Filial NOT IN (SELECT CNPJ FROM Filial)", null);
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varDeleted} documento(s) removido(s)."));
            return varclsReturn;
        }

        private async Task<clsReturn> funcAddTaskAsync(List<Document> pDocList, string pAction, Action<TaskAction> pSetTask)
        {
            clsReturn varclsReturn = new clsReturn();
            clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
            int varAdded = 0;
            foreach (Document varDoc in pDocList ?? new List<Document>())
            {
                if (await Task.Run(() => varclsDataTaskAction.funcGetItemByKey(pAction, "DOCUMENTO", varDoc.Chave, "")) != null) { continue; }

                TaskAction varTaskAction = new TaskAction
                {
                    Action = pAction,
                    DocType = "DOCUMENTO",
                    DocKey = varDoc.Chave,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Filial = varDoc.Filial,
                };
                pSetTask(varTaskAction);
                await Task.Run(() => varclsDataTaskAction.funcInsert(varTaskAction));
                varAdded++;
            }
            varclsReturn.AddMessage(new clsMessage("S", "000", $"{varAdded} tarefa(s) {pAction} criada(s)."));
            return varclsReturn;
        }

        /// <summary>Where the document's XML is kept: "&lt;chave&gt;.xml" in its company's folder.</summary>
        private static string funcGetXmlFilePath(Document pDocument)
        {
            string varFolder = new clsFileManager().funcGetFolderPath(pDocument.Filial, true);
            return clsFunction.funcFixFilePath(varFolder + "\\" + pDocument.Chave + ".xml");
        }

        private static bool funcIsIssued(Document pDocument)
        {
            return !clsFunction.IsEmpty(pDocument.Emitida) || clsFunction.IsEqual(pDocument.EmitID, pDocument.Filial);
        }

        private static string funcGetModel(string pDocType)
        {
            switch (clsFunction.funcGetValue(pDocType).ToUpper())
            {
                case "NFE": return "55";
                case "CTE": return "57";
                case "MDFE": return "58";
                case "NFCE": return "65";
                default: return string.Empty;
            }
        }

        private Filial funcGetFilial(string pCNPJ)
        {
            string varKey = clsFunction.funcGetValue(pCNPJ);
            if (!_FilialBuffer.ContainsKey(varKey))
            {
                _FilialBuffer[varKey] = new clsDataFilial().funcGetItemByKey(varKey);
            }
            return _FilialBuffer[varKey];
        }
    }
}
