/*
 * Searches SEFAZ for new fiscal documents of each branch, reports progress and results through the
 * form's task status and a tray balloon, and runs the form's periodic background tasks.
 * funcScanDocsByUserAction applies a series of gates, then calls funcScanDocTypeAsync once per
 * model and direction for each eligible branch. Each scan object raises progress events that
 * funcEventStatusProcess turns into status text. The varIsScanning flag is shared with both timer
 * handlers, which skip their work while a scan runs. Each timer stops itself before starting its
 * BackgroundWorker and is restarted when that worker ends.
 */
using data.fiscal.io;
using manager.fiscal.io;
using Microsoft.Win32;
using Monitor.CustomControls;
using srv.fiscal.io;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using util.fiscal.io;

namespace Monitor
{
    public partial class frmMonitor : Form
    {
        #region Method

        /// <summary>
        /// Runs a full scan and returns every message collected on the way. A null pclsFilialList
        /// scans all branches loaded from clsDataFilial. pCheckAutoScan skips branches whose
        /// DisableAutoScan is filled. pForceScan first requires every branch to pass the interval
        /// check, and it also bypasses funcIsTimeToScan in funcScanDocTypeAsync. An early return
        /// gives an empty clsReturn, or the failing interval result when pForceScan is set.
        /// </summary>
        private async Task<clsReturn> funcScanDocsByUserAction(List<FilialView> pclsFilialList, bool pForceNotify,
             bool pCheckAutoScan, bool pForceScan)
        {
            clsDataFilial varclsDataFilial = new clsDataFilial();
            clsReturn varclsReturnFunc = new clsReturn();
            clsTaskStatus varTaskStatus = new clsTaskStatus();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();
            clsDataConfig varclsDataConfig = new clsDataConfig();
            bool varScanStarted = false;

            // Until the form has loaded its objects, the call does nothing and returns the empty
            // result.
            if (!varObjectsLoaded)
            {
                return varclsReturnFunc;
            }

            try
            {
                //Esse tipo de redundancia nao pode  acontecer.
                if (varIsScanning && clsFunction.IsAdmin == true)
                {
                    //recurso oculto para testes locais em administradores
                    string varMessage = "Já existe uma busca em andamento." + Environment.NewLine
                        + Environment.NewLine + "Deseja continuar mesmo assim?";
                    // Answering No returns the empty result; answering Yes runs a second scan
                    // alongside the one already marked as running.
                    if (MessageBox.Show(varMessage, "Pergunta", MessageBoxButtons.YesNo).Equals(DialogResult.No))
                    {
                        return varclsReturnFunc;
                    }
                }
                //Fim do recurso oculto somente para admnistradores
                else if (varIsScanning)
                {
                    return varclsReturnFunc;
                }

                // The result only stops the scan when a fiscal server exists; without one, this
                // value is ignored here and is overwritten for each branch in the loop.
                bool CanScan = await clsManGeral.funcMustScanLocalAsync(_HasFiscalServer);

                if (_HasFiscalServer && CanScan == false)
                {
                    return varclsReturnFunc;
                }

                // A false startup check ends the call before any branch is read or any status is
                // shown.
                if (await funcCheckInitialStartupAsync(true, true) == false)
                {
                    return varclsReturnFunc;
                }

                List<FilialView> varFilialList = pclsFilialList;

                if (varFilialList == null)
                {
                    // The buffer is reset before the list is read, so branch data cached by
                    // earlier calls does not feed the scan.
                    await varclsDataFilial.funcResetBufferAsync();
                    varFilialList = await varclsDataFilial.funcGetListAsync(false, false);
                }
                if (varFilialList == null)
                {
                    // A null list from the data layer ends the call with the empty result.
                    return varclsReturnFunc;
                }

                if (pForceScan)
                {
                    // Each iteration overwrites varclsReturnFunc, so when every branch passes, the
                    // result keeps the last branch's interval check and the scan messages are
                    // appended to it. The first branch outside its interval aborts the whole scan,
                    // so no branch is scanned.
                    foreach (FilialView varFilial in varFilialList)
                    {
                        varclsReturnFunc = await clsSrvGeral.funcIsOnIntervalToScanAsync(varFilial, "");

                        if (varclsReturnFunc.ActionDone == false)
                        {
                            varTaskStatus = new clsTaskStatus(varclsReturnFunc);
                            varTaskStatus.Event = funcShowErrorTask;
                            funcSetTaskStatus(varTaskStatus);
                            return varclsReturnFunc;
                        }
                    }
                }
                if (pCheckAutoScan)
                {
                    // With auto scan checking, the call returns when no branch has an empty
                    // DisableAutoScan. For example, three branches that all disable it return
                    // here, before any status appears. An empty list also returns here, because
                    // Any is false.
                    if (varFilialList.Any(r => clsFunction.IsEmpty(r.DisableAutoScan)) == false)
                    {
                        return varclsReturnFunc;
                    }
                }

                // A total of zero selects the longer first-search message below instead of the
                // incremental one.
                long varTotalNsuValues = funcGetTotalNsuValues(varFilialList);

                varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varTaskStatus.Progress = true;

                Configuration varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync("");
                // The metric sync runs only when ContactId or InstallId is empty. Only a sync that
                // has errors adds its messages, so those errors can decide the final status.
                if (clsFunction.IsEmpty(varclsConfig.ContactId) || clsFunction.IsEmpty(varclsConfig.InstallId))
                {
                    varTaskStatus.Message01 = "Preparando ambiente para busca de documentos...";

                    funcSetTaskStatus(varTaskStatus);
                    clsReturn varReturn = await _clsMetricService.funcSyncAsync(false);
                    if (varReturn.HasError)
                    {
                        varclsReturnFunc.AddRange(varReturn);
                    }
                }
                // The same status object is shown again with the search message, replacing the
                // preparation text.
                varTaskStatus.Show = true;
                varTaskStatus.Progress = true;
                if (varTotalNsuValues == 0)
                {
                    varTaskStatus.Message01 =
                        "Buscando na SEFAZ os documentos emitidos nos últimos 90 dias. [ A primeira BUSCA é mais DEMORADA! ]";
                }
                else
                {
                    varTaskStatus.Message01 = "Buscando na SEFAZ os documentos posteriores a última consulta...";
                }
                varTaskStatus.Message02 = "Atenção : Os filtros de data da tela não influênciam esta busca";
                funcSetTaskStatus(varTaskStatus);

                // The flag is set only after every early return above, and this call clears it in
                // finally. The timers and this method check it, so a return placed after this
                // point that skipped the finally would block every later scan.
                varIsScanning = varScanStarted = true;

                // For each branch, the loop skips null entries, dummy branches, branches with auto
                // scan disabled when pCheckAutoScan is set, branches excluded by the fiscal server
                // rule, and branches left without a certificate.
                foreach (FilialView varFilialScan in varFilialList)
                {
                    if (varFilialScan == null)
                    {
                        continue;
                    }
                    FilialView varFilialItem = varFilialScan;

                    if (clsSrvGeral.funcIsDummnyFilial(varFilialItem))
                    {
                        continue;
                    }
                    if (pCheckAutoScan == true && clsFunction.IsNotEmpty(varFilialItem.DisableAutoScan))
                    {
                        continue;
                    }

                    // The same server rule as before, now asked for this specific branch.
                    CanScan = await clsManGeral.funcMustScanLocalAsync(_HasFiscalServer, varFilialScan);

                    if (_HasFiscalServer && CanScan == false)
                    {
                        continue;
                    }

                    // The returned FilialView replaces the loop item, and its Certificado decides
                    // whether the branch is scanned.
                    varFilialItem = await clsMonGeral.funcSetCertificateAsync(this, varFilialItem, pCheckAutoScan);

                    if (clsFunction.IsEmpty(varFilialItem.Certificado))
                    {
                        continue;
                    }
                    //Comeca a procurar as notas de documentos do tipo 55 e 65

                    clsReturn varClsReturn;

                    // There are seven scans per branch, in a fixed order: model 55 inbound and
                    // outbound, 65 outbound only, 57 inbound and outbound, and 58 and 95 inbound
                    // only. funcScanDocTypeAsync turns its own exceptions into messages, so one
                    // failing model does not stop the ones after it.
                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "55", false, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "55", true, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "65", true, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "57", false, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "57", true, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "58", false, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    varClsReturn = await funcScanDocTypeAsync(varFilialItem, "95", false, pForceScan);
                    varclsReturnFunc.AddRange(varClsReturn);

                    try
                    {
                        // After each branch, entries that carry an ObjDoc are removed from Values,
                        // so the counts read after the loop come from the trimmed result. A
                        // failure here is swallowed except for administrators.
                        varclsReturnFunc.Values.RemoveAll(r => r.ObjDoc != null);
                    }
                    catch
                    {
                        if (clsFunction.IsAdmin == true)
                        {
                            throw;
                        }
                    }
                }

                // A null result is replaced with an empty object, so the TotalObjects reads below
                // need no null checks.
                clsDFeObjects varDFeObjects = varclsDFeCodes.funcGetDFeObjects(varclsReturnFunc);
                if (varDFeObjects == null)
                {
                    varDFeObjects = new clsDFeObjects();
                }

                // The clsDataFilial buffer is reset again after all branches have been scanned.
                await varclsDataFilial.funcResetBufferAsync();

                // A new status object replaces the progress one, and it carries the full result
                // for the detail handlers.
                varTaskStatus = new clsTaskStatus();
                varTaskStatus.Return = varclsReturnFunc;
                if (varDFeObjects.TotalObjects > 0)
                {
                    // This metric is recorded only when at least one new object was counted.
                    await _clsMetricService.funcTrySetAhaMomentAsync("SCAN_DOCS");
                }
                //Inicio 30/03/2020 - diminuir a quantidade de mensagens quando a validacao ocorrer na SEFAZ
                if (varclsReturnFunc.funcHasNumber("656"))
                {
                    //consumo-indevido
                    varTaskStatus.Show = true;
                    // The statuses are checked in order, and the first match wins: a message
                    // numbered 656, then any error, then warnings with no new objects, then the
                    // success count. For example, a result holding both an error and a 656 message
                    // shows the 656 warning.
                    varTaskStatus.Progress = false;
                    varTaskStatus.Warning = true;

                    // The text of the 656 message becomes the main status line, and its button
                    // opens the dedicated handler.
                    clsMessage varclsMessage = varclsReturnFunc.Messages.FirstOrDefault(r => clsFunction.IsEqual(r.Number, "656"));
                    varTaskStatus.Message01 = varclsMessage.Message;
                    varTaskStatus.ButtonText = "Saiba mais";
                    varTaskStatus.Event = funcShowErrorConsumoIndevidoTask;
                }
                else if (varclsReturnFunc.HasError)
                {
                    // Only the first error text is shown; the button opens funcShowErrorTask,
                    // which gets the rest through Return.
                    varTaskStatus.Show = true;
                    varTaskStatus.Progress = false;
                    varTaskStatus.Error = true;
                    varTaskStatus.Message01 = varclsReturnFunc.FirstErrorMessage();
                    varTaskStatus.ButtonText = "Ver detalhe dos erros";
                    varTaskStatus.Event = funcShowErrorTask;
                }
                else if (varclsReturnFunc.HasWarning && varDFeObjects.TotalObjects <= 0)
                {
                    // Warnings get their own status only when nothing new was found. With new
                    // objects, warnings fall through to the success count.
                    varTaskStatus.Show = true;
                    varTaskStatus.Progress = false;
                    varTaskStatus.Warning = true;
                    // Messages.Count counts every message, not only warnings. Only when exactly
                    // one message exists is the warning text shown itself; otherwise a generic
                    // line is used.
                    if ((varclsReturnFunc.Messages.Count) == 1)
                    {
                        varTaskStatus.Message01 = varclsReturnFunc.FirstWarningMessage();
                    }
                    else
                    {
                        varTaskStatus.Message01 = "Ocorreram avisos na busca dos documentos na SEFAZ.";
                    }

                    varTaskStatus.ButtonText = "Ver detalhe dos avisos";
                    varTaskStatus.Event = funcShowErrorTask;
                }
                else
                {
                    // This is the success status, showing the number of new objects, which can be
                    // zero.
                    varTaskStatus.Show = true;
                    varTaskStatus.Progress = false;
                    varTaskStatus.Message01 =
                        varDFeObjects.TotalObjects.ToString() + " novos documentos identificados na SEFAZ...";
                    varTaskStatus.ButtonText = "Ver status da busca";
                    varTaskStatus.Event = funcShowStatusScan;
                    // The method is found by its name through reflection, so renaming
                    // funcLoadFiliaisAsync makes Action01 null.
                    varTaskStatus.Action01 = funcGetRunTimeMethod("funcLoadFiliaisAsync");
                }

                if (pForceNotify || varDFeObjects.TotalObjects > 0)
                {
                    // The balloon method makes its own checks: it shows nothing when the count is
                    // zero or when the form is visible as the main screen.
                    funcShowNotifyDocScanStatus(varclsReturnFunc);
                }

                // The stored time is ISO 8601 local time with its UTC offset. The configuration is
                // read again: the metric sync above may have written the contact and installation ids.
                varclsConfig = await varclsDataConfig.funcGetItemByKeyAsync("");
                // The scan time is written even when the result holds errors.
                varclsConfig.LastDocScan = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                await varclsDataConfig.funcUpdateAsync(varclsConfig);

                // The filter is rebuilt so the feature tree and report totals include the new
                // documents. funcCalcRepTotalAsync is started without await, so it may finish
                // after this method returns.
                clsDataFilter varclsDataFilter = await funcGetDataFilterAsync();

                this.trvFeatures = await varclsDataFilter.funcCreateAsync(this.trvFeatures);
                funcCalcRepTotalAsync(varclsDataFilter, false);

                // The final status is set only after the configuration and tree are updated.
                // funcRefreshAsync is also not awaited.
                funcSetTaskStatus(varTaskStatus);
                funcDefineOnBoardScreen(null);
                funcCallBackgroundWorkers(true, true);
                varclsFilialManager.funcRefreshAsync(true);
            }
            catch (Exception varError)
            {
                // Any exception becomes an error message numbered 999, added to what was already
                // collected. Administrators get the exception rethrown after it is recorded, and
                // the finally block still runs.
                clsMessage varclsMessage = new clsMessage(
                    "E",
                    "999",
                    "Um ou mais erros na busca dos documentos na SEFAZ.",
                    varError,
                    ""
                );
                varclsReturnFunc.AddMessage(varclsMessage);
                if (clsFunction.IsAdmin == true)
                {
                    throw;
                }
            }
            finally
            {
                // Only the call that set the flag clears it: an early return leaves a running
                // scan marked.
                if (varScanStarted)
                    varIsScanning = false;
            }

            // Callers receive the accumulated messages whether the scan finished, stopped early or
            // failed.
            return varclsReturnFunc;
        }

