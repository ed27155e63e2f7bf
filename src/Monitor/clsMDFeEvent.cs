/*
 * Sends one MDF-e event to SEFAZ and, when SEFAZ accepts it, records the event together with the
 * answer. funcExecuteAsync runs four steps in order on a worker thread. It picks the
 * MDFeRecepcaoEvento service for the branch's state, builds and signs the request, posts it and
 * reads the result. Each step returns early on error. The steps share the request, response and
 * web service data held by clsAbsWebService. The messages and values of the last step reached are
 * copied into a fresh result.
 */
using System;
using System.Threading.Tasks;
using System.Xml;


namespace Monitor
{
    /// <summary>
    /// Holds the branch and event that an MDF-e event request is built from.
    /// </summary>
    public class clsMDFeEvent : clsAbsWebService, intDocEvent
    {
        /// <summary>
        /// The event to send. funcProcessResult also writes the accepted SEFAZ status back into it.
        /// </summary>
        private Event _Event { get; set; }

        public clsMDFeEvent(Filial pFilial, Event pEvent)
        {
            _Filial = pFilial;
            _Event = pEvent;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            var varReturnAsync = await Task.Run(() =>
            {
                // Must run first: the envelope, action, version and environment that
                // funcGenerateXML uses come from the service selected here.
                clsReturn varReturnRun = this.funcSetWebService("MDFeRecepcaoEvento", this._Filial.Estado, "MDFe");
                if (varReturnRun.HasError) { return varReturnRun; }

                varReturnRun = this.funcGenerateXML(this._Event);
                if (varReturnRun.HasError) { return varReturnRun; }

                varReturnRun = this.funcPostDocument();
                if (varReturnRun.HasError) { return varReturnRun; }

                // Reached only after a post without errors, so the answer is there to read.
                return this.funcProcessResult(this._Event);
            });

            varclsReturnFunc.AddRange(varReturnAsync.Messages);
            varclsReturnFunc.Values.AddRange(varReturnAsync.Values);
            return varclsReturnFunc;
        }

