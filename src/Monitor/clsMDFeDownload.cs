/*
 * Requests one MDFe document by access key from the MDFeDistribuicaoDFe web service for the
 * filial's state. funcExecuteAsync runs four steps on a thread-pool task and stops at the first
 * clsReturn with HasError: select the service, build the SOAP request in _DocRequest, post it,
 * then read _DocResponse. Each docZip node in the response is unzipped, turned into an XML object
 * by clsXmlFactory and saved. When at least one of them is a clsXMLMDFeDoc, the passed Event is
 * inserted or updated with cStat "135".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsMDFeDownload : clsAbsWebService, intDocEvent
    {

        /// <summary>
        /// Event set by the constructor; its Chave is used both in the request and when saving the
        /// download event.
        /// </summary>
        private Event _Event { get; set; }
        public clsMDFeDownload(Filial pFilial,Event pEvent)
        {
            _Filial = pFilial;
            _Event = pEvent;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            // Only the messages and values of the step that ended the chain, whether by an error
            // or by finishing, are copied into the returned result.
            var varRetCCe = await Task.Run(() => {

                clsReturn pclsReturn = funcSetWebService("MDFeDistribuicaoDFe", _Filial.Estado, "MDFe");
                if (pclsReturn.HasError)
                    return pclsReturn;

                pclsReturn = funcGenerateXML(_Event);
                if (pclsReturn.HasError)
                    return pclsReturn;

                pclsReturn = funcPostDocument();
                if (pclsReturn.HasError)
                    return pclsReturn;

                return funcProcessResult(_Event);
            });

            varclsReturnFunc.AddRange(varRetCCe.Messages);
            varclsReturnFunc.Values.AddRange(varRetCCe.Values);

            return varclsReturnFunc;
        }

        private clsReturn funcProcessResult(Event pEvent)
        {
            clsXmlFactory varclsXmlFactory = new clsXmlFactory();
            clsReturn varclsReturn = new clsReturn();
            clsDFeCodes varclsStatusCodes = new clsDFeCodes();
            Boolean varHasNewFile = false;

            // cStat and xMotivo are read from the response. A status that clsDFeCodes does not
            // accept as a download OK returns with a "W" message and skips the docZip loop.
            string varStrCStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varStrxMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            if (varclsStatusCodes.IsStatusOKDownload(varStrCStat))
            {
                //Retorno de OK para consulta
                varclsReturn.AddMessage(new clsMessage("S", varStrCStat, varStrxMotivo));
            }
            else
            {
                varclsReturn.AddMessage(new clsMessage("W", varStrCStat, varStrxMotivo));

                //Conections or Certify proble - Cert is invalid or certificate has problem (Chain)
                return varclsReturn;
            }

            //Verify if the document has file to download
            foreach (XmlNode varXmlDocZip in _DocResponse.GetElementsByTagName("docZip"))
            {
                // funcGetClass returns null for documents it has no class for; those are skipped.
                // The NSU read from the docZip node is passed along with each save.
                XmlDocument xmlRetDoc = clsXmlHandler.funcGetStr(clsCompress.funcUnzipText(varXmlDocZip.InnerXml));

                intXmlObject varObjClass = varclsXmlFactory.funcGetClass(_Filial, _Configuration, xmlRetDoc);
                if (varObjClass == null)
                    continue;

                varObjClass.funcSaveXmlObj(xmlRetDoc, null, funcGetNSUNumber(varXmlDocZip));

                // An exact type comparison, so only objects whose runtime type is clsXMLMDFeDoc
                // count as the downloaded file.
                if (typeof(clsXMLMDFeDoc).Equals(varObjClass.GetType()))
                    varHasNewFile = true;
            }

            if (varHasNewFile)
            {
                // The result of funcSaveEventDownload is discarded; only the messages gathered in
                // this method are returned.
                funcSaveEventDownload(pEvent);
            }
            else
            {
                varclsReturn.AddMessage(new clsMessage("W", "999", "Download do XML não liberado pela SEFAZ."));
            }

            return varclsReturn;
        }

        /// <summary>
        /// Returns an empty result without saving when no Document exists for the filial CNPJ and
        /// the event key. Otherwise it copies the document's Protc into the event and stamps the
        /// emission and authorisation date and hour with the current time. It then inserts or
        /// updates the event by key, type and sequence number, depending on whether the lookup
        /// found one.
        /// </summary>
        private clsReturn funcSaveEventDownload(Event pEvent)
        {
            Boolean varIsNewEvent = false;

            clsReturn varclsReturn = new clsReturn();
            clsXmlHelper varclsHelper = new clsXmlHelper();
            // Current local time with its UTC offset, in the text form that funcGetData and
            // funcGetHora below split into date and hour.
            string varStrData = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            //Find the key in Document
            Document varDocument = new clsDataDoc().funcGetItemByKey(_Filial.CNPJ, pEvent.Chave);
            if (varDocument == null)
                return varclsReturn;

            //Find the key in Event. If dont exists - Its New
            Event varEvent = new clsDataEvent().funcGetItemByKey(pEvent.Chave, pEvent.tpEvento, pEvent.nSeqEvento);
            if (varEvent == null)
                varIsNewEvent = true;

            //Get more data from document to save in event
            pEvent.Protc = varDocument.Protc;

            //Atributes of a Monitor Event
            pEvent.DtEmi = varclsHelper.funcGetData(varStrData);
            pEvent.HrEmi = varclsHelper.funcGetHora(varStrData);

            pEvent.DtAut = varclsHelper.funcGetData(varStrData);
            pEvent.HrAut = varclsHelper.funcGetHora(varStrData);

            pEvent.cStat = "135";
            pEvent.xMotivo = "Download realizado no Monitor";

            if (varIsNewEvent)
                new clsDataEvent().funcInsert(pEvent);
            else
                new clsDataEvent().funcUpdate(pEvent);

            return varclsReturn;
        }

        /// <summary>
        /// Fills _DocRequest with a SOAP envelope whose header holds cUF and versaoDados, and whose
        /// body holds a distDFeInt element with tpAmb, CPF or CNPJ, and consChMDFe/chMDFe.
        /// Namespace, version and environment come from the selected _WebService.
        /// </summary>
        private clsReturn funcGenerateXML(Event pEvent)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                XmlNode varclsXmlParent;

                funcSetDocument();
                XmlNode varclsXmlEnvelope = funcSetEnvelope(_WebService.WBSOAP);

                varclsXmlParent = funcSetHeader(varclsXmlEnvelope, _WebService.WBSOAP, _WebService.WBSACT);
                varclsXmlParent = funcSetCabecMsg(varclsXmlParent, "mdfe", _WebService.WBSACT);

                funcAddNode(varclsXmlParent, "cUF", _Filial.Estado);
                funcAddNode(varclsXmlParent, "versaoDados", _WebService.WBSVRS);

                varclsXmlParent = funcSetBody(varclsXmlEnvelope, _WebService.WBSOAP, _WebService.WBSACT);
                varclsXmlParent = funcSetDadosMsg(varclsXmlParent, "mdfe", _WebService.WBSACT);

                XmlElement varClsXmlMains = _DocRequest.CreateElement("distDFeInt");
                varClsXmlMains.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/mdfe");
                varClsXmlMains.SetAttribute("versao", _WebService.WBSVRS);
                varclsXmlParent.AppendChild(varClsXmlMains);

                varclsXmlParent = varClsXmlMains;

                funcAddNode(varclsXmlParent, "tpAmb", _WebService.WBSENV);

                // An id of up to 11 characters is sent in a CPF element; longer ones go in a CNPJ
                // element.
                if (_Filial.CNPJ.Length <= 11)
                    funcAddNode(varclsXmlParent, "CPF", _Filial.CNPJ);
                else
                    funcAddNode(varclsXmlParent, "CNPJ", _Filial.CNPJ);

                XmlElement varXmlChEvento = _DocRequest.CreateElement("consChMDFe");
                varclsXmlParent.AppendChild(varXmlChEvento);

                varclsXmlParent = varXmlChEvento;
                funcAddNode(varclsXmlParent, "chMDFe", pEvent.Chave);
            }
            catch (Exception ex)
            {
                // The "E" message sets HasError, so funcExecuteAsync stops before posting.
                varclsReturn.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para download do MDFe na SEFAZ.", ex));
            }
            return varclsReturn;
        }
    }
}