        /// <summary>
        /// Loads branches into the tree through varclsFilialManager and shows a wait cursor
        /// meanwhile. With no manager, it returns an empty result. The finally block restores the
        /// cursor on every exit, including the early return and exceptions, which are not caught
        /// here and reach the caller.
        /// </summary>
        public async Task<clsReturn> funcLoadFiliaisAsync(bool pUseBuffer = true, FilialView pclsFilial = null)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                if (varclsFilialManager == null)
                {
                    return varclsReturnFunc;
                }
                Application.UseWaitCursor = true;

                varclsReturnFunc = await varclsFilialManager.funcLoadAsync(pUseBuffer, pclsFilial);

                // Only a boxed true counts; null or any other object leaves the sort button
                // enabled.
                bool varIsBack = varclsReturnFunc.GetObject("Object") is true;
                tsbSortFilial.Enabled = !varIsBack;
                // The selected tree node is saved after loading, so it reflects the reloaded tree.
                _LastFilialNode = trvFilial.SelectedNode;

                funcDefineOnBoardScreen(null);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Runs one scan for a model and direction. The docType plus "IN" or "OUT" key decides with
        /// funcIsTimeToScan whether it is time, unless pForceScan is set. A null scan class from
        /// the factory gives an empty result. Exceptions are converted to a 999 error naming the
        /// document and are never rethrown.
        /// </summary>
        public async Task<clsReturn> funcScanDocTypeAsync(FilialView pclsFilial, string pModel, bool pScanOut, bool pForceScan)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                clsDataConfig varclsDataConfig = new clsDataConfig();
                Configuration varConfiguration = await varclsDataConfig.funcGetItemByKeyAsync("");

