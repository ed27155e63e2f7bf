/*
 * Runs the MDF-e status query for one stored document. When SEFAZ accepts it, the protocol data
 * and the cancellation mark are copied onto the document, which is then saved. funcExecuteAsync
 * chains service selection, request building, posting and result processing on a worker thread and
 * stops at the first step with an error. funcProcessResult then passes any procEventoMDFe records
 * in the answer on to funcProcessNodeList.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// Queries the status of one stored MDF-e by its key and writes the authorization and
    /// cancellation data back to the document record.
    /// </summary>
    public class clsMDFeStatus : clsAbsWebService, intDocStatus
    {
        /// <summary>
        /// The record queried and updated in place. funcProcessResult changes its fields and saves
        /// it.
        /// </summary>
        private Document _Document { get; set; }

        public clsMDFeStatus(Filial pFilial, Document pDocument)
        {
            _Filial = pFilial;
            _Document = pDocument;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {

            clsReturn varclsReturnFunc = new clsReturn();
            clsReturn varclsReturn = await Task.Run(() =>
            {
                clsReturn clsReturnFunc;
                // The web service is chosen by the document's state code, not the branch's state.
                clsReturnFunc = funcSetWebService("MDFeConsultaMDF", _Document.cUF, "MDFe");
                // Each later step needs the one before it: the request uses the selected service's
                // settings, and processing reads the posted answer.
                if (clsReturnFunc.HasError) { return clsReturnFunc; }

                clsReturnFunc = funcGenerateXML(_Document);
                if (clsReturnFunc.HasError) { return clsReturnFunc; }

                clsReturnFunc = funcPostDocument();
                if (clsReturnFunc.HasError) { return clsReturnFunc; }

                return funcProcessResult(_Document);
            });

            // Only the messages and values of the last step reached are copied into the new
            // result.
            varclsReturnFunc.AddRange(varclsReturn.Messages);
            varclsReturnFunc.Values.AddRange(varclsReturn.Values);
            return varclsReturnFunc;
        }

        private clsReturn funcProcessResult(Document pDocument)
        {

            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            // Read without a parent element, unlike the infProt fields below.
            string varcStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varxMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // When the query status is not accepted, only a warning is returned and the stored
            // document is left unchanged.
            if (varclsDFeCodes.IsStatusOKConsProt(varcStat))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varcStat, varxMotivo));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varcStat, varxMotivo));
                return varclsReturnFunc;
            }

            // dhRecbto is split into the document's separate date and time fields.
            string varDhAut = _clsXmlHelper.Get(_DocResponse, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            pDocument.DtAut = _clsXmlHelper.funcGetData(varDhAut);
            pDocument.HrAut = _clsXmlHelper.funcGetHora(varDhAut);
            // Protocol, status and reason come from infProt and overwrite the stored values.
            pDocument.Protc = _clsXmlHelper.Get(_DocResponse, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            pDocument.cStat = _clsXmlHelper.Get(_DocResponse, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            pDocument.xMotivo = _clsXmlHelper.Get(_DocResponse, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Cancellation is judged from the response's top-level cStat, while the stored cStat
            // comes from infProt.
            if (varclsDFeCodes.IsStatusCancel(varcStat))
            { pDocument.Canceled = "X"; }
            else
            { pDocument.Canceled = String.Empty; }

            // The document is saved before any event is processed. An X in Canceled keeps it out
            // of the batch scan's pending query, while a non-cancel status clears an earlier X.
            clsDataDoc varclsDataDoc = new clsDataDoc();
            varclsDataDoc.funcUpdate(pDocument);

            XmlNodeList varXmlLoteStatus;
            // Processes each returned event record with the second flag false, unlike the
            // distribution download.
            varXmlLoteStatus = _DocResponse.GetElementsByTagName("procEventoMDFe");
            // The result is replaced by what funcProcessNodeList returns, with the success message
            // passed in.
            varclsReturnFunc = funcProcessNodeList(varclsReturnFunc, varXmlLoteStatus, false);

            return varclsReturnFunc;
        }

        private clsReturn funcGenerateXML(Document pDocument)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {

                // Starts a fresh request document for this query.
                funcSetDocument();

                XmlNode v_env = funcSetEnvelope(_WebService.WBSOAP);

                XmlNode v_head = funcSetHeader(v_env, _WebService.WBSOAP, _WebService.WBSACT);
                v_head = funcSetCabecMsg(v_head, "mdfe", _WebService.WBSACT);
                // The header uses the document's state code, matching the service chosen in
                // funcExecuteAsync.
                funcAddNode(v_head, "cUF", pDocument.cUF);
                funcAddNode(v_head, "versaoDados", _WebService.WBSVRS);

                XmlNode v_body = funcSetBody(v_env, _WebService.WBSOAP, _WebService.WBSACT);
                v_body = funcSetDadosMsg(v_body, "mdfe", _WebService.WBSACT);
                
                XmlElement varXmlConsSitMDFe;
                varXmlConsSitMDFe = _DocRequest.CreateElement("consSitMDFe");
                varXmlConsSitMDFe.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/MDFe");
                varXmlConsSitMDFe.SetAttribute("versao", _WebService.WBSVRS);

                v_body.AppendChild(varXmlConsSitMDFe);
                // From here on, nodes are added inside consSitMDFe.
                v_body = varXmlConsSitMDFe;
                funcAddNode(v_body, "tpAmb", _WebService.WBSENV);
                // Fixed service action for a status query.
                funcAddNode(v_body, "xServ", "CONSULTAR");
                funcAddNode(v_body, "chMDFe", pDocument.Chave);
                
            }
            catch (Exception ex)
            {
                // A build failure becomes an error message with code 999. On success the result
                // carries no messages.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consulta Status do MDFe na SEFAZ.", ex));
            }
            return varclsReturnFunc;
        }
    }
}
