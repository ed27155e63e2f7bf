/*
 * Queries SEFAZ for the protocol status of one NFe by its key and stores the result on the
 * document. funcExecuteAsync chains funcSetWebService, funcGenerateXML, funcPostDocument and
 * funcProcessResult on a thread-pool task, and stops at the first step whose clsReturn has
 * HasError. The request layout depends on the selected service: an identifier containing
 * "NFe-4.00" gets a body-only envelope, and any other gets a SOAP header carrying cUF and
 * versaoDados. On an accepted reply, the document gets its protocol data and cancel flag, is
 * saved, and any procEventoNFe nodes go to funcProcessNodeList.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsNFeStatus : clsAbsWebService, intDocStatus
    {
        private Document _Document { get; set; }

        public clsNFeStatus(Filial pFilial, Document pDocument)
        {
            this._Filial = pFilial;
            this._Document = pDocument;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            var varReturnAsync = await Task.Run(() =>
            {
                clsReturn varReturnRun;
                // The endpoint is chosen from the document's cUF; funcGenerateXML later reads
                // WBSIDN from it to pick the layout.
                varReturnRun = this.funcSetWebService("NfeConsultaProtocolo", this._Document.cUF, "NFe");
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcGenerateXML(this._Document);
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcPostDocument();
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                return this.funcProcessResult(this._Document);
            });

            varclsReturnFunc.AddRange(varReturnAsync.Messages);
            varclsReturnFunc.Values.AddRange(varReturnAsync.Values);
            return varclsReturnFunc;
        }

        /// <summary>
        /// Copies the protocol date, time, number and status from infProt onto the document only
        /// after the status read with an empty parent name is accepted. A non-accepted status
        /// returns a single "W" message and saves nothing.
        /// </summary>
        private clsReturn funcProcessResult(Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsReturnCodes = new clsDFeCodes();

            string varStSefaz = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotSefaz = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            if (varclsReturnCodes.IsStatusOKConsProt(varStSefaz))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varStSefaz, varMotSefaz));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varStSefaz, varMotSefaz));
                return varclsReturnFunc;
            }

            string varDate = _clsXmlHelper.Get(_DocResponse, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            pDocument.DtAut = _clsXmlHelper.funcGetData(varDate);
            pDocument.HrAut = _clsXmlHelper.funcGetHora(varDate);
            pDocument.Protc = _clsXmlHelper.Get(_DocResponse, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            pDocument.cStat = _clsXmlHelper.Get(_DocResponse, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            pDocument.xMotivo = _clsXmlHelper.Get(_DocResponse, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // The cancel check uses the status read with an empty parent name, not the infProt
            // cStat; "X" marks the document as cancelled, and any other status clears it.
            if (varclsReturnCodes.IsStatusCancel(varStSefaz))
            {
                pDocument.Canceled = "X";
            }
            else
            {
                pDocument.Canceled = string.Empty;
            }

            // Saved before the event nodes are processed.
            new clsDataDoc().funcUpdate(pDocument);

            XmlNodeList varxNodeList = _DocResponse.GetElementsByTagName("procEventoNFe");
            varclsReturnFunc = this.funcProcessNodeList(varclsReturnFunc, varxNodeList, false);

            return varclsReturnFunc;
        }

        private clsReturn funcGenerateXML(Document pDocument)
        {
            // Gerar o XML

            clsReturn varclsReturnFunc = new clsReturn();

            // A plain substring test on the service identifier; any identifier without "NFe-4.00"
            // falls back to the layout with a header.
            if(_WebService.WBSIDN.Contains("NFe-4.00"))
            {
                varclsReturnFunc = this.funcGenerateXML_400(pDocument);

            }
            else
            {
                varclsReturnFunc = this.funcGenerateXML_310(pDocument);

            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Envelope with body and dadosMsg only, and no cabecMsg header, so cUF is not sent in this
        /// layout.
        /// </summary>
        private clsReturn funcGenerateXML_400(Document pDocument)
        {
            // Gerar o XML

            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                XmlNode varxNode;
                XmlElement varxElement;

                this.funcSetDocument();

                varxNode = this.funcSetEnvelope(this._WebService.WBSOAP);
                varxNode = this.funcSetBody(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode = this.funcSetDadosMsg(varxNode, "nfe", _WebService.WBSACT);

                varxElement = _DocRequest.CreateElement("consSitNFe");
                // Here versao is set before xmlns, the reverse of the other builders, which
                // changes only the attribute order in the output.
                varxElement.SetAttribute("versao", _WebService.WBSVRS);
                varxElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");

                varxNode.AppendChild(varxElement);
                varxNode = varxElement;

                this.funcAddNode(varxNode, "tpAmb", this._WebService.WBSENV);
                this.funcAddNode(varxNode, "xServ", "CONSULTAR");
                this.funcAddNode(varxNode, "chNFe", pDocument.Chave);
            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status da NFe na SEFAZ.", varException));
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Same consSitNFe body as the 4.00 builder, plus a SOAP header whose cabecMsg carries the
        /// document's cUF and the service version.
        /// </summary>
        private clsReturn funcGenerateXML_310(Document pDocument)
        {
            // Gerar o XML

            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                XmlNode varxNode;
                XmlNode varxNode1;
                XmlElement varxElement;

                this.funcSetDocument();

                varxNode = this.funcSetEnvelope(this._WebService.WBSOAP);
                varxNode1 = this.funcSetHeader(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetCabecMsg(varxNode1, "nfe", _WebService.WBSACT);

                this.funcAddNode(varxNode1, "cUF", pDocument.cUF);
                this.funcAddNode(varxNode1, "versaoDados", this._WebService.WBSVRS);

                varxNode1 = this.funcSetBody(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetDadosMsg(varxNode1, "nfe", _WebService.WBSACT);

                varxElement = _DocRequest.CreateElement("consSitNFe");
                varxElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                varxElement.SetAttribute("versao", this._WebService.WBSVRS);

                varxNode1.AppendChild(varxElement);
                varxNode1 = varxElement;

                this.funcAddNode(varxNode1, "tpAmb", this._WebService.WBSENV);
                this.funcAddNode(varxNode1, "xServ", "CONSULTAR");
                this.funcAddNode(varxNode1, "chNFe", pDocument.Chave);
            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status da NFe na SEFAZ.", varException));
            }
            return varclsReturnFunc;
        }
    }
}
