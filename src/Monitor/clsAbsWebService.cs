using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// Base of the SEFAZ web-service classes: finds the service row for the region and the
    /// configured environment, builds the SOAP envelope, posts it with the branch's certificate,
    /// signs events, and hands each returned document to the XML classes.
    /// </summary>
    public abstract class clsAbsWebService
    {
        protected Filial _Filial;
        protected WebService _WebService;
        protected Configuration _Configuration;
        protected XmlDocument _DocRequest;
        protected XmlDocument _DocResponse;
        protected clsXmlHelper _clsXmlHelper = new clsXmlHelper();

        /// <summary>
        /// Picks the WebService row of pWbsIdn for the environment in Configuration (production
        /// when empty) and for the authority RegionDest gives the region (the region itself when
        /// it has no row).
        /// </summary>
        protected clsReturn funcSetWebService(string pWbsIdn, string pRegion, string pDocType)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                _Configuration = new clsDataConfig().funcGetItemByKey();
                string varWbsEnv = string.IsNullOrEmpty(_Configuration?.Environment) ? "1" : _Configuration.Environment;
                string varWbsAut = new clsDataRegionDest().funcGetItemByKey(pRegion, pWbsIdn)?.WBSAUT ?? pRegion;

                _WebService = new clsDataWebService().funcGetItemByKey(pWbsIdn, varWbsEnv, varWbsAut);
                if (_WebService == null)
                {
                    varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Serviço " + pWbsIdn + " (" + pDocType + ") não cadastrado para o ambiente " + varWbsEnv + " e a autorizadora " + varWbsAut + "."));
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro ao buscar o serviço " + pWbsIdn + " da SEFAZ.", ex));
            }
            return varclsReturnFunc;
        }

        protected void funcSetDocument()
        {
            _DocRequest = new XmlDocument();
            _DocRequest.AppendChild(_DocRequest.CreateXmlDeclaration("1.0", "UTF-8", null));
        }

        private static string funcGetSoapNamespace(string pSoap) =>
            pSoap == "soap12" ? "http://www.w3.org/2003/05/soap-envelope" : "http://schemas.xmlsoap.org/soap/envelope/";

        private static string funcGetSoapPrefix(string pSoap) => pSoap == "soap12" ? "soap12" : "soap";

        protected XmlNode funcSetEnvelope(string pSoap)
        {
            XmlElement varEnvelope = _DocRequest.CreateElement(funcGetSoapPrefix(pSoap), "Envelope", funcGetSoapNamespace(pSoap));
            varEnvelope.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            varEnvelope.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
            _DocRequest.AppendChild(varEnvelope);
            return varEnvelope;
        }

        protected XmlNode funcSetHeader(XmlNode pEnvelope, string pSoap, string pAction) =>
            pEnvelope.AppendChild(_DocRequest.CreateElement(funcGetSoapPrefix(pSoap), "Header", funcGetSoapNamespace(pSoap)));

        protected XmlNode funcSetBody(XmlNode pEnvelope, string pSoap, string pAction) =>
            pEnvelope.AppendChild(_DocRequest.CreateElement(funcGetSoapPrefix(pSoap), "Body", funcGetSoapNamespace(pSoap)));

        /// <summary>The header message, e.g. nfeCabecMsg in the service's namespace.</summary>
        protected XmlNode funcSetCabecMsg(XmlNode pHeader, string pPrefix, string pAction) =>
            pHeader.AppendChild(_DocRequest.CreateElement(pPrefix + "CabecMsg", pAction));

        /// <summary>The operation element that wraps the message, e.g. nfeDistDFeInteresse.</summary>
        protected XmlNode funcSetService(XmlNode pBody, string pTag, string pAction) =>
            pBody.AppendChild(_DocRequest.CreateElement(pTag, pAction));

        /// <summary>The data message, e.g. nfeDadosMsg in the service's namespace.</summary>
        protected XmlNode funcSetDadosMsg(XmlNode pNode, string pPrefix, string pAction) =>
            pNode.AppendChild(_DocRequest.CreateElement(pPrefix + "DadosMsg", pAction));

        protected XmlNode funcAddNode(XmlNode pParent, string pName, string pValue)
        {
            XmlElement varElement = _DocRequest.CreateElement(pName);
            varElement.InnerText = pValue ?? string.Empty;
            return pParent.AppendChild(varElement);
        }

        private X509Certificate2 funcGetCertificate() =>
            _Filial == null ? null : clsSingleCertificates.Instance.funcGetItem(_Filial, false, false);

        /// <summary>
        /// Posts the request to the row's address with the branch's certificate and loads the
        /// answer into _DocResponse.
        /// </summary>
        protected clsReturn funcPostDocument()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                // Rows marked for the vendor's API are posted by it, with the request as built here
                if (!string.IsNullOrEmpty(_WebService.BYWAPI))
                {
                    clsReturn varclsReturnApi = new clsDFeService().funcPostAsync(new DFeModel { clsWebService = _WebService, RequestContent = _DocRequest.OuterXml }).Result;
                    DFeModel varModel = varclsReturnApi.GetObject("Object") as DFeModel;
                    if (varclsReturnApi.HasError || string.IsNullOrEmpty(varModel?.ResponseContent))
                    {
                        varclsReturnFunc.AddRange(varclsReturnApi.Messages);
                        varclsReturnFunc.AddMessage(new clsMessage("E", "999", "A API não respondeu pelo serviço " + _WebService.WBSIDN + " da SEFAZ."));
                        return varclsReturnFunc;
                    }
                    _DocResponse = new XmlDocument();
                    _DocResponse.LoadXml(varModel.ResponseContent);
                    return varclsReturnFunc;
                }

                X509Certificate2 varCertificate = funcGetCertificate();
                if (varCertificate == null)
                {
                    varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Certificado digital da empresa " + _Filial?.CNPJ + " não encontrado."));
                    return varclsReturnFunc;
                }

                if (!string.IsNullOrEmpty(_WebService.PROTOC) && Enum.TryParse(_WebService.PROTOC, true, out SecurityProtocolType varProtocol))
                {
                    ServicePointManager.SecurityProtocol |= varProtocol;
                }

                HttpWebRequest varRequest = (HttpWebRequest)WebRequest.Create(_WebService.WBSADR);
                varRequest.Method = "POST";
                varRequest.Proxy = clsWebProxy.funcGetWebProxy();
                varRequest.ClientCertificates.Add(varCertificate);
                string varAction = _WebService.WBSACT + "/" + _WebService.WBSTAG;
                if (_WebService.WBSOAP == "soap12")
                {
                    varRequest.ContentType = "application/soap+xml; charset=utf-8; action=\"" + varAction + "\"";
                }
                else
                {
                    varRequest.ContentType = "text/xml; charset=utf-8";
                    varRequest.Headers.Add("SOAPAction", varAction);
                }

                byte[] varBytes = new UTF8Encoding(false).GetBytes(_DocRequest.OuterXml);
                varRequest.ContentLength = varBytes.Length;
                using (Stream varStream = varRequest.GetRequestStream())
                {
                    varStream.Write(varBytes, 0, varBytes.Length);
                }

                using (WebResponse varResponse = varRequest.GetResponse())
                using (StreamReader varReader = new StreamReader(varResponse.GetResponseStream(), Encoding.UTF8))
                {
                    _DocResponse = new XmlDocument();
                    _DocResponse.LoadXml(varReader.ReadToEnd());
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (StreamReader varReader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    varclsReturnFunc.AddMessage(new clsMessage("E", "999", "A SEFAZ recusou a requisição ao serviço " + _WebService.WBSIDN + ": " + ex.Message + " " + varReader.ReadToEnd(), ex));
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", "Erro na comunicação com o serviço " + _WebService?.WBSIDN + " da SEFAZ.", ex));
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// Signs the pTag element under pParent by its pIdAttribute with the branch's certificate
        /// (RSA-SHA1, enveloped, C14N) and returns the Signature element for the caller to append.
        /// </summary>
        protected XmlElement funcSignature(XmlNode pParent, string pTag, string pIdAttribute)
        {
            X509Certificate2 varCertificate = funcGetCertificate();
            if (varCertificate == null)
            {
                throw new InvalidOperationException("Certificado digital da empresa " + _Filial?.CNPJ + " não encontrado.");
            }

            // Signed as a document of its own, read from its text: the namespace it is sent in
            // then holds, and the SOAP envelope's declarations stay out of the signed form.
            XmlDocument varDocument = new XmlDocument { PreserveWhitespace = true };
            varDocument.LoadXml(pParent.OuterXml);
            XmlElement varElement = varDocument.DocumentElement.SelectSingleNode("*[local-name()='" + pTag + "']") as XmlElement;
            SignedXml varSignedXml = new SignedXml(varDocument) { SigningKey = varCertificate.PrivateKey };
            varSignedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

            Reference varReference = new Reference("#" + varElement.GetAttribute(pIdAttribute)) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            varReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            varReference.AddTransform(new XmlDsigC14NTransform());
            varSignedXml.AddReference(varReference);

            KeyInfo varKeyInfo = new KeyInfo();
            varKeyInfo.AddClause(new KeyInfoX509Data(varCertificate));
            varSignedXml.KeyInfo = varKeyInfo;

            varSignedXml.ComputeSignature();
            return varSignedXml.GetXml();
        }

        /// <summary>
        /// Saves each returned document through the XML class its content asks for. Zipped nodes
        /// are docZip (gzip and base64, with their NSU, which is added as an "NSU" value);
        /// the others are the documents themselves.
        /// </summary>
        protected clsReturn funcProcessNodeList(clsReturn pclsReturn, XmlNodeList pNodeList, bool pZipped)
        {
            clsXmlFactory varclsXmlFactory = new clsXmlFactory();

            foreach (XmlNode varNode in pNodeList.Cast<XmlNode>().ToList())
            {
                string varNSUNumber = string.Empty;
                try
                {
                    XmlDocument varXmlDoc;
                    if (pZipped)
                    {
                        varNSUNumber = funcGetNSUNumber(varNode);
                        pclsReturn.AddValue(new clsValue("NSU", varNSUNumber));
                        varXmlDoc = clsXmlHandler.funcGetStr(clsCompress.funcUnzipText(varNode.InnerText));
                    }
                    else
                    {
                        varXmlDoc = clsXmlHandler.funcGetStr(varNode.OuterXml);
                    }

                    intXmlObject varXmlObject = varclsXmlFactory.funcGetClass(_Filial, _Configuration, varXmlDoc, false);
                    if (varXmlObject == null)
                    {
                        pclsReturn.AddMessage(new clsMessage("W", "999", "Documento " + varXmlDoc.DocumentElement?.Name + " (NSU " + varNSUNumber + ") não reconhecido."));
                        continue;
                    }
                    // As mensagens e os contadores de novos documentos e eventos (clsDFeCodes.funcGetDFeObjects).
                    clsReturn varclsSaved = varXmlObject.funcSaveXmlObj(varXmlDoc, null, varNSUNumber);
                    pclsReturn.AddRange(varclsSaved.Messages);
                    pclsReturn.AddRange(varclsSaved.Values);
                }
                catch (Exception ex)
                {
                    pclsReturn.AddMessage(new clsMessage("E", "999", "Erro ao gravar o documento de NSU " + varNSUNumber + ".", ex));
                }
            }
            return pclsReturn;
        }

        /// <summary>
        /// Schedules a CONSULTA-NSU-FALTANTE task for each NSU after pLstNSU, up to the ultNSU
        /// returned, that came in no docZip.
        /// </summary>
        protected clsReturn funcProcessNSUList(clsReturn pclsReturn, string DocType, int LstNSU)
        {
            int varUltNSU = clsFunction.funcConvStrToInt(clsFunction.funcGetValue(pclsReturn.GetValue("ultNSU")));
            HashSet<int> varReceived = new HashSet<int>(pclsReturn.Values.Where(r => r.Name == "NSU").Select(r => clsFunction.funcConvStrToInt(r.Value)));
            clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();

            for (int varNSU = LstNSU + 1; varNSU <= varUltNSU; varNSU++)
            {
                if (varReceived.Contains(varNSU) || varclsDataTaskAction.funcGetItemByKey("CONSULTA-NSU-FALTANTE", DocType, varNSU.ToString(), "") != null)
                {
                    continue;
                }
                varclsDataTaskAction.funcInsert(new TaskAction
                {
                    Action = "CONSULTA-NSU-FALTANTE",
                    DocType = DocType,
                    DocKey = varNSU.ToString(),
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Filial = _Filial.CNPJ,
                    Frequency = "60",
                    Times = "3",
                });
            }
            return pclsReturn;
        }

        /// <summary>
        /// Progress of a scan: the first NSU of the scan (the last one loaded when the scan
        /// started from zero), the last one loaded and the highest one the SEFAZ holds.
        /// </summary>
        protected EventStatusProcessEventArgs funcGetNumbers(EventStatusProcessEventArgs pArguments, int pFirstNSU, int pUltNSU, int pMaxNSU)
        {
            pArguments.NSU_FirstOne = pFirstNSU > 0 ? pFirstNSU : pUltNSU;
            pArguments.NSU_LastLoad = pUltNSU;
            pArguments.NSU_MaxInGov = Math.Max(pMaxNSU, pUltNSU);
            return pArguments;
        }

        protected string funcGetNSUNumber(XmlNode pDocZip) =>
            clsFunction.funcConvStrToInt(pDocZip.Attributes?["NSU"]?.Value).ToString();

        /// <summary>
        /// Tells the status event what the SEFAZ answered in a round (its first message); a
        /// refusal for "Consumo Indevido" (656) is kept on the company with its time (ScanMDFeFault
        /// for MDF-e, ScanNFeFault for the others), which holds its scans back for one hour.
        /// </summary>
        protected void funcSetScanStatus(EventStatusProcessEventArgs pArguments, clsReturn pclsRound, string pDocType)
        {
            pArguments.Message = pclsRound.FirstMessage();
            if (!pclsRound.Messages.Exists(r => r.Number == "656")) return;
            string varNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            if (clsFunction.IsEqual(pDocType, "MDFe")) { _Filial.ScanMDFeFault = varNow; } else { _Filial.ScanNFeFault = varNow; }
            new clsDataFilial().funcUpdate(_Filial);
        }
    }
}