                string varDocType = clsFunction.funcGetDocType(pModel, false);
                // For example, pScanOut true passes funcGetDocType(pModel, false) followed by
                // "OUT" as the timing key.
                string varInOrOut = pScanOut == true ? "OUT" : "IN";

                if (clsSrvGeral.funcIsTimeToScan(varConfiguration, pclsFilial, varDocType + varInOrOut) == false && pForceScan == false)
                {
                    return varclsReturnFunc;
                }

                clsDocScanFactory varclsDocScanFactory = new clsDocScanFactory();
                intDocScan varclsDocScan = await varclsDocScanFactory.funcGetClassAsync(pModel, pclsFilial, pScanOut);

                if (varclsDocScan == null)
                {
                    return varclsReturnFunc;
                }

                // The handler is attached before funcExecuteAsync, so progress events raised
                // during the scan reach funcEventStatusProcess.
                varclsDocScan.EventStatusProcess += funcEventStatusProcess;
                varclsReturnFunc = await varclsDocScan.funcExecuteAsync();
            }
            catch (Exception varError)
            {
                string varDocName = clsFunction.funcGetDocName(pModel);

                clsMessage varclsMessage = new clsMessage(
                    "E",
                    "999",
                    "Não foi possivel buscar " + varDocName + " na SEFAZ.",
                    varError,
                    ""
                );
                varclsReturnFunc.AddMessage(varclsMessage);
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Shows a tray balloon with the new object counts. It shows nothing while the form is
        /// visible and funcIsMainAScreen reports it, or when the count is zero or less.
        /// </summary>
        private void funcShowNotifyDocScanStatus(clsReturn pclsReturn)
        {
            clsDFeCodes varclsDFeCore = new clsDFeCodes();

            if (Visible == true && clsFunction.funcIsMainAScreen(Handle) == true)
            {
                return;
            }

            clsDFeObjects varDFeObjects = varclsDFeCore.funcGetDFeObjects(pclsReturn);
            if (varDFeObjects == null)
            {
                varDFeObjects = new clsDFeObjects();
            }

            if (varDFeObjects.TotalObjects <= 0)
            {
                return;
            }

            if (notifyScan.Visible == false)
            {
                notifyScan.Visible = true;
            }

            notifyScan.BalloonTipTitle = "";

            notifyScan.Tag = "DOCSCAN";
            // The header is written first, and each document type appends its lines after it.
            notifyScan.BalloonTipText = "[Fiscal.io]. Resultado da Busca na SEFAZ :" + Environment.NewLine + " ";
            //Resultado da Busca na SEFAZ :

            long varNFeDocNovos = varDFeObjects.NFeDocInb + varDFeObjects.NFeDocOut;
            // Each type sums its two direction counters. CTe documents use the Toma and Other
            // counters instead of inbound and outbound.
            long varNFeEventNovos = varDFeObjects.NFeEventInb + varDFeObjects.NFeEventOut;

            long varNFSeDocNovos = varDFeObjects.NFSeDocInb + varDFeObjects.NFSeDocOut;
            long varNFSeEventNovos = varDFeObjects.NFSeEventInb + varDFeObjects.NFSeEventOut;

            long varCTeDocNovos = varDFeObjects.CTeDocToma + varDFeObjects.CTeDocOther;
            long varCTeEventNovos = varDFeObjects.CTeEventInb + varDFeObjects.CTeEventOut;

            long varNFCeDocNovos = varDFeObjects.NFCeDocInb + varDFeObjects.NFCeDocOut;
            long varNFCeEventNovos = varDFeObjects.NFCeEventInb + varDFeObjects.NFCeEventOut;

            long varCFeSatDocNovos = varDFeObjects.CFeSatDocInb + varDFeObjects.CFeSatDocOut;

            long varMDFeDocNovos = varDFeObjects.MDFeDocInb + varDFeObjects.MDFeDocOut;
            long varMDFeEventNovos = varDFeObjects.MDFeEventInb + varDFeObjects.MDFeEventOut;

            // A type is listed when its documents plus events are above zero, and then both lines
            // are added. For example, 3 NFe and 0 events give "3 novas" and "0 novos eventos".
            if ((varNFeDocNovos + varNFeEventNovos) > 0)
            {
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novas NFe's;{1} ", varNFeDocNovos, Environment.NewLine);
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos eventos de NFe;{1} ", varNFeEventNovos, Environment.NewLine);
            }

            if ((varNFSeDocNovos + varNFSeEventNovos) > 0)
            {
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novas NFSe's;{1} ", varNFSeDocNovos, Environment.NewLine);
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos eventos de NFSe;{1} ", varNFSeEventNovos, Environment.NewLine);
            }

            if ((varCTeDocNovos + varCTeEventNovos) > 0)
            {
                notifyScan.BalloonTipText += string.Format("-> {0} novos CTe's;{1} ", varCTeDocNovos, Environment.NewLine);
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos eventos de CTe;{1} ", varCTeEventNovos, Environment.NewLine);
            }

            if ((varNFCeDocNovos + varNFCeEventNovos) > 0)
            {
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novas NFCe's;{1} ", varNFCeDocNovos, Environment.NewLine);
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos eventos de NFCe;{1} ", varNFCeEventNovos, Environment.NewLine);
            }

            // CFe has no event counter, so only its document line can appear.
            if (varCFeSatDocNovos > 0)
            {
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos CFe's ;{1} ", varCFeSatDocNovos, Environment.NewLine);
            }

            if ((varMDFeDocNovos + varMDFeEventNovos) > 0)
            {
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos MDFe's;{1} ", varMDFeDocNovos, Environment.NewLine);
                notifyScan.BalloonTipText +=
                    string.Format("-> {0} novos eventos de MDFe;{1} ", varMDFeEventNovos, Environment.NewLine);
            }

            // The balloon is shown with a 150 millisecond timeout, passed to
            // NotifyIcon.ShowBalloonTip.
            notifyScan.ShowBalloonTip(150);
        }

        /// <summary>
        /// Turns a scan progress event into status text and may reload the open tab. A starting
        /// event only shows which type is being searched. Later events show NSU counts or a date
        /// percentage. Exceptions are swallowed except for administrators.
        /// </summary>
        private async void funcEventStatusProcess(object sender, EventStatusProcessEventArgs e)
        {
            try
            {
                clsDFeCodes varclsDFeCore = new clsDFeCodes();
                clsTaskStatus varTaskStatus = new clsTaskStatus();
                varTaskStatus.Show = true;
                varTaskStatus.Progress = true;
                varTaskStatus.Message01 = "Empresa : " + e.ScanFilial.Nome;

                if (e.Starting == true)
                {
                    varTaskStatus.Message02 = "Procurando " + e.ScanType + " no ambiente da SEFAZ ...";
                    funcSetTaskStatus(varTaskStatus);
                    return;
                }

                string varLastCNPJ = string.Empty;
                // With no branch selected, the CNPJ stays empty, and the length test below accepts
                // it.
                FilialView varFilialView = await funcGetFilialSelectedAsync();
                if (varFilialView != null)
                {
                    varLastCNPJ = varFilialView.CNPJ;
                }

                clsDFeObjects varDFeObjects = varclsDFeCore.funcGetDFeObjects(e.ScanReturn);
                if (varDFeObjects == null)
                {
                    varDFeObjects = new clsDFeObjects();
                }

                string varType = clsFunction.funcGetValue(e.ScanType, "");
                if (e.DatePercent == false)
                {
                    // The counts are taken relative to the first NSU. For example, FirstOne 1000,
                    // LastLoad 1400 and MaxInGov 2000 show "400 de 1000".
                    long varTotalLoad = e.NSU_LastLoad - e.NSU_FirstOne;
                    long varTotalDSU = e.NSU_MaxInGov - e.NSU_FirstOne;
                    if (varTotalLoad > 0 || varTotalDSU > 0)
                    {
                        varTaskStatus.Message02 = string.Format("{0}/Eventos carregados da SEFAZ : {1} de {2} e o trabalho continua ...",
                                                                e.ScanType,
                                                                varTotalLoad,
                                                                varTotalDSU);
                    }
                    else
                    {
                        if (clsFunction.IsEmpty(e.Message))
                        {
                            // The default text is written back into the event arguments, so any
                            // other handler of the same event also sees it.
                            e.Message = "Busca em andamento";
                        }
                        varTaskStatus.Message02 = e.ScanType + " : " + e.Message + " ...";
                    }
                }
                else //Por data
                {
                    // In date mode, a message from the scan takes the place of the percentage.
                    if (!clsFunction.IsEmpty(e.Message))
                    {
                        varTaskStatus.Message02 = e.ScanType + " : " + e.Message + " ...";
                    }
                    else
                    {
                        double varTotalDSUDays = e.DFe_MaxInGov.Subtract(e.DFe_FirstOne).TotalDays;
                        double varTotalDaysLoad = e.DFe_MaxInGov.Subtract(e.DFe_LastLoad).TotalDays;
                        // The percentage is the share of days already covered. For example, 90
                        // total days with 30 remaining give (1 - 30/90) * 100 = 66.67.
                        double varPercent =
                            Math.Round((1 - (varTotalDaysLoad / varTotalDSUDays)) * 100, 2);
                        // Zero total days would divide by zero, so that case and any value over
                        // 100 are shown as 100.
                        if (varPercent > 100 || varTotalDSUDays == 0)
                        {
                            varPercent = 100;
                        }

                        varTaskStatus.Message02 = e.ScanType;
                        if (clsFunction.IsNotEmpty(e.CFe_SatSerial))
                        {
                            varTaskStatus.Message02 += " : SAT " + e.CFe_SatSerial;
                        }
                        varTaskStatus.Message02 +=
                            string.Format(" : Busca em andamento ... [ {0} % ] ",
                                varPercent);
                    }
                }
                varTaskStatus.Event = funcShowStatusScan;

                // The open tab is reloaded when an update is needed and the selected branch is the
                // one being scanned, or when no valid CNPJ is selected (fewer than 11 characters).
                // The reload is not awaited.
                bool varIsNeeded = funcIsNeededUpdateScreen(varDFeObjects.TotalObjects);
                if (varIsNeeded && varLastCNPJ.Equals(e.ScanFilial.CNPJ))
                {
                    funcLoadTabViewDataAsync(false, true, true, false, null, true);
                }
                else if (varIsNeeded && varLastCNPJ.Length < 11)
                {
                    funcLoadTabViewDataAsync(false, true, true, false, null, true);
                }

                funcSetTaskStatus(varTaskStatus);
                funcDefineOnBoardScreen(null);
            }
            catch (Exception varError)
            {
                if (clsFunction.IsAdmin == true)
                {
                    throw varError;
                }
            }
        }

        /// <summary>
        /// GetRuntimeMethods also returns non-public and inherited methods. The first exact name
        /// match is returned, or null when none matches.
        /// </summary>
        private MethodInfo funcGetRunTimeMethod(string pMethodName)
        {
            return
                this.GetType()
                    .GetRuntimeMethods()
                    .FirstOrDefault(methodInfo => string.Equals(methodInfo.Name, pMethodName));
        }

        /// <summary>
        /// Returns true only when 1 to 500 new documents arrived and the selected tab holds fewer
        /// than 500. For example, 20 new documents with 499 in the tab give true, but with 500 in
        /// the tab give false, and 501 new documents give false.
        /// </summary>
        private bool funcIsNeededUpdateScreen(long pTotalDocs)
        {
            if (pTotalDocs == 0)
            {
                return false;
            }

            if (pTotalDocs > 500)
            {
                return false;
            }

            if (varclsTabManager == null)
            {
                return false;
            }

            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return false;
            }

            int varTotalData = varTabData.funcGetTotalDocs();
            if (varTotalData == 0)
            {
                return true;
            }

            if (varTotalData < 500)
            {
                return true;
            }
            return false;
        }

