/*
 * Sends each listed document's report to the default printer, one at a time, and gathers the
 * outcome of every document in one clsReturn. For each document it looks up the company, then the
 * model's XML class, then the model's PDF class. A null at any of these steps ends that document
 * with a "modelo sem impressão" error, and a missing stored XML file ends it with "XML não
 * encontrado". Printing runs on a worker thread, and a failure there is recorded without stopping
 * the loop. EventLongRunner reports progress before each document and sends a null message once
 * all are done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Imprime os documentos selecionados: o PDF de cada um (o relatório que clsPdfFactory dá
    /// para o modelo) vai para a impressora padrão, sem perguntar por documento.
    /// </summary>
    public class clsPrinterService
    {
        /// <summary>
        /// Raised with a progress text before each document and with null when the run ends;
        /// nothing happens when no handler is attached.
        /// </summary>
        public event EventLongRunnerHandler EventLongRunner;

        public async Task<clsReturn> funcSendDocsAsync(List<Document> pDocList)
        {
            clsReturn varclsReturn = new clsReturn();
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            clsEventData varclsEvtData = new clsEventData();
            int varCount = 0;
            int varPrinted = 0;

            foreach (Document varDoc in pDocList)
            {
                varCount++;
                funcRaise($"Imprimindo documento {varCount} de {pDocList.Count} ...");

                Filial varFilial = clsEvtFormHelper.funcGetFilial(varclsEvtData, varDoc);
                // A document with no model of its own gets one from its access key through
                // funcGetDFeModel.
                string varModel = clsFunction.IsEmpty(varDoc.Model) ? clsFunction.funcGetDFeModel(varDoc.Chave) : varDoc.Model;
                // Each lookup runs only if the step before gave a value. The XML class is asked
                // for with false, where clsRebuildService passes true for its reload mode.
                intXmlObject varXmlObject = varFilial == null ? null : new clsXmlFactory().funcGetDocClass(varFilial, varclsConfig, varModel, false);
                intPdfObject varPdf = varXmlObject == null ? null : new clsPdfFactory().funcGetDocClass(varFilial, varXmlObject, varModel);
                if (varPdf == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", $"Documento {varDoc.Chave}: modelo sem impressão."));
                    continue;
                }

                // Sem o XML guardado não há o que imprimir.
                string varXmlPath = varXmlObject.funcGetBinaryFile(varDoc.Chave);
                if (clsFunction.IsEmpty(varXmlPath) || !File.Exists(varXmlPath))
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", $"Documento {varDoc.Chave}: XML não encontrado."));
                    continue;
                }

                try
                {
                    await Task.Run(() =>
                    {
                        FastReport.Report varReport = varPdf.funcGetReport(varDoc.Chave);
                        // With the dialog off, the job goes straight to the printer settings of
                        // the report, with no prompt per document.
                        varReport.PrintSettings.ShowDialog = false;
                        varReport.Print();
                    });
                    // Counted only when Print returns without throwing.
                    varPrinted++;
                }
                catch (Exception ex)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", $"Documento {varDoc.Chave}: erro na impressão. {ex.Message}", ex));
                }
            }

            funcRaise(null);
            // Once an error has been recorded, the count summary is left out and the caller sees
            // only the per-document messages.
            if (!varclsReturn.HasError)
            {
                varclsReturn.AddMessage(new clsMessage("I", "0000", $"{varPrinted} documento(s) enviado(s) para a impressora."));
            }
            return varclsReturn;
        }

        private void funcRaise(string pMessage)
        {
            EventLongRunner?.Invoke(this, new EventLongRunnerEventArgs { RetMessage = pMessage });
        }
    }
}
