/*
 * Runs the form's document distribution commands against SEFAZ, prints and exports the selected
 * tab's document list, and prepares the fiscal-server parts of the interface. The command methods
 * follow the same path: find the document type from the search term, resolve the selected filial,
 * call the NSU scan classes or funcScanDocTypeAsync, and merge every result into one clsReturn.
 * That result is passed to clsDFeCodes to count new DFe objects. A final clsTaskStatus panel then
 * carries the result, a button handler, the filial reload action and, when there are new objects,
 * the cloud sync action. Progress text goes through funcSetTaskStatus or varclsPanelManager, and a
 * clsTaskStatus(false) clears it.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        /// <summary>
        /// Handles the query-by-NSU command. The document type is the first of nfe, cte, mdfe or
        /// nfse found in the term, and an optional "[start;end]" range follows it. With a non-zero
        /// start, each NSU in the range is queried one at a time. Otherwise a single handler built
        /// with an empty NSU is run. If no type matches, an empty clsReturn comes back and no panel
        /// is shown. For example, "consdistnfe[100;120]" becomes "100;120", which gives start 100
        /// and end 120.
        /// </summary>
        private async Task<clsReturn> funcConsDistDocsAsync(string pSearchTerm)
        {
            // 
            var varclsReturnFunc = new clsReturn();
            // Turns the merged results into DFe objects after the scan, so the final message can
            // report how many new documents were found.
            var varclsDFeCodes = new clsDFeCodes();

            //
            var varclsPanelTask = new clsTaskStatus();
            // Stays empty when no known type appears in the term. The method relies on that empty
            // value to return early.
            string varDocType = string.Empty;
            //

            // Prepara o tipo de documento.
            if (clsFunction.Contains(pSearchTerm, "nfe"))
                varDocType = "nfe";
            else if (clsFunction.Contains(pSearchTerm, "cte"))
                varDocType = "cte";
            else if (clsFunction.Contains(pSearchTerm, "mdfe"))
                varDocType = "mdfe";
            else if (clsFunction.Contains(pSearchTerm, "nfse"))
                varDocType = "nfse";

            //
            if (clsFunction.IsEmpty(varDocType))
                return varclsReturnFunc;

            //
            var varText = pSearchTerm
                .Replace("consdist", "")
                .Replace("nfe", "")
                .Replace("cte", "")
                .Replace("mdfe", "")
                .Replace("nfse", "")
                .Replace("[", string.Empty).Replace("]", string.Empty);
            //
            var varNumberRanger = varText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            //
            var varIntStartRange = string.Empty;
            // Both bounds stay empty strings when the term has no numbers, and they are converted
            // to integers below.
            var varIntEndRange = string.Empty;

            //
            for (int varIndex = 0; varIndex < varNumberRanger.Length; varIndex++)
            {
                // The first token after splitting on ';' is the start of the range. Any token past
                // the second is ignored.
                if (varIndex == 0)
                {
                    // Only the first token is taken as the start NSU.
                    varIntStartRange = varNumberRanger[varIndex];
                    // continue stops the same token from also being checked as the end bound.
                    continue;
                }

                // The second token, when present, is the end of the range.
                if (varIndex == 1)
                {
                    // Only the second token is taken as the end NSU.
                    varIntEndRange = varNumberRanger[varIndex];
                    // Skips the rest of the loop body, so tokens from the third one onward are
                    // never read.
                    continue;
                }
            }

            //
            int IntStartRange = clsFunction.funcConvStrToInt(varIntStartRange);
            // An end bound of 0 (missing) with a non-zero start gives a range loop that runs no
            // iterations. The result stays empty instead of falling back to the single unranged
            // query.
            int IntEndRange = clsFunction.funcConvStrToInt(varIntEndRange);

            //
            var varclsFilial = await funcGetFilialSelectedAsync();
            //
            if (varclsFilial == null)
            {
                //
                varclsPanelTask = new clsTaskStatus();
                //
                varclsPanelTask.Show = true;
                // The warning panel has no spinner. The method then returns the empty result
                // without querying SEFAZ.
                varclsPanelTask.Progress = false;
                // The warning style marks the missing filial. It is not shown as an error.
                varclsPanelTask.Warning = true;
                //
                varclsPanelTask.Message01 = "Nenhuma empresa selecionada para executar o comando !!!";
                //
                funcSetTaskStatus(varclsPanelTask);
                //
                return varclsReturnFunc;
                //
            }

            //
            funcSetTaskStatus(new clsTaskStatus("Consulta " + varDocType.ToUpper() + "(s) e Evento(s) na SEFAZ ..."));
            //
            var varclsNsuScanFactory = new clsNSUScanFactory();
            //
            var varclsHandler = varclsNsuScanFactory.funcGetClass(varDocType, varclsFilial, string.Empty);

            // 
            if (IntStartRange != 0)
            {
                //
                for (int varNSUNumber = IntStartRange; varNSUNumber <= IntEndRange; varNSUNumber++)
                {
                    //
                    if (varNSUNumber % 10 == 0)
                        funcSetTaskStatus(new clsTaskStatus("Consultando NSU "+varNSUNumber+" ..."));
                    //
                    var varclsReturn = await varclsNsuScanFactory.funcGetClass(varDocType, varclsFilial, varNSUNumber.ToString()).funcExecuteAsync();
                    //
                    varclsReturnFunc.AddRange(varclsReturn);
                    //
                    if (varclsReturn.HasError || varclsReturn.HasWarning)
                        break;
                    //
                }
                //
            }
            else
            {
                //
                varclsReturnFunc = await varclsHandler.funcExecuteAsync();
                //
            }
            //

            //
            funcSetTaskStatus(new clsTaskStatus(false));

            //
            // Verifica se existem objetos a serem enviados para o MongoDB.
            //
            var varclsDFeObjects = varclsDFeCodes.funcGetDFeObjects(varclsReturnFunc);
            //
            if (varclsDFeObjects == null)
                varclsDFeObjects = new srv.fiscal.io.clsDFeObjects();
            //
            varclsPanelTask = new clsTaskStatus();
            // Builds a fresh panel so that no flags from the progress messages carry over into the
            // final summary.
            varclsPanelTask.Show = true;
            // Progress is off because the scan has finished, so the panel shows a static message
            // with a link.
            varclsPanelTask.Progress = false;
            // The merged result goes with the panel, so the detail and status handlers can show
            // what each NSU query returned.
            varclsPanelTask.Return = varclsReturnFunc;
            //
            // Recarrega Empresas
            // 
            varclsPanelTask.Action01 = funcGetRunTimeMethod("funcLoadFiliaisAsync");
            //
            // Se não tem nenhum documento
            //
            if (varclsDFeObjects.TotalObjects > 0)
            {
                //
                varclsPanelTask.Message01 = string.Format("{0} novos documentos identificados na SEFAZ...", varclsDFeObjects.TotalObjects);
                // This branch is tested first, so when new documents exist the summary reports
                // them even if some queries also failed or warned.
                varclsPanelTask.ButtonText = "Ver status da busca";
                // The link opens the scan status view instead of the error details.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowStatusScan);
            }
            else if (varclsReturnFunc.HasError)
            {
                //
                varclsPanelTask.Error = true;
                // Reached only when no new objects were produced and the result holds an error.
                varclsPanelTask.Message01 = "Ocorreram erros na busca dos documentos na SEFAZ.";
                // The button text points the user to the error details held in Return.
                varclsPanelTask.ButtonText = "Ver mais detalhes";
                // funcShowErrorTask reads the messages from the clsReturn attached above.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            }
            else if (varclsReturnFunc.HasWarning)
            {
                //
                varclsPanelTask.Warning = true;
                // Reached only with no new objects, no error and at least one warning.
                varclsPanelTask.Message01 = "Ocorreram avisos na busca dos documentos na SEFAZ.";
                // Warnings reuse the same detail view as errors.
                varclsPanelTask.ButtonText = "Ver mais detalhes";
                // Uses the same handler as the error case. Only the panel style and message
                // differ.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            }
            else
            {
                //
                varclsPanelTask.Message01 = string.Format("{0} novos documentos identificados na SEFAZ...", varclsDFeObjects.TotalObjects);
                // This fallback also covers a run with zero new objects, so the message then reads
                // "0 novos documentos".
                varclsPanelTask.ButtonText = "Ver status da busca";
                // The link still opens the scan status view, even when nothing new was found.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowStatusScan);
            }

            //
            // Sincroniza dados no MongoDB de Nuvem.
            //
            if (varclsDFeObjects.TotalObjects > 0)
                varclsPanelTask.Action03 = funcGetRunTimeMethod("funcSoftSyncDataAsync");

            //
            // Exibe mensagem para o usuário
            //
            funcSetTaskStatus(varclsPanelTask);

            // Retorna o resultado da Task.
            return varclsReturnFunc;
            //
        }

        /// <summary>
        /// Handles the full scan command. The term picks a display name and a model code, and the
        /// selected filial's certificate is loaded. Documents and then events for that model are
        /// fetched through funcScanDocTypeAsync. Both results are merged before the new DFe objects
        /// are counted and the summary panel is shown. The method returns early, with an empty
        /// result and without scanning, when no type matches, when no filial is selected or when no
        /// certificate is found.
        /// </summary>
        private async Task<clsReturn> funcScanDistDocsAsync(string pSearchTerm)
        {

            // 
            var varclsReturnFunc = new clsReturn();
            // Used after both scans to count how many DFe objects the merged result holds.
            var varclsDFeCodes = new clsDFeCodes();

            //
            var varclsPanelTask = new clsTaskStatus();
            // The display name shown in the progress text. It also serves as the marker that a
            // type was matched.
            string varDocType = string.Empty;
            // The model code is what funcScanDocTypeAsync receives. The display name is only used
            // for messages.
            string varDocModel = string.Empty;
            //

            // Prepara o tipo de documento.
            if (pSearchTerm.Contains("nfe"))
            {
                // "nfe" is tested before the other types, so a term that has it is always treated
                // as this type.
                varDocType = "NFe";
                // Model code passed to the document and event scans for this type.
                varDocModel = "55";
            }
            else if (pSearchTerm.Contains("cte"))
            {
                // Matched only when the term has no "nfe".
                varDocType = "CTe";
                // Model code sent with this type.
                varDocModel = "57";
            }
            else if (pSearchTerm.Contains("nfce"))
            {
                // Tested after "cte", so a term that has both resolves to the earlier branch.
                varDocType = "NFCe";
                // Model code sent with this type.
                varDocModel = "65";
            }
            else if (pSearchTerm.Contains("mdfe"))
            {
                // Matched only when none of the earlier substrings appear.
                varDocType = "MDFe";
                // Model code sent with this type.
                varDocModel = "58";
            }
            else if (pSearchTerm.Contains("cfe"))
            {
                // The display name here has a space, and ToUpper keeps it in the progress message.
                varDocType = "CFe Sat";
                // Model code sent with this type.
                varDocModel = "59";
            }
            else if (pSearchTerm.Contains("nfse"))
            {
                // Last type in the chain. Anything else leaves both values empty and ends the
                // method.
                varDocType = "NFSe";
                // Model code sent with this type.
                varDocModel = "95";
            }

            //
            if (clsFunction.IsEmpty(varDocType))
                return varclsReturnFunc;

            //
            var varclsFilial = await funcGetFilialSelectedAsync();
            //
            if(varclsFilial == null)
            {
                //
                varclsPanelTask = new clsTaskStatus();
                //
                varclsPanelTask.Show = true;
                // Same no-filial warning as the query command. The scan is not started.
                varclsPanelTask.Progress = false;
                // Shown as a warning, so the panel does not use the error style.
                varclsPanelTask.Warning = true;
                //
                varclsPanelTask.Message01 = "Nenhuma empresa selecionada para executar o comando !!!";
                //
                funcSetTaskStatus(varclsPanelTask);
                //
                return varclsReturnFunc;
                //
            }
            //
            funcSetTaskStatus(new clsTaskStatus("Buscando " + varDocType.ToUpper() + "(s) e Evento(s) na SEFAZ ..."));

            //
            // Baixa os arquivos da SEFAZ
            //
            varclsFilial = await clsMonGeral.funcSetCertificateAsync(this, varclsFilial,false);
            //
            if (clsFunction.IsEmpty(varclsFilial.Certificado))
            {
                //
                varclsPanelTask = new clsTaskStatus();
                //
                varclsPanelTask.Show = true;
                // A missing certificate stops the method before any SEFAZ call. The filial
                // returned by funcSetCertificateAsync replaces the earlier one, so this check sees
                // the loaded certificate.
                varclsPanelTask.Progress = false;
                // Warning style, and the empty result is returned.
                varclsPanelTask.Warning = true;
                //
                varclsPanelTask.Message01 = "Certificado digital não encontrado !!!";
                //
                funcSetTaskStatus(varclsPanelTask);
                //
                return varclsReturnFunc;
                //
            }

            // Baixa os documentos
            var varDocResult = await funcScanDocTypeAsync(varclsFilial, varDocModel, false,true);
            //
            varclsReturnFunc.AddRange(varDocResult);
            
            // Baixa os eventos
            var varEventResult = await funcScanDocTypeAsync(varclsFilial, varDocModel, true, true);
            //
            varclsReturnFunc.AddRange(varEventResult);

            // Remove os correspondentes de contingencia
            try
            {
                // Drops every merged entry whose ObjDoc is set before the DFe objects are counted,
                // so those entries add nothing to the total or the sync decision.
                varclsReturnFunc.Values.RemoveAll(r => r.ObjDoc != null);
            }
            catch
            {
                // For admin users the exception is rethrown. For everyone else it is swallowed and
                // the unfiltered list is used.
                if (clsFunction.IsAdmin)
                    throw;
            }

            //
            // Verifica se existem objetos a serem enviados para o MongoDB.
            //
            var varclsDFeObjects = varclsDFeCodes.funcGetDFeObjects(varclsReturnFunc);
            //
            if (varclsDFeObjects == null)
                varclsDFeObjects = new srv.fiscal.io.clsDFeObjects();
            //
            varclsPanelTask = new clsTaskStatus();
            // The summary panel is built from scratch after both scans and the filtering.
            varclsPanelTask.Show = true;
            // Progress is turned off so the panel shows a static message.
            varclsPanelTask.Progress = false;
            // Carries the merged and filtered result to the detail handlers.
            varclsPanelTask.Return = varclsReturnFunc;

            //
            // Recarrega Empresas
            //
            varclsPanelTask.Action01 = funcGetRunTimeMethod("funcLoadFiliaisAsync");

            //
            // Se não tem nenhum documento
            //
            if (varclsDFeObjects.TotalObjects > 0)
            {
                //
                varclsPanelTask.Message01 = string.Format("{0} novos documentos identificados na SEFAZ...", varclsDFeObjects.TotalObjects);
                // New documents take priority over any errors or warnings in the summary.
                varclsPanelTask.ButtonText = "Ver status da busca";
                // Opens the scan status view.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowStatusScan);
            }
            else if (varclsReturnFunc.HasError)
            {
                //
                varclsPanelTask.Error = true;
                // Shown only when no new objects were found and the merged result holds an error.
                varclsPanelTask.Message01 = "Ocorreram erros na busca dos documentos na SEFAZ.";
                // Points the user to the error detail view.
                varclsPanelTask.ButtonText = "Ver mais detalhes";
                // The handler reads the messages from Return.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            }
            else if (varclsReturnFunc.HasWarning)
            {
                //
                varclsPanelTask.Warning = true;
                // Shown only with no new objects, no error and at least one warning.
                varclsPanelTask.Message01 = "Ocorreram avisos na busca dos documentos na SEFAZ.";
                // Warnings use the same detail view as errors.
                varclsPanelTask.ButtonText = "Ver mais detalhes";
                // Same handler as the error branch.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            }
            else
            {
                //
                varclsPanelTask.Message01 = string.Format("{0} novos documentos identificados na SEFAZ...", varclsDFeObjects.TotalObjects);
                // Also covers a clean run with zero new objects, which shows a count of 0.
                varclsPanelTask.ButtonText = "Ver status da busca";
                // Opens the scan status view.
                varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowStatusScan);
            }

            //
            // Sincroniza dados no MongoDB de Nuvem.
            //
            if (varclsDFeObjects.TotalObjects > 0)
                varclsPanelTask.Action03 = funcGetRunTimeMethod("funcSoftSyncDataAsync");
            
            //
            // Exibe mensagem para o usuário
            //
            funcSetTaskStatus(varclsPanelTask);

            // Retorna o resultado da Task.
            return varclsReturnFunc;
            //

        }

        // Revê a lista de documentos na tela e corrige estes utilizando NSU na NFe.Gov
        private async Task<clsReturn> funcFixNsuDocListAsync()
        {
            //
            var varclsDataFilial = new clsDataFilial();
            // Loads each listed document's full record, and later counts and deletes records by
            // key.
            var varclsDataDoc = new clsDataDoc();
            // Gathers only the error messages from queries that are not removed. Documents that
            // were kept or removed add nothing.
            var varclsReturnFunc = new clsReturn();
            // Replaced on each queried document to show per-item progress, and reused for the
            // final error panel.
            var varclsPanelTask = new clsTaskStatus();
            //
            if (varclsTabManager == null)
                return varclsReturnFunc;
            //
            var varTabData = varclsTabManager.Selected();
            //
            if (varTabData == null)
                return varclsReturnFunc;
            //
            var varDocList = await funcGetDocListAsync(varTabData, false, true, true, true);

            //
            var varclsFactory = new clsNSUScanFactory();

            //
            var varTotal = varDocList.Count;
            // Goes up for every listed item, including skipped ones, so "[ n of total ]" shows the
            // position in the whole list.
            var varCounter = 0;
            //
            foreach (var varlsItem in varDocList)
            {

                //
                var varMustDelete = false;

                //
                varCounter++;

                // Busca a Filial do Documento.
                var varclsFilial = await varclsDataFilial.funcGetItemByKeyAsync(varlsItem.Filial, false);

                //
                if (varclsFilial != null)
                {
                    // Busca os dados do Doc
                    var varclsDocItem = await varclsDataDoc.funcGetItemByKeyAsync(varlsItem.Filial, varlsItem.Chave);
                    //
                    if (varclsDocItem != null)
                    {
                        //
                        if (
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.TomaID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.EmitID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.DestinID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.TranspID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.RecebeID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.RemeteID) &&
                                !clsFunction.IsEqual(varclsDocItem.Filial, varclsDocItem.ExpediID) &&
                                !varclsDocItem.Chave.Contains(varclsDocItem.Filial)
                            )
                        {
                            //
                            var varNSUGov = clsFunction.funcGetValue(varclsDocItem.NSUGov, "");
                            //
                            if (!clsFunction.IsEmpty(varNSUGov))
                            {
                                //
                                varclsPanelTask = new clsTaskStatus(string.Format("[ {0} de {1} ] - Consulta DFe {2}-{3} na SEFAZ ...", varCounter, varTotal, varlsItem.Num, varlsItem.Serie));
                                //
                                funcSetTaskStatus(varclsPanelTask);

                                //
                                var varDocType = clsFunction.funcGetDocType(varclsDocItem.Model, true);
                                //
                                var varIntNSUScan = varclsFactory.funcGetClass(varDocType, varclsFilial, varNSUGov);
                                //
                                var varReturn = await varIntNSUScan.funcExecuteAsync();

                                // O Documento foi encontrado no Gov, verifica se a chave bate
                                if (varReturn.funcHasNumber("138"))
                                {
                                    //
                                    var varObject = varReturn.GetObject("Object");
                                    //
                                    if (varObject == null)
                                        varObject = new Document();

                                    //
                                    if (varObject.GetType().Equals(varclsDocItem.GetType()))
                                    {
                                        //
                                        var varDocGov = (Document)varObject;
                                        //
                                        if(clsFunction.IsEqual(varclsDocItem.Chave, varDocGov.Chave))
                                        {
                                            // The SEFAZ document has the same key as the stored
                                            // one, so the record is kept and the loop moves to the
                                            // next item.
                                            continue;
                                        }
                                        else
                                        {
                                            // SEFAZ returned a document of the same type under
                                            // this NSU but with a different key, so the stored
                                            // record is marked for removal.
                                            varMustDelete = true;
                                        }
                                        //
                                    }
                                    else
                                        varMustDelete = true;
                                    //
                                }
                                //
                                else if (varReturn.funcHasNumber("137"))
                                {
                                    // This return code alone marks the record for removal.
                                    varMustDelete = true;
                                }
                                //
                                else if (varReturn.funcHasNumber("589"))
                                {
                                    //
                                    // Não Existem Mais Documentos disponíveis para a consulta do(s) Certificado(s) Digital(is) informado(s) para a pesquisa para a CNPJ informada.
                                    //
                                    varMustDelete = true;
                                }
                                //
                                else if (varReturn.HasError)
                                {
                                    //
                                    if (srv.fiscal.io.clsSrvGeral.funcIsDummnyFilial(varclsDocItem.Filial))
                                    {
                                        // An error for a dummy filial marks the record for removal
                                        // instead of being reported.
                                        varMustDelete = true;
                                    }
                                    else
                                    {
                                        // An error for a real filial is kept in the result and
                                        // shown later. The record stays.
                                        varclsReturnFunc.AddRange(varReturn.Messages);
                                    }
                                }
                                //

                                //
                                if (varMustDelete)
                                {
                                    //
                                    var varTotalFilial = await varclsDataDoc.funcGetTotalByDocKeyAsync(varclsDocItem.Chave);
                                    //
                                    if (varTotalFilial > 1)
                                        await varclsDataDoc.funcDeleteAsync(varclsDocItem);
                                    //
                                }
                                //
                            }
                            //
                        }
                        //
                    }
                    //
                }
                //
            }

            //
            funcSetTaskStatus(new clsTaskStatus(false));

            //
            if (!varclsReturnFunc.HasError)
            {
                // With no errors the progress panel has already been cleared, so the method
                // returns without showing a summary.
                return varclsReturnFunc;
            }

            //
            // Exibe mensagem para o usuário
            //
            varclsPanelTask = new clsTaskStatus();
            // Attaches the gathered error messages so the detail link can show them.
            varclsPanelTask.Return = varclsReturnFunc;
            // Only reached when at least one kept document's query failed.
            varclsPanelTask.Show = true;
            // A static panel, with no spinner.
            varclsPanelTask.Progress = false;
            // Error style, because this panel is built only when errors were gathered.
            varclsPanelTask.Error = true;
            //
            varclsPanelTask.Message01 = "Ocorreram erros na busca dos documentos na SEFAZ.";
            // Link text for the error detail view.
            varclsPanelTask.ButtonText = "Ver detalhe do erro";
            // The handler reads the messages attached in Return.
            varclsPanelTask.Event = new LinkLabelLinkClickedEventHandler(funcShowErrorTask);
            //
            // Recarrega Empresas
            //
            varclsPanelTask.Action01 = funcGetRunTimeMethod("funcLoadFiliaisAsync");
            //
            funcSetTaskStatus(varclsPanelTask);

            // Retorna o resultado da Task.
            return varclsReturnFunc;
            //
        }

        // Imprimir
        private async void tsbImprimir_Click(object sender, EventArgs e)
        {
            //
            if (!await funcCheckInitialStartupAsync(true, true))
                return;
            //
            if (varclsTabManager == null)
                return;
            //
            var varTabData = varclsTabManager.Selected();
            //
            if (varTabData == null)
                return;
            //
            // Verifica se o Usuário tem Permissão de Acesso.
            //
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("DFE-PRINTER-MASS", "EXECUTE", true))
                return;
            //
            var varDocList = await funcGetDocListAsync(varTabData, false, true, true, true);
            //
            if (varDocList.Count <= 0)
                return;


            // Sends the selected tab's documents to print, and reports progress through
            // funcEventLongRunner while the service runs.
            var varclsPrinterSrv = new srv.fiscal.io.clsPrinterService();
            // máscara de cursor e progresso
            varclsPrinterSrv.EventLongRunner += new srv.fiscal.io.EventLongRunnerHandler(funcEventLongRunner);
            // The handler is attached before the call, so progress events raised during printing
            // reach the form.
            var varclsReturn = await varclsPrinterSrv.funcSendDocsAsync(varDocList);

            // On error the service result goes straight to the status panel and no success dialog
            // is shown.
            if (varclsReturn.HasError)
            {
                // The clsReturn overload of funcSetTaskStatus shows the failure in the panel.
                funcSetTaskStatus(varclsReturn);
                // Returning here also skips the NFSe banner, which is shown only after a
                // successful print.
                return;
            }
            //
            funcSetTaskStatus(new clsTaskStatus(false));
            //
            var varL = varclsReturn.FirstMessage();
            //
            if (clsFunction.IsEmpty(varL))
                varL = "Impressão realizada com sucesso.";
            //
            System.Windows.Forms.MessageBox.Show(varL, "Impressão de Documentos", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Shown after the user closes the success dialog.
            funcShowBannerNFSeIfLocked();

        }
        //
        private async void tsbExportar_Click(object sender, EventArgs e)
        {
            //
            if (!await funcCheckInitialStartupAsync(true, true))
                return;
            //
            if (varclsTabManager == null)
                return;
            //
            var varTabData = varclsTabManager.Selected();
            //
            if (varTabData == null)
                return;

            //
            // Verifica se o Usuário tem Permissão de Acesso.
            //
            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("DFE-EXPORT-EXCEL", "EXECUTE", true))
                return;

            //
            var varDocList = await funcGetDocListAsync(varTabData, false, true, true, false);
            //
            if (varDocList.Count <= 0 && !(varTabData is intSkipDocCheck))
                return;
            //
            var varclsReturn = await varTabData.funcExportToExcelAsync(delegate (decimal progress)
            {
                // símula a barra de progresso
                this.Invoke(this.ExcelPanelAction, progress);
            });

            // Processamento de saída, para limpar a tela, finalizar a mascara de cursor

            varclsPanelManager.funcSet(new clsTaskStatus(false));

            // Runs before the error check, so the banner is shown whether or not the export
            // failed.
            funcShowBannerNFSeIfLocked();

            // A successful export ends with the panel cleared and no message.
            if (varclsReturn.HasError == false)
            {
                // On success the method stops here. Only failures reach the message call below.
                return;
            }

            // Exibe a mensagem de erro
            screen.fiscal.io.clsScreenGeral.funcShowUserMessage(this, varclsReturn, false);
        }

        // símula a barra de progresso
        private void ChangeExcelPanelPercent(decimal progress)
        {
            // A new panel is built on each callback, so every progress update replaces the whole
            // status display.
            var varclsPanelTask = new clsTaskStatus();
            // The panel must be visible for the percentage to show during the export.
            varclsPanelTask.Show = true;
            // Progress mode keeps the busy indicator on until the export clears the panel.
            varclsPanelTask.Progress = true;
            // The "F" format prints fixed-point digits in the current culture, so 12.5 shows as
            // "12.50" or "12,50".
            varclsPanelTask.Message01 = "Processando Excel, processamento em " + progress.ToString("F") + "%";
            // Sets the panel directly through the manager, on the UI thread reached by the Invoke
            // in the export handler.
            varclsPanelManager.funcSet(varclsPanelTask);
            // Pumps pending window messages so the panel repaints between callbacks while the
            // export is still running.
            Application.DoEvents();
        }

        // Executa as tarefas de inicialização do Sistema.
        private async Task<bool> funcCheckFiscalServerFunctionsAsync()
        {
            // 
            var varclsWorkProcSrv = new srv.fiscal.io.clsWorkProcService();
            // Used to load the first filial when none is selected, so the scan buttons can be
            // configured.
            var varclsDataFilial = new clsDataFilial();
            // Loads the config stored under an empty key, which supplies the saved scan interval.
            var varclsDataConfig = new clsDataConfig();
            //
            try
            {
                //
                varLoadingConfig = true;
                //
                var varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync(string.Empty);
                //
                _IsFiscalServer = _HasFiscalServer = false;
                //
                _HasFiscalServer = await varclsWorkProcSrv.funcHasFiscalServerAsync();
                //
                if (_HasFiscalServer)
                    _IsFiscalServer = await varclsWorkProcSrv.funcIsFiscalServerAsync();

                //
                // Registra Start Menu Rodando
                await manager.fiscal.io.clsManGeral.funcSetAutoStartupAsync();

                //
                // Configura a lista de ComboBox tipo de Procura
                //
                if (cbTimerScan.DataSource == null)
                {
                    // DisplayMember and ValueMember are set before DataSource so the combo binds
                    // with the right fields. The block runs only while DataSource is null, so the
                    // list is built once.
                    cbTimerScan.DisplayMember = "Name";
                    // The value field is what SelectedValue is matched against below.
                    cbTimerScan.ValueMember = "Value";
                    // The list depends on whether a fiscal server exists, so it reflects the first
                    // result seen.
                    cbTimerScan.DataSource = srv.fiscal.io.clsSrvGeral.funcGetTimeList(_HasFiscalServer, true);
                }

                //
                var varDocScanType = clsFunction.funcGetValue(varclsConfig.DocScanType, "");
                //
                if (clsFunction.IsEmpty(varDocScanType))
                    varDocScanType = "EACH_1HOUR";

                //
                cbTimerScan.SelectedValue = varDocScanType;

                //  
                // Exibe o Timer
                if (_IsFiscalServer)
                    pnTimerScan.Visible = true;
                else if (_HasFiscalServer)
                    pnTimerScan.Visible = false;
                else
                    pnTimerScan.Visible = true;

                //
                if (!pnTimerScan.Visible)
                    Controls.Remove(this.contextMenuScan);

                // Pega a empresa

                var varclsFilial = await funcGetFilialSelectedAsync();
                //
                if (varclsFilial == null)
                    varclsFilial = (await funcGetFilialListAsync(true)).FirstOrDefault();
                //
                if (varclsFilial != null)
                {
                    // Verifica se deve exibir o tipo de busca
                    var varMustScan = await manager.fiscal.io.clsManGeral.funcMustScanLocalAsync(_HasFiscalServer, varclsFilial);
                    //
                    if(_HasFiscalServer & varMustScan)
                    {
                        //
                        tsbBuscarDocs.Visible = tsbBuscarDocsAll.Visible = toolStripSeparator16.Visible = true;
                        //
                    }
                    else if(_HasFiscalServer)
                    {
                        //
                        tsbBuscarDocs.Visible = tsbBuscarDocsAll.Visible = toolStripSeparator16.Visible = false;
                        //
                    }
                    else
                    {
                        //
                        tsbBuscarDocs.Visible = tsbBuscarDocsAll.Visible = toolStripSeparator16.Visible = true;
                        //
                    }
                    //
                }
            }
            catch
            {
                // For admin users any setup failure is rethrown. Otherwise it is swallowed and the
                // method still returns true.
                if (clsFunction.IsAdmin)
                    throw;
            }
            finally
            {
                // Runs on success and on failure, so varLoadingConfig is always reset even when
                // the exception is rethrown.
                varLoadingConfig = false;
            }

            //
            return true;
        }
    }
}
