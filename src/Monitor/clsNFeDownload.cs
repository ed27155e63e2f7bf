/*
 * Downloads one NFe by access key from the distribution web service and stores what comes back.
 * funcExecuteAsync runs four steps on a worker thread: it resolves the endpoint for the branch's
 * state, builds the request, posts it and parses the response, and it stops at the first step that
 * reports an error. The request and response documents are held in the base class, so the steps
 * rely on this order. Each unzipped docZip is saved through the XML factory, and when a full NFe
 * is among them the download is recorded as an event on the stored document.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsNFeDownload : clsAbsWebService, intDocEvent
    {
        /// <summary>
        /// Carries the access key to download, and its fields are overwritten when the download is
        /// recorded.
        /// </summary>
        private Event _Event { get; set; }

        public clsNFeDownload(Filial pFilial, Event pEvent)
        {
            _Filial = pFilial;
            _Event = pEvent;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsReturn clsRe = await Task.Run(() =>
            {
                // Defines the WebService object
                clsReturn varclsReturn = funcSetWebService("NFeDistribuicaoDFe", _Filial.Estado, "NFe");
                if (varclsReturn.HasError) { return varclsReturn; }

                // Generates the XML document to be sent to webservice
                varclsReturn = funcGenerateXML(_Event);
                if (varclsReturn.HasError) { return varclsReturn; }

                // Performs the POST to the webservice
                varclsReturn = funcPostDocument();
                if (varclsReturn.HasError) { return varclsReturn; }

                // Process the POST return from webservice
                return funcProcessResult(_Event);

            });
            // Copies messages and values into a fresh result, so the caller gets the same shape
            // whether the chain stopped early or finished.
            varclsReturnFunc.AddRange(clsRe.Messages);
            varclsReturnFunc.Values.AddRange(clsRe.Values);
            return varclsReturnFunc;

        }
        /// <summary>
        /// Status is read from anywhere in the response; if the codes table does not accept it as a
        /// download success, a warning is returned before any docZip is read.
        /// </summary>
        private clsReturn funcProcessResult(Event pEvent)
        {
            clsXmlFactory clsFactory = new clsXmlFactory();
            clsReturn clsReRet = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            bool hasXmlDownload = false;

            string cStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string xMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            if (varclsDFeCodes.IsStatusOKDownload(cStat))
                clsReRet.AddMessage(new clsMessage("S", cStat, xMotivo));
            else
            {
                clsReRet.AddMessage(new clsMessage("W", cStat, xMotivo));
                return clsReRet;
            }


            // Each docZip is unzipped and decoded to text, and funcGetClass picks a handler from
            // the content; content it returns null for is skipped. The node's NSU is saved with
            // the document.
            foreach (XmlNode lvNode in _DocResponse.GetElementsByTagName("docZip"))
            {
                var cActualDoc = clsXmlHandler.funcGetStr(clsCompress.funcUnzipText(lvNode.InnerXml));
                var lvXmlDoc = clsFactory.funcGetClass(_Filial, _Configuration, cActualDoc);
                if (lvXmlDoc != null)
                {
                    lvXmlDoc.funcSaveXmlObj(cActualDoc, null, funcGetNSUNumber(lvNode));
                    // This is an exact type comparison, so only a clsXMLNFeDoc handler sets the
                    // flag, not a subclass or any other handler.
                    if (typeof(clsXMLNFeDoc).Equals(lvXmlDoc.GetType()))
                        hasXmlDownload = true;
                }
            }

            if (hasXmlDownload)
                funcSaveEventDownload(pEvent);
            else
                clsReRet.AddMessage(new clsMessage("W", "999", "Download não liberado pela SEFAZ. A Ciência da Operação foi registrada antes?"));

            return clsReRet;
        }

        /// <summary>
        /// Needs the document already stored for this branch and key, otherwise it returns an empty
        /// result and writes nothing. Emission and authorization times both take the current local
        /// time, and the protocol is copied from the stored document.
        /// </summary>
        private clsReturn funcSaveEventDownload(Event pEvent)
        {
            bool isNewEvent = false;

            clsReturn varclsReturnFunc = new clsReturn();
            clsXmlHelper clsHelper = new clsXmlHelper();

            string DocDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            Document varclsDocument = (new clsDataDoc()).funcGetItemByKey(_Filial.CNPJ, pEvent.Chave);
            if (varclsDocument == null) return varclsReturnFunc;

            // Looking up by key, type and sequence makes a repeated download update the same event
            // row instead of inserting another.
            if ((new clsDataEvent()).funcGetItemByKey(pEvent.Chave, pEvent.tpEvento, pEvent.nSeqEvento) == null)
                isNewEvent = true;

            pEvent.Protc = varclsDocument.Protc;
            pEvent.DtEmi = clsHelper.funcGetData(DocDate);
            pEvent.HrEmi = clsHelper.funcGetHora(DocDate);

            pEvent.DtAut = clsHelper.funcGetData(DocDate);//monitor-050521
            pEvent.HrAut = clsHelper.funcGetHora(DocDate);//monitor-050521

            pEvent.cStat = "135";
            pEvent.xMotivo = "Download realizado no Monitor";
            if (isNewEvent)
                (new clsDataEvent()).funcInsert(pEvent);
            else
                (new clsDataEvent()).funcUpdate(pEvent);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Any exception while building is turned into an error message, which makes
        /// funcExecuteAsync skip the post.
        /// </summary>
        private clsReturn funcGenerateXML(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                funcSetDocument();

                XmlNode lvNode;
                XmlNode lvHeaderXml;

                lvNode = funcSetEnvelope(_WebService.WBSOAP);
                lvHeaderXml = funcSetBody(lvNode, _WebService.WBSOAP, _WebService.WBSACT);
                lvHeaderXml = funcSetService(lvHeaderXml, _WebService.WBSTAG, _WebService.WBSACT);
                lvHeaderXml = funcSetDadosMsg(lvHeaderXml, "nfe", _WebService.WBSACT);
                XmlElement lvElement;

                // distDFeInt carries the environment, the author state, the taxpayer id and a
                // consChNFe query that holds the single key.
                lvElement = _DocRequest.CreateElement("distDFeInt");
                lvElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                lvElement.SetAttribute("versao", _WebService.WBSVRS);
                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                funcAddNode(lvHeaderXml, "tpAmb", _WebService.WBSENV);
                // The author's state is the branch's own, as in the NSU queries.
                funcAddNode(lvHeaderXml, "cUFAutor", _Filial.Estado);
                // Ids of at most 11 characters are sent as CPF and longer ones as CNPJ, so a
                // 14-digit id becomes a CNPJ tag.
                if (_Filial.CNPJ.Length <= 11)
                    funcAddNode(lvHeaderXml, "CPF", _Filial.CNPJ);
                else
                    funcAddNode(lvHeaderXml, "CNPJ", _Filial.CNPJ);

                lvElement = _DocRequest.CreateElement("consChNFe");

                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                funcAddNode(lvHeaderXml, "chNFe", pEvent.Chave);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para download da NFe na SEFAZ.", ex));
            }

            return varclsReturnFunc;
        }
    }
}