        #endregion Method

        #region _Event(s)

        /// <summary>
        /// Sends the selected documents by email after the startup, tab and access checks. The
        /// auditor tab uses its own send path and returns before the NFSe banner.
        /// </summary>
        private async void tsbSendDoc_Click(object sender, EventArgs e)
        {
            if (await funcCheckInitialStartupAsync(true, true) == false)
            {
                return;
            }

            if (varclsTabManager == null)
            {
                return;
            }
            intDocTabData varTabData = varclsTabManager.Selected();
            if (varTabData == null)
            {
                return;
            }

            if (!await screen.fiscal.io.clsScreenGeral.funcHasAccessAsync("EMAIL-EXECUTE", "EXECUTE", true))
            {
                return;
            }

            if (varTabData.TabName == "TabAuditor")
            {
                // The cast relies on TabName "TabAuditor" always belonging to clsTabAuditor.
                clsReturn varClsReturn = ((clsTabAuditor)varTabData).funcSendDocs(null);
                List<DocAuditGroup> ERROR_SEND_Correct = varClsReturn?.GetObject("varAuditGroup") as List<DocAuditGroup>;

                // The error form opens only when the send returns audit groups; either way, the
                // handler ends here.
                if (ERROR_SEND_Correct != null && ERROR_SEND_Correct.Count > 0)
                {
                    frmExcelErrorSend varclsDocSendForm = new frmExcelErrorSend(ERROR_SEND_Correct, null, true);
                    varclsDocSendForm.ShowDialog(this);
                    varclsDocSendForm.Dispose();
                    return;
                }
                else
                {
                    return;
                }
            }

            // Checked documents are used first; when none are checked, all documents are used.
            // This call can also set the NFSe flag that the banner reads.
            List<Document> varDocList = await funcGetDocListAsync(varTabData, false, true);

            if (varDocList.Count <= 0)
            {
                // An empty list returns before the banner, so a flag set by the call above stays
                // set until the banner method next runs.
                return;
            }

            frmDocSend varclsDocSendForm2 = new frmDocSend(varDocList, null, true);
            varclsDocSendForm2.ShowDialog(this);
            varclsDocSendForm2.Dispose();

            // The banner runs after the send dialog closes, and it clears the NFSe flag.
            funcShowBannerNFSeIfLocked();
        }

