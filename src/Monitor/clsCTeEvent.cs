/*
 * Sends a CTe event, with a disagreement-of-service detail, to the SEFAZ event reception service
 * and records the result on the event. funcExecuteAsync runs four steps in order on a thread-pool
 * task: funcSetWebService chooses the endpoint, funcGenerateXML builds and signs the request in
 * _DocRequest, funcPostDocument posts it and fills _DocResponse, and funcProcessResult reads the
 * reply. Each step returns a clsReturn, and the first one with HasError is returned without
 * running the later steps. The steps share the base-class state (_WebService, _DocRequest,
 * _DocResponse), so they only work in this order.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsCTeEvent : clsAbsWebService, intDocEvent
    {
        /// <summary>
        /// Event being sent: its cOrgao chooses the endpoint, its fields fill the request, and
        /// funcProcessResult writes cStat and xMotivo back onto it when SEFAZ accepts it.
        /// </summary>
        private Event _Event { get; set; }

        /// <summary>
        /// Only stores the branch and the event; no service call happens until funcExecuteAsync.
        /// </summary>
        public clsCTeEvent(Filial pFilial, Event pEvent)
        {
            this._Filial = pFilial;
            this._Event = pEvent;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            // The step chain runs inside Task.Run, so the blocking post does not run on the
            // caller's thread; the awaited result is then copied into a new clsReturn.
            var varReturnAsync = await Task.Run(() =>
            {
                clsReturn varReturnRun;
                // The endpoint is chosen from the event's cOrgao rather than the branch's state.
                // This must run first because funcGenerateXML reads the _WebService fields it
                // sets.
                varReturnRun = this.funcSetWebService("CteRecepcaoEvento", this._Event.cOrgao, "CTe");
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcGenerateXML(this._Event);
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcPostDocument();
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                return this.funcProcessResult(this._Event);
            });

            // Messages and values are copied, so the caller gets a different clsReturn object from
            // the one built inside the task.
            varclsReturnFunc.AddRange(varReturnAsync.Messages);
            varclsReturnFunc.Values.AddRange(varReturnAsync.Values);
            return varclsReturnFunc;
        }

        /// <summary>
        /// Reads cStat and xMotivo from inside infEvento of the response. A non-accepted status
        /// yields only a "W" message and leaves the event untouched. An accepted status adds an "S"
        /// message, stores the status on the event and hands the combined procEventoCTe to
        /// funcProcessNodeList.
        /// </summary>
        private clsReturn funcProcessResult(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsReturnCodes = new clsDFeCodes();

            string varStSefaz = _clsXmlHelper.Get(_DocResponse, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotSefaz = _clsXmlHelper.Get(_DocResponse, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            if (varclsReturnCodes.IsStatusOKEvent(varStSefaz))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varStSefaz, varMotSefaz));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varStSefaz, varMotSefaz));
                return varclsReturnFunc;
            }

            // Only reached on an accepted status, so a rejected event keeps whatever cStat and
            // xMotivo it had before.
            pEvent.cStat = varStSefaz;
            pEvent.xMotivo = varMotSefaz;

            // Unlike the status query, the procEventoCTe is assembled here from the signed request
            // and the response, because the reply holds only retEventoCTe.
            XmlNodeList varxNodeList = funcGetProcEvento(_DocRequest, _DocResponse).GetElementsByTagName("procEventoCTe");
            varclsReturnFunc = this.funcProcessNodeList(varclsReturnFunc, varxNodeList, false);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds a procEventoCTe holding the first eventoCTe of the request and the first
        /// retEventoCTe of the response; if either is absent that child is simply left out.
        /// </summary>
        private XmlDocument funcGetProcEvento(XmlDocument _DocRequest, XmlDocument _DocResponse)
        {
            XmlNode varxNode;
            XmlDocument varxDoc = new XmlDocument();
            // Keeps the whitespace of the imported nodes unchanged, which the embedded signature
            // over infEvento depends on.
            varxDoc.PreserveWhitespace = true;

            XmlDeclaration varXmlDec = varxDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // DocumentElement is still null on the new document, so InsertBefore with a null
            // reference simply appends the declaration as the first child.
            XmlElement varXmlElement = varxDoc.DocumentElement;
            varxDoc.InsertBefore(varXmlDec, varXmlElement);

            varxNode = varxDoc;

            XmlElement varxEvento = varxDoc.CreateElement("procEventoCTe");

            // xmlns is set as an ordinary attribute, so the element keeps an empty NamespaceURI,
            // and GetElementsByTagName("procEventoCTe") in funcProcessResult still matches it by
            // name.
            varxEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
            varxEvento.SetAttribute("versao", _WebService.WBSVRS);

            varxNode.AppendChild(varxEvento);
            varxNode = varxEvento;

            foreach (XmlElement varxNodeElement in _DocRequest.GetElementsByTagName("eventoCTe"))
            {
                // ImportNode with deep = true copies the element and its subtree into varxDoc; a
                // node from another document cannot be appended directly.
                varxNode.AppendChild(varxDoc.ImportNode(varxNodeElement, true));
                break;
            }

            foreach (XmlElement varxNodeElement in _DocResponse.GetElementsByTagName("retEventoCTe"))
            {
                varxNode.AppendChild(varxDoc.ImportNode(varxNodeElement, true));
                break;
            }

            return varxDoc;
        }

        /// <summary>
        /// Writes the SOAP envelope, header and body into _DocRequest, then signs infEvento. Any
        /// exception is turned into an "E" message with code 999 and is not thrown.
        /// </summary>
        private clsReturn funcGenerateXML(Event pEvent)
        {
            // Gerar o XML

            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                XmlNode varxNode;
                XmlNode varxNode1;

                XmlElement varxEvento;
                XmlElement varxInfEvento;
                XmlElement varxDetEvento;
                XmlElement varxevPrestDesacordo;

                // Runs before any element is created, because every CreateElement below uses
                // _DocRequest.
                this.funcSetDocument();

                varxNode = this.funcSetEnvelope(_WebService.WBSOAP);
                varxNode1 = this.funcSetHeader(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetCabecMsg(varxNode1, "cte", _WebService.WBSACT);

                // The header's cUF is the event's cOrgao, the same value that chose the endpoint.
                this.funcAddNode(varxNode1, "cUF", this._Event.cOrgao);
                this.funcAddNode(varxNode1, "versaoDados", this._WebService.WBSVRS);

                // The body hangs off the envelope node varxNode, not off the header chain in
                // varxNode1.
                varxNode1 = this.funcSetBody(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetDadosMsg(varxNode1, "cte", _WebService.WBSACT);


                varxEvento = this._DocRequest.CreateElement("eventoCTe");
                varxEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
                varxEvento.SetAttribute("versao", this._WebService.WBSVRS);
                varxNode1.AppendChild(varxEvento);
                varxNode1 = varxEvento;

                varxInfEvento = this._DocRequest.CreateElement("infEvento");
                // The Id joins "ID", tpEvento, the key and nSeqEvento with no separators; e.g.
                // tpEvento "610110" and nSeqEvento "01" give "ID610110" + key + "01". This._Event
                // and pEvent are the same object when called from funcExecuteAsync.
                string varNewId = "ID" + this._Event.tpEvento + pEvent.Chave + this._Event.nSeqEvento;
                varxInfEvento.SetAttribute("Id", varNewId);
                varxNode1.AppendChild(varxInfEvento);
                varxNode1 = varxInfEvento;

                this.funcAddNode(varxNode1, "cOrgao", this._Event.cOrgao);
                this.funcAddNode(varxNode1, "tpAmb", this._WebService.WBSENV);

                // A document number of 11 characters or fewer is written as CPF; anything longer
                // is written as CNPJ.
                if (this._Filial.CNPJ.Length <= 11)
                {
                    this.funcAddNode(varxNode1, "CPF", this._Filial.CNPJ);
                }
                else
                {
                    this.funcAddNode(varxNode1, "CNPJ", this._Filial.CNPJ);
                }

                this.funcAddNode(varxNode1, "chCTe", pEvent.Chave);
                // The "zzz" format appends the local UTC offset, e.g. "-03:00", to the local time.
                this.funcAddNode(varxNode1, "dhEvento", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                this.funcAddNode(varxNode1, "tpEvento", this._Event.tpEvento);
                this.funcAddNode(varxNode1, "nSeqEvento", this._Event.nSeqEvento);

                //Detalhes do evento
                varxDetEvento = this._DocRequest.CreateElement("detEvento");
                // versaoEvento reuses the service version string.
                varxDetEvento.SetAttribute("versaoEvento", this._WebService.WBSVRS);
                varxNode1.AppendChild(varxDetEvento);
                varxNode1 = varxDetEvento;

                //Prestacao em desacordo supondo que seja Prestacao...
                varxevPrestDesacordo = this._DocRequest.CreateElement("evPrestDesacordo");
                varxNode1.AppendChild(varxevPrestDesacordo);
                varxNode1 = varxevPrestDesacordo;

                this.funcAddNode(varxNode1, "descEvento", this._Event.xEvento);
                this.funcAddNode(varxNode1, "indDesacordoOper", "1");
                // The justification is passed through funcClearSpecialCaracter before it is placed
                // in xObs.
                this.funcAddNode(varxNode1, "xObs", clsFunction.funcClearSpecialCaracter(this._Event.xJust));

                // The signature covers infEvento, referenced by its Id, so it must be made after
                // every child of infEvento is added; it is then imported into _DocRequest and
                // placed after infEvento inside eventoCTe.
                XmlElement varAssinatura = funcSignature(varxEvento, "infEvento", "Id");

                varxEvento.AppendChild(this._DocRequest.ImportNode(varAssinatura, true));

            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para envio do Evento do CTe a SEFAZ.", varException));
            }
            return varclsReturnFunc;
        }
    }
}
