/*
 * Rebuilds the database records of the listed documents from the XML files kept for them, and,
 * when asked, from the kept XML of each document's events. Every message is collected in one
 * clsReturn. For each document it finds the company, skips documents marked as having no XML, and
 * works out the model. It then reloads the document XML through funcReloadXml; events are reloaded
 * only when that succeeded. Database and file work runs on worker threads, while progress is
 * raised outside those tasks, with a null message at the end. A failure on one document never
 * stops the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using srv.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// Reprocessa os documentos selecionados a partir do XML guardado de cada um (clsXmlFactory em
    /// modo de recarga: os dados do XML completam o registro, sem gravar o arquivo de novo) e,
    /// quando pedido, os XML guardados dos seus eventos, que refazem as marcas do documento
    /// (cancelado, manifestação).
    /// </summary>
    public class clsRebuildService
    {
        public event EventLongRunnerHandler EventLongRunner;

        public async Task<clsReturn> funcReloadDocsAsync(List<Document> pDocList, bool pExecuteEvent)
        {
            clsReturn varclsReturn = new clsReturn();
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            // One factory instance serves every document and event in the run.
            clsXmlFactory varclsXmlFactory = new clsXmlFactory();
            int varCount = 0;
            int varDone = 0;

            foreach (Document varclsDoc in pDocList)
            {
                varCount++;
                funcRaise($"Reprocessando documento {varCount} de {pDocList.Count} ...");
                try
                {
                    Filial varclsFilial = await Task.Run(() => new clsDataFilial().funcGetItemByKey(varclsDoc.Filial));
                    if (varclsFilial == null)
                    {
                        varclsReturn.AddMessage(new clsMessage("E", "001", "Chave " + varclsDoc.Chave + " : a empresa " + varclsDoc.Filial + " não está cadastrada."));
                        continue;
                    }
                    // A document whose HasXml is empty gets a warning rather than an error and is
                    // skipped.
                    if (clsFunction.IsEmpty(varclsDoc.HasXml))
                    {
                        varclsReturn.AddMessage(new clsMessage("W", "002", "Chave " + varclsDoc.Chave + " : documento sem XML guardado."));
                        continue;
                    }

                    string varModel = clsFunction.IsEmpty(varclsDoc.Model) ? clsFunction.funcGetDFeModel(varclsDoc.Chave) : varclsDoc.Model;
                    // The model's class is built with true, the reload mode, and the reload runs
                    // inside the same worker task.
                    clsReturn varclsReturnDoc = await Task.Run(() => funcReloadXml(varclsXmlFactory.funcGetDocClass(varclsFilial, varclsConfig, varModel, true), varclsFilial, varclsConfig, varclsDoc.Chave));
                    varclsReturn.AddRange(varclsReturnDoc);
                    // When the document XML failed, its events are left alone, so an event never
                    // rebuilds marks on a record that was not reloaded.
                    if (varclsReturnDoc.HasError) { continue; }

                    if (pExecuteEvent)
                    {
                        List<Event> varEventList = await Task.Run(() => new clsDataEvent().funcGetListByDoc(varclsDoc));
                        foreach (Event varclsEvent in varEventList)
                        {
                            // Event XML is kept under the document key, the event type and the
                            // sequence joined by hyphens: key K, type T and sequence 1 give
                            // "K-T-1".
                            string varEvtKey = varclsEvent.Chave + "-" + varclsEvent.tpEvento + "-" + varclsEvent.nSeqEvento;
                            intXmlObject varclsEvtClass = varclsXmlFactory.funcGetEventClass(varclsFilial, varclsConfig, varModel, true);
                            // An event without XML of its own (the download mark 959595) is not read again.
                            if (varclsEvtClass != null && !await Task.Run(() => varclsEvtClass.funcXmlExist(varEvtKey))) { continue; }
                            // When no event class exists, the existence check above is skipped;
                            // funcReloadXml then gets null, finds no path and records "XML não
                            // encontrado".
                            varclsReturn.AddRange(await Task.Run(() => funcReloadXml(varclsEvtClass, varclsFilial, varclsConfig, varEvtKey)));
                        }
                    }
                    // Counts a document whose own XML reloaded without error, even if one of its
                    // events added an error message; an exception anywhere skips the count.
                    varDone++;
                }
                catch (Exception ex)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9999", "Chave " + varclsDoc.Chave + " : " + ex.Message, ex));
                }
            }

            funcRaise(null);
            if (!varclsReturn.HasError)
            {
                varclsReturn.AddMessage(new clsMessage("I", "0000", $"{varDone} documento(s) reprocessado(s)."));
            }
            return varclsReturn;
        }

        /// <summary>Lê o XML guardado sob pKey pela classe do modelo e o grava de novo no banco.</summary>
        private static clsReturn funcReloadXml(intXmlObject pclsXmlClass, Filial pclsFilial, Configuration pclsConfig, string pKey)
        {
            clsReturn varclsReturn = new clsReturn();
            // A null class gives a null path through ?., which lands in the not-found branch
            // below.
            string varPath = pclsXmlClass?.funcGetBinaryFile(pKey);
            if (clsFunction.IsEmpty(varPath) || !File.Exists(varPath))
            {
                varclsReturn.AddMessage(new clsMessage("E", "003", pKey + " : XML não encontrado."));
                return varclsReturn;
            }

            XmlDocument varXml = clsXmlHandler.funcGetFile(varPath);
            // The class is chosen again, this time from the loaded XmlDocument, still in reload
            // mode.
            intXmlObject varclsXmlObject = new clsXmlFactory().funcGetClass(pclsFilial, pclsConfig, varXml, true);
            if (varclsXmlObject == null)
            {
                varclsReturn.AddMessage(new clsMessage("E", "004", pKey + " : XML não reconhecido."));
                return varclsReturn;
            }
            // Only the save's messages are kept; the caller treats any error among them as a
            // failed reload.
            varclsReturn.AddRange(varclsXmlObject.funcSaveXmlObj(varXml, null, string.Empty, false).Messages);
            return varclsReturn;
        }

        private void funcRaise(string pMessage)
        {
            EventLongRunner?.Invoke(this, new EventLongRunnerEventArgs { RetMessage = pMessage });
        }
    }
}
