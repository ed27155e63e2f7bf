/*
 * Downloads MDF-e documents for one branch from the tax authority's distribution web service,
 * paging by NSU. funcExecuteAsync runs in passes. Each pass builds a request from the branch's
 * stored NSU (funcGenerateXML), posts it, and reads the status, ultNSU, maxNSU and docZip entries
 * (funcProcessResult). It then hands them to funcProcessNSUList, all on a thread-pool task. After
 * each pass it raises EventStatusProcess with progress numbers and writes the returned NSU back to
 * the branch, which is what moves the next request forward.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Monitor
{
    public class clsMDFeDistribuicao : clsAbsWebService, intDocScan
    {

        /// <summary>
        /// The branch kept in _Filial supplies the state, the taxpayer ID and NSUMDFe. NSUMDFe is
        /// both the start point of every request and the value this class overwrites after each
        /// pass.
        /// </summary>
        public clsMDFeDistribuicao(Filial pFilial)
        {
            _Filial = pFilial;
        }

        public async Task<clsReturn> funcExecuteAsync()
        {

            clsReturn varclsReturnFinal = new clsReturn();
            clsTraceService varclsTracerService = new clsTraceService();
            funcSetWebService("MDFeDistribuicaoDFe", _Filial.Estado, "MDFe");
            // The first NSU is carried across passes through the NSU_FirstOne value that
            // funcGetNumbers returns.
            int varFirstNSU = clsFunction.funcConvStrToInt(_Filial.NSUMDFe);

            EventStatusProcessEventArgs varArguments = new EventStatusProcessEventArgs();
            varArguments.ScanFilial = _Filial;
            varArguments.ScanType = "MDFe's";
            varArguments.Starting = true;
            // Raised once with Starting true before any request is made.
            OnEventStatusProcess(varArguments);

            bool varEndLoop = false;
            int varRepeatCount = 0;
            while (!varEndLoop)
            {
                try
                {
                    // Re-read on every pass because the previous pass may have stored a new NSU in
                    // _Filial. varUltNSU and varMaxNSU restart at 0 on each pass because they are
                    // declared inside the loop.
                    int varLstNSU = clsFunction.funcConvStrToInt(_Filial.NSUMDFe);
                    int varUltNSU = 0;
                    int varMaxNSU = 0;

                    DateTime varLastScan = DateTime.Now;

                    if (clsFunction.IsAdmin)
                    {
                        string varTrace = " Before ----> ";
                        varTrace = varTrace + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varTrace = varTrace + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varTrace = varTrace + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varTrace = varTrace + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try { varclsTracerService.funcTrace("DistDoc", "MDFe", varTrace); } catch { }
                    }

                    // The four steps stop at the first result with HasError and return it. They
                    // share _DocRequest and _DocResponse, so the request must be built before
                    // posting and the response read after it.
                    clsReturn varclsReturn = await Task.Run(() =>
                    {
                        try
                        {
                            clsReturn varclsReturnFunc = funcGenerateXML();
                            if (varclsReturnFunc.HasError) { return varclsReturnFunc; }

                            varclsReturnFunc = funcPostDocument();
                            if (varclsReturnFunc.HasError) { return varclsReturnFunc; }

                            varclsReturnFunc = funcProcessResult();
                            if (varclsReturnFunc.HasError) { return varclsReturnFunc; }

                            return funcProcessNSUList(varclsReturnFunc, "MDFe", varLstNSU);
                        }
                        catch (Exception ex)
                        {
                            // An exception inside the task becomes an error message with code 9999
                            // instead of escaping, so the NSU checks below still run.
                            clsReturn varclsReturnFunc = new clsReturn();
                            varclsReturnFunc.AddMessage(0, new clsMessage("E", "9999", "Erro na busca de MDFes na SEFAZ", ex));
                            return varclsReturnFunc;
                        }
                    });

                    // Messages and values accumulate across passes, so the final result holds
                    // every pass's output.
                    varclsReturnFinal.AddRange(varclsReturn.Messages);
                    varclsReturnFinal.Values.AddRange(varclsReturn.Values);

                    // ultNSU and maxNSU are read from the pass's values and kept only when not
                    // lower than the current counter, which starts at 0 on each pass.
                    int varURet = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varclsReturn.GetValue("ultNSU")));
                    if (varURet >= varUltNSU)
                    {
                        varUltNSU = varURet;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount = varRepeatCount + 1;
                    }

                    int varMRet = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varclsReturn.GetValue("maxNSU")));
                    if (varMRet >= varMaxNSU)
                    {
                        varMaxNSU = varMRet;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount = varRepeatCount + 1;
                    }

                    varArguments.Starting = false;
                    varArguments.ScanReturn = varclsReturnFinal;
                    varArguments = funcGetNumbers(varArguments, varFirstNSU, varUltNSU, varMaxNSU);
                    varFirstNSU = varArguments.NSU_FirstOne;
                    funcSetScanStatus(varArguments, varclsReturn, "MDFe");
                    OnEventStatusProcess(varArguments);

                    if (clsFunction.IsAdmin)
                    {
                        string varTrace = " After ----> ";
                        varTrace = varTrace + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varTrace = varTrace + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varTrace = varTrace + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varTrace = varTrace + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try { varclsTracerService.funcTrace("DistDoc", "MDFe", varTrace); } catch { }
                    }

                    // Persists only when the returned ultNSU is at least the stored NSU, so a
                    // lower value never moves the branch back. Saving here makes the next pass
                    // request from the new NSU: for example, stored 40 and ultNSU 50 stores 50,
                    // and the next request sends 50.
                    if (varUltNSU > varLstNSU || varUltNSU == varLstNSU )
                    {
                        _Filial.LastScanMDFe = varLastScan.ToString();
                        _Filial.NSUMDFe = varUltNSU.ToString();
                        clsDataFilial varclsDataFilial = new clsDataFilial();
                        varclsDataFilial.funcUpdate(_Filial);
                    }

                    // Continues while the service still has higher NSUs and this pass moved past the
                    // stored NSU, e.g. ultNSU 50 and maxNSU 200 loops again; equal values end the scan.
                    varEndLoop = varMaxNSU > varUltNSU && varUltNSU > varLstNSU ? false : true;
                }
                catch
                {
                    throw;
                }
            }

            return varclsReturnFinal;
        }

        private clsReturn funcProcessResult()
        {

            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            // A cStat that IsStatusOKDFeDist rejects yields a W message, and the method returns
            // with no NSU values and no documents processed.
            string varcStat = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varxMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            if (varclsDFeCodes.IsStatusOKDFeDist(varcStat))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varcStat, varxMotivo));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varcStat, varxMotivo));
                return varclsReturnFunc;
            }

            varclsReturnFunc.AddValue(new clsValue("ultNSU", _clsXmlHelper.Get(_DocResponse, "", "ultNSU", clsXmlHelper.enReturn.InnerTXT)));
            varclsReturnFunc.AddValue(new clsValue("maxNSU", _clsXmlHelper.Get(_DocResponse, "", "maxNSU", clsXmlHelper.enReturn.InnerTXT)));

            XmlNodeList varXmlLoteDistDFeInt;
            // GetElementsByTagName finds every docZip element at any depth, and
            // funcProcessNodeList returns the result that is passed on.
            varXmlLoteDistDFeInt = _DocResponse.GetElementsByTagName("docZip");
            varclsReturnFunc = funcProcessNodeList(varclsReturnFunc, varXmlLoteDistDFeInt, true);

            return varclsReturnFunc;
        }

        private clsReturn funcGenerateXML()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {

                // Runs before any element is created, because the nodes below are created from
                // _DocRequest.
                funcSetDocument();

                XmlNode v_env = funcSetEnvelope(_WebService.WBSOAP);

                XmlNode v_head = funcSetHeader(v_env, _WebService.WBSOAP, _WebService.WBSACT);
                v_head = funcSetCabecMsg(v_head, "mdfe", _WebService.WBSACT);
                funcAddNode(v_head, "cUF", _Filial.Estado);
                funcAddNode(v_head, "versaoDados", _WebService.WBSVRS);

                XmlNode v_body = funcSetBody(v_env, _WebService.WBSOAP, _WebService.WBSACT);
                v_body = funcSetDadosMsg(v_body, "mdfe", _WebService.WBSACT);

                XmlElement varXmlDistDFeInt;
                // distDFeInt carries the MDF-e namespace and the service version, and becomes the
                // parent of tpAmb, the taxpayer ID and distNSU.
                varXmlDistDFeInt = _DocRequest.CreateElement("distDFeInt");
                varXmlDistDFeInt.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/mdfe");
                varXmlDistDFeInt.SetAttribute("versao", _WebService.WBSVRS);

                v_body.AppendChild(varXmlDistDFeInt);
                v_body = varXmlDistDFeInt;
                funcAddNode(v_body, "tpAmb", _WebService.WBSENV);

                // An ID of 11 characters or fewer is sent as CPF; longer ones are sent as CNPJ.
                if (_Filial.CNPJ.Length <= 11) { funcAddNode(v_body, "CPF", _Filial.CNPJ); }
                else { funcAddNode(v_body, "CNPJ", _Filial.CNPJ); }

                XmlElement varXmldistNSU = _DocRequest.CreateElement("distNSU");
                v_body.AppendChild(varXmldistNSU);
                v_body = varXmldistNSU;
                // Prefixes 15 zeros and passes the text to funcRigth with 15, so a stored NSU of
                // 1234 is sent as 000000000001234.
                string varultNSU = "000000000000000" + _Filial.NSUMDFe;
                varultNSU = clsFunction.funcRigth(varultNSU, 15);
                funcAddNode(v_body, "ultNSU", varultNSU);
            }
            catch (Exception ex)
            {
                // A build failure returns code 999 with HasError set, which ends the pass before
                // anything is posted.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para buscar os MDFes na SEFAZ.", ex));
            }

            return varclsReturnFunc;
        }

        protected virtual void OnEventStatusProcess(EventStatusProcessEventArgs e)
        {
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventStatusProcessHandler handler = EventStatusProcess;
            if (handler != null) { handler(this, e); }
        }
        public event EventStatusProcessHandler EventStatusProcess;
    }
}
