/*
 * Asks the NF-e distribution web service for the document with one NSU for a Filial;
 * clsNFCeConsNSU also routes through here. funcExecuteAsync chains the steps on a worker thread.
 * funcSetWebService selects NFeDistribuicaoDFe for the Filial's state, and funcGenerateXML builds
 * the request from the _WebService fields that step set. funcPostDocument sends it, and
 * funcProcessResult reads _DocResponse only when the post has no error. A step that reports an
 * error stops the chain, and its messages are returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsNFeConsNSU : clsAbsWebService, intNSUScan
    {
        #region "Propriedades"

        /// <summary>
        /// The NSU passed to the constructor, used once when the request XML is built.
        /// </summary>
        private string _NSUNumber
        {
            get;
            set;
        }

        #endregion

        #region "Construtores"
        public clsNFeConsNSU(Filial pFilial, string pNSUNumber)
        {
            _Filial = pFilial;
            _NSUNumber = pNSUNumber;
        }
        #endregion

        #region "Métodos"
        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn _clsReturnFunc = new clsReturn();

            // Each step returns a clsReturn synchronously, so the chain runs in Task.Run. The
            // first result with HasError is returned unchanged and the later steps are skipped.
            clsReturn __clsReturnRun = await Task.Run(() =>
            {
                clsReturn _clsReturnWebService = funcSetWebService("NFeDistribuicaoDFe", _Filial.Estado, "NFe");
                if (_clsReturnWebService.HasError)
                {
                    return _clsReturnWebService;
                }
                clsReturn _clsReturnXML = funcGenerateXML(_NSUNumber);
                if (_clsReturnXML.HasError)
                {
                    return _clsReturnXML;
                }
                clsReturn _clsReturnPost = funcPostDocument();
                if (_clsReturnPost.HasError)
                {
                    return _clsReturnPost;
                }
                else
                {   //Avalia o que foi retornado!
                    return funcProcessResult();
                }
            });
            // Messages and values are copied into a fresh clsReturn for the caller.
            _clsReturnFunc.AddRange(__clsReturnRun.Messages);
            _clsReturnFunc.Values.AddRange(__clsReturnRun.Values);
            return _clsReturnFunc;
        }

        /// <summary>
        /// Takes cStat and xMotivo from _DocResponse. If clsDFeCodes accepts the status for
        /// download, an S message is added and the docZip nodes go to funcProcessNodeList.
        /// Otherwise a W message is returned and no document is processed.
        /// </summary>
        private clsReturn funcProcessResult()
        {
            clsReturn _clsReturnFunc = new clsReturn();
            clsDFeCodes _clsDFeCodes = new clsDFeCodes();
            string _cStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string _xMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            if (_clsDFeCodes.IsStatusOKDownload(_cStat))
            {
                _clsReturnFunc.AddMessage(new clsMessage("S", _cStat, _xMotivo));
            }
            else
            {
                _clsReturnFunc.AddMessage(new clsMessage("W", _cStat, _xMotivo));
                return _clsReturnFunc;
            }
            XmlNodeList _XmlNodeList = _DocResponse.GetElementsByTagName("docZip");
            _clsReturnFunc = funcProcessNodeList(_clsReturnFunc, _XmlNodeList, true);

            return _clsReturnFunc;
        }

        //Gera o XML da requisição.
        private clsReturn funcGenerateXML(string pNSUNumber)
        {
            clsReturn _clsReturnFunc = new clsReturn();

            try
            {
                // Runs before any node is created with _DocRequest.
                funcSetDocument();
                //
                //Envelope
                XmlNode _NFeHeader = funcSetEnvelope(_WebService.WBSOAP);
                //
                //Body
                XmlNode _NFeBody = funcSetBody(_NFeHeader, _WebService.WBSOAP, _WebService.WBSACT);
                // Unlike the MDF-e request, NF-e has no cabecMsg header. The body is wrapped in a
                // service element named by WBSTAG, and the state goes inside distDFeInt as
                // cUFAutor.
                _NFeBody = funcSetService(_NFeBody, _WebService.WBSTAG, _WebService.WBSACT);
                //
                //dadosMsg
                XmlNode _NFeDados = funcSetDadosMsg(_NFeBody, "nfe", _WebService.WBSACT);
                //
                //distDF-E
                //
                XmlElement _NFedistDFeInt = _DocRequest.CreateElement("distDFeInt");
                _NFedistDFeInt.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                _NFedistDFeInt.SetAttribute("versao", _WebService.WBSVRS);
                _NFeDados.AppendChild(_NFedistDFeInt);
                // _NFeDados now points at distDFeInt, so tpAmb, cUFAutor and the CPF or CNPJ are
                // added inside it.
                _NFeDados = _NFedistDFeInt;
                //
                funcAddNode(_NFeDados, "tpAmb", _WebService.WBSENV);
                funcAddNode(_NFeDados, "cUFAutor", _Filial.Estado);
                // Up to 11 characters is sent as CPF and longer as CNPJ. A null CNPJ throws and is
                // reported by the catch below.
                if (_Filial.CNPJ.Length <= 11)
                {
                    funcAddNode(_NFeDados, "CPF", _Filial.CNPJ);
                }
                else
                {
                    funcAddNode(_NFeDados, "CNPJ", _Filial.CNPJ);
                }

                XmlElement _NFeNSU = _DocRequest.CreateElement("consNSU");
                _NFeDados.AppendChild(_NFeNSU);
                _NFeDados = _NFeNSU;
                // Prefixing fifteen zeros guarantees at least 15 characters before funcRigth is
                // called with 15, even for an empty NSU.
                pNSUNumber = "000000000000000" + pNSUNumber;
                pNSUNumber = clsFunction.funcRigth(pNSUNumber, 15);
                funcAddNode(_NFeDados, "NSU", pNSUNumber);
            }
            catch (Exception ex)
            {
                // Any exception becomes one E message with code 999, which funcExecuteAsync checks
                // with HasError before posting.
                _clsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consultar NSU de NFe na SEFAZ.", ex));
            }
            return _clsReturnFunc;
        }

        #endregion

    }
}
