/*
 * Asks the CTe distribution web service for documents, starting from an NSU, on behalf of one
 * branch. funcExecuteAsync runs four steps in a fixed order on a thread-pool thread: choose the
 * service for the branch's state, build the SOAP request, post it, and process the response. The
 * steps share state through the base class: funcGenerateXML reads _WebService and writes
 * _DocRequest, and funcProcessResult reads _DocResponse. The first step whose return has an error
 * ends the chain, and that step's return is the one passed back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsCTeConsNSU : clsAbsWebService , intNSUScan
    {
        private string _NSUNumber { get; set; }

        public clsCTeConsNSU(Filial pFilial, string pNSUNumber)
        {
            // Both values are kept for the later steps and are not validated here.
            _Filial = pFilial; _NSUNumber = pNSUNumber;
        }

        public async  Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            clsReturn varclsReturn = await Task.Run(() =>
              {

                  clsReturn variclsReturnSW = funcSetWebService("CTeDistribuicaoDFe", _Filial.Estado, "CTe");
                  if (variclsReturnSW.HasError) { return variclsReturnSW; }

                  clsReturn variclsReturnGX = funcGenerateXML(_NSUNumber);
                  if (variclsReturnGX.HasError) { return variclsReturnGX; }

                  clsReturn variclsReturnPD = funcPostDocument();
                  if (variclsReturnPD.HasError) { return variclsReturnPD; }

                  clsReturn variclsReturnPR = funcProcessResult();
                  if (variclsReturnPR.HasError) { return variclsReturnPR; }

                  return variclsReturnPR;
              });

            // Messages and Values from whichever step ended the chain are copied into a fresh
            // return object.
            varclsReturnFunc.AddRange(varclsReturn.Messages);
            varclsReturnFunc.Values.AddRange(varclsReturn.Values);
            return varclsReturnFunc;
        }



        private clsReturn funcProcessResult()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            // cStat and xMotivo are read by tag name from anywhere in the response.
            string varStatus = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // A status outside the download-OK set produces a W message and an early return, so no
            // docZip elements are processed.
            if (varclsDFeCodes.IsStatusOKDownload(varStatus))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varStatus, varMotivo));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varStatus, varMotivo));
                return varclsReturnFunc; 
            }


            // Every docZip element in the response is passed on. The success message already added
            // goes in through the same return object, and the object funcProcessNodeList returns
            // becomes this method's result.
            XmlNodeList varNodeList = _DocResponse.GetElementsByTagName("docZip");

            varclsReturnFunc = funcProcessNodeList(varclsReturnFunc, varNodeList, true);

            return varclsReturnFunc;
        }

        private clsReturn funcGenerateXML(string pNSUNumber)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Runs first so that _DocRequest exists before the envelope and elements are
                // created in it.
                funcSetDocument();

                // Monta o envelope SOAP
                XmlNode soapEnvelopeXml = funcSetEnvelope(_WebService.WBSOAP);
                XmlNode xBodyNode = funcSetBody(soapEnvelopeXml, _WebService.WBSOAP, _WebService.WBSACT);
                xBodyNode = funcSetService(xBodyNode, _WebService.WBSTAG, _WebService.WBSACT);
                xBodyNode = funcSetDadosMsg(xBodyNode, "cte", _WebService.WBSACT);

                // XML do corpo da mensagem
                XmlElement varElementRoot = _DocRequest.CreateElement("distDFeInt");
                varElementRoot.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
                varElementRoot.SetAttribute("versao", _WebService.WBSVRS);
                xBodyNode.AppendChild(varElementRoot);

                XmlNode xNode = varElementRoot as XmlNode;

                funcAddNode(xNode, "tpAmb", _WebService.WBSENV);
                funcAddNode(xNode, "cUFAutor", _Filial.Estado);

                // A CPF has 11 digits and a CNPJ has 14, so values of up to 11 characters are sent
                // as CPF.
                if (_Filial.CNPJ.Length <= 11)
                {
                    funcAddNode(xNode, "CPF", _Filial.CNPJ);
                }
                else
                {
                    funcAddNode(xNode, "CNPJ", _Filial.CNPJ);
                }

                XmlElement varElementConsNSU = _DocRequest.CreateElement("consNSU");
                xNode.AppendChild(varElementConsNSU);

                xNode = varElementConsNSU as XmlNode;

                // Fifteen zeros are prefixed and the result is cut to 15 characters from the
                // right, so an NSU of 123 becomes 000000000000123.
                string varNSU = "000000000000000" + pNSUNumber;
                varNSU = clsFunction.funcRigth(varNSU, 15);

                funcAddNode(xNode, "NSU", varNSU);
            }
            catch (Exception ex)
            {
                // Any exception during the build becomes an E message with code 999 instead of
                // propagating.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consultar NSU de CTe na SEFAZ.", ex));
            }

            return varclsReturnFunc;
        }

    }
}
