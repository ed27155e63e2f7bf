/*
 * Pages through the CTe distribution web service for one branch, starting from the NSU stored on
 * the branch and stopping once a page reaches maxNSU or does not advance. Each round builds a SOAP
 * request carrying the stored NSU, posts it, reads status, ultNSU and maxNSU from the response and
 * hands the returned documents on for processing, all inside a worker task. Messages and values
 * from every round pile up in one return object. After a page that advanced, the branch's NSU and
 * last-scan time are saved, and a status event is raised before the first round and after each
 * one. The request document, response document and selected web service are base-class state, so
 * building, posting and parsing must run in that order within a round.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net.Http;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Web-service selection, XML helpers, posting and NSU-list processing are inherited from
    /// clsAbsWebService and used here for CTe.
    /// </summary>
    public class clsCTeDistribuicao : clsAbsWebService, intDocScan
    {
        /// <summary>
        /// The branch supplies the state, taxpayer number and stored NSU for every request, and
        /// takes the new NSU after each advancing round.
        /// </summary>
        public clsCTeDistribuicao(Filial pFilial)
        {
            _Filial = pFilial;
        }

        //----------------------------------------------------------------------
        public async Task<clsReturn> funcExecuteAsync()
        {
            // Gathers the messages and values of all rounds; it is returned once the loop ends.
            clsReturn varclsReturnFinal = new clsReturn();
            clsTraceService varclsTracerService = new clsTraceService();
            // Selects the CTe distribution endpoint for the branch's state; funcGenerateXML reads
            // its SOAP, action, tag, version and environment settings, so this must come before
            // the loop.
            funcSetWebService("CTeDistribuicaoDFe", _Filial.Estado, "CTe");

            // NSU at the start of this run, passed to funcGetNumbers and replaced each round by
            // the NSU_FirstOne it returns.
            int varFirstNSU = clsFunction.funcConvStrToInt(_Filial.NSUCTe);

            // One event-args object is reused for every notification, first with Starting set and
            // later with the running result.
            EventStatusProcessEventArgs varArguments = new EventStatusProcessEventArgs();
            varArguments.ScanFilial = _Filial;
            varArguments.ScanType = "CTe's";
            varArguments.Starting = true;

            OnEventStatusProcess(varArguments);

            bool varScanFinished = false;
            var varRepeatCount = 0;

            while (!varScanFinished)
            {
                try
                {
                    // Re-read each round because an advancing round writes the new NSU back to the
                    // branch; the request built below sends this same value.
                    int varLstNSU = clsFunction.funcConvStrToInt(_Filial.NSUCTe);
                    // Both start at zero every round, so they reflect only the page just fetched.
                    int varUltNSU = 0;
                    int varMaxNSU = 0;

                    // Taken before the request, so the saved last-scan time marks when this page
                    // was asked for.
                    DateTime varLastScan = DateTime.Now;

                    // Trace lines are written only for admin users, and a failing trace is ignored
                    // so it cannot stop the scan.
                    if (clsFunction.IsAdmin)
                    {
                        string varTraceFlow = " Before ----> ";
                        varTraceFlow = varTraceFlow + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try
                        {
                            varclsTracerService.funcTrace("DistDoc", "CTe", varTraceFlow);
                        }
                        catch
                        {
                        }
                    }

                    // envia o arquivo pra receita atravez de requisição web
                    clsReturn varclsRet = await Task.Run(() =>
                       {
                           // The three steps share the request and response documents, so each
                           // runs only if the one before returned no error, and the first error
                           // result becomes the round's result.
                           try
                           {
                               clsReturn varclsReturnFuncT = funcGenerateXML();
                               if (varclsReturnFuncT.HasError)
                               {
                                   return varclsReturnFuncT;
                               }

                               varclsReturnFuncT = funcPostDocument();
                               if (varclsReturnFuncT.HasError)
                               {
                                   return varclsReturnFuncT;
                               }

                               varclsReturnFuncT = funcProcessResult();
                               if (varclsReturnFuncT.HasError)
                               {
                                   return varclsReturnFuncT;
                               }

                               // processa cada uma das notas obtidas na busca...
                               return funcProcessNSUList(varclsReturnFuncT, "CTe", varLstNSU);
                           }
                           catch (Exception ex)
                           {
                               // An exception from any step becomes an error message with code
                               // 9999 instead of leaving the worker task.
                               clsReturn varclsReturnAux = new clsReturn();
                               varclsReturnAux.AddMessage(0, new clsMessage("E", "9999", "Erro na busca de CTes na SEFAZ", ex));
                               return varclsReturnAux;
                           }
                       }
                    );

                    // Appending keeps every round's messages and values, in order, in the final
                    // result.
                    varclsReturnFinal.AddRange(varclsRet.Messages);
                    varclsReturnFinal.Values.AddRange(varclsRet.Values);

                    // ultNSU is looked up by name among the round's values and converted to a
                    // number before comparing.
                    int varNSU = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varclsRet.GetValue("ultNSU")));

                    if (varNSU >= varUltNSU)
                    {
                        varUltNSU = varNSU;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount = varRepeatCount + 1;
                    }

                    varNSU = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(varclsRet.GetValue("maxNSU")));

                    if (varNSU >= varMaxNSU)
                    {
                        varMaxNSU = varNSU;
                        varRepeatCount = 0;
                    }
                    else
                    {
                        varRepeatCount = varRepeatCount + 1;
                    }


                    // After the first round the event carries the cumulative result and the
                    // numbers from funcGetNumbers, and funcSetScanStatus adds this round's status
                    // before listeners run.
                    varArguments.Starting = false;
                    varArguments.ScanReturn = varclsReturnFinal;
                    varArguments = funcGetNumbers(varArguments, varFirstNSU, varUltNSU, varMaxNSU);
                    varFirstNSU = varArguments.NSU_FirstOne;
                    funcSetScanStatus(varArguments, varclsRet, "CTe");
                    OnEventStatusProcess(varArguments);

                    if (clsFunction.IsAdmin)
                    {
                        string varTraceFlow = " After ----> ";
                        varTraceFlow = varTraceFlow + " varFrtNSU = " + varFirstNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varLstNSU = " + varLstNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varUltNSU = " + varUltNSU.ToString() + " | ";
                        varTraceFlow = varTraceFlow + " varMaxNSU = " + varMaxNSU.ToString() + " | ";
                        try
                        {
                            varclsTracerService.funcTrace("DistDoc", "CTe", varTraceFlow);
                        }
                        catch
                        {
                        }
                    }


                    // Only a page that moved past the stored NSU is saved; with stored 100, a
                    // returned ultNSU of 150 saves 150 and the scan time, while a returned 100
                    // saves nothing.
                    if (varUltNSU > varLstNSU)
                    {
                        _Filial.LastScanCTe = varLastScan.ToString();
                        _Filial.NSUCTe = varUltNSU.ToString();
                        // Saving the branch keeps the new NSU for later runs; within this run the
                        // next round already reads it from _Filial.
                        new clsDataFilial().funcUpdate(_Filial);
                    }

                    // já chegou no maximo NSU? A page that did not move past the stored NSU ends
                    // the scan too, since the same request would repeat.
                    varScanFinished = varUltNSU >= varMaxNSU || varUltNSU <= varLstNSU;
                }
                catch
                {
                    // An exception outside the worker task, such as a failing branch update,
                    // leaves the method and ends the scan.
                    throw;
                }
            }
            // With stored 100, ultNSU 150 and maxNSU 300 the loop runs again from 150; with ultNSU
            // 300 and maxNSU 300, or a page that returns no NSU above 100, it stops here.
            return varclsReturnFinal;
        }

        //----------------------------------------------------------------------
        private clsReturn funcProcessResult()
        {
            // Turns the SOAP response into a status message and, for an accepted status, the
            // ultNSU and maxNSU values plus the processed docZip entries.
            clsReturn varclsReturnFunc = new clsReturn();
            clsDFeCodes varclsDFeCodes = new clsDFeCodes();

            // Status code and its reason text, read from the response document of this round.
            string varStatus = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varMotivo = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // A status not accepted by IsStatusOKDFeDist gives a W message and returns without NSU
            // values or documents.
            if (varclsDFeCodes.IsStatusOKDFeDist(varStatus))
            {
                varclsReturnFunc.AddMessage(new clsMessage("S", varStatus, varMotivo, null));
            }
            else
            {
                varclsReturnFunc.AddMessage(new clsMessage("W", varStatus, varMotivo, null));
                return varclsReturnFunc;
            }

            // Stored as text under the names ultNSU and maxNSU, which funcExecuteAsync looks up
            // after the round.
            varclsReturnFunc.AddValue(new clsValue("ultNSU", _clsXmlHelper.Get(_DocResponse, "", "ultNSU", clsXmlHelper.enReturn.InnerTXT)));
            varclsReturnFunc.AddValue(new clsValue("maxNSU", _clsXmlHelper.Get(_DocResponse, "", "maxNSU", clsXmlHelper.enReturn.InnerTXT)));

            // Every docZip element goes to funcProcessNodeList, which receives this result and
            // returns the one used from here on.
            XmlNodeList varXmlNodeList = _DocResponse.GetElementsByTagName("docZip");
            varclsReturnFunc = funcProcessNodeList(varclsReturnFunc, varXmlNodeList, true);

            return varclsReturnFunc;
        }

        //----------------------------------------------------------------------  
        private clsReturn funcGenerateXML()
        {
            // Builds the request in _DocRequest: SOAP envelope, body, service and message
            // wrappers, then distDFeInt with environment, author state, taxpayer number and last
            // NSU.
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                // Prepares the request document before any node is created on it.
                funcSetDocument();
                XmlNode varEnvelope = funcSetEnvelope(_WebService.WBSOAP);
                XmlNode varBody = funcSetBody(varEnvelope, _WebService.WBSOAP, _WebService.WBSACT);
                varBody = funcSetService(varBody, _WebService.WBSTAG, _WebService.WBSACT);
                varBody = funcSetDadosMsg(varBody, "cte", _WebService.WBSACT);

                // The CTe portal namespace and service version go on distDFeInt as attributes, and
                // the following nodes are placed inside it.
                XmlElement varElement = _DocRequest.CreateElement("distDFeInt");
                varElement.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
                varElement.SetAttribute("versao", _WebService.WBSVRS);
                varBody.AppendChild(varElement);

                varBody = varElement;

                funcAddNode(varBody, "tpAmb", _WebService.WBSENV);
                funcAddNode(varBody, "cUFAutor", _Filial.Estado);

                // A number of at most 11 characters is sent as CPF, anything longer as CNPJ.
                if (_Filial.CNPJ.Length <= 11)
                {
                    funcAddNode(varBody, "CPF", _Filial.CNPJ);
                }
                else
                {
                    funcAddNode(varBody, "CNPJ", _Filial.CNPJ);
                }

                // ultNSU is nested under distNSU.
                XmlElement varDistribElement = _DocRequest.CreateElement("distNSU");
                varBody.AppendChild(varDistribElement);

                varBody = varDistribElement;

                // Fifteen zeros are prefixed and funcRigth cuts the string to 15 characters; for a
                // stored 150 the rightmost 15 are 000000000000150.
                string varStr = "000000000000000" + _Filial.NSUCTe;
                varStr = clsFunction.funcRigth(varStr, 15);
                funcAddNode(varBody, "ultNSU", varStr);
            }
            catch (Exception ex)
            {
                // A build failure becomes an error message with code 999.
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para buscar os CTes na SEFAZ.", ex));
            }

            // Without an exception the result holds no messages.
            return varclsReturnFunc;
        }

        /// <summary>
        /// Raised at the start of the scan and after every round, always with the same args
        /// instance.
        /// </summary>
        public event EventStatusProcessHandler EventStatusProcess;

        protected virtual void OnEventStatusProcess(EventStatusProcessEventArgs e)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot lead to invoking null.
            EventStatusProcessHandler evt_StatusProcess = EventStatusProcess;
            if (evt_StatusProcess != null)
                evt_StatusProcess(this, e);
        }
    }
}
