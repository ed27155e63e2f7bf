/*
 * Queries SEFAZ for the protocol status of one CTe by its key and stores the result on the
 * document. funcExecuteAsync runs funcSetWebService, funcGenerateXML, funcPostDocument and
 * funcProcessResult on a thread-pool task, and stops at the first step whose clsReturn has
 * HasError. On an accepted reply, funcProcessResult copies the authorization date, time, protocol
 * and status onto the document, sets its cancel flag, saves it through clsDataDoc, and passes any
 * procEventoCTe nodes in the reply to funcProcessNodeList.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsCTeStatus : clsAbsWebService, intDocStatus
    {
        /// <summary>
        /// Document being queried: its cUF chooses the endpoint, its Chave is sent, and its
        /// protocol fields are overwritten on success.
        /// </summary>
        private Document _Document { get; set; }

        public clsCTeStatus(Filial pFilial, Document pDocument)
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
                // The endpoint is chosen from the document's cUF; this must run before
                // funcGenerateXML, which reads _WebService.
                varReturnRun = this.funcSetWebService("CteConsultaProtocolo", _Document.cUF, "CTe");
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcGenerateXML(_Document);
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                varReturnRun = this.funcPostDocument();
                if (varReturnRun.HasError)
                {
                    return varReturnRun;
                }

                return this.funcProcessResult(_Document);
            });

            varclsReturnFunc.AddRange(varReturnAsync.Messages);
            varclsReturnFunc.Values.AddRange(varReturnAsync.Values);
            return varclsReturnFunc;
        }


        /// <summary>
        /// Checks the cStat and xMotivo read with an empty parent name, separately from the cStat
        /// and xMotivo inside infProt. A non-accepted status returns a single "W" message and
        /// leaves the document neither changed nor saved.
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

            // dhRecbto is split into separate date and time values through the helper's
            // funcGetData and funcGetHora.
            string varDate = _clsXmlHelper.Get(_DocResponse, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            pDocument.DtAut = _clsXmlHelper.funcGetData(varDate);
            pDocument.HrAut = _clsXmlHelper.funcGetHora(varDate);
            pDocument.Protc = _clsXmlHelper.Get(_DocResponse, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            pDocument.cStat = _clsXmlHelper.Get(_DocResponse, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            pDocument.xMotivo = _clsXmlHelper.Get(_DocResponse, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // The cancel check uses the status read with an empty parent name (varStSefaz), not
            // the infProt cStat stored just above. "X" marks the document as cancelled, and any
            // other status clears the flag.
            if (varclsReturnCodes.IsStatusCancel(varStSefaz))
            {
                pDocument.Canceled = "X";
            }
            else
            {
                pDocument.Canceled = string.Empty;
            }

            // The document is saved before event nodes are processed, so the protocol data
            // persists even if processing the events adds messages.
            new clsDataDoc().funcUpdate(pDocument);

            // Event records are taken straight from the reply, with no assembly step.
            XmlNodeList varxNodeList = _DocResponse.GetElementsByTagName("procEventoCTe");
            varclsReturnFunc = this.funcProcessNodeList(varclsReturnFunc, varxNodeList, false);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds the request with a SOAP header (cUF and versaoDados) and a consSitCTe body.
        /// Exceptions become an "E" 999 message instead of propagating.
        /// </summary>
        private clsReturn funcGenerateXML(Document pDocument)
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
                varxNode1 = this.funcSetCabecMsg(varxNode1, "cte", _WebService.WBSACT);

                this.funcAddNode(varxNode1, "cUF", pDocument.cUF);
                this.funcAddNode(varxNode1, "versaoDados", this._WebService.WBSVRS);

                varxNode1 = this.funcSetBody(varxNode, _WebService.WBSOAP, _WebService.WBSACT);
                varxNode1 = this.funcSetDadosMsg(varxNode1, "cte", _WebService.WBSACT);

                varxElement = _DocRequest.CreateElement("consSitCTe");
                varxElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
                varxElement.SetAttribute("versao", this._WebService.WBSVRS);

                varxNode1.AppendChild(varxElement);
                varxNode1 = varxElement;

                this.funcAddNode(varxNode1, "tpAmb", this._WebService.WBSENV);
                // xServ is the fixed literal "CONSULTAR"; only the key and environment vary.
                this.funcAddNode(varxNode1, "xServ", "CONSULTAR");
                this.funcAddNode(varxNode1, "chCTe", pDocument.Chave);
            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status do CTe na SEFAZ.", varException));
            }

            return varclsReturnFunc;
        }
    }
}