        #endregion _Event(s)

        /// <summary>
        /// Returns the focused or checked documents of a tab, or all of its documents when none
        /// match and pSelectAll is set. When the NFSe scan feature type contains "LOCK", NFSe
        /// documents whose source is SEFAZ are removed and _varHasNFSeFromSEFAZ is set. When the
        /// feature is not locked, that field is left unchanged.
        /// </summary>
        public async Task<List<Document>> funcGetDocListAsync(intDocTabData pTabData, bool pFocused, bool pChecked, bool pSelectAll = true, bool pSyncFromDbaFirst = true)
        {
            List<Document> varDocList = new List<Document>();
            if (pTabData == null)
            {
                return varDocList;
            }

            varDocList = await pTabData.funcGetDocListAsync(pFocused, pChecked, pSyncFromDbaFirst);

            if (varDocList.Count == 0 & pSelectAll)
            {
                varDocList = await pTabData.funcGetDocListAsync(false, false, pSyncFromDbaFirst);
            }

            #region Checks if it has NFSe from DF-e scan

            string varFeatTopicEmail = clsFeatureService.consFeatScanDocNFSeIn;
            string varFeatTpEmail = await varclsFeatService.funcGetFeatTypeAsync(varFeatTopicEmail, false);
            bool varNFSeLocked = false;
            // For example, with 5 documents of which 2 are NFSe from SEFAZ, 3 are returned with a
            // message. If all 5 match, the list is empty and no message is shown.
            if (clsFunction.Contains(varFeatTpEmail, "LOCK"))
            {
                bool varHasNFSEfromScan = varDocList.FirstOrDefault(r => clsFunction.funcIsNFSe(r.Model) &&
                    clsFunction.IsEqual(r.DFeSource, "SEFAZ", true)) != null;

                _varHasNFSeFromSEFAZ = varHasNFSEfromScan;

                if (varHasNFSEfromScan)
                {
                    varNFSeLocked = true;
                    varDocList = varDocList.Where(r => !clsFunction.funcIsNFSe(r.Model) ||
                        !clsFunction.IsEqual(r.DFeSource, "SEFAZ", true)).ToList();
                }
            }

            if (varDocList.Count == 0)
            {
                return varDocList;
            }

            if (varNFSeLocked)
            {
                MessageBox.Show("Os documentos de NFSe estão bloqueados para a ação selecionada. " +
                    "Contrate a funcionalidade de NFSe para liberar todos os recursos.",
                    "Tipo de documento bloqueado!",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }

            #endregion Checks if it has NFSe from DF-e scan

            return varDocList;
        }

        /// <summary>
        /// Offers the NFSe sales action only when the list method flagged SEFAZ NFSe. The finally
        /// block clears the flag even when that call throws.
        /// </summary>
        private async void funcShowBannerNFSeIfLocked()
        {
            try
            {
                if (_varHasNFSeFromSEFAZ)
                {
                    clsManGeral varGeral = new clsManGeral();
                    await varGeral.funcGetSalesActionAsync(this, clsFeatureService.consFeatScanDocNFSeIn);
                }
            }
            finally
            {
                _varHasNFSeFromSEFAZ = false;
            }
        }

        /// <summary>
        /// Scans the branches from funcGetFilialListAsync(true), with a forced notification and a
        /// forced scan. A null list makes the scan load every branch.
        /// </summary>
        private async void tsbBuscarDocs_Click(object sender, EventArgs e)
        {
            if (await funcCheckInitialStartupAsync(true, true) == false)
            {
                return;
            }

            List<FilialView> varFilialList = await funcGetFilialListAsync(true);
            await funcScanDocsByUserAction(varFilialList, true, false, true);
        }

        private async void tsbBuscarDocsAll_Click(object sender, EventArgs e)
        {
            if (await funcCheckInitialStartupAsync(true, true) == false)
            {
                return;
            }

            // Passing null scans all branches loaded from the data layer.
            await funcScanDocsByUserAction(null, true, false, true);
        }

        /// <summary>
        /// Does nothing while objects are not loaded, the worker is busy or a scan runs. Otherwise
        /// it refreshes the branches and updates the screen part named by IsToUpdateScreen ("ALL",
        /// "BALANCE" or "BACKUP"; any other value updates nothing). It then stops the timer and
        /// starts the worker.
        /// </summary>
        private async void timerTaskRunUser_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (varObjectsLoaded == false)
                {
                    return;
                }
                if (backTaskRunUser.IsBusy)
                {
                    return;
                }
                if (varIsScanning)
                {
                    return;
                }
                await varclsFilialManager.funcRefreshAsync(false);

                if (clsFunction.IsEqual(clsFunction.IsToUpdateScreen, "ALL"))
                {
                    await funcSyncUpdateScreenAsync(true, false);
                }
                else if (clsFunction.IsEqual(clsFunction.IsToUpdateScreen, "BALANCE"))
                {
                    await funcShowSalesDataAsync();
                }
                else if (clsFunction.IsEqual(clsFunction.IsToUpdateScreen, "BACKUP"))
                {
                    await funcShowBackupDataAsync();
                }

                // The timer is stopped before the worker starts, so no second tick overlaps it.
                // The worker's finally block and its completion handler start the timer again.
                timerTaskRunUser.Enabled = false;
                timerTaskRunUser.Stop();
                backTaskRunUser.RunWorkerAsync();
            }
            catch
            {
                if (clsFunction.IsAdmin == true)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the ObjectsTask tasks locally unless funcHasFiscalLocalAsync reports true. Either
        /// way, the finally block restarts the user timer. Exceptions are swallowed except for
        /// administrators.
        /// </summary>
        private async void backTaskRunUser_DoWork(object sender, DoWorkEventArgs e)
        {
            clsWorkProcService varclsWorkProcService = new clsWorkProcService();
            clsTaskManager varclsTaskManager = null;
            try
            {
                if (await varclsWorkProcService.funcHasFiscalLocalAsync())
                {
                    return;
                }

                varclsTaskManager = new clsTaskManager(varclsTracer);
                await varclsTaskManager.funcExecuteByLocalAsync(clsDataTaskAction.enProcType.ObjectsTask);

                return;
            }
            catch
            {
                if (clsFunction.IsAdmin == true)
                {
                    throw;
                }
                return;
            }
            finally
            {
                timerTaskRunUser.Enabled = true;
                timerTaskRunUser.Start();
            }
        }

        /// <summary>
        /// Restarts the user timer when the worker completes, alongside the restart in DoWork's
        /// finally block.
        /// </summary>
        private void backTaskRunUser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timerTaskRunUser.Enabled = true;
            timerTaskRunUser.Start();
        }

