/*
 * Queues the chosen documents and their events for integration across the sender channels and
 * counts how many were taken. funcSendDocsAsync loads the channels once. For each document it
 * looks up the company, gets the XML document and event classes for the model read from the key,
 * and lets each channel decide through funcTaskInterfaceByChannel. Progress is reported per
 * document through EventLongRunner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// The integrations menu: puts the chosen documents and their events in the integration
    /// queue (the "INTEGRAÇÃO" task rows the task runner sends) of the sender channels, each
    /// channel taking what its content filters say (company, direction, models, events).
    /// </summary>
    public class clsIntegrationService
    {
        /// <summary>
        /// Raised once per document with a text such as "Integração : documento 3 de 10 ...";
        /// nothing is raised when no one has subscribed.
        /// </summary>
        public event EventLongRunnerHandler EventLongRunner;

        /// <summary>
        /// pChannelList null: every sender channel. The result carries "TotalDocs" and
        /// "TotalEvts" (int): the documents and events some channel took.
        /// </summary>
        public async Task<clsReturn> funcSendDocsAsync(List<Document> pDocList, IEnumerable<Channel> pChannelList = null)
        {
            clsReturn varclsReturn = new clsReturn();
            int varTotalDocs = 0;
            int varTotalEvts = 0;

            try
            {
                // A given channel list is used as it is, even if it is empty; only null loads
                // every sender channel.
                List<Channel> varChannelList = (pChannelList ?? await new clsDataChannel().funcGetSenderListAsync()).ToList();
                if (varChannelList.Count == 0)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "9001", "Nenhum canal de integração para saída de arquivos configurado."));
                    // This early return skips the totals, so the result then carries no TotalDocs
                    // or TotalEvts values.
                    return varclsReturn;
                }

                Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
                clsXmlFactory varclsXmlFactory = new clsXmlFactory();
                clsDataEvent varclsDataEvent = new clsDataEvent();
                int varCount = 0;

                // A null pDocList throws here and ends in the result's exception, with both totals
                // at zero.
                foreach (Document varDoc in pDocList)
                {
                    varCount++;
                    funcReport($"Integração : documento {varCount} de {pDocList.Count} ...");

                    Filial varclsFilial = new clsDataFilial().funcGetItemByKey(varDoc.Filial);
                    if (varclsFilial == null)
                    {
                        // An unknown company skips the document and its events with a warning, and
                        // the loop goes on.
                        varclsReturn.AddMessage(new clsMessage("W", "9002", $"{varDoc.Chave} : empresa {varDoc.Filial} não cadastrada."));
                        continue;
                    }

                    string varModel = clsFunction.funcGetDFeModel(varDoc.Chave);
                    clsAbsXmlObject varDocObj = varclsXmlFactory.funcGetDocClass(varclsFilial, varclsConfig, varModel, false) as clsAbsXmlObject;
                    if (varDocObj == null)
                    {
                        // When the model has no document class, the document and its events are
                        // skipped without any message.
                        continue;
                    }

                    // Count runs the call for every channel, so each channel can queue the
                    // document; Any would stop at the first channel that takes it. The document
                    // counts once however many channels took it.
                    if (varChannelList.Count(r => varDocObj.funcTaskInterfaceByChannel(r, varDoc, null)) > 0)
                    {
                        varTotalDocs++;
                    }

                    clsAbsXmlObject varEvtObj = varclsXmlFactory.funcGetEventClass(varclsFilial, varclsConfig, varModel, false) as clsAbsXmlObject;
                    // Events are read only when the model has an event class; otherwise the loop
                    // runs over an empty list.
                    foreach (Event varEvent in (varEvtObj == null ? null : varclsDataEvent.funcGetListByDoc(varDoc)) ?? new List<Event>())
                    {
                        if (varChannelList.Count(r => varEvtObj.funcTaskInterfaceByChannel(r, varDoc, varEvent)) > 0)
                        {
                            varTotalEvts++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }

            // The totals are added even after an exception, so they show what was queued before
            // the failure.
            varclsReturn.AddValue(new clsValue("TotalDocs", (object)varTotalDocs));
            varclsReturn.AddValue(new clsValue("TotalEvts", (object)varTotalEvts));
            return varclsReturn;
        }

        private void funcReport(string pMessage)
        {
            EventLongRunner?.Invoke(this, new EventLongRunnerEventArgs { RetMessage = pMessage });
        }
    }
}