        /// <summary>
        /// As for CT-e, the status is read from infEvento; the stored record is the signed event
        /// with the first retEventoMDFe of the answer.
        /// </summary>
        private clsReturn funcProcessResult(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsReturnCodes = new clsDFeCodes();

            // Status and reason are read from the answer's infEvento.
            string varStSefaz = _clsXmlHelper.Get(_DocResponse, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotSefaz = _clsXmlHelper.Get(_DocResponse, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            if (!varclsReturnCodes.IsStatusOKEvent(varStSefaz))
            {
                // A rejected event leaves pEvent unchanged and builds no record. The code and
                // reason come back as a warning.
                varclsReturnFunc.AddMessage(new clsMessage("W", varStSefaz, varMotSefaz));
                return varclsReturnFunc;
            }
            varclsReturnFunc.AddMessage(new clsMessage("S", varStSefaz, varMotSefaz));

            // The caller's event object is updated in place with the accepted status and reason.
            pEvent.cStat = varStSefaz;
            pEvent.xMotivo = varMotSefaz;

            // PreserveWhitespace keeps whitespace nodes of the imported signed event as they are.
            XmlDocument varxDoc = new XmlDocument { PreserveWhitespace = true };
            varxDoc.AppendChild(varxDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement varxProc = varxDoc.CreateElement("procEventoMDFe");
            varxProc.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/mdfe");
            // The wrapper takes the same version that the request was built with.
            varxProc.SetAttribute("versao", _WebService.WBSVRS);
            varxDoc.AppendChild(varxProc);
            // The break copies only the first match. When no eventoMDFe or retEventoMDFe exists,
            // the wrapper simply lacks that child.
            foreach (XmlElement varxNode in _DocRequest.GetElementsByTagName("eventoMDFe"))
            {
                varxProc.AppendChild(varxDoc.ImportNode(varxNode, true));
                break;
            }
            foreach (XmlElement varxNode in _DocResponse.GetElementsByTagName("retEventoMDFe"))
            {
                varxProc.AppendChild(varxDoc.ImportNode(varxNode, true));
                break;
            }

            // The success message is handed on together with the single wrapper node, read with
            // the second flag false.
            return this.funcProcessNodeList(varclsReturnFunc, varxDoc.GetElementsByTagName("procEventoMDFe"), false);
        }

        private clsReturn funcGenerateXML(Event pEvent)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Starts a fresh request document, and every node below is created in it.
                this.funcSetDocument();

                XmlNode varxNode = this.funcSetEnvelope(_WebService.WBSOAP);
                XmlNode varxNode1 = this.funcSetHeader(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetCabecMsg(varxNode1, "mdfe", _WebService.WBSACT);
                // The header carries the branch's state code and the data version.
                this.funcAddNode(varxNode1, "cUF", this._Filial.Estado);
                this.funcAddNode(varxNode1, "versaoDados", this._WebService.WBSVRS);

                varxNode1 = this.funcSetBody(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetDadosMsg(varxNode1, "mdfe", _WebService.WBSACT);

                XmlElement varxEvento = this._DocRequest.CreateElement("eventoMDFe");
                varxEvento.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/mdfe");
                varxEvento.SetAttribute("versao", this._WebService.WBSVRS);
                varxNode1.AppendChild(varxEvento);

                XmlElement varxInfEvento = this._DocRequest.CreateElement("infEvento");
                // The Id is ID followed by the event type, the access key and the sequence number,
                // joined without separators. The signature below locates infEvento through this
                // attribute.
                varxInfEvento.SetAttribute("Id", "ID" + this._Event.tpEvento + pEvent.Chave + this._Event.nSeqEvento);
                varxEvento.AppendChild(varxInfEvento);

                this.funcAddNode(varxInfEvento, "cOrgao", this._Event.cOrgao);
                this.funcAddNode(varxInfEvento, "tpAmb", this._WebService.WBSENV);
                // A registration of up to 11 characters is sent as CPF; a longer one is sent as
                // CNPJ.
                this.funcAddNode(varxInfEvento, this._Filial.CNPJ.Length <= 11 ? "CPF" : "CNPJ", this._Filial.CNPJ);
                this.funcAddNode(varxInfEvento, "chMDFe", pEvent.Chave);
                // Local time with its UTC offset appended, such as -03:00.
                this.funcAddNode(varxInfEvento, "dhEvento", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                this.funcAddNode(varxInfEvento, "tpEvento", this._Event.tpEvento);
                this.funcAddNode(varxInfEvento, "nSeqEvento", this._Event.nSeqEvento);

                XmlElement varxDetEvento = this._DocRequest.CreateElement("detEvento");
                varxDetEvento.SetAttribute("versaoEvento", this._WebService.WBSVRS);
                varxInfEvento.AppendChild(varxDetEvento);
                this.funcAddNode(varxDetEvento, "descEvento", this._Event.xEvento);
                // xJust is written only when a justification exists, after its special characters
                // are cleaned.
                if (!string.IsNullOrEmpty(this._Event.xJust))
                {
                    this.funcAddNode(varxDetEvento, "xJust", clsFunction.funcClearSpecialCaracter(this._Event.xJust));
                }

                // Signing comes last: infEvento must not change after it.
                XmlElement varAssinatura = funcSignature(varxEvento, "infEvento", "Id");
                // The signature element is imported into the request document and appended after
                // infEvento inside eventoMDFe.
                varxEvento.AppendChild(this._DocRequest.ImportNode(varAssinatura, true));
            }
            catch (Exception varException)
            {
                // Any failure while building or signing becomes an error message with code 999,
                // and nothing is posted from here.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para envio do Evento do MDFe a SEFAZ.", varException));
            }
            return varclsReturnFunc;
        }
    }
}
