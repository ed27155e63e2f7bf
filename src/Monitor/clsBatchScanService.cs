/*
 * Queues every stored document that still lacks its XML and is not cancelled into numbered
 * batches, then hands each non-empty batch of the requested type to clsBatchService and merges
 * what it returns. funcSyncAsync first walks the branches and reads each one's pending documents
 * with consSqlPendent. For each slice it writes a BatchHead and then that batch's BatchItem rows.
 * The second pass reads every batch head back, so batches left by earlier runs are processed too.
 * The query filters out documents already present in BatchItem, so a rerun only batches new
 * documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Download dos XML pendentes em lotes: os documentos guardados sem XML (e não cancelados) de
    /// cada empresa com certificado, que ainda não estão em um lote, vão para lotes novos de até
    /// consBatchSize itens (BatchHead/BatchItem); depois cada lote com itens pendentes baixa os
    /// seus XML na SEFAZ (clsBatchService) e conta os que faltam.
    /// </summary>
    public class clsBatchScanService
    {
        /// <summary>Web: o download pelos serviços web da SEFAZ.</summary>
        public enum enBatchType { Web }

        /// <summary>
        /// Upper bound on items per batch. For example, 120 pending documents of one branch become
        /// batches of 50, 50 and 20.
        /// </summary>
        public const int consBatchSize = 50;

        /// <summary>
        /// The not-exists test on Filial and Chave keeps a document from entering two batches.
        /// Ordering by Chave gives the slicing below a stable order.
        /// </summary>
        private const string consSqlPendent = "Select * from Document Where Filial = @pFilial"
            + " and (HasXml is null or HasXml = '') and (Canceled is null or Canceled = '')"
            + " and not exists (Select 1 from BatchItem Where BatchItem.Filial = Document.Filial and BatchItem.Chave = Document.Chave)"
            + " Order By Chave";

        public async Task<clsReturn> funcSyncAsync(enBatchType pBatchType)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                clsDataBatchHead varclsDataBatchHead = new clsDataBatchHead();
                clsDataBatchItem varclsDataBatchItem = new clsDataBatchItem();
                // WEB for the only enum value. It serves as the counter type when heads are
                // created and as the BthId prefix filtered in the second pass.
                string varBthType = pBatchType.ToString().ToUpper();

                List<Filial> varFilialList = await Task.Run(() => new clsDataFilial().funcGetList());
                foreach (Filial varclsFilial in varFilialList)
                {
                    if (clsFunction.IsEqual(varclsFilial.CNPJ, clsDataGeral.funcGetFilialDummnyIdnt())) { continue; }

                    List<Document> varDocList = await new clsDataDoc().funcGetListByFullSqlAsync(consSqlPendent, 0, new { pFilial = varclsFilial.CNPJ });
                    // Branches with nothing pending are skipped before the certificate check, so
                    // the warning is raised only when documents would be left out of the batches.
                    if (varDocList.Count == 0) { continue; }
                    if (clsFunction.IsEmpty(varclsFilial.Certificado))
                    {
                        varclsReturn.AddMessage(new clsMessage("W", "001", "Empresa " + varclsFilial.CNPJ + " sem certificado: " + varDocList.Count + " XML pendente(s) fora dos lotes."));
                        continue;
                    }

                    for (int varStart = 0; varStart < varDocList.Count; varStart += consBatchSize)
                    {
                        List<Document> varPart = varDocList.Skip(varStart).Take(consBatchSize).ToList();
                        // The head is written with its item count before its items. Slices are cut
                        // from one branch's list, so a batch never mixes branches.
                        BatchHead varBatchHead = await varclsDataBatchHead.funcInsertAsync(varBthType, varPart.Count);
                        foreach (Document varclsDoc in varPart)
                        {
                            await varclsDataBatchItem.funcInsertAsync(new BatchItem { BthId = varBatchHead.BthId, Filial = varclsDoc.Filial, Chave = varclsDoc.Chave });
                        }
                    }
                }

                clsBatchService varclsBatchService = new clsBatchService();
                foreach (BatchHead varBatchHead in await varclsDataBatchHead.funcGetListAsync())
                {
                    // Heads of other types, and heads whose BthItems text is not a positive
                    // number, are skipped.
                    if (!varBatchHead.BthId.StartsWith(varBthType + "-") || clsFunction.funcConvStrToLong(varBatchHead.BthItems) <= 0) { continue; }
                    varclsReturn.AddRange(await varclsBatchService.funcDefinePercAsync(varBatchHead.BthId, true));
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run, but the messages gathered up to that point stay in
                // the returned result.
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }
    }
}
