using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Os itens de um lote de processamento (BatchItem): um item fica pendente enquanto o documento
    /// não tem o XML guardado (clsEvtService.IsToDown). funcDefinePercAsync conta os pendentes em
    /// BthItems e, quando pedido, antes baixa o XML de cada um na SEFAZ (evento 959595, com a
    /// Ciência antes para a NF-e ainda não manifestada).
    /// </summary>
    public class clsBatchService
    {
        private readonly clsEvtService _clsEvtService = new clsEvtService();

        /// <summary>
        /// Conta os itens pendentes do lote em BthItems (pDownload: baixa antes o XML de cada um) e
        /// devolve o percentual concluído no valor "BthPerc". Lote concluído não guarda mais itens.
        /// </summary>
        public async Task<clsReturn> funcDefinePercAsync(string pBthId, bool pDownload)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                clsDataBatchHead varclsDataBatchHead = new clsDataBatchHead();
                clsDataBatchItem varclsDataBatchItem = new clsDataBatchItem();
                BatchHead varBatchHead = await varclsDataBatchHead.funcGetItemByKeyAsync(pBthId);
                if (varBatchHead == null)
                {
                    varclsReturn.AddMessage(new clsMessage("E", "001", "Lote " + pBthId + " não encontrado."));
                    return varclsReturn;
                }

                List<BatchItem> varItemList = await varclsDataBatchItem.funcGetListAsync(pBthId);
                long varPending = 0;
                foreach (BatchItem varItem in varItemList)
                {
                    Document varclsDoc = await new clsDataDoc().funcGetItemByKeyAsync(varItem.Filial, varItem.Chave);
                    if (!_clsEvtService.IsToDown(varclsDoc)) { continue; }

                    if (pDownload)
                    {
                        clsReturn varclsReturnItem = await funcDownloadAsync(varclsDoc);
                        varclsReturn.AddRange(varclsReturnItem);
                        varItem.BitMessage = varclsReturnItem.FirstMessage();
                        await varclsDataBatchItem.funcUpdateAsync(varItem);
                        if (!_clsEvtService.IsToDown(await new clsDataDoc().funcGetItemByKeyAsync(varItem.Filial, varItem.Chave))) { continue; }
                    }
                    varPending++;
                }

                varBatchHead.BthItems = varPending.ToString();
                await varclsDataBatchHead.funcUpdateAsync(varBatchHead);
                if (varPending == 0)
                {
                    await varclsDataBatchItem.funcDeleteByBatchAsync(pBthId);
                }

                long varPerc = varItemList.Count == 0 ? 100 : (varItemList.Count - varPending) * 100 / varItemList.Count;
                varclsReturn.AddValue(new clsValue("BthPerc", varPerc.ToString()));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }

        /// <summary>O download do XML do documento pelos serviços da SEFAZ do seu modelo.</summary>
        private async Task<clsReturn> funcDownloadAsync(Document pclsDoc)
        {
            clsReturn varclsReturn = new clsReturn();
            Filial varclsFilial = await Task.Run(() => new clsDataFilial().funcGetItemByKey(pclsDoc.Filial));
            clsDocEventFactory varclsFactory = new clsDocEventFactory();
            if (varclsFilial == null || clsFunction.IsEmpty(varclsFilial.Certificado))
            {
                varclsReturn.AddMessage(new clsMessage("E", "002", "Chave " + pclsDoc.Chave + " : a empresa " + pclsDoc.Filial + " não tem certificado."));
                return varclsReturn;
            }

            Event varclsEvent = new clsEventTemplate().Get(varclsFilial, pclsDoc, clsEventTemplate.enEvent.DownloadXml);
            if (varclsFactory.funcGetClass(pclsDoc.Model, varclsFilial, varclsEvent) == null)
            {
                varclsReturn.AddMessage(new clsMessage("E", "003", "Chave " + pclsDoc.Chave + " : modelo " + pclsDoc.Model + " sem download na SEFAZ."));
                return varclsReturn;
            }

            // A NF-e ainda não manifestada recebe a Ciência antes do download.
            if (clsFunction.funcIsNFe(pclsDoc.Model) && clsFunction.IsEmpty(pclsDoc.ManifCode))
            {
                Event varclsCiencia = new clsEventTemplate().Get(varclsFilial, pclsDoc, clsEventTemplate.enEvent.CienciaOperacao);
                varclsReturn.AddRange(await varclsFactory.funcGetClass(pclsDoc.Model, varclsFilial, varclsCiencia).funcExecuteAsync());
                if (varclsReturn.HasError) { return varclsReturn; }
            }

            varclsReturn.AddRange(await varclsFactory.funcGetClass(pclsDoc.Model, varclsFilial, varclsEvent).funcExecuteAsync());

            // O XML baixado recebe a etiqueta que a empresa define para os downloads.
            Document varclsDoc = await new clsDataDoc().funcGetItemByKeyAsync(pclsDoc.Filial, pclsDoc.Chave);
            if (varclsDoc != null && !clsFunction.IsEmpty(varclsDoc.HasXml) && !clsFunction.IsEmpty(varclsFilial.NFeDownTag))
            {
                varclsDoc.Tag = varclsFilial.NFeDownTag;
                await Task.Run(() => new clsDataDoc().funcUpdate(varclsDoc));
            }
            return varclsReturn;
        }
    }
}
