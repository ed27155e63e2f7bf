/*
 * Sends one NFe event to the event reception web service and records the result. funcExecuteAsync
 * resolves the endpoint, builds a signed envEvento request, posts it and parses the response on a
 * worker thread, stopping at the first step with an error. The endpoint's id picks the request
 * builder: one for the 4.00 layout and an older one that adds a SOAP header. A result is accepted
 * only when both the batch status and the event status pass; then the sent evento and the returned
 * retEvento are joined into one procEventoNFe document and handed to funcProcessNodeList.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;


namespace Monitor
{
    public class clsNFeEvent : clsAbsWebService, intDocEvent
    {
        /// <summary>
        /// The event to send: its tpEvento, nSeqEvento, xEvento, xJust and cOrgao fill the request,
        /// and its status fields receive the accepted result.
        /// </summary>
        private Event _Event
        {
            get;
            set;
        }

        public clsNFeEvent(Filial pFilial, Event pEvent)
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
                clsReturn varclsReturn = funcSetWebService("NfeRecepcaoEvento", _Filial.Estado, "NFe");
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

            // Merges the worker's messages and values into the result returned to the caller.
            varclsReturnFunc.AddRange(clsRe.Messages);
            varclsReturnFunc.Values.AddRange(clsRe.Values);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Checks two statuses in order: the first cStat found anywhere in the response is the
        /// batch's, and the one under infEvento is the event's. If either fails, a warning is
        /// returned and the event is left untouched.
        /// </summary>
        private clsReturn funcProcessResult(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            string cStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string xMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Verifica se o lote foi aceito
            if (varclsDFeCodes.IsStatusOKBatch(cStat))
                varclsReturnFunc.AddMessage(new clsMessage("S", cStat, xMotivo));
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", cStat, xMotivo));
                return varclsReturnFunc;
            }

            // Reads the values scoped to infEvento, separate from the batch-level ones read above.
            cStat = _clsXmlHelper.Get(_DocResponse, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            xMotivo = _clsXmlHelper.Get(_DocResponse, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Verifica se o evento foi aceito pela SEFAZ
            if (varclsDFeCodes.IsStatusOKEvent(cStat))
                varclsReturnFunc.AddMessage(new clsMessage("S", cStat, xMotivo));
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", cStat, xMotivo));
                return varclsReturnFunc;
            }

            // Carrega o Evento XML na classe Evento.
            pEvent.cStat = cStat;
            pEvent.xMotivo = xMotivo;

            // funcGetProcEvento builds a document whose root is procEventoNFe, so this list holds
            // that root; it is passed to funcProcessNodeList together with false.
            XmlNodeList varXmlNodeList = funcGetProcEvento(_DocRequest, _DocResponse).GetElementsByTagName("procEventoNFe");
            varclsReturnFunc = funcProcessNodeList(varclsReturnFunc, varXmlNodeList, false);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Creates a new document with an XML declaration and a procEventoNFe root, then
        /// deep-copies the first evento of the request and the first retEvento of the response
        /// under it; the breaks keep only the first match of each. If either is missing, the root
        /// simply lacks that child.
        /// </summary>
        private XmlDocument funcGetProcEvento(XmlDocument _DocRequest, XmlDocument _DocResponse)
        {
            XmlNode xmlNode;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;

            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The document is still empty, so root is null, and InsertBefore with a null reference
            // adds the declaration as the first node.
            XmlElement root = xmlDocument.DocumentElement;
            xmlDocument.InsertBefore(xmlDeclaration, root);

            XmlNode procNode = xmlDocument;
            XmlElement procEvento;
            procEvento = xmlDocument.CreateElement("procEventoNFe");  //'PAI' DE TODOS, tag inicial do evento
            procEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe"); //cria as TAG's que sao atributos, neste caso o nosso xmlns
            procEvento.SetAttribute("versao", _WebService.WBSVRS); //cria a versão do XML
            procNode.AppendChild(procEvento);
            xmlNode = procEvento;

            foreach (XmlElement lvElement in _DocRequest.GetElementsByTagName("evento"))
            {
                // ImportNode with a deep copy is required because a node from another XmlDocument
                // cannot be appended directly.
                xmlNode.AppendChild(xmlDocument.ImportNode(lvElement, true));

                break;
            }

            foreach (XmlElement lvElement in _DocResponse.GetElementsByTagName("retEvento"))
            {
                xmlNode.AppendChild(xmlDocument.ImportNode(lvElement, true));

                break;
            }

            return xmlDocument;
        }

        private clsReturn funcGenerateXML(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            // A WBSIDN containing "NFe-4.00" picks the header-less layout; any other id, including
            // one for a later version, falls to the 3.10 builder.
            if (_WebService.WBSIDN.Contains("NFe-4.00"))
            {
                varclsReturnFunc = funcGenerateXML_400(pEvent);
            }
            else
            {
                varclsReturnFunc = funcGenerateXML_310(pEvent);
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Nests body, message wrapper, envEvento with idLote 1, evento, infEvento and detEvento,
        /// with no SOAP header; exceptions become an error message so the post is skipped.
        /// </summary>
        private clsReturn funcGenerateXML_400(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                funcSetDocument();

                XmlNode lvNode;
                XmlNode lvHeaderXml;

                lvNode = funcSetEnvelope(_WebService.WBSOAP);
                lvHeaderXml = funcSetBody(lvNode, _WebService.WBSOAP, _WebService.WBSACT);
                lvHeaderXml = funcSetDadosMsg(lvHeaderXml, "nfe", _WebService.WBSACT);
                XmlElement lvElement;

                lvElement = _DocRequest.CreateElement("envEvento");
                lvElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                lvElement.SetAttribute("versao", _WebService.WBSVRS);
                funcAddNode(lvElement, "idLote", "1");
                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                XmlElement lvEvento;
                lvEvento = _DocRequest.CreateElement("evento");
                lvEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                lvEvento.SetAttribute("versao", _WebService.WBSVRS);
                lvHeaderXml.AppendChild(lvEvento);
                lvHeaderXml = lvEvento;

                // Prepara a tag infEvento
                XmlElement lvInfEvento;
                lvInfEvento = _DocRequest.CreateElement("infEvento");

                // The Id is "ID" + tpEvento + key + nSeqEvento as stored, with no padding: for
                // type T, key K and sequence "01" it is "IDTK01", while the nSeqEvento tag below
                // becomes "1".
                string lvel = "ID" + _Event.tpEvento + pEvent.Chave + _Event.nSeqEvento;
                lvInfEvento.SetAttribute("Id", lvel);
                lvHeaderXml.AppendChild(lvInfEvento);
                lvHeaderXml = lvInfEvento;

                funcAddNode(lvHeaderXml, "cOrgao", _Event.cOrgao);
                funcAddNode(lvHeaderXml, "tpAmb", _WebService.WBSENV);
                if (_Filial.CNPJ.Length <= 11)
                    funcAddNode(lvHeaderXml, "CPF", _Filial.CNPJ);
                else
                    funcAddNode(lvHeaderXml, "CNPJ", _Filial.CNPJ);
                funcAddNode(lvHeaderXml, "chNFe", pEvent.Chave);
                // Current local time with seconds and a UTC offset such as -03:00.
                funcAddNode(lvHeaderXml, "dhEvento", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                funcAddNode(lvHeaderXml, "tpEvento", _Event.tpEvento);
                // Parses the sequence as a 64-bit integer, which strips leading zeros; null gives
                // "0", while an empty or non-numeric value throws, and the catch turns that into
                // an error message.
                funcAddNode(lvHeaderXml, "nSeqEvento", Convert.ToInt64(_Event.nSeqEvento).ToString());
                funcAddNode(lvHeaderXml, "verEvento", _WebService.WBSVRS);

                lvElement = _DocRequest.CreateElement("detEvento");
                lvElement.SetAttribute("versao", _WebService.WBSVRS);
                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                funcAddNode(lvHeaderXml, "descEvento", _Event.xEvento);
                // xJust is optional, so an empty or null value leaves the tag out.
                if (!string.IsNullOrEmpty(_Event.xJust))
                    funcAddNode(lvHeaderXml, "xJust", _Event.xJust);

                // funcSignature gets evento, the infEvento tag and the Id attribute name, and its
                // result is appended inside evento after infEvento; it runs only after every
                // infEvento child is in place.
                XmlElement lvSignture = funcSignature(lvEvento, "infEvento", "Id");
                lvEvento.AppendChild(_DocRequest.ImportNode(lvSignture, true));

            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para envio do Evento da NFe a SEFAZ.", ex));
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds the same event body as the 4.00 builder, but the envelope also gets a SOAP header
        /// with nfeCabecMsg carrying cUF and versaoDados.
        /// </summary>
        private clsReturn funcGenerateXML_310(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                funcSetDocument();

                XmlNode lvNode = funcSetEnvelope(_WebService.WBSOAP);
                XmlNode lvHeaderXml = funcSetHeader(lvNode, _WebService.WBSOAP, _WebService.WBSACT);

                lvHeaderXml = funcSetCabecMsg(lvHeaderXml, "nfe", _WebService.WBSACT);

                funcAddNode(lvHeaderXml, "cUF", _Filial.Estado);
                funcAddNode(lvHeaderXml, "versaoDados", _WebService.WBSVRS);

                // The body is created on the envelope node kept in lvNode, not under the header
                // built above.
                lvNode = funcSetBody(lvNode, _WebService.WBSOAP, _WebService.WBSACT);
                lvHeaderXml = funcSetDadosMsg(lvNode, "nfe", _WebService.WBSACT);

                XmlElement lvElement;

                lvElement = _DocRequest.CreateElement("envEvento");
                lvElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                lvElement.SetAttribute("versao", _WebService.WBSVRS);

                funcAddNode(lvElement, "idLote", "1");
                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                XmlElement lvEvento;
                lvEvento = _DocRequest.CreateElement("evento");
                lvEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                lvEvento.SetAttribute("versao", _WebService.WBSVRS);          ////Versão do leiaute do evento. Obrigatório informar o atributo versao na tag evento.


                lvHeaderXml.AppendChild(lvEvento);
                lvHeaderXml = lvEvento;

                XmlElement lvInfEvento;
                lvInfEvento = _DocRequest.CreateElement("infEvento");

                string lvel = "ID" + _Event.tpEvento + pEvent.Chave + _Event.nSeqEvento;
                lvInfEvento.SetAttribute("Id", lvel);
                lvHeaderXml.AppendChild(lvInfEvento);
                lvHeaderXml = lvInfEvento;

                funcAddNode(lvHeaderXml, "cOrgao", _Event.cOrgao);
                funcAddNode(lvHeaderXml, "tpAmb", _WebService.WBSENV);
                if (_Filial.CNPJ.Length <= 11)
                    funcAddNode(lvHeaderXml, "CPF", _Filial.CNPJ);
                else
                    funcAddNode(lvHeaderXml, "CNPJ", _Filial.CNPJ);
                funcAddNode(lvHeaderXml, "chNFe", pEvent.Chave);
                funcAddNode(lvHeaderXml, "dhEvento", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                funcAddNode(lvHeaderXml, "tpEvento", _Event.tpEvento);
                funcAddNode(lvHeaderXml, "nSeqEvento", Convert.ToInt64(_Event.nSeqEvento).ToString());
                funcAddNode(lvHeaderXml, "verEvento", _WebService.WBSVRS);

                lvElement = _DocRequest.CreateElement("detEvento");
                lvElement.SetAttribute("versao", _WebService.WBSVRS);
                lvHeaderXml.AppendChild(lvElement);
                lvHeaderXml = lvElement;

                funcAddNode(lvHeaderXml, "descEvento", _Event.xEvento);
                if (!string.IsNullOrEmpty(_Event.xJust))
                    funcAddNode(lvHeaderXml, "xJust", _Event.xJust);

                XmlElement lvSignture = funcSignature(lvEvento, "infEvento", "Id");
                lvEvento.AppendChild(_DocRequest.ImportNode(lvSignture, true));
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para envio do Evento da NFe a SEFAZ.", ex));
            }

            return varclsReturnFunc;
        }
    }
}
