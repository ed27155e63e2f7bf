/*
 * Queries one NFC-e's protocol status at SEFAZ and writes the answer into its Document.
 * funcExecuteAsync runs four steps on a thread-pool task: select the NfeConsultaProtocolo service
 * for the document's cUF and the NFCe model, build the request, post it, and parse the response.
 * Each step returns a clsReturn, and the first one with an error ends the chain. The request
 * layout depends on the service version. Parsing stores the authorisation data, saves the
 * document, and then hands any procEventoNFe nodes to the shared event processing.
 */
using System.Xml;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsNFCeStatus : Monitor.clsAbsWebService, intDocStatus
    {
        private Document _Document { get; set; }
        public clsNFCeStatus(Filial pFilial, Document pDocument)
        {
            this._Filial = pFilial;
            this._Document = pDocument;
        }
        public async Task<clsReturn> funcExecuteAsync()
        {
            // The caller gets a fresh clsReturn holding copies of the inner result's messages and
            // values.
            clsReturn varclsReturnFunc = new clsReturn();
            clsReturn varclsReturn;
            varclsReturn = await Task.Run(() =>
            {
                clsReturn varclsReturnFunc2;
                // This must come first, because both XML builders read _WebService for its
                // version, SOAP namespace, action and environment.
                varclsReturnFunc2 = this.funcSetWebService("NfeConsultaProtocolo", _Document.cUF, "NFCe");
                if (varclsReturnFunc2.HasError)
                {
                    return varclsReturnFunc2;
                }
                varclsReturnFunc2 = this.funcGenerateXML(this._Document);
                if (varclsReturnFunc2.HasError)
                {
                    return varclsReturnFunc2;
                }
                // funcProcessResult reads _DocResponse, so it runs only after a post that has no
                // error.
                varclsReturnFunc2 = this.funcPostDocument();
                if (varclsReturnFunc2.HasError)
                {
                    return varclsReturnFunc2;
                }
                return this.funcProcessResult(this._Document);
            });
            varclsReturnFunc.AddRange(varclsReturn.Messages);
            varclsReturnFunc.Values.AddRange(varclsReturn.Values);
            return varclsReturnFunc;
        }
        private clsReturn funcProcessResult(Monitor.Document pDocument)
        {
            clsReturn varclsReturn = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();
            // An empty parent name reads the top-level cStat and xMotivo, which are distinct from
            // the ones inside infProt read below.
            string varcStat = this._clsXmlHelper.Get(this._DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varxMotivo = this._clsXmlHelper.Get(this._DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // Any code that IsStatusOKConsProt rejects is returned as an E message, and the
            // document is neither changed nor saved.
            if (varclsDFeCodes.IsStatusOKConsProt(varcStat))
            {
                varclsReturn.AddMessage(new clsMessage("S", varcStat, varxMotivo, null));
            }
            else
            {
                varclsReturn.AddMessage(new clsMessage("E", varcStat, varxMotivo, null));
                return varclsReturn;
            }
            // dhRecbto holds date and time together, and the helper splits it into DtAut and
            // HrAut.
            string varData = this._clsXmlHelper.Get(this._DocResponse, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            pDocument.DtAut = _clsXmlHelper.funcGetData(varData);
            pDocument.HrAut = _clsXmlHelper.funcGetHora(varData);
            pDocument.Protc = this._clsXmlHelper.Get(this._DocResponse, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            pDocument.cStat = this._clsXmlHelper.Get(this._DocResponse, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            pDocument.xMotivo = this._clsXmlHelper.Get(this._DocResponse, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // The cancel flag follows the top-level cStat, and a status that is not a cancellation
            // clears it to empty.
            if (varclsDFeCodes.IsStatusCancel(varcStat))
            {
                pDocument.Canceled = "X";
            }
            else
            {
                pDocument.Canceled = string.Empty;
            }
            // The document is saved before its event nodes are processed.
            new clsDataDoc().funcUpdate(pDocument);
            XmlNodeList varXmlNodeList = this._DocResponse.GetElementsByTagName("procEventoNFe");
            // The messages built so far are passed in, and the result is replaced with what
            // funcProcessNodeList returns.
            varclsReturn = funcProcessNodeList(varclsReturn, varXmlNodeList, false);
            return varclsReturn;
        }
        private clsReturn funcGenerateXML(Monitor.Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            // Only the exact text "4.00" selects the newer layout; any other version string is
            // built with the 3.10 layout.
            if (this._WebService.WBSVRS.Equals("4.00"))
            {
                varclsReturnFunc = this.funcGenerateXML_400(pDocument);
            }
            else
            {
                varclsReturnFunc = this.funcGenerateXML_310(pDocument);
            }
            return varclsReturnFunc;
        }
        private clsReturn funcGenerateXML_400(Monitor.Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // Called before the envelope is built on _DocRequest, since every later node is
                // created in that document.
                this.funcSetDocument();
                XmlNode varXmlNode = this.funcSetEnvelope(this._WebService.WBSOAP);
                varXmlNode = this.funcSetBody(varXmlNode, this._WebService.WBSOAP, this._WebService.WBSACT);
                // consSitNFe is appended to the node that funcSetDadosMsg returns, and the three
                // fields below go inside it.
                varXmlNode = this.funcSetDadosMsg(varXmlNode, "nfe", this._WebService.WBSACT);
                XmlElement varXmlElementConsSitNFe = this._DocRequest.CreateElement("consSitNFe");
                varXmlElementConsSitNFe.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                varXmlElementConsSitNFe.SetAttribute("versao", this._WebService.WBSVRS);
                varXmlNode.AppendChild(varXmlElementConsSitNFe);
                varXmlNode = varXmlElementConsSitNFe;
                this.funcAddNode(varXmlNode, "tpAmb", this._WebService.WBSENV);
                this.funcAddNode(varXmlNode, "xServ", "CONSULTAR");
                // xServ is always CONSULTAR, and chNFe is the document's access key.
                this.funcAddNode(varXmlNode, "chNFe", pDocument.Chave);
            }
            catch (System.Exception err)
            {
                // Exceptions become an E/999 message, so funcExecuteAsync stops before posting.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status da NFCe na SEFAZ.", err));
            }
            return varclsReturnFunc;
        }
        private clsReturn funcGenerateXML_310(Monitor.Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                this.funcSetDocument();
                XmlNode varXmlNode = this.funcSetEnvelope(this._WebService.WBSOAP);
                // Unlike 4.00, this layout carries cUF and versaoDados in a SOAP header before the
                // body.
                XmlNode varXmlNodeHeader = this.funcSetHeader(varXmlNode, this._WebService.WBSOAP, this._WebService.WBSACT);
                varXmlNodeHeader = this.funcSetCabecMsg(varXmlNodeHeader, "nfe", this._WebService.WBSACT);
                this.funcAddNode(varXmlNodeHeader, "cUF", pDocument.cUF);
                this.funcAddNode(varXmlNodeHeader, "versaoDados", this._WebService.WBSVRS);
                varXmlNode = this.funcSetBody(varXmlNode, this._WebService.WBSOAP, this._WebService.WBSACT);
                varXmlNode = this.funcSetDadosMsg(varXmlNode, "nfe", this._WebService.WBSACT);
                XmlElement varXmlElementConsSitNFe = this._DocRequest.CreateElement("consSitNFe");
                varXmlElementConsSitNFe.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                varXmlElementConsSitNFe.SetAttribute("versao", this._WebService.WBSVRS);
                varXmlNode.AppendChild(varXmlElementConsSitNFe);
                varXmlNode = varXmlElementConsSitNFe;
                this.funcAddNode(varXmlNode, "tpAmb", this._WebService.WBSENV);
                this.funcAddNode(varXmlNode, "xServ", "CONSULTAR");
                this.funcAddNode(varXmlNode, "chNFe", pDocument.Chave);
            }
            catch (System.Exception err)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status da NFCe na SEFAZ.", err));
            }
            return varclsReturnFunc;
        }
    }
}
