/*
 * Handles stored tax-document XML and the company it belongs to: it reads values from parsed XML,
 * writes status, link, queue and partner rows through the data-access classes, stores each
 * document or event XML as a file or as a binary record, and queues follow-up tasks. Derived
 * classes set _clsFilial and _clsConfig, then call these helpers. Most paths and keys come from
 * the company's CNPJ in _clsFilial, so calling them with _clsFilial still null ends in an
 * exception. Output scheduling runs in a fixed order: the content type and direction are worked
 * out from the access key, then they are matched against each active sender channel, and a
 * TaskAction is queued per matching channel unless the same one is already queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using static Monitor.clsDataPartnerFilial;

namespace Monitor
{
    public abstract class clsAbsXmlObject
    {
        #region Members

        /// <summary>
        /// Shared XML reader used by funcSavePartner and funcGetPartner to pull tag values or outer
        /// XML from a document.
        /// </summary>
        protected clsXmlHelper _clsHelper = new clsXmlHelper();
        /// <summary>
        /// Supplies the event type codes that funcSaveEvtStatus compares against Event.tpEvento.
        /// </summary>
        protected clsDFeCodes _clsDFeCodes = new clsDFeCodes();
        /// <summary>
        /// Runs the document analysis behind funcDocAnalizer.
        /// </summary>
        protected clsAnalizer _clsAnalizer = new clsAnalizer();
        /// <summary>
        /// Used only to look up an existing partner-company link in funcSavePartnerFilial.
        /// </summary>
        clsDataPartnerFilial varclsDataPartnerFilial = new clsDataPartnerFilial();
        /// <summary>
        /// Binary store used instead of the file system whenever funcGetDbaFileStore does not
        /// return "FOLDER".
        /// </summary>
        clsDataDocBinary varclsDataDocBinary = new clsDataDocBinary();
        protected bool _Reload = false;
        /// <summary>
        /// Current company; its CNPJ names the storage folder, decides the direction of a key and
        /// tags every queued task, so it must be set before any of those methods run.
        /// </summary>
        protected Filial _clsFilial;
        /// <summary>
        /// Read by funcGetDbaFileStore to choose between folder storage and the binary store.
        /// </summary>
        protected Configuration _clsConfig;

        #endregion Members

        #region Methods

        /// <summary>
        /// Returns the first company found for the non-empty keys, in list order; returns null for
        /// an empty list or when no key resolves.
        /// </summary>
        protected Filial funcGetFilial(List<string> pPartnerList)
        {
            try
            {
                Filial xReturn = null;
                foreach (string xItem in pPartnerList)
                {
                    if (!string.IsNullOrEmpty(xItem))
                    {
                        xReturn = new clsDataFilial().funcGetItemByKey(xItem);

                        if (xReturn != null)
                        {
                            break;
                        }
                    }
                }
                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds comma-separated CFOP and NCM lists from every prod node under each det element
        /// and stores them on the document. For example, items with CFOP 5102, 6102 and 5102
        /// produce "5102, 6102, ", which is trimmed to "5102, 6102".
        /// </summary>
        protected Document funcGetCFOPAndNCMList(XmlDocument pXmlDocument, Document pclsDocument)
        {
            try
            {
                string xCFOPList = string.Empty;
                string xNCMList = string.Empty;

                foreach (XmlNode xItem in pXmlDocument.GetElementsByTagName("det"))
                {
                    foreach (XmlNode xChild in xItem.ChildNodes)
                    {
                        if (xChild.Name.Equals("prod"))
                        {
                            string xCFOP = string.Empty;
                            string xNCM = string.Empty;

                            // A prod node without a CFOP child gives a null indexer result, and
                            // the exception is caught. The value becomes empty, and because any
                            // string contains the empty string, nothing is appended.
                            try
                            {
                                xCFOP = xCFOP + xChild["CFOP"].InnerText + ", ";
                            }
                            catch
                            {
                                xCFOP = string.Empty;
                            }

                            // An entry is added only if its text, with its trailing ", ", is not
                            // already found anywhere in the list.
                            if (!xCFOPList.Contains(xCFOP))
                            {
                                xCFOPList = xCFOPList + xCFOP;
                            }

                            try
                            {
                                xNCM = xNCM + xChild["NCM"].InnerText + ", ";
                            }
                            catch
                            {
                                xNCM = string.Empty;
                            }

                            if (!xNCMList.Contains(xNCM))
                            {
                                xNCMList = xNCMList + xNCM;
                            }
                        }
                    }

                }

                if (xCFOPList.EndsWith(", "))
                {
                    // Cutting at the last comma drops the trailing ", " that every appended entry
                    // carries.
                    xCFOPList = xCFOPList.Substring(0, xCFOPList.LastIndexOf(","));
                }
                pclsDocument.CFOPList = xCFOPList;

                if (xNCMList.EndsWith(", "))
                {
                    xNCMList = xNCMList.Substring(0, xNCMList.LastIndexOf(","));
                }
                pclsDocument.NCMList = xNCMList;

                return pclsDocument;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Can write up to two status rows for one document: one when HasDocA1 is set, and one more
        /// when FinNFe is "4". TpDoc "2" and TpDoc "1" choose between the two return statuses.
        /// Other combinations write no return row. It returns true unless a write throws.
        /// </summary>
        protected bool funcSaveDocStatus(Document pDocument)
        {
            try
            {
                string xReason = string.Empty;

                if (!string.IsNullOrEmpty(pDocument.HasDocA1))
                {
                    xReason = "Referência de incorreta de NF Modelo A1";

                    funcSaveDocStatus(pDocument.Filial, pDocument.Chave, clsAbsAnalizer.consCTE_WITH_NFE_MODELA1, xReason);
                }

                string xDocIssueType = clsFunction.funcGetValue(pDocument.FinNFe);
                string xDocType = clsFunction.funcGetValue(pDocument.TpDoc);

                if (xDocIssueType.Equals("4") && xDocType.Equals("2"))
                {
                    xReason = "Nota Fiscal de Devolução";

                    funcSaveDocStatus(pDocument.Filial, pDocument.Chave, clsAbsAnalizer.consNFE_RETURN_NFE_PROPR, xReason);
                }
                else if (xDocIssueType.Equals("4") && xDocType.Equals("1"))
                {
                    xReason = "Nota Fiscal de Devolução Própria";

                    funcSaveDocStatus(pDocument.Filial, pDocument.Chave, clsAbsAnalizer.consNFE_RETURN_NFE_TERCR, xReason);
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the document under type "DOC", with the company CNPJ as first key and the access
        /// key as second, keeping its model and NSUGov.
        /// </summary>
        protected bool funcSaveDocInNsuList(Document pDocument)
        {
            DocQueue xDocQueue = new DocQueue();
            xDocQueue.Filial = pDocument.Filial;
            xDocQueue.DcType = "DOC";
            xDocQueue.DcKey1 = pDocument.Filial;
            xDocQueue.DcKey2 = pDocument.Chave;
            xDocQueue.DcModel = pDocument.Model;
            xDocQueue.DcNSUGov = pDocument.NSUGov;
            new clsDataDocQueue().funcInsert(xDocQueue);

            return true;
        }

        /// <summary>
        /// Queues an event under type "EVT", keyed by access key, event type and sequence, so
        /// several events of one document get separate entries.
        /// </summary>
        protected bool funcSaveEvtInNsuList(Filial pclsFilial, Event pEvent)
        {
            DocQueue xDocQueue = new DocQueue();
            xDocQueue.Filial = pclsFilial.CNPJ;
            xDocQueue.DcType = "EVT";
            xDocQueue.DcKey1 = pEvent.Chave;
            xDocQueue.DcKey2 = pEvent.tpEvento;
            xDocQueue.DcKey3 = pEvent.nSeqEvento;
            // The model is derived from the access key because the Event itself carries no model
            // field here.
            xDocQueue.DcModel = clsFunction.funcGetDFeModel(pEvent.Chave);
            xDocQueue.DcNSUGov = pEvent.NSUGov;
            new clsDataDocQueue().funcInsert(xDocQueue);

            return true;
        }

        /// <summary>
        /// Maps the event type to a document status through an if-else chain, so at most one status
        /// row is written. Both disagree and unknown NF-e events map to the same rejected status.
        /// Unlisted event types write nothing, and the method still returns true.
        /// </summary>
        protected bool funcSaveEvtStatus(Filial pclsFilial, Event pEvent)
        {
            if (pEvent.tpEvento.Equals(_clsDFeCodes.GetCancelEvent()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_DOCUMENT_CANCL);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetCCeEvent()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_CORRECT_LETTER);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetCTeSrvDisagree()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_DISAGREE_SERVC);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetNFeDisagree()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_DOCUMENT_REJEC);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetNFeUnknow()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_DOCUMENT_REJEC);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetNFeConfirm()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_CONFIRM_RECEIV);
            }
            else if (pEvent.tpEvento.Equals(_clsDFeCodes.GetNFeAverbConfirm()))
            {
                funcSaveDocStatus(_clsFilial.CNPJ, pEvent.Chave, clsAbsAnalizer.consEVENT_AVERBA_CONFIRM);
            }

            return true;
        }

        /// <summary>
        /// Inserts one status row; the reason defaults to empty for the event-driven statuses.
        /// </summary>
        private bool funcSaveDocStatus(string pFilial, string pChave, string pStatus, string pReason = "")
        {
            try
            {
                DocStatus xDocStatus = new DocStatus
                {
                    Filial = pFilial,
                    Chave = pChave,
                    Status = pStatus,
                    Reason = pReason
                };
                new clsDataDocStatus().funcInsert(xDocStatus);

                return true;

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Ensures a partner-company link exists. It returns false when the partner or current
        /// company is missing, and true when the link already exists or has just been inserted, so
        /// repeated calls do not add duplicates.
        /// </summary>
        protected bool funcSavePartnerFilial(Partner pclsPartner)
        {
            try
            {
                if (pclsPartner == null)
                {
                    return false;
                }

                if (_clsFilial == null)
                {
                    return false;
                }

                PartnerFilial xPartnerFilial = varclsDataPartnerFilial.funcGetItemByKey(pclsPartner.ID, _clsFilial.CNPJ);

                if (xPartnerFilial != null)
                {
                    return true;
                }

                xPartnerFilial = new PartnerFilial();
                xPartnerFilial.Filial = _clsFilial.CNPJ;
                xPartnerFilial.Partner = pclsPartner.ID;
                new clsDataPartnerFilial().funcInsert(xPartnerFilial);

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stores a link in both directions, so a lookup from either key finds the other. Empty
        /// keys, keys containing the 26-nine run and a key linked to itself are skipped. The
        /// returned clsReturn is new and empty on every path.
        /// </summary>
        protected clsReturn funcSaveDocLink(string pDocKey, string pRefKey)
        {
            clsReturn xReturn = new clsReturn();
            try
            {
                if (string.IsNullOrEmpty(pDocKey))
                {
                    return xReturn;
                }

                if (pDocKey.Contains("99999999999999999999999999"))
                {
                    return xReturn;
                }

                if (string.IsNullOrEmpty(pRefKey))
                {
                    return xReturn;
                }

                if (pRefKey.Contains("99999999999999999999999999"))
                {
                    return xReturn;
                }

                if (pDocKey.Equals(pRefKey))
                {
                    return xReturn;
                }

                {
                    DocLink xDocLink = new DocLink();
                    xDocLink.DocKey = pDocKey;
                    xDocLink.RefKey = pRefKey;
                    new clsDataDocLink().funcInsert(xDocLink);
                }

                {
                    DocLink xDocLink = new DocLink();
                    xDocLink.DocKey = pRefKey;
                    xDocLink.RefKey = pDocKey;
                    new clsDataDocLink().funcInsert(xDocLink);
                }

                return xReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts the outer XML of pTagPartner, lets the factory pick the handler for that tag
        /// and company, and returns the saved Partner taken from the "Object" entry of its result.
        /// </summary>
        public Partner funcSavePartner(XmlDocument pXmlDoc, string pTagPartner, string pTagEnder)
        {
            string xPartnerXml = string.Empty;
            clsXmlPartnerFactory xFactory = new clsXmlPartnerFactory();
            Object xObject = null;
            Partner xclsPartner = null;

            try
            {
                xPartnerXml = _clsHelper.Get(pXmlDoc, "", pTagPartner, clsXmlHelper.enReturn.OuterXML);

                if (string.IsNullOrEmpty(xPartnerXml))
                {
                    return null;
                }

                intXmlPartner xPartner = xFactory.funcGetClass(_clsFilial, xPartnerXml, pTagPartner, pTagEnder);

                if (xPartner == null)
                {
                    return null;
                }

                xObject = xPartner.funcSaveXmlObj(xPartnerXml, true).GetObject("Object");

                if (xObject != null)
                {
                    xclsPartner = (Partner)xObject;
                }
            }
            catch
            {
                xclsPartner = null;
            }

            return xclsPartner;
        }

        /// <summary>
        /// Builds a Partner from the tag's CNPJ, or CPF when CNPJ is empty, plus xNome. It returns
        /// null when neither identifier is present, and nothing is saved.
        /// </summary>
        public Partner funcGetPartner(XmlDocument pXmlDocument, string pPartnerTag)
        {
            try
            {
                Partner xPartner = new Partner();

                xPartner.ID = _clsHelper.Get(pXmlDocument, pPartnerTag, "CNPJ", clsXmlHelper.enReturn.InnerTXT);

                if (string.IsNullOrEmpty(xPartner.ID))
                {
                    xPartner.ID = _clsHelper.Get(pXmlDocument, pPartnerTag, "CPF", clsXmlHelper.enReturn.InnerTXT);
                }

                if (string.IsNullOrEmpty(xPartner.ID))
                {
                    return null;
                }

                xPartner.Name = _clsHelper.Get(pXmlDocument, pPartnerTag, "xNome", clsXmlHelper.enReturn.InnerTXT);

                return xPartner;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the stored XML for a key into pFolderPath as "&lt;key&gt;.xml", overwriting an
        /// existing copy. A missing source is skipped without error.
        /// </summary>
        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            try
            {
                clsReturn xReturn = new clsReturn();
                // Looks only at the file-system path, so a document kept in the binary store is
                // not copied by this method.
                string xFilePath = funcGetFilePath(pChave);

                string xFolderPath = pFolderPath + "\\" + pChave + ".xml";
                xFolderPath = clsFunction.funcFixFilePath(xFolderPath);

                if (!File.Exists(xFilePath))
                {
                    return xReturn;
                }

                File.Copy(xFilePath, xFolderPath, true);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        private bool funcCheckEventFilter(Channel pclsChannel, enContDirect pDirect, string ptpEvento)
        {
            string xEventFilter = clsFunction.funcGetValue(pclsChannel.EventFilter);

            if (string.IsNullOrEmpty(ptpEvento))
            {
                return true;
            }

            if (xEventFilter.Equals("TODOS", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.IsNullOrEmpty(xEventFilter))
            {
                return true;
            }

            if (xEventFilter.Contains(ptpEvento))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A direction counts as active when the channel's matching DocIn or DocOut setting holds
        /// any non-empty value.
        /// </summary>
        private bool funcDocDirectActive(Channel pclsChannel, enContDirect pDirect)
        {
            if (!string.IsNullOrEmpty(pclsChannel.DocIn) && pDirect.Equals(enContDirect.DocIn))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.DocOut) && pDirect.Equals(enContDirect.DocOut))
            {
                return true;
            }

            return false;
        }

        private bool funcDocTypeActive(Channel pclsChannel, enContType pType)
        {
            // The channel screen keeps the NF-e choice in its recipient and third-party settings.
            if ((!string.IsNullOrEmpty(pclsChannel.NFeDoc) || !string.IsNullOrEmpty(pclsChannel.NFeDocTom) || !string.IsNullOrEmpty(pclsChannel.NFeDocTer)) && pType.Equals(enContType.NFeDoc))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.NFeDist) && pType.Equals(enContType.NFeDist))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.NFeEvt) && pType.Equals(enContType.NFeEvt))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.NFCeDoc) && pType.Equals(enContType.NFCeDoc))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.NFCeEvt) && pType.Equals(enContType.NFCeEvt))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.CTeDocTom) && pType.Equals(enContType.CTeDocTom))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(pclsChannel.CTeDocTer) && pType.Equals(enContType.CTeDocTer))
            {
                return true;
            }

            // The general CTeDoc setting enables both the taker and the third-party CT-e types at
            // once.
            if (!string.IsNullOrEmpty(pclsChannel.CTeDoc))
            {
                if (pType.Equals(enContType.CTeDocTom) || pType.Equals(enContType.CTeDocTer))
                {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(pclsChannel.CTeEvt) && pType.Equals(enContType.CTeEvt))
            {
                return true;
            }

            // A document typed MDFeDoc matches none of these checks and gets false; only MDF-e
            // events have a setting.
            if (!string.IsNullOrEmpty(pclsChannel.MDFeEvt) && pType.Equals(enContType.MDFeEvt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a document's XML under its key-derived path, either as a file or in the binary
        /// store, depending on configuration.
        /// </summary>
        public bool funcSaveBinaryFileDoc(XmlDocument pXmlDoc, Document pDocument)
        {
            string xFileName = string.Empty;

            try
            {
                xFileName = funcGetFilePath(pDocument.Chave);

                // Without full XML (HasXml empty), the name becomes "<key>_DFeDist.xml", so a
                // distribution summary and the full document are kept apart.
                if (string.IsNullOrEmpty(pDocument.HasXml))
                {
                    xFileName = xFileName.Replace(".xml", "_DFeDist.xml");
                }

                if (clsFunction.funcGetDbaFileStore(_clsConfig).Equals("FOLDER"))
                {
                    // In folder mode an existing file is left as is: the first saved copy stays.
                    if (!File.Exists(xFileName))
                    {
                        pXmlDoc.Save(xFileName);
                    }
                }
                else
                {
                    varclsDataDocBinary.funcPut(xFileName, pXmlDoc);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors whose upper-cased message contains "OUTRO PROCESSO", "ANOTHER PROCESS" or
                // "UNC" count as a successful save. Any other error is rethrown wrapped, with the
                // file name.
                string xTemp = ex.Message.ToUpper();

                if (xTemp.Contains("OUTRO PROCESSO"))
                {
                    return true;
                }

                if (xTemp.Contains("ANOTHER PROCESS"))
                {
                    return true;
                }

                if (xTemp.Contains("UNC"))
                {
                    return true;
                }

                throw new Exception("Erro ao salvar o arquivo XML " + xFileName, ex);
            }
        }

        /// <summary>
        /// Same storage rules as funcSaveBinaryFileDoc, but the name is
        /// "&lt;key&gt;-&lt;tpEvento&gt;-&lt;nSeqEvento&gt;.xml" and there is no summary variant.
        /// </summary>
        public bool funcSaveBinaryFileEvent(XmlDocument pXmlDoc, Event pEvent)
        {
            string xFileName = string.Empty;
            string xFilePath = string.Empty;

            try
            {
                xFileName = pEvent.Chave + "-" + pEvent.tpEvento + "-" + pEvent.nSeqEvento;
                xFilePath = funcGetFilePath(xFileName);

                if (clsFunction.funcGetDbaFileStore(_clsConfig).Equals("FOLDER"))
                {
                    if (!File.Exists(xFilePath))
                    {
                        pXmlDoc.Save(xFilePath);
                    }
                }
                else
                {
                    varclsDataDocBinary.funcPut(xFilePath, pXmlDoc);
                }

                return true;
            }
            catch (Exception ex)
            {
                string xTemp = ex.Message.ToUpper();

                if (xTemp.Contains("OUTRO PROCESSO"))
                {
                    return true;
                }

                if (xTemp.Contains("ANOTHER PROCESS"))
                {
                    return true;
                }

                if (xTemp.Contains("UNC"))
                {
                    return true;
                }

                throw new Exception("Erro ao salvar o arquivo XML " + xFilePath, ex);
            }
        }

        /// <summary>
        /// Checks whether a channel should take a document. The channel must exist, a company must
        /// be set and the channel must be active for that company's CNPJ; then the key's direction
        /// and the document's content type must both be enabled on the channel.
        /// </summary>
        public bool funcCheckInterfaceDoc(Channel pclsChannel, Document pDocument, int pTimes = 3)
        {
            if (pclsChannel == null)
            {
                return false;
            }

            if (_clsFilial == null)
            {
                return false;
            }

            bool xReturn = true;

            if (!new clsDataChannelFilial().funcIsActiveByFilial(pclsChannel, _clsFilial.CNPJ))
            {
                return false;
            }

            enContDirect xDirect = funcGetContDirect(pDocument.Chave);
            enContType xType = funcGetDocContType(pDocument);

            if (!funcDocDirectActive(pclsChannel, xDirect))
            {
                xReturn = false;
            }

            if (!funcDocTypeActive(pclsChannel, xType))
            {
                xReturn = false;
            }

            return xReturn;
        }

        /// <summary>
        /// Same checks for an event, using the event content type. The event filter is not applied
        /// here; funcTaskInterfaceByChannel adds it.
        /// </summary>
        public bool funcCheckInterfaceEvt(Channel pclsChannel, Event pEvent, int pTimes = 3)
        {
            if (pclsChannel == null)
            {
                return false;
            }

            if (_clsFilial == null)
            {
                return false;
            }

            bool xReturn = true;

            if (!new clsDataChannelFilial().funcIsActiveByFilial(pclsChannel, _clsFilial.CNPJ))
            {
                return false;
            }

            enContDirect xDirect = funcGetContDirect(pEvent.Chave);
            enContType xType = funcGetEvtContType(pEvent);

            if (!funcDocDirectActive(pclsChannel, xDirect))
            {
                xReturn = false;
            }

            if (!funcDocTypeActive(pclsChannel, xType))
            {
                xReturn = false;
            }

            return xReturn;
        }

        /// <summary>
        /// Delegates analysis of the document to the shared analyzer and passes its result through.
        /// </summary>
        public clsReturn funcDocAnalizer(Document pDocument)
        {
            try
            {
                clsReturn xReturn = _clsAnalizer.funcExecute(pDocument);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Schedules output of a document on every active sender channel that takes it, pointing
        /// each task at the document's stored XML path.
        /// </summary>
        public bool funcTaskInterfaceDoc(Document pDocument, int pTimes = 3)
        {
            string xChave = pDocument.Chave;
            string xFilePath = funcGetFilePath(xChave);
            enContDirect xDirect = funcGetContDirect(pDocument.Chave);
            enContType xType = funcGetDocContType(pDocument);
            return funcTaskInterface(xDirect, xType, xChave, string.Empty, xFilePath, pTimes);
        }

        public bool funcTaskInterfaceEvent(Event pEvent, int pTimes = 3)
        {
            // The composite event key names the event file, and it is also the text searched for
            // the company CNPJ when working out the direction.
            string xChave = pEvent.Chave + "-" + pEvent.tpEvento + "-" + pEvent.nSeqEvento;
            string xModel = clsFunction.funcGetDFeModel(pEvent.Chave);
            string xFilePath = funcGetFilePath(xChave);
            enContDirect xDirect = funcGetContDirect(xChave);
            enContType xType = funcGetEvtContType(pEvent);

            return funcTaskInterface(xDirect, xType, xChave, pEvent.tpEvento, xFilePath, pTimes);
        }

        /// <summary>
        /// A key containing the current company's CNPJ is treated as outgoing (DocOut), and any
        /// other key as incoming (DocIn).
        /// </summary>
        private enContDirect funcGetContDirect(string pChave)
        {
            enContDirect xDirect = enContDirect.NotDefined;

            if (pChave.Contains(_clsFilial.CNPJ))
            {
                xDirect = enContDirect.DocOut;
            }
            else
            {
                xDirect = enContDirect.DocIn;
            }

            return xDirect;
        }

        /// <summary>
        /// Turns the model derived from the key into a content type. An NF-e without full XML is
        /// NFeDist; a CT-e is CTeDocTom when TomaID equals the company CNPJ, and CTeDocTer
        /// otherwise. Unrecognized models stay NotDefined.
        /// </summary>
        private enContType funcGetDocContType(Document pDocument)
        {
            enContType xType = enContType.NotDefined;
            string xModel = clsFunction.funcGetDFeModel(pDocument.Chave);

            if (clsFunction.funcIsNFe(xModel))
            {
                if (string.IsNullOrEmpty(pDocument.HasXml))
                {
                    xType = enContType.NFeDist;
                }
                else
                {
                    xType = enContType.NFeDoc;
                }
            }
            else if (clsFunction.funcIsNFCe(xModel))
            {
                xType = enContType.NFCeDoc;
            }
            else if (clsFunction.funcIsCTe(xModel))
            {
                if (pDocument.TomaID.Equals(_clsFilial.CNPJ))
                {
                    xType = enContType.CTeDocTom;
                }
                else
                {
                    xType = enContType.CTeDocTer;
                }
            }
            else if (clsFunction.funcIsMDFe(xModel))
            {
                xType = enContType.MDFeDoc;
            }

            return xType;
        }

        /// <summary>
        /// Events only split by model; the direction and taker do not change the event type.
        /// </summary>
        private enContType funcGetEvtContType(Event pEvent)
        {
            enContType xType = enContType.NotDefined;
            string xModel = clsFunction.funcGetDFeModel(pEvent.Chave);

            if (clsFunction.funcIsNFe(xModel))
            {
                xType = enContType.NFeEvt;
            }
            else if (clsFunction.funcIsNFCe(xModel))
            {
                xType = enContType.NFCeEvt;
            }
            else if (clsFunction.funcIsCTe(xModel))
            {
                xType = enContType.CTeEvt;
            }
            else if (clsFunction.funcIsMDFe(xModel))
            {
                xType = enContType.MDFeEvt;
            }

            return xType;
        }

        /// <summary>
        /// Queues an output task on each active sender channel whose direction, event filter and
        /// content type all accept the item. TypeInt picks the task type, and a TypeInt other than
        /// FOLDER, FTP or EMAIL schedules nothing.
        /// </summary>
        private bool funcTaskInterface(enContDirect pDirect, enContType pType, string pChave, string ptpEvento, string pFilePath, int pTimes)
        {
            try
            {
                // Unknown content types are reported as handled, and no task is queued.
                if (pType == enContType.NotDefined)
                {
                    return true;
                }

                List<Channel> xclsChannelList = new clsDataChannelFilial().funcGetActiveSenderList(_clsFilial.CNPJ);

                if (xclsChannelList == null)
                {
                    return true;
                }

                clsReturn xReturn = new clsReturn();

                foreach (Channel xItem in xclsChannelList)
                {
                    string xTypeChannel = clsFunction.funcGetValue(xItem.TypeInt);

                    if (funcDocDirectActive(xItem, pDirect))
                    {
                        if (!funcCheckEventFilter(xItem, pDirect, ptpEvento))
                        {
                            continue;
                        }

                        if (funcDocTypeActive(xItem, pType))
                        {
                            if (xTypeChannel.Equals("FOLDER"))
                            {
                                funcScheduleInterface("PASTA-SAIDA", pFilePath, xItem, pTimes);
                            }

                            if (xTypeChannel.Equals("FTP"))
                            {
                                funcScheduleInterface("FTP-SAIDA", pFilePath, xItem, pTimes);
                            }

                            if (xTypeChannel.Equals("EMAIL"))
                            {
                                funcScheduleInterface("EMAIL-SAIDA", pFilePath, xItem, pTimes);
                            }
                        }
                    }
                }

                // Returns true however many tasks were queued, including none.
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts an INTEGRAÇÃO task for one channel unless one with the same type, file path and
        /// channel exists. The first run is due now, and the number of tries comes from pTimes.
        /// </summary>
        private void funcScheduleInterface(string pDocType, string pDocKey, Channel pclsChannel, int pTimes = 3)
        {
            try
            {
                TaskAction xTaskAction = new clsDataTaskAction().funcGetItemByKey("INTEGRAÇÃO", pDocType, pDocKey, pclsChannel.ID);

                if (xTaskAction != null)
                {
                    return;
                }

                xTaskAction = new TaskAction
                {
                    Action = "INTEGRAÇÃO",
                    DocType = pDocType,
                    DocKey = pDocKey,
                    Channel = pclsChannel.ID,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Times = pTimes.ToString(),
                    Filial = _clsFilial.CNPJ
                };
                new clsDataTaskAction().funcInsert(xTaskAction);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Queues one consent-plus-download task per access key and returns false when one is
        /// already queued. Frequency "60" and Times "144" are fixed here, so pTimes has no effect.
        /// </summary>
        public bool funcTaskCienciaDownload(Document pDocument, int pTimes = 3)
        {
            try
            {
                TaskAction xTaskAction = new clsDataTaskAction().funcGetItemByKey("CIENCIA+DOWNLOAD", "DOCUMENTO", pDocument.Chave, "");

                if (xTaskAction != null)
                {
                    return false;
                }

                xTaskAction = new TaskAction
                {
                    Action = "CIENCIA+DOWNLOAD",
                    DocType = "DOCUMENTO",
                    DocKey = pDocument.Chave,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Filial = _clsFilial.CNPJ,
                    Frequency = "60",
                    Times = "144",
                };
                new clsDataTaskAction().funcInsert(xTaskAction);

                return true;
            }
            catch
            {
                throw;
            }
        }

        public bool funcTaskConsultaCad(string pCodUf, string pPartnerId, int pTimes = 3)
        {
            try
            {
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Queues one XML download task per access key, marked SystemAct "X". It returns false when
        /// one already exists.
        /// </summary>
        public bool funcTaskDownloadXml(Document pDocument, int pTimes = 3)
        {
            try
            {
                TaskAction xTaskAction = new clsDataTaskAction().funcGetItemByKey("DOWNLOAD-XML", "DOCUMENTO", pDocument.Chave, "");

                if (xTaskAction != null)
                {
                    return false;
                }

                xTaskAction = new TaskAction
                {
                    Action = "DOWNLOAD-XML",
                    DocType = "DOCUMENTO",
                    DocKey = pDocument.Chave,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Times = pTimes.ToString(),
                    Filial = _clsFilial.CNPJ,
                    SystemAct = "X"
                };
                new clsDataTaskAction().funcInsert(xTaskAction);

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same pattern as funcTaskDownloadXml, for a protocol query task.
        /// </summary>
        public bool funcTaskConsultaProtoc(Document pDocument, int pTimes = 3)
        {
            try
            {
                TaskAction xTaskAction = new clsDataTaskAction().funcGetItemByKey("CONSULTA-PROTOCOLO", "DOCUMENTO", pDocument.Chave, "");

                if (xTaskAction != null)
                {
                    return false;
                }

                xTaskAction = new TaskAction
                {
                    Action = "CONSULTA-PROTOCOLO",
                    DocType = "DOCUMENTO",
                    DocKey = pDocument.Chave,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Times = pTimes.ToString(),
                    Filial = _clsFilial.CNPJ,
                    SystemAct = "X"
                };
                new clsDataTaskAction().funcInsert(xTaskAction);

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks for stored XML in whichever store the configuration selects. The name used is the
        /// plain "&lt;key&gt;.xml", not the _DFeDist variant.
        /// </summary>
        public bool funcXmlExist(string pChave)
        {
            try
            {
                string xFilePath = funcGetFilePath(pChave);

                if (clsFunction.funcGetDbaFileStore(_clsConfig).Equals("FOLDER"))
                {
                    return File.Exists(xFilePath);
                }

                return varclsDataDocBinary.funcIsExist(xFilePath);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// In binary-store mode this first calls funcGetInLocal for the path. In both modes it
        /// returns the same folder path.
        /// </summary>
        public string funcGetBinaryFile(string pChave)
        {
            try
            {
                string xFilePath = funcGetFilePath(pChave);

                if (!clsFunction.funcGetDbaFileStore(_clsConfig).Equals("FOLDER"))
                {
                    string xLocalFile = varclsDataDocBinary.funcGetInLocal(xFilePath);

                }

                return xFilePath;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Every stored XML path is built here: the company's folder from clsFileManager, a
        /// backslash, the key and ".xml", then normalized by funcFixFilePath. For example, key K
        /// gives "&lt;company folder&gt;\K.xml".
        /// </summary>
        private string funcGetFilePath(string pChave)
        {
            try
            {
                clsFileManager xFileManager = new clsFileManager();
                string xFilePath = xFileManager.funcGetFolderPath(_clsFilial.CNPJ, true) + "\\" + pChave + ".xml";

                return clsFunction.funcFixFilePath(xFilePath);
            }
            catch
            {
                throw;
            }
        }

        protected Event funcGetEvent(Event pEvent)
        {
            try
            {
                Event xReturn = new clsDataEvent().funcGetItemByKey(pEvent.Chave, pEvent.tpEvento, pEvent.nSeqEvento);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up by company and key; the single-key overload below searches by key alone.
        /// </summary>
        protected Document funcGetDocument(string pFilial, string pChave)
        {
            try
            {
                Document xReturn = new clsDataDoc().funcGetItemByKey(pFilial, pChave);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        protected Document funcGetDocument(string pChave)
        {
            try
            {
                Document xReturn = new clsDataDoc().funcGetItemByChave(pChave);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every stored document with this key, for example the same key held for several
        /// companies.
        /// </summary>
        protected List<Document> funcGetDocList(string pChave)
        {
            try
            {
                List<Document> xReturn = new clsDataDoc().funcGetListByChave(pChave);

                return xReturn;
            }
            catch
            {
                throw;
            }
        }

        protected bool funcDocumentExist(string pFilial, string pChave)
        {
            try
            {
                if (new clsDataDoc().funcGetItemByKey(pFilial, pChave) == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        protected bool funcEventExist(Event pEvent)
        {
            try
            {
                if (new clsDataEvent().funcGetItemByKey(pEvent.Chave, pEvent.tpEvento, pEvent.nSeqEvento) == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the flag "X" when the document has at least one event, and an empty string when
        /// the list is null or empty.
        /// </summary>
        protected string funcHasEvent(Document pDocument)
        {
            try
            {
                List<Event> xReturn = new clsDataEvent().funcGetListByDoc(pDocument);

                if (xReturn == null)
                {
                    return string.Empty;
                }

                if (xReturn.Count == 0)
                {
                    return string.Empty;
                }

                return "X";
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Schedules the output of the document (pEvent null) or of one of its events on one
        /// sender channel, when the channel takes it: active for the company, covering its
        /// direction, its content type and, for an event, its event filter. The channel's TypeInt
        /// picks the output (folder, FTP or email); false when the channel does not take it.
        /// </summary>
        public bool funcTaskInterfaceByChannel(Channel pclsChannel, Document pDocument, Event pEvent, int pTimes = 3)
        {
            // Events use the same composite key as funcTaskInterfaceEvent, so both routes build
            // the same file path and the duplicate check sees them as one task.
            string xChave = pEvent == null ? pDocument.Chave : pEvent.Chave + "-" + pEvent.tpEvento + "-" + pEvent.nSeqEvento;
            // The event filter is checked here because funcCheckInterfaceEvt does not apply it. A
            // null channel makes either check return false first.
            bool xTakes = pEvent == null ? funcCheckInterfaceDoc(pclsChannel, pDocument, pTimes) : funcCheckInterfaceEvt(pclsChannel, pEvent, pTimes) && funcCheckEventFilter(pclsChannel, funcGetContDirect(xChave), pEvent.tpEvento);
            string xTypeChannel = clsFunction.funcGetValue(pclsChannel?.TypeInt);
            // Only FOLDER, FTP and EMAIL have an output task type; any other value leaves null and
            // nothing is queued.
            string xDocType = xTypeChannel.Equals("FOLDER") ? "PASTA-SAIDA" : xTypeChannel.Equals("FTP") ? "FTP-SAIDA" : xTypeChannel.Equals("EMAIL") ? "EMAIL-SAIDA" : null;

            if (!xTakes || xDocType == null)
            {
                return false;
            }

            funcScheduleInterface(xDocType, funcGetFilePath(xChave), pclsChannel, pTimes);
            return true;
        }

        #endregion Methods
    }
}
