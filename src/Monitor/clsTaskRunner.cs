/*
 * Runs the rows of a stored task table. funcExecute loads the pending rows, skips those not yet
 * due, marks each as running and dispatches on Action (and often DocType) to a private worker that
 * returns a clsReturn. It then sets the row's next run, counter and message, and updates, finishes
 * or deletes it. Workers report completion with a "FINISH_TASK" value; the two paging workers also
 * return "StartPosit" and "varKeepTask" values, which funcExecute reads back. The funAddTasks
 * methods seed rows by action, doc type and doc key, inserting only when no row with that key
 * exists, so CREATE_DOC_LIST seeds LOAD_XML_001 and that worker seeds LOAD_XML_002.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class clsTaskRunner
    {
        /// <summary>
        /// Configuration used to build connection strings, resolve XML classes and pick integration
        /// classes in the workers below.
        /// </summary>
        private Configuration _clsConfig;
        /// <summary>
        /// Handed only to the interface factory in funcIntegration.
        /// </summary>
        private clsTraceService _clsTracer;

        public clsTaskRunner(Configuration pclsConfig, clsTraceService pclsTracer)
        {
            _clsConfig = pclsConfig;
            _clsTracer = pclsTracer;
        }

        /// <summary>
        /// A row is skipped when it is not due: with no NextRun it must be at least one whole day
        /// past LastRun; otherwise NextRun must be in the past. With pProcType only the rows of
        /// that kind run (clsDataTaskAction.enProcType).
        /// </summary>
        public void funcExecute(clsDataTaskAction.enProcType? pProcType = null)
        {
            // One data-access object per call both lists the pending rows and writes every status
            // change back to them.
            clsDataTaskAction clsDatAct = new clsDataTaskAction();
            // With no filter every pending row is read; with a filter only the overload taking the
            // process type is used.
            List<TaskAction> clsActionList = pProcType == null ? clsDatAct.funcGetPendentList() : clsDatAct.funcGetPendentList(pProcType.Value);

            foreach (TaskAction item in clsActionList)
            {              

                // A fresh result per row keeps one task's messages out of the next. When Action
                // matches no branch below, this empty result has no error and no finish value, so
                // a row without Frequency ends as a success.
                clsReturn clsRtn = new clsReturn();
                // varKeepTask is only filled by the CREATE_DOC_LIST and LOAD_XML_001 branches;
                // every other action leaves it empty.
                string varTaskFinished = string.Empty, varKeepTask = string.Empty;

                #region Busca das Tarefas Pendentes

                if (string.IsNullOrEmpty(item.Times))
                {
                    // An empty retry limit becomes three; the value is stored with the row's next
                    // update.
                    item.Times = "3";
                }

                // Read before this run changes the row. An empty counter counts as 0, while a
                // non-numeric one makes Convert.ToInt32 throw out of funcExecute.
                int intCounter = funcGetCounter(item.Counter);

                if (string.IsNullOrEmpty(item.NextRun))
                {
                    // Days is the whole-day part of the span: LastRun 23 hours ago gives 0 and the
                    // row is skipped, 25 hours ago gives 1 and it runs.
                    TimeSpan objTime = DateTime.Now.Subtract(clsFunction.funcGetDateTime(item.LastRun));
                    if (objTime.Days < 1)
                    {
                        continue;
                    }
                }
                else
                {
                    // A NextRun equal to or earlier than the current time lets the row run.
                    if (clsFunction.funcGetDateTime(item.NextRun) > DateTime.Now) { continue; }
                }

                // The running flag and start time are saved before the work starts, so the row
                // shows as in progress for the whole call.
                item.Running = "X";
                // Same offset-bearing format as every NextRun written below, so funcGetDateTime
                // reads both fields alike.
                item.LastRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

                // A failed save is ignored and the task still runs.
                try { clsDatAct.funcUpdate(item); } catch { }
                #endregion

                varTaskFinished = string.Empty;

                #region Execução das Tasks

                // Actions are compared with case-sensitive Equals and the first matching branch
                // wins, so the order of the branches matters only where Action and DocType
                // overlap.
                if (item.Action.Equals("CONSULTA-PROTOCOLO"))
                {
                    clsRtn = funcConsultaProtocolo(item.DocKey);
                    // A non-empty finish value ends the row in the first outcome branch below,
                    // before errors or retries are looked at.
                    varTaskFinished = clsRtn.GetValue("FINISH_TASK");

                }
                else if (item.Action.Equals("CIENCIA+DOWNLOAD"))
                {
                    clsRtn = funcCienciaDownloadXml(item.DocKey);
                    varTaskFinished = clsRtn.GetValue("FINISH_TASK");
                }
                else if (item.Action.Equals("DOWNLOAD-XML"))
                {
                    clsRtn = funcDownloadXml(item.DocKey);
                    varTaskFinished = clsRtn.GetValue("FINISH_TASK");
                }
                else if (item.Action.Equals("CONSULTA-NSU-FALTANTE"))
                {
                    clsRtn = funcConsultaNSU(item);
                    varTaskFinished = clsRtn.GetValue("FINISH_TASK");
                }
                else if (item.Action.Equals("DATA_TO_MAUTIC") && item.DocType.Equals("EMAIL"))
                {
                    // This branch sets no finish value, so the row ends through the error/retry
                    // path like any other one-shot task.
                    clsRtn = funcSendDataToMautic(item.DocKey);
                }
                else if (item.Action.Equals("CREATE_DOC_LIST") && item.DocType.Equals("2018-09-05"))
                {
                    // The worker's position is copied onto the row so the final update stores it
                    // and the next run resumes from there.
                    clsRtn = funcCreateInitialDocList(item);
                    string varStartPosit = clsRtn.GetValue("StartPosit");
                    if (!string.IsNullOrEmpty(varStartPosit))
                    {
                        item.StartPosit = varStartPosit;
                    }
                    // The worker writes this value with funcConvBoolToStr; any non-empty value
                    // schedules the row again two minutes later.
                    varKeepTask = clsRtn.GetValue("varKeepTask");
                }
                else if (item.Action.Equals("LOAD_XML_001") && item.DocType.Equals("2018-09-05"))
                {
                    // Same position and keep-task handling as CREATE_DOC_LIST, over the document
                    // queue rather than the documents.
                    clsRtn = funcReloadXMLFiles001WithNSU(item);
                    string varStartPosit = clsRtn.GetValue("StartPosit");
                    if (!string.IsNullOrEmpty(varStartPosit))
                    {
                        item.StartPosit = varStartPosit;
                    }
                    varKeepTask = clsRtn.GetValue("varKeepTask");
                }
                else if (item.Action.Equals("MIGRATION") && item.DocType.Equals("TABLE"))
                {
                    // DocKey names what is copied into the shared destination database.
                    clsRtn = funcTableMigration(item);
                }
                else if (item.Action.Equals("MIGRATION") && item.DocType.Equals("FOLDER"))
                {
                    clsRtn = funcFolderMigration(item);
                }
                else if (item.Action.Equals("LOAD_XML_002") && item.DocType.Equals("2018-09-05"))
                {
                    // LOAD_XML_002 fills the queue from XML files on disk rather than reloading
                    // files.
                    clsRtn = funcReloadXMLFiles001FromFileSystem(item);
                }
                else if (item.Action.Equals("INTEGRAÇÃO"))
                {
                    // Channel, doc type, key and filial come straight from the row.
                    clsRtn = funcIntegration(item.Channel, item.DocType, item.DocKey, item.Filial);
                }
                else if (item.Action.Equals("SOFTWARE-UPDATE"))
                {
                    clsRtn = funcCheckForSoftwareUpdate();
                }
                else if (item.Action.Equals("BACKUP"))
                {
                    // Blocks on the backup's task result; DocType is passed through as the
                    // backup's argument.
                    clsRtn = new srv.fiscal.io.clsBackupService().funcRunBackupAsync(item.DocType).Result;
                }
                else if (item.Action.Equals(clsTaskScheduler.consActionLicenseSync))
                {
                    // Matched against a constant rather than a literal, unlike the other actions.
                    clsRtn = new clsApiManager().funcLicenseSyncDataAsync().Result;
                }


                #endregion

                #region Finalizando Action

                // The running flag is cleared and saved before the outcome is worked out, so the
                // row does not stay marked as running.
                item.Running = string.Empty;
                try { clsDatAct.funcUpdate(item); } catch { }

                // Frequency is a number of minutes, and "0" is treated as no frequency at all.
                string varFrequency = clsFunction.funcGetValue(item.Frequency);
                varFrequency = varFrequency.Equals("0") ? string.Empty : varFrequency;
                // The counter grows on every run, successful or not; for a row that had "2" this
                // gives "3".
                item.Counter = (intCounter + 1).ToString();

                // NextRun precedence: a keep-task signal reruns in two minutes, a frequency in
                // that many minutes, otherwise one day later.
                if (!string.IsNullOrEmpty(varKeepTask))
                {
                    item.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
                }
                else if (!string.IsNullOrEmpty(varFrequency))
                {
                    // For example Frequency "30" gives a NextRun 30 minutes from now.
                    double intMinutes = Convert.ToDouble(varFrequency);
                    item.NextRun = DateTime.Now.AddMinutes(intMinutes).ToString("yyyy-MM-ddTHH:mm:sszzz");
                }
                else
                {
                    item.NextRun = DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:sszzz");
                }

                string varAction;

                // A null NextAction would make the Equals checks below throw; as an empty string
                // it falls to the delete branch when the row ends.
                if (string.IsNullOrEmpty(item.NextAction))
                {
                    item.NextAction = string.Empty;
                }

                // Replaced on every run by the result's first error message, so only the latest
                // run's error is kept.
                item.Message = clsRtn.FirstErrorMessage();

                // Outcome branches in order: worker reported completion, worker asked to continue,
                // recurring row, then one-shot row.
                if (!string.IsNullOrEmpty(varTaskFinished))
                {
                    item.Message = "Finalizado na " + item.Counter + " tentativa.";
                    item.NextRun = string.Empty;
                    item.Finished = "X";
                    // NextAction "FINISH" keeps the finished row in the table; any other value
                    // deletes it.
                    varAction = item.NextAction;
                    if (varAction.Equals("FINISH"))
                    {
                        try { clsDatAct.funcUpdate(item); } catch { }
                    }
                    else
                    {
                        try { clsDatAct.funcDelete(item); } catch { }
                    }
                }
                else if (!string.IsNullOrEmpty(varKeepTask))
                {
                    // Saves the new StartPosit and the two-minute NextRun; the counter still
                    // increases.
                    try { clsDatAct.funcUpdate(item); } catch { }
                }
                else if (!string.IsNullOrEmpty(varFrequency))
                {
                    // Clearing the counter each run means the Times limit never applies to
                    // recurring rows; errors only show in Message and the row runs again at its
                    // frequency.
                    item.Counter = string.Empty;
                    try { clsDatAct.funcUpdate(item); } catch { }
                }
                else
                {
                    // A one-shot row with no error ends at once, whichever attempt it was.
                    if (!clsRtn.HasError)
                    {
                        item.Message = "Finalizado na " + item.Counter + " tentativa.";
                        item.NextRun = string.Empty;
                        item.Finished = "X";
                        varAction = item.NextAction;
                        if (varAction.Equals("FINISH"))
                        {
                            try { clsDatAct.funcUpdate(item); } catch { }
                        }
                        else
                        {
                            try { clsDatAct.funcDelete(item); } catch { }
                        }
                    }
                    else
                    {
                        // Counter and Times are compared as numbers: a limit of "10" is reached
                        // at the tenth run.
                        if (clsFunction.funcConvStrToInt(item.Counter) >= clsFunction.funcConvStrToInt(item.Times))
                        {
                            // Retry limit reached: the row ends with the last error left in
                            // Message.
                            item.NextRun = string.Empty;
                            item.Finished = "X";
                            varAction = item.NextAction;
                            if (varAction.Equals("FINISH"))
                            {
                                try { clsDatAct.funcUpdate(item); } catch { }
                            }
                            else
                            {
                                try { clsDatAct.funcDelete(item); } catch { }
                            }
                        }
                        else
                        {
                            // Below the limit the row is saved with its higher counter and a
                            // NextRun one day later, so it is retried then.
                            try { clsDatAct.funcUpdate(item); } catch { }
                        }
                    }
                }
                #endregion                       
            }

        }
        
        /// <summary>
        /// Empty means no earlier run; any other text goes through Convert.ToInt32, which throws on
        /// non-numeric input.
        /// </summary>
        private int funcGetCounter(string pCounter)
        {
            if (string.IsNullOrEmpty(pCounter))
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(pCounter);
            }
        }

        /// <summary>
        /// Opens the origin database from the configured connection string, then copies the folder
        /// named by DocKey into the shared database instance. An open error is recorded but the
        /// copy is still attempted, and both sets of messages end up in one result.
        /// </summary>
        private clsReturn funcFolderMigration(TaskAction pclsTaskAction)
        {
            clsReturn clsRtn = new clsReturn();

            string varOriDbaStr = clsDataGeral.funcGetDbaStrCon("SQLLITE", _clsConfig);
            clsDbaFactory clsOriDatFac = new clsDbaFactory();

            var clsOriDatBas = clsOriDatFac.funcGetClass("SQLLITE", varOriDbaStr, _clsConfig.DbaName);
            clsReturn clsCkOriOpen = clsOriDatBas.funcOpenAsync().Result;
            if (clsCkOriOpen.HasError)
            {
                clsRtn.AddRange(clsCkOriOpen.Messages);
            }

            intDatabase DstDatBas = clsSingleTDataBase.Instance();

            clsFolderMigration clsFolMig = new clsFolderMigration();
            clsReturn clsRetFolMig = clsFolMig.funcCopyFolderAsync(1, pclsTaskAction.DocKey, DstDatBas).Result;
            if (clsRetFolMig.HasError)
            {
                clsRtn.AddRange(clsRetFolMig.Messages);
            }

            return clsRtn;
        }

        /// <summary>
        /// Opens the origin database and copies the table named by DocKey from it into the shared
        /// database instance. As with folders, an open error is recorded and the copy still runs.
        /// </summary>
        private clsReturn funcTableMigration(TaskAction pclsTaskAction)
        {
            clsReturn clsRtn = new clsReturn();

            string varOriDbaStr = clsDataGeral.funcGetDbaStrCon("SQLLITE", _clsConfig);
            clsDbaFactory clsOriDatFac = new clsDbaFactory();
            intDatabase clsOriDatBas = clsOriDatFac.funcGetClass("SQLLITE", varOriDbaStr, _clsConfig.DbaName);
            clsReturn clsCkOriOpen = clsOriDatBas.funcOpenAsync().Result;
            if (clsCkOriOpen.HasError)
            {
                clsRtn.AddRange(clsCkOriOpen.Messages);
            }

            intDatabase clsDstDatBas = clsSingleTDataBase.Instance();

            clsTableMigration clsTabMig = new clsTableMigration();
            clsReturn clsRetTabMig = clsTabMig.funcCopyTableAsync(1, pclsTaskAction.DocKey, clsOriDatBas, clsDstDatBas).Result;
            if (clsRetTabMig.HasError)
            {
                clsRtn.AddRange(clsRetTabMig.Messages);
            }
            return clsRtn;
        }

        /// <summary>
        /// Runs the installer, software and alert syncs in that order and gathers their messages.
        /// An exception stops the remaining syncs and becomes one error with code "9999".
        /// </summary>
        private clsReturn funcCheckForSoftwareUpdate()
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                clsInstallerService clsInsSvc = new clsInstallerService();
                clsReturn clsReturnInstall = clsInsSvc.funcSync();
                clsRtn.AddRange(clsReturnInstall.Messages);

                clsSoftwareService clsSotSvc = new clsSoftwareService();
                clsReturn clsReturnSoftware = clsSotSvc.funcSync();
                clsRtn.AddRange(clsReturnSoftware.Messages);

                clsAlertService clsAlrSvc = new clsAlertService();
                clsAlrSvc.funcSync();
                clsRtn.AddRange(clsReturnSoftware.Messages);

            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcCheckForSoftwareUpdate. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Walks the filial's documents in pages of 500 from StartPosit and queues a "DOC" entry
        /// for each document plus an "EVT" entry for each of its events. The position counts
        /// documents, not events, and is saved after every page. After five minutes it stops
        /// between pages and asks to be run again. An unknown filial returns an empty result with
        /// no values.
        /// </summary>
        private clsReturn funcCreateInitialDocList(TaskAction pTaskAction)
        {
            clsReturn clsRtn = new clsReturn();
            int intAmount = 500;
            DateTime clsFinish = DateTime.Now.AddMinutes(5);
            bool varKeepTask = false;
            try
            {
                clsDataDoc clsDatDoc = new clsDataDoc();
                clsDataEvent clsDatEve = new clsDataEvent();
                clsDataDocQueue clsDatQue = new clsDataDocQueue();
                clsDataTaskAction clsDatAct = new clsDataTaskAction();

                Filial clsTmpFil = new clsDataFilial().funcGetItemByKey(pTaskAction.Filial);
                if (clsTmpFil == null)
                {
                    return clsRtn;
                }

                // An empty position means starting from the first document.
                if (string.IsNullOrEmpty(pTaskAction.StartPosit))
                {
                    pTaskAction.StartPosit = "0";
                }

                // Non-numeric text throws here and is turned into an error by the catch below.
                long varStartPosit = Convert.ToInt64(pTaskAction.StartPosit);

                bool varStop = false;
                while (!varStop)
                {
                    // The page is taken by CNPJ, up to intAmount rows, starting at the current
                    // position.
                    List<Document> clsDocList = clsDatDoc.funcGetListByFilial(clsTmpFil.CNPJ, intAmount, varStartPosit);

                    // An empty page is the normal end: varKeepTask stays false and the follow-up
                    // task is seeded below.
                    if (clsDocList.Count == 0)
                    {
                        break;
                    }

                    foreach (Document clsTmpDoc in clsDocList)
                    {
                        DocQueue clsNewQue = new DocQueue();
                        clsNewQue.Filial = clsTmpDoc.Filial;
                        clsNewQue.DcType = "DOC";
                        clsNewQue.DcKey1 = clsTmpDoc.Chave;
                        clsNewQue.DcModel = clsTmpDoc.Model;
                        clsDatQue.funcInsert(clsNewQue);

                        List<Event> clsEvtList = clsDatEve.funcGetListByDoc(clsTmpDoc);
                        foreach (Event clsTmpEve in clsEvtList)
                        {
                            // The event's model is derived from its own key, while the document
                            // entry takes Model from the document row.
                            string varModel = clsFunction.funcGetDFeModel(clsTmpEve.Chave);
                            DocQueue clsNewEve = new DocQueue();
                            clsNewEve.Filial = clsTmpDoc.Filial;
                            clsNewEve.DcType = "EVT";
                            clsNewEve.DcKey1 = clsTmpEve.Chave;
                            clsNewEve.DcModel = varModel;
                            clsNewEve.DcKey2 = clsTmpEve.tpEvento;
                            clsNewEve.DcKey3 = clsTmpEve.nSeqEvento;
                            clsDatQue.funcInsert(clsNewEve);
                        }

                        // For example, starting at 0 with a full page of 500 documents, the next
                        // page starts at 500.
                        varStartPosit = varStartPosit + 1;
                    }

                    pTaskAction.StartPosit = varStartPosit.ToString();
                    // Saving after each page means an interrupted run resumes after the last
                    // complete page rather than from the start.
                    clsDatAct.funcUpdate(pTaskAction);

                    // Time is checked only between pages, so a run can last up to one page longer
                    // than five minutes.
                    if (clsFinish <= DateTime.Now)
                    {
                        varKeepTask = true;
                        break;
                    }

                }

                // The reload task is seeded only once every document has been walked.
                if (!varKeepTask)
                {
                    funAddTasksToReloadXMLFiles001(clsTmpFil);
                }
               
                // funcExecute copies StartPosit back onto the row and uses varKeepTask to pick the
                // two-minute rerun.
                clsRtn.AddValue(new clsValue("StartPosit", varStartPosit.ToString()));
                clsRtn.AddValue(new clsValue("varKeepTask", clsFunction.funcConvBoolToStr(varKeepTask)));
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcCreateInitialDocList. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Walks the filial's queue entries in pages of 500 from StartPosit, turns each entry back
        /// into its storage key and reloads that XML. A failure on one entry is ignored, and the
        /// position still moves past it, so that entry is not retried. Paging, saving and the
        /// five-minute budget work as in funcCreateInitialDocList.
        /// </summary>
        private clsReturn funcReloadXMLFiles001WithNSU(TaskAction pTaskAction)
        {
            clsReturn clsRtn = new clsReturn();
            int intAmount = 500;
            DateTime clsFinish = DateTime.Now.AddMinutes(5);
            bool varKeepTask = false;
            try
            {
                clsXmlFactory clsXmlFac = new clsXmlFactory();                
                clsDataDocQueue clsDatQue = new clsDataDocQueue();
                clsDataTaskAction clsDatAct = new clsDataTaskAction();

                Filial clsTmpFil = new clsDataFilial().funcGetItemByKey(pTaskAction.Filial);
                if (clsTmpFil == null)
                {
                    return clsRtn;
                }

                if (string.IsNullOrEmpty(pTaskAction.StartPosit))
                {
                    pTaskAction.StartPosit = "0";
                }

                long varStartPosit = Convert.ToInt64(pTaskAction.StartPosit);

                bool varStop = false;
                while (!varStop)
                {
                    List<DocQueue> clsDocList = clsDatQue.funcGetListByFilial(clsTmpFil.CNPJ, intAmount, varStartPosit);                    

                    if (clsDocList.Count == 0)
                    {
                        break;
                    }

                    foreach (DocQueue clsTmpDoc in clsDocList)
                    {
                        try
                        {
                            // "DOC" entries give the bare key, "EVT" entries key-type-sequence,
                            // matching how the XML files are named.
                            string varTmpKey = funcGetDocListFilePath(clsTmpDoc);
                            funcReloadXmlFile(clsXmlFac, clsTmpFil, varTmpKey, clsTmpDoc.DcModel);
                        }
                        catch (Exception)
                        {
                        }
                        varStartPosit = varStartPosit + 1;
                    }

                    pTaskAction.StartPosit = varStartPosit.ToString();
                    clsDatAct.funcUpdate(pTaskAction);

                    if (clsFinish <= DateTime.Now)
                    {
                        varKeepTask = true;
                        break;
                    }
                }

                // Runs at the end of every call, including partial runs, but inserts the
                // LOAD_XML_002 row only once per CNPJ.
                funAddTasksToReloadXMLFiles002(clsTmpFil);

                clsRtn.AddValue(new clsValue("StartPosit", varStartPosit.ToString()));
                clsRtn.AddValue(new clsValue("varKeepTask", clsFunction.funcConvBoolToStr(varKeepTask)));
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcReloadXMLFiles001WithNSU. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Lists the *.xml files in the filial's folder and queues each one whose name parses and
        /// which is not already queued. A file that fails to parse or insert is skipped without
        /// error. Only an unknown filial or a failure listing the folder ends the scan early.
        /// </summary>
        private clsReturn funcReloadXMLFiles001FromFileSystem(TaskAction pTaskAction)
        {
            clsReturn clsRtn = new clsReturn();

            try
            { 
                clsFileManager clsFilMgr = new clsFileManager();
                clsXmlFactory clsXmlFac = new clsXmlFactory();
                clsDataDocQueue clsDatQue = new clsDataDocQueue();

                Filial clsTmpFil = new clsDataFilial().funcGetItemByKey(pTaskAction.Filial);
                if (clsTmpFil == null)
                {
                    return clsRtn;
                }

                string varPathList = clsFunction.funcFixFilePath(clsFilMgr.funcGetFolderPath(clsTmpFil.CNPJ, true));
                var varFileList = System.IO.Directory.GetFiles(varPathList, "*.xml");
                foreach (var varFilePath in varFileList)
                {
                    try
                    {
                        System.IO.FileInfo clsInfo = new System.IO.FileInfo(varFilePath);

                        // Null means the file name matches neither the document nor the event
                        // form.
                        DocQueue clsDocQue = funcFillDocItem(clsInfo.Name, clsTmpFil.CNPJ);
                        if (clsDocQue == null)
                        {
                            continue;
                        }

                        // Skipping entries already in the queue keeps repeated scans from queueing
                        // a file twice.
                        if (clsDatQue.funcGetItemByDocItem(clsDocQue) != null)
                        {
                            continue;
                        }

                        clsDatQue.funcInsert(clsDocQue);                        
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcReloadXMLFiles001FromFileSystem. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// File names of 44 characters before the extension, after removing "_DFeDist", are documents; others must read
        /// key-type-sequence.ext, e.g. "K-110111-1.xml" gives K, "110111" and "1". Any other form
        /// yields null.
        /// </summary>
        private DocQueue funcFillDocItem(string pFileName, string pFilial)
        {
            // The suffix is removed before the length test, so a 44-character key followed by it
            // still counts as a document.
            pFileName = pFileName.Replace("_DFeDist", "");
            DocQueue clsDocQue = new DocQueue();
            try
            {               
                if (System.IO.Path.GetFileNameWithoutExtension(pFileName).Length == 44)
                {
                    clsDocQue.DcType = "DOC";
                    clsDocQue.DcKey1 = System.IO.Path.GetFileNameWithoutExtension(pFileName);
                }
                else
                {
                    clsDocQue.DcType = "EVT";
                    // A name with no "-" gives -1 here, Substring throws and the catch below turns
                    // the item into null; missing second dash or dot fails the same way.
                    int intPosi1 = pFileName.IndexOf("-");
                    clsDocQue.DcKey1 = pFileName.Substring(0, intPosi1);

                    intPosi1 = intPosi1 + 1;
                    int intPosi2 = pFileName.IndexOf("-", intPosi1);
                    clsDocQue.DcKey2 = pFileName.Substring(intPosi1, intPosi2 - intPosi1);

                    intPosi2 = intPosi2 + 1;
                    int intPosi3 = pFileName.IndexOf(".", intPosi2);
                    clsDocQue.DcKey3 = pFileName.Substring(intPosi2, intPosi3 - intPosi2);
                }
                // The model is derived from DcKey1 for both documents and events.
                clsDocQue.DcModel = clsFunction.funcGetDFeModel(clsDocQue.DcKey1);
                clsDocQue.Filial = pFilial;
            }
            catch (Exception)
            {
                clsDocQue = null;
            }
            return clsDocQue;
        }

        /// <summary>
        /// Resolves the stored file path for the key through the model's event class and returns
        /// silently when no file is there. Otherwise it parses the XML, picks the matching XML
        /// class and saves the object again. Exceptions are passed up to the caller, which skips
        /// the entry.
        /// </summary>
        private void funcReloadXmlFile(clsXmlFactory pclsXmlFactory, Filial pclsFilial, string pDocKey, string pDFeModel)
        {            
            try
            {
                string varPath = pclsXmlFactory.funcGetEventClass(pclsFilial, _clsConfig, pDFeModel, false).funcGetBinaryFile(pDocKey);
                if (!System.IO.File.Exists(varPath))
                {
                    return;
                }

                var clsXmlDoc = clsXmlHandler.funcGetFile(varPath);
                var clsTmpXmlObj = pclsXmlFactory.funcGetClass(pclsFilial, _clsConfig, clsXmlDoc, true);
                if (clsTmpXmlObj == null)
                {
                    return;
                }

                clsTmpXmlObj.funcSaveXmlObj(clsXmlDoc, null, string.Empty, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the storage key from a queue entry, the reverse of funcFillDocItem: a "DOC" entry
        /// gives K, an "EVT" entry with K, "110111" and "1" gives "K-110111-1". Any other DcType
        /// yields an empty string.
        /// </summary>
        private string funcGetDocListFilePath(DocQueue pDocItem)
        {
            var varPath = string.Empty;
            if (pDocItem.DcType.Equals("DOC"))
            {
                varPath = pDocItem.DcKey1;
            }
            else if (pDocItem.DcType.Equals("EVT"))
            {
                varPath = pDocItem.DcKey1 + "-" + pDocItem.DcKey2 + "-" + pDocItem.DcKey3;
            }
            return varPath;
        }

        /// <summary>
        /// Looks up the channel and the integration class for the doc type and runs it for the key
        /// and filial. A missing channel or class returns an empty result, which counts as success.
        /// For outbound ("SAIDA") doc types the binary is fetched locally first, unless the file
        /// store is "FOLDER".
        /// </summary>
        private clsReturn funcIntegration(string pChannel, string pDocType, string pDocKey, string pFilialId)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                clsDataDocBinary clsDatBin = new clsDataDocBinary();

                Channel clsChaTmp = new clsDataChannel().funcGetItemByKey(pChannel);
                if(clsChaTmp == null)
                {
                    return clsRtn;
                }

                clsInterfaceFactory clsIntFac = new clsInterfaceFactory();
                intInterfaceType objInterfaceType = clsIntFac.funcGetClass(_clsConfig, clsChaTmp, _clsTracer, pDocType);
                if(objInterfaceType == null)
                {
                    return clsRtn;
                }

                if(pDocType.Contains("SAIDA") && !clsFunction.funcGetDbaFileStore(_clsConfig).Equals("FOLDER"))
                {
                    clsDatBin.funcGetInLocal(pDocKey);
                }

                clsRtn = objInterfaceType.funcExecute(pDocKey, pFilialId);                
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcIntegration [ " + pDocType + " / " + pDocKey + " ]." + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Looks up the referral-email row by address and creates a contact from it. A missing row
        /// returns an empty result with no error.
        /// </summary>
        private clsReturn funcSendDataToMautic(string pEmail)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                clsDataReferralEmail clsDatRef = new clsDataReferralEmail();

                ReferralEmail clsItm = clsDatRef.funcGetItemByKey(pEmail);
                if (clsItm == null)
                {
                    return clsRtn;
                }

                clsMauticReferral clsMauRef = new clsMauticReferral();
                clsMauRef.funcCreateContact(clsItm);
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcSendDataToMautic. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Returns an empty result when the document is unknown or already has its XML. If none of
        /// the four listed event types is recorded yet, a CienciaOperacao event is sent first. When
        /// no "959595" event exists it sends DownloadXml, and it finishes only if that event is
        /// recorded afterwards. If "959595" was already there, no finish value is set.
        /// </summary>
        private clsReturn funcCienciaDownloadXml(string pChave)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                bool varExecDownload = false;
                Document clsTmpDoc = new clsDataDoc().funcGetItemByChave(pChave);
                if (clsTmpDoc == null)
                {
                    return clsRtn;
                }

                if (!string.IsNullOrEmpty(clsTmpDoc.HasXml))
                {
                    return clsRtn;
                }

                Filial clsFiliTmp = new clsDataFilial().funcGetItemByKey(clsTmpDoc.Filial);
                clsDocEventFactory clsDocEve = new clsDocEventFactory();

                Event clsHadCan = funcGetEvent(pChave, "210210");
                Event clsHadNon = funcGetEvent(pChave, "210200");
                Event clsHadCor = funcGetEvent(pChave, "210240");
                Event clsHadDes = funcGetEvent(pChave, "210220");

                if (clsHadCan == null && clsHadNon == null && clsHadCor == null && clsHadDes == null)
                {
                    Event clsNewEve = new clsEventTemplate().Get(clsFiliTmp, clsTmpDoc, clsEventTemplate.enEvent.CienciaOperacao);
                    clsRtn = clsDocEve.funcGetClass(clsTmpDoc.Model, clsFiliTmp, clsNewEve).funcExecuteAsync().Result;
                    if (clsRtn.HasError)
                    {
                        return clsRtn;
                    }
                }

                // Checked after the first step so an event recorded by that step counts.
                Event clsHadXml = funcGetEvent(pChave, "959595");
                if (clsHadXml == null)
                {
                    Event clsNewEve = new clsEventTemplate().Get(clsFiliTmp, clsTmpDoc, clsEventTemplate.enEvent.DownloadXml);
                    clsRtn = clsDocEve.funcGetClass(clsTmpDoc.Model, clsFiliTmp, clsNewEve).funcExecuteAsync().Result;
                    if (clsRtn.HasError)
                    {
                        return clsRtn;
                    }

                    // Completion depends on the event now being stored, not just on the call
                    // returning without error.
                    if (funcGetEvent(pChave, "959595") != null)
                    {
                        varExecDownload = true;
                    }

                }

                if (varExecDownload)
                {
                    // Re-read by CNPJ and key so HasXml reflects what the download stored.
                    clsTmpDoc = new clsDataDoc().funcGetItemByKey(clsFiliTmp.CNPJ, pChave);
                    if (clsTmpDoc == null)
                    {
                        return clsRtn;
                    }

                    // The filial's tag is applied only when the XML has arrived and the filial has
                    // a tag set.
                    if (!string.IsNullOrEmpty(clsTmpDoc.HasXml) && !string.IsNullOrEmpty(clsFiliTmp.NFeDownTag))
                    {
                        clsTmpDoc.Tag = clsFiliTmp.NFeDownTag;
                        new clsDataDoc().funcUpdate(clsTmpDoc);
                    }
                    clsRtn.Values.Add(new clsValue("FINISH_TASK", "X"));
                }
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcCienciaDonwloadXML. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Picks a scanner from DocType, the filial and DocKey and runs it; completion is reported
        /// only when the scan has no error.
        /// </summary>
        private clsReturn funcConsultaNSU(TaskAction pTaskAction)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                Filial clsFiliTmp = new clsDataFilial().funcGetItemByKey(pTaskAction.Filial);
                clsNSUScanFactory clsNSUFac = new clsNSUScanFactory();
                clsRtn = clsNSUFac.funcGetClass(pTaskAction.DocType, clsFiliTmp, pTaskAction.DocKey).funcExecuteAsync().Result;
                if (clsRtn.HasError)
                {
                    return clsRtn;
                }

                clsRtn.Values.Add(new clsValue("FINISH_TASK", "X"));
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcConsultaNSU. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;

        }

        /// <summary>
        /// Like funcCienciaDownloadXml without the first event: after a DownloadXml call without
        /// error the task is reported complete whether or not the XML arrived.
        /// </summary>
        private clsReturn funcDownloadXml(string pChave)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                Document clsTmpDoc = new clsDataDoc().funcGetItemByChave(pChave);
                if (clsTmpDoc == null)
                {
                    return clsRtn;
                }

                if (!string.IsNullOrEmpty(clsTmpDoc.HasXml))
                {
                    return clsRtn;
                }

                Filial clsFiliTmp = new clsDataFilial().funcGetItemByKey(clsTmpDoc.Filial);

                clsDocEventFactory clsDocEve = new clsDocEventFactory();
                Event clsNewEve = new clsEventTemplate().Get(clsFiliTmp, clsTmpDoc, clsEventTemplate.enEvent.DownloadXml);
                clsRtn = clsDocEve.funcGetClass(clsTmpDoc.Model, clsFiliTmp, clsNewEve).funcExecuteAsync().Result;
                if (clsRtn.HasError)
                {
                    return clsRtn;
                }

                clsTmpDoc = new clsDataDoc().funcGetItemByKey(clsFiliTmp.CNPJ, pChave);
                if (clsTmpDoc == null)
                {
                    return clsRtn;
                }

                if (!string.IsNullOrEmpty(clsTmpDoc.HasXml) && !string.IsNullOrEmpty(clsFiliTmp.NFeDownTag))
                {
                    clsTmpDoc.Tag = clsFiliTmp.NFeDownTag;
                    new clsDataDoc().funcUpdate(clsTmpDoc);
                }
                clsRtn.Values.Add(new clsValue("FINISH_TASK", "X"));
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcDonwloadXml. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Skips unknown documents and those that already have XML, otherwise runs the model's
        /// status query and reports completion when it has no error.
        /// </summary>
        private clsReturn funcConsultaProtocolo(string pChave)
        {
            clsReturn clsRtn = new clsReturn();
            try
            {
                Document clsTmpDoc = new clsDataDoc().funcGetItemByChave(pChave);
                if (clsTmpDoc == null)
                {
                    return clsRtn;
                }

                if (!string.IsNullOrEmpty(clsTmpDoc.HasXml))
                {
                    return clsRtn;
                }

                Filial clsFiliTmp = new clsDataFilial().funcGetItemByKey(clsTmpDoc.Filial);

                clsDocStatusFactory clsDocSta = new clsDocStatusFactory();
                clsRtn = clsDocSta.funcGetClass(clsTmpDoc.Model, clsFiliTmp, clsTmpDoc).funcExecuteAsync().Result;
                if (clsRtn.HasError)
                {
                    return clsRtn;
                }

                clsRtn.Values.Add(new clsValue("FINISH_TASK", "X"));                
            }
            catch (Exception ex)
            {
                string varMessage = "Erro na função funcConsultaProtocolo. " + ex.Message;
                clsRtn.AddMessage(new clsMessage("E", "9999", varMessage, ex));
            }
            return clsRtn;
        }

        /// <summary>
        /// Returns the single event stored for the key and event type, as the data layer returns
        /// it.
        /// </summary>
        private Event funcGetEvent(string pChave, string pEvent)
        {
            return new clsDataEvent().funcGetItemByChaveTpEvento(pChave, pEvent);
        }

        /// <summary>
        /// Inserts the FIX_ERROR row once. When no filial exists yet the row is inserted already
        /// finished, so it never becomes due.
        /// </summary>
        public void funAddTasksToCorrectKnowedErrors()
        {
            clsDataFilial clsDatFil = new clsDataFilial();
            bool varIsFinished = false;
            if (clsDatFil.funcGetList().Count == 0)
            {
                varIsFinished = true;
            }

            clsDataTaskAction clsDatAct = new clsDataTaskAction();
            TaskAction clsTask = clsDatAct.funcGetItemByKey("FIX_ERROR", "2018-03-25", "XML_INCORRECT", "");
            if (clsTask == null)
            {
                clsTask = new TaskAction();
                clsTask.Action = "FIX_ERROR";
                clsTask.DocType = "2018-03-25";
                clsTask.DocKey = "XML_INCORRECT";
                clsTask.NextAction = "FINISH";
                clsTask.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
                clsTask.Times = "3";
                clsTask.SystemAct = "X";

                if (varIsFinished)
                {
                    clsTask.NextRun = string.Empty;
                    clsTask.Finished = "X";
                    clsTask.Message = "Finalizado ao criar a empresa.";
                }

                clsDatAct.funcInsert(clsTask);
            }
        }


        /// <summary>
        /// A null filial seeds every filial in the table, otherwise only the one given. Each CNPJ
        /// gets at most one CREATE_DOC_LIST row; with pFinished the row is inserted already
        /// finished.
        /// </summary>
        public void funAddTasksToCreateDocList(Filial pclsFilial, bool pFinished)
        {
            List<Filial> clsList = new List<Filial>();
            if (pclsFilial == null)
            {
                clsDataFilial clsDatFil = new clsDataFilial();
                clsList = clsDatFil.funcGetList();
            }
            else
            {
                clsList.Add(pclsFilial);
            }

            foreach (Filial clsFilTmp in clsList)
            {
                clsDataTaskAction clsDatAct = new clsDataTaskAction();
                TaskAction clsTask = clsDatAct.funcGetItemByKey("CREATE_DOC_LIST", "2018-09-05", clsFilTmp.CNPJ, "");
                if (clsTask == null)
                {
                    clsTask = new TaskAction();
                    clsTask.Action = "CREATE_DOC_LIST";
                    clsTask.DocType = "2018-09-05";
                    clsTask.DocKey = clsFilTmp.CNPJ;
                    clsTask.NextAction = "FINISH";
                    clsTask.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
                    clsTask.Times = "3";
                    clsTask.SystemAct = "X";
                    clsTask.Filial = clsFilTmp.CNPJ;
                    clsTask.StartPosit = "0";

                    if (pFinished)
                    {
                        clsTask.NextRun = string.Empty;
                        clsTask.Finished = "X";
                        clsTask.Message = "Finalizado ao criar a empresa.";
                    }

                    clsDatAct.funcInsert(clsTask);
                }
            }
        }

        /// <summary>
        /// Seeds at most one LOAD_XML_001 row per CNPJ, due two minutes after insertion and
        /// starting at position 0.
        /// </summary>
        public void funAddTasksToReloadXMLFiles001(Filial pclsFilial)
        {           
            clsDataTaskAction clsDatAct = new clsDataTaskAction();

            TaskAction clsTask1 = clsDatAct.funcGetItemByKey("LOAD_XML_001", "2018-09-05", pclsFilial.CNPJ, "");
            if (clsTask1 != null)
            {
                return;
            }
           
            clsTask1 = new TaskAction();
            clsTask1.Action = "LOAD_XML_001";
            clsTask1.DocType = "2018-09-05";
            clsTask1.DocKey = pclsFilial.CNPJ;
            clsTask1.NextAction = "FINISH";
            clsTask1.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
            clsTask1.Times = "3";
            clsTask1.SystemAct = "X";
            clsTask1.Filial = pclsFilial.CNPJ;
            clsTask1.StartPosit = "0";

            clsDatAct.funcInsert(clsTask1);
        }

        /// <summary>
        /// Seeds at most one LOAD_XML_002 row per CNPJ, with the same timing and start position as
        /// LOAD_XML_001.
        /// </summary>
        public void funAddTasksToReloadXMLFiles002(Filial pclsFilial)
        {            
            clsDataTaskAction clsDatAct = new clsDataTaskAction();

            TaskAction clsTask1 = clsDatAct.funcGetItemByKey("LOAD_XML_002", "2018-09-05", pclsFilial.CNPJ, "");
            if (clsTask1 != null)
            {
                return;
            }
           
            clsTask1 = new TaskAction();
            clsTask1.Action = "LOAD_XML_002";
            clsTask1.DocType = "2018-09-05";
            clsTask1.DocKey = pclsFilial.CNPJ;
            clsTask1.NextAction = "FINISH";
            clsTask1.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
            clsTask1.Times = "3";
            clsTask1.SystemAct = "X";
            clsTask1.Filial = pclsFilial.CNPJ;
            clsTask1.StartPosit = "0";

            clsDatAct.funcInsert(clsTask1);
        }

        /// <summary>
        /// Inserts the update-check row once. With Frequency "30" it recurs every 30 minutes and
        /// its counter is cleared each run, so it never finishes.
        /// </summary>
        public void funAddTasksToCheckForUpdate()
        {
            clsDataTaskAction clsDatAct = new clsDataTaskAction();
            TaskAction clsTask = clsDatAct.funcGetItemByKey("SOFTWARE-UPDATE", "CHECK", "ZALSARIA", "");
            if (clsTask == null)
            {
                clsTask = new TaskAction();
                clsTask.Action = "SOFTWARE-UPDATE";
                clsTask.DocType = "CHECK";
                clsTask.DocKey = "ZALSARIA";
                clsTask.NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz");
                clsTask.Frequency = "30";
                clsTask.SystemAct = "X";
                clsDatAct.funcInsert(clsTask);
            }
        }

    }
}