        /// <summary>
        /// Same gating as the user timer, but with no branch refresh or screen update before the
        /// system worker starts.
        /// </summary>
        private void timerTaskRunSyst_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (varObjectsLoaded == false)
                {
                    return;
                }
                if (backTaskRunSyst.IsBusy)
                {
                    return;
                }
                if (varIsScanning)
                {
                    return;
                }

                timerTaskRunSyst.Enabled = false;
                timerTaskRunSyst.Stop();
                backTaskRunSyst.RunWorkerAsync();
            }
            catch
            {
                if (clsFunction.IsAdmin == true)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the SystemMtrc tasks locally unless funcHasFiscalLocalAsync reports true, and
        /// restarts the system timer in finally on every exit.
        /// </summary>
        private async void backTaskRunSyst_DoWork(object sender, DoWorkEventArgs e)
        {
            clsWorkProcService varclsWorkProcService = new clsWorkProcService();
            clsTaskManager varclsTaskManager = null;
            try
            {
                if (await varclsWorkProcService.funcHasFiscalLocalAsync())
                {
                    return;
                }

                varclsTaskManager = new clsTaskManager(varclsTracer);
                await varclsTaskManager.funcExecuteByLocalAsync(clsDataTaskAction.enProcType.SystemMtrc);

                return;
            }
            catch
            {
                if (clsFunction.IsAdmin == true)
                {
                    throw;
                }
                return;
            }
            finally
            {
                timerTaskRunSyst.Enabled = true;
                timerTaskRunSyst.Start();
            }
        }

        /// <summary>
        /// Restarts the system timer when its worker completes.
        /// </summary>
        private void backTaskRunSyst_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timerTaskRunSyst.Enabled = true;
            timerTaskRunSyst.Start();
        }
    }
}
