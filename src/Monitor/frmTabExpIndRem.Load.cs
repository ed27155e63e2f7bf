/*
 * Loads one page of documents for a filter and shows them in the lsvData tree, with quantity or
 * value totals and a status on each row. The selected view type is passed to _SqlTabData before
 * the SELECT is built. Documents, items, Event790700 records and states are then fetched in bulk
 * by key; in Exporter view, DUE link rows, DUE items, DUE headers and the export documents and
 * their items are fetched as well. A parallel step then pairs these lists into one clsModelDoc per
 * document, capped by a semaphore and collected in a ConcurrentQueue. A sequential step turns each
 * model into a tree of clsOlvIndRem rows, adding child totals into their parents, and sets Roots.
 * Errors are not thrown to the caller but returned inside the clsReturn.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Compression;
using BrightIdeasSoftware;

using data.fiscal.io;
using data.fiscal.io.Models;

using srv.fiscal.io;

using util.fiscal.io;

namespace Monitor
{
    public partial class frmTabExpIndRem : Form
    {
        #region Methods

        #region Async

        #region Load

        /// <summary>
        /// Returns an empty clsReturn on success, or one carrying the caught exception. When pShow
        /// is true, a message panel shows progress and is hidden again in the finally block, even
        /// on the early return or on an error.
        /// </summary>
        public async Task<clsReturn> funcLoadDataAsync(clsDataFilter pclsDataFilter, Boolean pShow = true)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // Application.DoEvents lets the label and panel repaint before the following
                // awaits start.
                if (pShow == true)
                {
                    lbProgress.Text = "Aguarde, obtendo informações do banco de dados...";
                    plnMessage.Visible = true;
                    Application.DoEvents();
                }

                // The filter is stored on the form before any query runs, so it is kept even if
                // loading fails later.
                _clsDataFilter = pclsDataFilter;

                // The view type must be set on _SqlTabData before the SQL is built, because
                // funcGetSqlStrSelectAsync depends on it. Its Value also decides the Exporter mode
                // below.
                clsObjectType varViewType = (clsObjectType)tscViewType.SelectedItem;
                _SqlTabData.funcSetViewType(varViewType);

                string varSqlText = await _SqlTabData.funcGetSqlStrSelectAsync(pclsDataFilter);
                // An empty SQL string ends the load before the list is cleared, so the rows
                // already shown stay as they are and no error is reported.
                if (String.IsNullOrEmpty(varSqlText) == true)
                {
                    return varclsReturnFunc;
                }

                // In Exporter mode, each document item is linked to Event790700 records through
                // DUE rows. In the other mode, the records are matched straight to the document
                // item by key and item number.
                Boolean varByExport = clsFunction.IsEqual(varViewType.Value, "Exporter");
                clsObjectType varUnitType = (clsObjectType)tscUnitType.SelectedItem;
                // With the Quantity unit, rows show raw quantities. With any other unit, every
                // quantity is multiplied by a unit price, shown as R$, and added up into its
                // parent rows.
                Boolean varByQuant = clsFunction.IsEqual(varUnitType.Value, "Quantity");

                lsvData.SuspendLayout();

                // PageSize caps the number of documents returned by the SQL query. When the form
                // is locked, the cap is forced to 4 documents.
                Int64 varCount = clsFunction.funcConvStrToLong(pclsDataFilter.PageSize);
                if (_IsLocked == true)
                {
                    varCount = 4;
                }

                List<Document> varclsDocList = await _clsDataDoc.funcGetListByFullSqlAsync(varSqlText, (int)varCount, _SqlTabData.SqlParam);
                // The key list from the documents drives every later bulk fetch. Items and records
                // are loaded once for the whole page rather than once per document.
                List<string> varDocKeyList = _clsDataDoc.funcGetDocKeyList(varclsDocList);

                // The linking loop below finds the first item with a matching Chave and then walks
                // forward while Chave still matches. It therefore assumes that items of one
                // document are next to each other in this list.
                List<data.fiscal.io.DocItem> varDocItemList = await _clsDataDocItem.funcGetListByChaveListAsync(varDocKeyList);
                List<Event790700> varAverRemList = await _clsDataEvtAver.funcGetListByChaveListAsync(varDocKeyList);

                // The state list is passed to the deadline lookup of every document, so it is
                // loaded once here.
                List<Estado> varStateList = await _clsDataEstado.funcGetByFilterAsync();

                // These lists start empty so that the non-Exporter path can share the same code
                // without null checks.
                List<data.fiscal.io.DueItemRem> varDueItemRemList = new List<data.fiscal.io.DueItemRem>();
                List<data.fiscal.io.DueItem> varDueItemList = new List<data.fiscal.io.DueItem>();
                List<data.fiscal.io.DueHeader> varDueHeaderList = new List<data.fiscal.io.DueHeader>();
                List<Document> varDocExpListInDueItem = new List<Document>();
                List<data.fiscal.io.DocItem> varDocExpItemListInDueItem = new List<data.fiscal.io.DocItem>();
                if (varByExport == true)
                {
                    // The chain runs link rows by document key, then the DUE numbers they refer
                    // to, then DUE items, then export document keys, then export documents and
                    // items. Each step needs the result of the step before it, so the awaits run
                    // in order.
                    varDueItemRemList = await _clsDataDueItemRem.funcGetListByRemNFeListAsync(varDocKeyList);
                    List<string> varDueHeaderNumList = _clsDataDueItemRem.funcGetNumList(varDueItemRemList);
                    varDueItemList = await _clsDataDueItem.funcGetListByNumListAsync(varDueHeaderNumList);
                    List<string> varExpNFeKeyList = _clsDataDueItem.funcGetExpNFeKeyList(varDueItemList);
                    varDocExpListInDueItem = await _clsDataDoc.funcGetListByKeyListAsync(varExpNFeKeyList);
                    varDocExpItemListInDueItem = await _clsDataDocItem.funcGetListByChaveListAsync(varExpNFeKeyList);
                    varDueHeaderList = await _clsDataDueHeader.funcGetItemByDueNumListAsync(varDueHeaderNumList);
                }

                if (pShow == true)
                {
                    lbProgress.Text = "Aguarde, preparando relacionamento das informações...";
                    plnMessage.Visible = true;
                    Application.DoEvents();
                }

                ConcurrentQueue<clsModelDoc> varclsModeList = new ConcurrentQueue<clsModelDoc>();

                // ParallelThreads sets how many documents are linked at once. When parallel mode
                // is off, the semaphore allows one document at a time.
                int varThreads = clsFunction.funcConvStrToInt(_clsConfig.ParallelThreads);
                if (_clsConfig.IsParallel() == false)
                {
                    varThreads = 1;
                }
                
                SemaphoreSlim varSemaphore = new SemaphoreSlim(varThreads);

                // One task is started for each document. The semaphore limits how many of them run
                // their body at the same time. The tasks read the shared lists and never write to
                // them, and each one writes only to its own clsModelDoc.
                await Task.WhenAll(varclsDocList.Select(async varclsDoc =>
                {
                    try
                    {
                        await varSemaphore.WaitAsync();

                        clsModelDoc varclsModel = new clsModelDoc();
                        varclsModel.DocRem = varclsDoc;
                        // The deadline lookup uses the document, the "IndRem" kind and the state
                        // list. Its DeadLine and Warning values later drive the day count and the
                        // header status.
                        varclsModel.ComexDeadLine = await _clsDataComexDeadLine.funcGetAsync(varclsDoc, "IndRem", varStateList);

                        varclsModel.DocItemRemList = new List<clsModelDocItem>();
                        // If no item matches, varIndexOkItem is -1 and the loop is skipped, so the
                        // document gets no item rows.
                        Int32 varIndexOkItem = varDocItemList.FindIndex(x => clsFunction.IsEqual(x.Chave, varclsDoc.Chave));
                        Boolean varNoMoreItem = varIndexOkItem < 0;
                        // varNoMoreItem never changes inside the loop. The loop ends on a break
                        // when the next item belongs to another document, or when the index passes
                        // the end of the list and the indexer throws into the catch. For example,
                        // if items [A1, A2, B1] are searched for A, the loop starts at index 0,
                        // takes A1 and A2, then reads B1 and stops.
                        while (varNoMoreItem == false)
                        {
                            clsModelDocItem varclsModelItem = new clsModelDocItem();
                            try
                            {
                                varclsModelItem.DocItemRem = varDocItemList[varIndexOkItem];
                                // This check runs before the item is added, so an item from the
                                // next document is never attached to this model.
                                if (clsFunction.IsEqual(varclsModelItem.DocItemRem.Chave, varclsDoc.Chave) == false)
                                {
                                    break;
                                }

                                varclsModel.DocItemRemList.Add(varclsModelItem);
                                varclsModel.DocItemRemCount++;

                                varIndexOkItem++;
                            }
                            catch
                            {
                                break;
                            }

                            if (varByExport == true)
                            {
                                // The first search also matches the branch (Filial). If nothing
                                // matches, the second search drops the branch, so a link row
                                // stored under another branch still attaches.
                                List<DueItemRem> varDueItemRemOkList = varDueItemRemList.FindAll(r => clsFunction.IsEqual(r.Filial, varclsModel.DocRem.Filial) && clsFunction.IsEqual(r.RemNFe, varclsModelItem.DocItemRem.Chave) && clsFunction.IsEqualInt(r.RemNFeItem, varclsModelItem.DocItemRem.nItem));
                                if (varDueItemRemOkList.Count <= 0)
                                {
                                    varDueItemRemOkList = varDueItemRemList.FindAll(r => clsFunction.IsEqual(r.RemNFe, varclsModelItem.DocItemRem.Chave) && clsFunction.IsEqualInt(r.RemNFeItem, varclsModelItem.DocItemRem.nItem));
                                }

                                foreach (DueItemRem varDueItemRem in varDueItemRemOkList)
                                {
                                    clsModelDueItemRem varModelDueItemRem = new clsModelDueItemRem();
                                    try
                                    {
                                        varModelDueItemRem.DueItemRem = varDueItemRem;

                                        // A link row points to a DUE item through the pair Num and
                                        // Item. If that pair is not found, DueItemExp stays null.
                                        Int32 varIndexOk = varDueItemList.FindIndex(x => clsFunction.IsEqual(x.Num, varModelDueItemRem.DueItemRem.Num) && clsFunction.IsEqualInt(x.Item, varModelDueItemRem.DueItemRem.Item));
                                        if (varIndexOk >= 0)
                                        {
                                            varModelDueItemRem.DueItemExp = varDueItemList[varIndexOk];
                                        }

                                        // A link row without a DUE header is dropped: continue
                                        // skips it before it is added to DueItemRemList.
                                        varIndexOk = varDueHeaderList.FindIndex(x => clsFunction.IsEqual(x.Num, varModelDueItemRem.DueItemRem.Num));
                                        if (varIndexOk >= 0)
                                        {
                                            varModelDueItemRem.DueHeader = varDueHeaderList[varIndexOk];
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                        // DueItemExp may still be null if the item lookup above
                                        // found nothing. Such a row is skipped here, and the
                                        // remaining rows of this item are still linked.
                                        if (varModelDueItemRem.DueItemExp == null)
                                        {
                                            continue;
                                        }
                                        // Most export documents come from the bulk list. When one
                                        // is missing, it is fetched on its own by branch and key
                                        // through a synchronous call inside the task.
                                        varIndexOk = varDocExpListInDueItem.FindIndex(x => clsFunction.IsEqual(x.Chave, varModelDueItemRem.DueItemExp.ExpNFe));
                                        if (varIndexOk >= 0)
                                        {
                                            varModelDueItemRem.DocExp = varDocExpListInDueItem[varIndexOk];
                                        }
                                        else
                                        {
                                            varModelDueItemRem.DocExp = _clsDataDoc.funcGetItemByKey(varModelDueItemRem.DueItemExp.Filial, varModelDueItemRem.DueItemExp.ExpNFe);
                                        }

                                        // When the export item is not in the bulk list, a
                                        // placeholder DocItem is created with only Chave and
                                        // nItem. Product fields such as xProd then show empty in
                                        // the EXP-DOC-ITEM row.
                                        varIndexOk = varDocExpItemListInDueItem.FindIndex(x => clsFunction.IsEqual(x.Chave, varModelDueItemRem.DueItemExp.ExpNFe) && clsFunction.IsEqualInt(x.nItem, varModelDueItemRem.DueItemExp.ExpNFeItem));
                                        if (varIndexOk >= 0)
                                        {
                                            varModelDueItemRem.DocItemExp = varDocExpItemListInDueItem[varIndexOk];
                                        }
                                        else
                                        {
                                            varModelDueItemRem.DocItemExp = new DocItem { Chave = varModelDueItemRem.DueItemExp.ExpNFe, nItem = varModelDueItemRem.DueItemExp.ExpNFeItem };
                                        }

                                        // A record belongs to this link row only if all four keys
                                        // match: document key, document item, DUE number and DUE
                                        // item. The walk below assumes that matching records sit
                                        // next to each other, in the same way as the item walk
                                        // above.
                                        varIndexOk = varAverRemList.FindIndex(r => clsFunction.IsEqual(r.Chave, varDueItemRem.RemNFe) && clsFunction.IsEqualInt(r.nItem, varDueItemRem.RemNFeItem) && clsFunction.IsEqual(r.nDue, varDueItemRem.Num) && clsFunction.IsEqualInt(r.nItemDue, varDueItemRem.Item));
                                        Boolean varNoMoreItemFind = varIndexOk < 0;
                                        // The loop ends at the first record that differs in any of
                                        // the four keys, or through the catch when the index
                                        // passes the end of the list.
                                        while (varNoMoreItemFind == false)
                                        {
                                            try
                                            {
                                                Event790700 varAverRem = varAverRemList[varIndexOk];
                                                if (clsFunction.IsEqual(varAverRem.Chave, varDueItemRem.RemNFe) == false)
                                                {
                                                    break;
                                                }

                                                if (clsFunction.IsEqualInt(varAverRem.nItem, varDueItemRem.RemNFeItem) == false)
                                                {
                                                    break;
                                                }

                                                if (clsFunction.IsEqual(varAverRem.nDue, varDueItemRem.Num) == false)
                                                {
                                                    break;
                                                }

                                                if (clsFunction.IsEqualInt(varAverRem.nItemDue, varDueItemRem.Item) == false)
                                                {
                                                    break;
                                                }

                                                varModelDueItemRem.AverbRemList.Add(varAverRem);
                                                varModelDueItemRem.AverbRemListCount++;

                                                varIndexOk++;
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }

                                        // Only link rows that passed every check above reach this
                                        // point and are counted in DueItemRemCount, which the
                                        // display loop uses as its bound.
                                        varclsModelItem.DueItemRemList.Add(varModelDueItemRem);
                                        varclsModelItem.DueItemRemCount++;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }

                            if (varByExport == false)
                            {
                                // Without DUE rows, records are matched to the document item only
                                // by key and item number, and then walked forward the same way.
                                Int32 varIndexOk = varAverRemList.FindIndex(r => clsFunction.IsEqual(r.Chave, varclsModelItem.DocItemRem.Chave) && clsFunction.IsEqualInt(r.nItem, varclsModelItem.DocItemRem.nItem));
                                Boolean varNoMoreItemFind = varIndexOk < 0;
                                while (varNoMoreItemFind == false)
                                {
                                    try
                                    {
                                        Event790700 varAverRem = varAverRemList[varIndexOk];
                                        if (clsFunction.IsEqual(varAverRem.Chave, varclsModelItem.DocItemRem.Chave) == false)
                                        {
                                            break;
                                        }

                                        if (clsFunction.IsEqualInt(varAverRem.nItem, varclsModelItem.DocItemRem.nItem) == false)
                                        {
                                            break;
                                        }

                                        varclsModelItem.AverbRemList.Add(varAverRem);
                                        varclsModelItem.AverbRemListCount++;

                                        varIndexOk++;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // The queue keeps the order in which tasks finish. With more than one task
                        // running at once, documents can therefore show in a different order than
                        // the query returned them.
                        varclsModeList.Enqueue(varclsModel);
                    }
                    finally
                    {
                        varSemaphore.Release();
                    }
                    // The finally block releases the semaphore slot for every task, so the next
                    // waiting document can start.
                    return;
                }));

                if (pShow == true)
                {
                    lbProgress.Text = "Aguarde, preparando exibição das informações...";
                    plnMessage.Visible = true;
                    Application.DoEvents();
                }

                // From here on the code runs after every task has ended. The tree is rebuilt from
                // scratch, and the old roots are removed before the new ones are set.
                lsvData.ClearObjects();
                ArrayList varListOLV = new ArrayList();

                // Column formats are set from the unit type before rows are built, so they match
                // the Quantity or value display.
                funcSetCollumnFormat(varUnitType.Value);

                foreach (var varclsModel in varclsModeList)
                {
                    Document varclsDoc = varclsModel.DocRem;
                    data.fiscal.io.Models.Comex.ComexDeadLine varclsComexDeadLine = varclsModel.ComexDeadLine;

                    // These three sums are always money values, quantity times unit price,
                    // whatever unit is shown. They feed only the header status and are not shown
                    // directly. The nullable type lets null values pass through the sums.
                    decimal? varInitDoc = 0;
                    decimal? varInitExpo = 0;
                    decimal? varInitAver = 0;
                    clsOlvIndRem varclsOLVDoc = new clsOlvIndRem();

                    // Number and series are left-padded with zeros. For example, Num "123" and
                    // Serie "1" become "NFe 000000123-001".
                    String varDocNum = clsFunction.funcGetValue(varclsDoc.Num, "").PadLeft(9, '0');
                    String varDocSerie = clsFunction.funcGetValue(varclsDoc.Serie, "").PadLeft(3, '0');

                    varclsOLVDoc.RegType = "REM-DOC-HEAD";
                    varclsOLVDoc.Filial = varclsDoc.Filial;
                    varclsOLVDoc.Chave = varclsDoc.Chave;
                    varclsOLVDoc.DocNum = "NFe " + varDocNum + "-" + varDocSerie;
                    varclsOLVDoc.Valor = varclsDoc.Valor;
                    // In Exporter view the header names the document's issuer (Emit fields); in
                    // the other view it names the recipient (Destin fields).
                    if (varByExport == true)
                    {
                        varclsOLVDoc.Descript = varclsDoc.EmitNome;
                        varclsOLVDoc.Identity = clsFunction.funcFormatDoc(varclsDoc.EmitID);
                    }
                    else
                    {
                        varclsOLVDoc.Descript = varclsDoc.DestinNome;
                        varclsOLVDoc.Identity = clsFunction.funcFormatDoc(varclsDoc.DestinID);
                    }
                    varclsOLVDoc.Tag = varclsDoc.Tag;
                    varclsOLVDoc.Canceled = varclsDoc.Canceled;
                    varclsOLVDoc.HasCancelEvent = varclsDoc.HasCancelEvent;
                    varclsOLVDoc.DocNote = varclsDoc.DocNote;
                    DateTime varDateEmit = clsFunction.funcGetDate(varclsDoc.DtEmi);
                    // The end date is the issue date plus DeadLine days. For example, issued on
                    // day 0 with DeadLine "180", the end date is day 180.
                    DateTime varDataRef = clsFunction.funcGetDate(varclsDoc.DtEmi).AddDays(clsFunction.funcConvStrToInt(varclsComexDeadLine.DeadLine));
                    varclsOLVDoc.DtEmit = varDateEmit;
                    varclsOLVDoc.DtEndOf = varDataRef;
                    Double varDateDiff = DateTime.Now.Subtract(varDateEmit).TotalDays;
                    // The days left are DeadLine minus the days since issue, and Convert.ToInt64
                    // rounds the fraction. For example, DeadLine 180 and 200.4 days since issue
                    // give -20.
                    varclsOLVDoc.DtTotDays = clsFunction.funcConvStrToInt(varclsComexDeadLine.DeadLine) - Convert.ToInt64(varDateDiff);
                    // A document with no XML is shown as a header row only: no item rows, no
                    // totals, and no status is set.
                    if (clsFunction.IsEmpty(varclsDoc.HasXml) == true)
                    {
                        varListOLV.Add(varclsOLVDoc);
                        continue;
                    }

                    // In value mode, the header totals start at zero because they are built up
                    // from the item rows below. In Quantity mode they are left unset, since
                    // quantities of different units are not added together.
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtRem = 0;
                    }
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtExport = 0;
                    }
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtAverb = 0;
                    }

                    // Each document item becomes a REM-DOC-ITEM row. Its export and averbação
                    // totals are added from its child rows, and its status is taken from those
                    // totals.
                    for (var varIndexItemRem = 0; varIndexItemRem < varclsModel.DocItemRemCount; varIndexItemRem++)
                    {
                        clsModelDocItem varclsModelItem = varclsModel.DocItemRemList[varIndexItemRem];
                        DocItem varclsDocItem = varclsModelItem.DocItemRem;

                        clsOlvIndRem varclsOLV = new clsOlvIndRem();
                        varclsOLV.RegType = "REM-DOC-ITEM";
                        varclsOLV.Filial = varclsDoc.Filial;
                        varclsOLV.Chave = varclsDoc.Chave;
                        varclsOLV.DocNum = "Item " + clsFunction.funcGetValue(varclsDocItem.nItem, "").PadLeft(3, '0');
                        varclsOLV.Descript = varclsDocItem.xProd;
                        varclsOLV.ProdCode = varclsDocItem.cProd;
                        varclsOLV.ProdNcm = varclsDocItem.NCM;
                        varclsOLV.ProdCfop = varclsDocItem.CFOP;
                        // The taxable quantity and price (qTrib, vUnTrib) are used when qTrib is
                        // positive; otherwise the commercial ones (qCom, vUnCom). For example,
                        // qTrib 10 and vUnTrib 2.5 add 25 to varInitDoc, and in value mode the row
                        // shows 25 R$ instead of 10.
                        if (clsFunction.funcConvStrToDec(varclsDocItem.qTrib) > 0)
                        {
                            varclsOLV.QtRem = clsFunction.funcConvStrToDec(varclsDocItem.qTrib);
                            varInitDoc = varInitDoc + (varclsOLV.QtRem * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib));
                            if (varByQuant == false)
                            {
                                varclsOLV.QtRem = varclsOLV.QtRem * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib);
                            }
                        }
                        else
                        {
                            varclsOLV.QtRem = clsFunction.funcConvStrToDec(varclsDocItem.qCom);
                            varInitDoc = varInitDoc + (varclsOLV.QtRem * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom));
                            if (varByQuant == false)
                            {
                                varclsOLV.QtRem = varclsOLV.QtRem * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom);
                            }
                        }
                        if (varByQuant == false)
                        {
                            // Only in value mode does the header add up its items, because R$
                            // values can be summed across items with different units.
                            varclsOLVDoc.QtRem = varclsOLVDoc.QtRem + varclsOLV.QtRem;
                        }
                        varclsOLV.QtAverb = 0;
                        varclsOLV.QtExport = 0;
                        varclsOLV.Unit = varclsDocItem.uTrib;
                        if (varByQuant == false)
                        {
                            varclsOLV.Unit = "R$";
                        }

                        if (varByExport == true)
                        {
                            // Each linked DUE row produces an EXP-DOC-HEAD row under this item.
                            // Its single EXP-DOC-ITEM child carries the export quantity, and
                            // AVERB-ITEM grandchildren carry the averbação quantities.
                            for (var varIndex = 0; varIndex < varclsModelItem.DueItemRemCount; varIndex++)
                            {
                                clsModelDueItemRem varModelDueItemRem = varclsModelItem.DueItemRemList[varIndex];
                                DueItemRem varDueItemRem = varModelDueItemRem.DueItemRem;

                                DueHeader varDueHeader = varModelDueItemRem.DueHeader;
                                // These checks skip a link row whose header or export document is
                                // missing, so no export rows are built for it.
                                if (varDueHeader == null)
                                {
                                    continue;
                                }

                                Document varDocExp = varModelDueItemRem.DocExp;
                                if (varDocExp == null)
                                {
                                    continue;
                                }

                                clsOlvIndRem varclsOLVDueNFeHead = new clsOlvIndRem();
                                String varDocExpNum = clsFunction.funcGetValue(varDocExp.Num, "").PadLeft(9, '0');
                                String varDocExpSerie = clsFunction.funcGetValue(varDocExp.Serie, "").PadLeft(3, '0');
                                varclsOLVDueNFeHead.RegType = "EXP-DOC-HEAD";
                                varclsOLVDueNFeHead.Filial = varDocExp.Filial;
                                varclsOLVDueNFeHead.Chave = varDocExp.Chave;
                                varclsOLVDueNFeHead.DocNum = "NFe " + varDocExpNum + "-" + varDocExpSerie;
                                varclsOLVDueNFeHead.Descript = varDocExp.DestinNome;
                                varclsOLVDueNFeHead.Identity = clsFunction.funcFormatDoc(varDocExp.DestinID);
                                varclsOLVDueNFeHead.Tag = varDocExp.Tag;
                                varclsOLVDueNFeHead.Canceled = varDocExp.Canceled;
                                varclsOLVDueNFeHead.HasCancelEvent = varDocExp.HasCancelEvent;
                                varclsOLVDueNFeHead.DocNote = varDocExp.DocNote;
                                varclsOLVDueNFeHead.DtEmit = clsFunction.funcGetDate(varDocExp.DtEmi, true);
                                varclsOLVDueNFeHead.PaisDestName = varDueHeader.PaisDestName;
                                varclsOLVDueNFeHead.TipoDoc = varDueHeader.TipoDoc;
                                varclsOLVDueNFeHead.DataDue = clsFunction.funcGetDate(varDueHeader.DataDue, true);
                                varclsOLVDueNFeHead.DataAverb = clsFunction.funcGetDate(varDueHeader.DataAverb, true);
                                varclsOLVDueNFeHead.NatOper = varDueHeader.NatOper;
                                varclsOLVDueNFeHead.ConEmbNum = varDueHeader.ConEmbNum;
                                varclsOLVDueNFeHead.ConEmbTipo = varDueHeader.ConEmbTipo;
                                varclsOLVDueNFeHead.ConEmbData = clsFunction.funcGetDate(varDueHeader.ConEmbData, true);
                                varclsOLVDueNFeHead.DueNum = varDueHeader.Num;
                                varclsOLVDueNFeHead.DueChave = varDueHeader.Chave;
                                varclsOLVDueNFeHead.DueCanal = varDueHeader.Canal;
                                varclsOLVDueNFeHead.DueStatus = varDueHeader.Status;
                                varclsOLVDueNFeHead.LpcoStatus = varDueHeader.LpcoStat;
                                varclsOLVDueNFeHead.HasDossie = varDueHeader.HasDossie;
                                varclsOLVDueNFeHead.TpDocTrans = varDueHeader.TipoDocTrans;
                                varclsOLVDueNFeHead.ViaTrans = varDueHeader.ViaTransCode;
                                // In value mode, the export header starts its totals at zero
                                // because it adds them up from its one item row.
                                if (varByQuant == false)
                                {
                                    varclsOLVDueNFeHead.QtExport = 0;
                                }
                                if (varByQuant == false)
                                {
                                    varclsOLVDueNFeHead.QtAverb = 0;
                                }

                                DocItem varDocItemExp = varModelDueItemRem.DocItemExp;
                                // DocItemExp is normally set during linking, either found or as a
                                // placeholder, so this row is built for every link row that
                                // reached the display loop.
                                if (varDocItemExp != null)
                                {
                                    clsOlvIndRem varclsOLVDueNFeItem = new clsOlvIndRem();
                                    varclsOLVDueNFeItem.RegType = "EXP-DOC-ITEM";
                                    varclsOLVDueNFeItem.Filial = varDocExp.Filial;
                                    varclsOLVDueNFeItem.Chave = varDocExp.Chave;
                                    varclsOLVDueNFeItem.DocNum = "Item " + clsFunction.funcGetValue(varDocItemExp.nItem, "").PadLeft(3, '0');
                                    varclsOLVDueNFeItem.Descript = varDocItemExp.xProd;
                                    varclsOLVDueNFeItem.ProdCode = varDocItemExp.cProd;
                                    varclsOLVDueNFeItem.ProdNcm = varDocItemExp.NCM;
                                    varclsOLVDueNFeItem.ProdCfop = varDocItemExp.CFOP;
                                    // The exported quantity comes from the link row, not from the
                                    // export document item. It is priced with the unit price of
                                    // this document item (varclsDocItem): vUnTrib when positive,
                                    // otherwise vUnCom.
                                    varclsOLVDueNFeItem.QtExport = clsFunction.funcConvStrToDec(varDueItemRem.RemNFeItemQuant);
                                    if (clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib) > 0)
                                    {
                                        varInitExpo = varInitExpo + (varclsOLVDueNFeItem.QtExport * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib));
                                        if (varByQuant == false)
                                        {
                                            varclsOLVDueNFeItem.QtExport = varclsOLVDueNFeItem.QtExport * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib);
                                        }
                                    }
                                    else
                                    {
                                        varInitExpo = varInitExpo + (varclsOLVDueNFeItem.QtExport * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom));
                                        if (varByQuant == false)
                                        {
                                            varclsOLVDueNFeItem.QtExport = varclsOLVDueNFeItem.QtExport * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom);
                                        }
                                    }
                                    if (varByQuant == false)
                                    {
                                        varclsOLVDueNFeHead.QtExport = varclsOLVDueNFeHead.QtExport + varclsOLVDueNFeItem.QtExport;
                                    }
                                    // The item row always adds the export quantity, even in
                                    // Quantity mode. This is the number that QtDif01 and QtDif03
                                    // of the item compare against.
                                    varclsOLV.QtExport = varclsOLV.QtExport + varclsOLVDueNFeItem.QtExport;
                                    if (varByQuant == false)
                                    {
                                        varclsOLVDoc.QtExport = varclsOLVDoc.QtExport + varclsOLVDueNFeItem.QtExport;
                                    }
                                    varclsOLVDueNFeItem.QtAverb = 0;
                                    varclsOLVDueNFeItem.Unit = varDocItemExp.uTrib;
                                    if (varByQuant == false)
                                    {
                                        varclsOLVDueNFeItem.Unit = "R$";
                                    }

                                    // Each Event790700 record on this link row becomes an
                                    // AVERB-ITEM row. Its quantity qItem is priced the same way as
                                    // the export quantity and added up into the export item, the
                                    // export header in value mode, the document item and the
                                    // document header in value mode.
                                    for (var varIndexAver = 0; varIndexAver < varModelDueItemRem.AverbRemListCount; varIndexAver++)
                                    {
                                        var varclsAverRem = varModelDueItemRem.AverbRemList[varIndexAver];

                                        clsOlvIndRem varclsOLVAverItem = new clsOlvIndRem();
                                        varclsOLVAverItem.RegType = "AVERB-ITEM";
                                        varclsOLVAverItem.Filial = varDocExp.Filial;
                                        varclsOLVAverItem.Chave = varDocExp.Chave;
                                        varclsOLVAverItem.DocNum = "DUE " + varclsAverRem.nDue + " Item " + varclsAverRem.nItemDue;
                                        varclsOLVAverItem.Descript = varDocItemExp.xProd;
                                        varclsOLVAverItem.ProdCode = varDocItemExp.cProd;
                                        varclsOLVAverItem.ProdNcm = varDocItemExp.NCM;
                                        varclsOLVAverItem.ProdCfop = varDocItemExp.CFOP;
                                        varclsOLVAverItem.QtAverb = clsFunction.funcConvStrToDec(varclsAverRem.qItem);
                                        if (clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib) > 0)
                                        {
                                            varInitAver = varInitAver + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib));
                                            if (varByQuant == false)
                                            {
                                                varclsOLVAverItem.QtAverb = varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib);
                                            }
                                        }
                                        else
                                        {
                                            varInitAver = varInitAver + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom));
                                            if (varByQuant == false)
                                            {
                                                varclsOLVAverItem.QtAverb = varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom);
                                            }
                                        }
                                        varclsOLVDueNFeItem.QtAverb = varclsOLVDueNFeItem.QtAverb + varclsOLVAverItem.QtAverb;
                                        if (varByQuant == false)
                                        {
                                            varclsOLVDueNFeHead.QtAverb = varclsOLVDueNFeHead.QtAverb + varclsOLVAverItem.QtAverb;
                                        }
                                        varclsOLV.QtAverb = varclsOLV.QtAverb + varclsOLVAverItem.QtAverb;
                                        if (varByQuant == false)
                                        {
                                            varclsOLVDoc.QtAverb = varclsOLVDoc.QtAverb + varclsOLVAverItem.QtAverb;
                                        }
                                        varclsOLVAverItem.Unit = varclsDocItem.uTrib;
                                        if (varByQuant == false)
                                        {
                                            varclsOLVAverItem.Unit = "R$";
                                        }
                                        varclsOLVAverItem.DtEmbar = clsFunction.funcGetDate(varclsAverRem.dtEmbarque, true);
                                        varclsOLVAverItem.DataAverb = clsFunction.funcGetDate(varclsAverRem.dtAverbacao, true);
                                        varclsOLVAverItem.DueItem = varclsAverRem.nItemDue;
                                        varclsOLVDueNFeItem.Children.Add(varclsOLVAverItem);
                                    }
                                    // The export item status compares exported against averbação
                                    // quantities. For example, 100 exported and 60 averbação give
                                    // QtDif03 40, which is WARNING; 100 and 100 is SUCCESS; 100
                                    // and 120 is ERROR.
                                    varclsOLVDueNFeItem.QtDif03 = varclsOLVDueNFeItem.QtExport - varclsOLVDueNFeItem.QtAverb;
                                    if ((varclsOLVDueNFeItem.QtDif03) < 0)
                                    {
                                        varclsOLVDueNFeItem.Status = "ERROR";
                                    }
                                    else if ((varclsOLVDueNFeItem.QtDif03) > 0)
                                    {
                                        varclsOLVDueNFeItem.Status = "WARNING";
                                    }
                                    else if ((varclsOLVDueNFeItem.QtDif03) == 0)
                                    {
                                        varclsOLVDueNFeItem.Status = "SUCCESS";
                                    }
                                    varclsOLVDueNFeHead.Children.Add(varclsOLVDueNFeItem);
                                    if (varByQuant == false)
                                    {
                                        varclsOLVDueNFeHead.QtDif03 = varclsOLVDueNFeHead.QtExport - varclsOLVDueNFeHead.QtAverb;
                                    }
                                    if (varByQuant == false)
                                    {
                                        varclsOLVDueNFeHead.Unit = "R$";
                                    }
                                    // The export header copies the status of its one item row,
                                    // since each header is built for a single link row.
                                    varclsOLVDueNFeHead.Status = varclsOLVDueNFeItem.Status;
                                    varclsOLV.Children.Add(varclsOLVDueNFeHead);
                                }
                            }
                        }

                        // Without DUE rows, each record counts as both exported and averbação. Its
                        // value is added to varInitExpo and varInitAver, and the record sets
                        // QtExport equal to QtAverb, so QtDif03 stays zero for these rows.
                        if (varByExport == false)
                        {
                            for (var varIndex = 0; varIndex < varclsModelItem.AverbRemListCount; varIndex++)
                            {
                                var varclsAverRem = varclsModelItem.AverbRemList[varIndex];

                                clsOlvIndRem varclsOLVAverItem = new clsOlvIndRem();
                                varclsOLVAverItem.RegType = "AVERB-ITEM";
                                varclsOLVAverItem.Filial = varclsDoc.Filial;
                                varclsOLVAverItem.Chave = varclsDoc.Chave;
                                varclsOLVAverItem.DocNum = "DUE " + varclsAverRem.nDue + " Item " + varclsAverRem.nItemDue;
                                varclsOLVAverItem.Descript = varclsDocItem.xProd;
                                varclsOLVAverItem.ProdCode = varclsDocItem.cProd;
                                varclsOLVAverItem.ProdNcm = varclsDocItem.NCM;
                                varclsOLVAverItem.ProdCfop = varclsDocItem.CFOP;
                                varclsOLVAverItem.QtAverb = clsFunction.funcConvStrToDec(varclsAverRem.qItem);
                                if (clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib) > 0)
                                {
                                    varInitAver = varInitAver + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib));
                                    varInitExpo = varInitExpo + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib));
                                    if (varByQuant == false)
                                    {
                                        varclsOLVAverItem.QtAverb = varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnTrib);
                                    }
                                }
                                else
                                {
                                    varInitAver = varInitAver + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom));
                                    varInitExpo = varInitExpo + (varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom));
                                    if (varByQuant == false)
                                    {
                                        varclsOLVAverItem.QtAverb = varclsOLVAverItem.QtAverb * clsFunction.funcConvStrToDec(varclsDocItem.vUnCom);
                                    }
                                }
                                // The record's own QtExport is copied after any conversion to
                                // value, so both columns show the same unit.
                                varclsOLVAverItem.QtExport = varclsOLVAverItem.QtAverb;
                                varclsOLV.QtAverb = varclsOLV.QtAverb + varclsOLVAverItem.QtAverb;
                                if (varByQuant == false)
                                {
                                    varclsOLVDoc.QtAverb = varclsOLVDoc.QtAverb + varclsOLVAverItem.QtAverb;
                                }
                                varclsOLV.QtExport = varclsOLV.QtExport + varclsOLVAverItem.QtAverb;
                                if (varByQuant == false)
                                {
                                    varclsOLVDoc.QtExport = varclsOLVDoc.QtExport + varclsOLVAverItem.QtAverb;
                                }
                                varclsOLVAverItem.Unit = varclsDocItem.uTrib;
                                if (varByQuant == false)
                                {
                                    varclsOLVAverItem.Unit = "R$";
                                }
                                // These dates are read without the extra true argument that the
                                // Exporter rows pass to funcGetDate.
                                varclsOLVAverItem.DtEmbar = clsFunction.funcGetDate(varclsAverRem.dtEmbarque);
                                varclsOLVAverItem.DataAverb = clsFunction.funcGetDate(varclsAverRem.dtAverbacao);
                                varclsOLVAverItem.DueItem = varclsAverRem.nItemDue;
                                varclsOLV.Children.Add(varclsOLVAverItem);
                            }
                        }
                        // QtDif01 is sent minus exported, QtDif02 is sent minus averbação, and
                        // QtDif03 is exported minus averbação.
                        varclsOLV.QtDif01 = varclsOLV.QtRem - varclsOLV.QtExport;
                        varclsOLV.QtDif02 = varclsOLV.QtRem - varclsOLV.QtAverb;
                        varclsOLV.QtDif03 = varclsOLV.QtExport - varclsOLV.QtAverb;

                        // The checks run in order and the first match wins. No quantity is ERROR,
                        // any negative difference is ERROR, a remaining averbação balance is
                        // WARNING, and an exact match is SUCCESS. For example, QtRem 100, QtExport
                        // 100 and QtAverb 60 give 0, 40 and 40, which is WARNING.
                        if (varclsOLV.QtRem <= 0)
                        {
                            varclsOLV.Status = "ERROR";
                        }
                        else if ((varclsOLV.QtDif01) < 0 || (varclsOLV.QtDif02) < 0 || (varclsOLV.QtDif03) < 0)
                        {
                            varclsOLV.Status = "ERROR";
                        }
                        else if ((varclsOLV.QtDif02) > 0)
                        {
                            varclsOLV.Status = "WARNING";
                        }
                        else if ((varclsOLV.QtDif02) == 0)
                        {
                            varclsOLV.Status = "SUCCESS";
                        }
                        if (varByQuant == false)
                        {
                            varclsOLVDoc.Unit = "R$";
                        }
                        varclsOLVDoc.Children.Add(varclsOLV);
                    }
                    // In value mode, the header differences are computed from its summed R$
                    // totals. In Quantity mode they are left unset, like the header quantities.
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtDif01 = varclsOLVDoc.QtRem - varclsOLVDoc.QtExport;
                    }
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtDif02 = varclsOLVDoc.QtRem - varclsOLVDoc.QtAverb;
                    }
                    if (varByQuant == false)
                    {
                        varclsOLVDoc.QtDif03 = varclsOLVDoc.QtExport - varclsOLVDoc.QtAverb;
                    }

                    // The header differences use the money sums rounded to two decimals, so tiny
                    // fractions from multiplying do not turn an exact match into a WARNING. For
                    // example, 1000.001 sent and 1000 averbação round to a difference of 0.
                    decimal varDifRem01 = Math.Round((varInitDoc - varInitAver).Value, 2);
                    decimal varDifRem02 = Math.Round((varInitDoc - varInitExpo).Value, 2);
                    decimal varDifRem03 = Math.Round((varInitExpo - varInitAver).Value, 2);

                    // A document that is fully averbado and has item rows shows zero days left
                    // instead of a negative count, so an overdue day count no longer shows once it
                    // is settled.
                    if (varDifRem01 <= 0 && varclsOLVDoc.Children.Count > 0 && varclsOLVDoc.DtTotDays < 0)
                    {
                        varclsOLVDoc.DtTotDays = 0;
                    }

                    // The first matching check sets the header status. No money sent is ERROR, any
                    // negative difference is ERROR, an open balance past the deadline is ERROR,
                    // and an open balance within Warning days is WARNING. For example, DeadLine
                    // 180, Warning 30, 20 days left and 100 open gives WARNING; with 40 days left
                    // it falls through to the last WARNING.
                    if (varInitDoc <= 0)
                    {
                        varclsOLVDoc.Status = "ERROR";
                    }
                    else if (varDifRem01 < 0 || varDifRem02 < 0 || varDifRem03 < 0)
                    {
                        varclsOLVDoc.Status = "ERROR";
                    }
                    else if (varclsOLVDoc.DtTotDays <= 0 && varDifRem01 > 0)
                    {
                        varclsOLVDoc.Status = "ERROR";
                    }
                    else if (varclsOLVDoc.DtTotDays <= clsFunction.funcConvStrToInt(varclsComexDeadLine.Warning) && varDifRem01 > 0)
                    {
                        varclsOLVDoc.Status = "WARNING";
                    }
                    else if (varclsOLVDoc.Children.Count <= 0)
                    {
                        varclsOLVDoc.Status = "WARNING";
                    }
                    else if (varDifRem01 == 0)
                    {
                        varclsOLVDoc.Status = "SUCCESS";
                    }
                    else if (varDifRem01 > 0)
                    {
                        varclsOLVDoc.Status = "WARNING";
                    }

                    varListOLV.Add(varclsOLVDoc);
                }

                // Setting Roots only once, after all headers are built, fills the tree in a single
                // update. The filters are then rebuilt, so they apply to the new rows.
                lsvData.Roots = varListOLV;
                funcRebuildFilters();

                // After a reload, the groups are marked as expanded.
                _GroupColapsed = false;

                lsvData.ResumeLayout();
            }
            catch (Exception ex)
            {
                // The exception is stored in the return object instead of being thrown. The caller
                // must check the clsReturn to find out that the load failed.
                varclsReturnFunc.AddException(ex);
            }
            finally
            {
                // The finally block hides the progress panel on every path, including the early
                // return for empty SQL and the caught exception path.
                if (pShow == true)
                {
                    lbProgress.Text = string.Empty;
                    plnMessage.Visible = false;
                    Application.DoEvents();
                }
            }
            return varclsReturnFunc;
        }

        #endregion Load

        #endregion Async

        #endregion Methods
    }
}
