/*
 * Pulls NFe documents for one branch from the distribution service in rounds, starting from the
 * NSU stored on the branch. Each round builds the request from _Filial.NSUNFe, posts it, reads
 * ultNSU and maxNSU, and passes the docZip nodes and NSU list on for processing. When ultNSU moves
 * past the stored NSU, the new value and scan time are saved through clsDataFilial, so the next
 * round continues from there. Messages and values from every round build up in one clsReturn, and
 * a status event with progress figures is raised after each round.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    public class clsNFeDistribuicao : clsAbsWebService, intDocScan
    {

        public clsNFeDistribuicao(Filial pFilial)
        {
            this._Filial = pFilial;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {
            clsReturn varclsReturnFinal = new clsReturn();
            clsTraceService varclsTracerService = new clsTraceService();

            // The endpoint is looked up once, from the branch state, and reused for every round.
            this.funcSetWebService("NFeDistribuicaoDFe", this._Filial.Estado, "NFe");

            // varFirstNSU starts at the stored NSU and is replaced each round by the NSU_FirstOne
            // that funcGetNumbers returns.
            int varFirstNSU = clsFunction.funcConvStrToInt(_Filial.NSUNFe);

            EventStatusProcessEventArgs varArguments = new EventStatusProcessEventArgs();
            varArguments.ScanFilial = this._Filial;
            varArguments.ScanType = "NFe's";

            bool varDocs = false;
            int varRepeatCount = 0;

            while (varDocs == false)
            {
                try
                {
                    // Re-read every round because the NSU may have been saved at the end of the
                    // previous round; funcGenerateXML reads the same field.
                    Int32 varLstNSU = clsFunction.funcConvStrToInt(this._Filial.NSUNFe);
                    // Both are reset to 0 each round, so the checks after the call compare the
                    // returned values against 0.
                    Int32 varUltNSU = 0;
                    Int32 varMaxNSU = 0;
                    DateTime varLastScan = DateTime.Now;

                    // Admin-only trace of the NSU values before the call; a failure to trace is
                    // swallowed so it cannot stop the scan.
                    if (clsFunction.IsAdmin)
                    {
                        string varLogMsg = " Before ----> ";
                        varLogMsg = varLogMsg + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try
                        {

                            varclsTracerService.funcTrace("DistDoc", "NFe", varLogMsg);
                        }
                        catch
                        {
                        }

                    }


                    var varReturnAsync = await Task.Run(() =>
                    {
                        try
                        {
                            clsReturn varReturnRun;

                            varReturnRun = this.funcGenerateXML();
                            if (varReturnRun.HasError)
                            {
                                return varReturnRun;
                            }

                            varReturnRun = this.funcPostDocument();
                            if (varReturnRun.HasError)
                            {
                                return varReturnRun;
                            }

                            varReturnRun = this.funcProcessResult();
                            if (varReturnRun.HasError)
                            {
                                return varReturnRun;
                            }

                            // The NSU list is processed against the NSU the round started from
                            // (varLstNSU).
                            return this.funcProcessNSUList(varReturnRun, DocType: "NFe", LstNSU: varLstNSU);


                        }
                        catch (Exception varEx)

                        {

                            // Any exception in the chain becomes an "E" message with code 9999, so
                            // the loop continues to the NSU checks and is not aborted.
                            clsReturn varclsReturnFunc = new clsReturn();

                            varclsReturnFunc.AddMessage(0, new clsMessage("E", "9999", "Erro na busca de NFes na SEFAZ", varEx));

                            return varclsReturnFunc;

                        }

                    });

                    // Results accumulate across rounds; varclsReturnFinal is never reset inside
                    // the loop.
                    varclsReturnFinal.AddRange(varReturnAsync.Messages);
                    varclsReturnFinal.Values.AddRange(varReturnAsync.Values);

                    #region Verificar NSU

                    Int32 varUltNSURetorno = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varReturnAsync.GetValue("ultNSU")));
                    // The counter resets whenever a returned value is at least the current one,
                    // and it grows by one for each check that fails.
                    if (varUltNSURetorno >= varUltNSU)
                    {
                        varUltNSU = varUltNSURetorno;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount++;
                    }

                    Int32 varMaxNSURetorno = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varReturnAsync.GetValue("maxNSU")));
                    if (varMaxNSURetorno >= varMaxNSU)
                    {
                        varMaxNSU = varMaxNSURetorno;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount++;
                    }

                    #endregion

                    varArguments.Starting = false;
                    varArguments.ScanReturn = varclsReturnFinal;

                    //Calcula e Configura a barra de progresso do Status
                    varArguments = funcGetNumbers(varArguments, varFirstNSU, varUltNSU, varMaxNSU);
                    varFirstNSU = varArguments.NSU_FirstOne;

                    //Mostra o Status
                    funcSetScanStatus(varArguments, varReturnAsync, "NFe");
                    this.OnEventStatusProcess(varArguments);

                    if (clsFunction.IsAdmin)
                    {
                        string varLogMsg = " After ----> ";
                        varLogMsg = varLogMsg + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varLogMsg = varLogMsg + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try
                        {
                            varclsTracerService.funcTrace("DistDoc", "NFe", varLogMsg);

                        }
                        catch
                        {
                        }

                    }

                    // Saved only when this round got past the stored NSU; e.g. a stored value of
                    // 40 and ultNSU 50 saves "50" with the scan time taken at the start of the
                    // round.
                    if (varUltNSU > varLstNSU)
                    {
                        this._Filial.LastScanNFe = varLastScan.ToString();
                        this._Filial.NSUNFe = varUltNSU.ToString();
                        new clsDataFilial().funcUpdate(this._Filial);
                    }


                    // Keeps looping while the service says more documents exist beyond the last
                    // returned NSU and this round moved past the stored NSU; e.g. ultNSU 50 and
                    // maxNSU 120 requests again from 50.
                    varDocs = varMaxNSU > varUltNSU && varUltNSU > varLstNSU ? false : true;

                    // A hard stop once more than 10 failed NSU checks have piled up without a
                    // reset.
                    if (varRepeatCount > 10)
                        varDocs = true;

                }
                catch
                {
                    // Exceptions outside the task are rethrown, so the caller gets no partial
                    // clsReturn.
                    throw;
                }
            }

            return varclsReturnFinal;
        }

        /// <summary>
        /// On an accepted status, adds ultNSU and maxNSU as named values for the loop and passes
        /// the docZip nodes with flag true. A non-accepted status returns only a "W" message, with
        /// no NSU values.
        /// </summary>
        private clsReturn funcProcessResult()
        {
            clsXmlFactory varclsXmlFactory = new clsXmlFactory();
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsReturnCodes = new clsDFeCodes();

            string varStSefaz = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotSefaz = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            if (varclsReturnCodes.IsStatusOKDFeDist(varStSefaz))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varStSefaz, varMotSefaz));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varStSefaz, varMotSefaz));
                return varclsReturnFunc;
            }

            varclsReturnFunc.AddValue(new clsValue("ultNSU", _clsXmlHelper.Get(_DocResponse, "", "ultNSU", clsXmlHelper.enReturn.InnerTXT)));
            varclsReturnFunc.AddValue(new clsValue("maxNSU", _clsXmlHelper.Get(_DocResponse, "", "maxNSU", clsXmlHelper.enReturn.InnerTXT)));

            XmlNodeList varxNodeList = this._DocResponse.GetElementsByTagName("docZip");
            varclsReturnFunc = this.funcProcessNodeList(varclsReturnFunc, varxNodeList, true);

            return varclsReturnFunc;
        }

        /// <summary>
        /// Builds a SOAP body with a service wrapper named by WBSTAG and no header, asking for
        /// documents after the stored NSU. Exceptions become an "E" 999 message.
        /// </summary>
        private clsReturn funcGenerateXML()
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
                varxNode1 = this.funcSetBody(varxNode, this._WebService.WBSOAP, this._WebService.WBSACT);
                varxNode1 = this.funcSetService(varxNode1, this._WebService.WBSTAG, this._WebService.WBSACT);
                varxNode1 = this.funcSetDadosMsg(varxNode1, "nfe", this._WebService.WBSACT);

                varxElement = _DocRequest.CreateElement("distDFeInt");
                varxElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/nfe");
                varxElement.SetAttribute("versao", this._WebService.WBSVRS);

                varxNode1.AppendChild(varxElement);
                varxNode1 = varxElement;

                this.funcAddNode(varxNode1, "tpAmb", this._WebService.WBSENV);
                // The authoring state comes from the branch's Estado, the same value used to
                // choose the endpoint.
                this.funcAddNode(varxNode1, "cUFAutor", this._Filial.Estado);

                if (this._Filial.CNPJ.Length <= 11)
                {
                    this.funcAddNode(varxNode1, "CPF", this._Filial.CNPJ);
                }
                else
                {
                    this.funcAddNode(varxNode1, "CNPJ", this._Filial.CNPJ);
                }
                varxElement = _DocRequest.CreateElement("distNSU");

                varxNode1.AppendChild(varxElement);
                varxNode1 = varxElement;

                // The NSU is left-padded to 15 digits by prefixing zeros and keeping the rightmost
                // 15 characters; e.g. "123" becomes "000000000000123".
                string varPattern = "000000000000000" + this._Filial.NSUNFe;
                varPattern = clsFunction.funcRigth(varPattern, 15);

                this.funcAddNode(varxNode1, "ultNSU", varPattern);
            }
            catch (Exception varException)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para buscar as NFes na SEFAZ.", varException));
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Raised once per round with the running result and progress numbers.
        /// </summary>
        public event EventStatusProcessHandler EventStatusProcess;

        //Event do Status do Processamento.
        protected virtual void OnEventStatusProcess(EventStatusProcessEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a handler unsubscribes in between.
            EventStatusProcessHandler handler = EventStatusProcess;
            if (handler != null)
            {
                handler(this, e);
            }
        }

    }
}
