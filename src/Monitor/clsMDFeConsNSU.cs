/*
 * Asks the MDF-e distribution web service for the document with one NSU for a Filial.
 * funcExecuteAsync runs the steps in a fixed order on a worker thread. funcSetWebService picks the
 * MDFeDistribuicaoDFe service for the Filial's state. funcGenerateXML then builds the SOAP request
 * from the _WebService fields that the first step set, and funcPostDocument sends it.
 * funcProcessResult reads the answer in _DocResponse only after a post without error. The first
 * step whose clsReturn has an error ends the run, and its messages become the result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsMDFeConsNSU : clsAbsWebService, intNSUScan
    {
        #region "Propriedades"

        /// <summary>
        /// Set once by the constructor and read only when the request is built, so one instance
        /// asks for one NSU.
        /// </summary>
        private string _NSUNumber
        {
            get;
            set;
        }

        #endregion

        #region "Construtores"
        public clsMDFeConsNSU(Filial pFilial, string pNSUNumber)
        {
            _Filial = pFilial;
            _NSUNumber = pNSUNumber;
        }
        #endregion

        #region "Métodos"
        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn _clsReturnFunc = new clsReturn();

            // The steps are plain synchronous calls, so the whole chain runs inside Task.Run. Each
            // step returns its own clsReturn, and the first one with HasError is handed out as it
            // is.
            clsReturn __clsReturnRun = await Task.Run(() =>
            {
                clsReturn _clsReturnWebService = funcSetWebService("MDFeDistribuicaoDFe", _Filial.Estado, "MDFe");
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
            // Messages and values are copied into a new clsReturn, so the caller gets this object
            // and not the one built inside the worker.
            _clsReturnFunc.AddRange(__clsReturnRun.Messages);
            _clsReturnFunc.Values.AddRange(__clsReturnRun.Values);
            return _clsReturnFunc;
        }

        /// <summary>
        /// Reads cStat and xMotivo from _DocResponse. A status that clsDFeCodes accepts for
        /// download adds an S message, and the docZip nodes are then passed to funcProcessNodeList.
        /// Any other status adds a W message and returns without reading any docZip.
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
                // Called before the envelope is built; every element below is created with
                // _DocRequest.
                funcSetDocument();
                //
                //Envelope
                XmlNode _MDFeHeader = funcSetEnvelope(_WebService.WBSOAP);
                //
                //cabecMsg
                XmlNode _MDFeCabec = funcSetHeader(_MDFeHeader, _WebService.WBSOAP, _WebService.WBSACT);
                // The MDF-e request carries cUF and versaoDados in a cabecMsg header; the NF-e
                // request in clsNFeConsNSU has no such header.
                _MDFeCabec = funcSetCabecMsg(_MDFeCabec, "mdfe", _WebService.WBSACT);
                funcAddNode(_MDFeCabec, "cUF", _Filial.Estado);
                funcAddNode(_MDFeCabec, "versaoDados", _WebService.WBSVRS);
                //
                //Body
                XmlNode _MDFeBody = funcSetBody(_MDFeHeader, _WebService.WBSOAP, _WebService.WBSACT);
                //
                //dadosMsg
                XmlNode _MDFeDados = funcSetDadosMsg(_MDFeBody, "mdfe", _WebService.WBSACT);
                //
                //distDF-E
                //
                XmlElement _MDFedistDFeInt = _DocRequest.CreateElement("distDFeInt");
                _MDFedistDFeInt.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/mdfe");
                _MDFedistDFeInt.SetAttribute("versao", _WebService.WBSVRS);
                _MDFeDados.AppendChild(_MDFedistDFeInt);
                // From here on _MDFeDados points at distDFeInt, so tpAmb and the CPF or CNPJ are
                // added inside it.
                _MDFeDados = _MDFedistDFeInt;
                //
                funcAddNode(_MDFeDados, "tpAmb", _WebService.WBSENV);
                // An identifier of 11 characters or fewer is sent as CPF and a longer one as CNPJ.
                // A null CNPJ throws here and ends up in the catch below.
                if (_Filial.CNPJ.Length <= 11)
                {
                    funcAddNode(_MDFeDados, "CPF", _Filial.CNPJ);
                }
                else
                {
                    funcAddNode(_MDFeDados, "CNPJ", _Filial.CNPJ);
                }

                XmlElement _MDFeNSU = _DocRequest.CreateElement("consNSU");
                _MDFeDados.AppendChild(_MDFeNSU);
                _MDFeDados = _MDFeNSU;
                // The fifteen zeros make the string at least 15 characters long before funcRigth
                // is called with 15, even for an empty NSU.
                pNSUNumber = "000000000000000" + pNSUNumber;
                pNSUNumber = clsFunction.funcRigth(pNSUNumber, 15);
                funcAddNode(_MDFeDados, "NSU", pNSUNumber);
                
            }
            catch (Exception ex)
            {
                // Any failure while building becomes one E message with code 999. funcExecuteAsync
                // checks HasError on it before posting.
                _clsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para Consultar NSU de MDFe na SEFAZ.", ex));
            }
            return _clsReturnFunc;
        }

        #endregion

    }
}
