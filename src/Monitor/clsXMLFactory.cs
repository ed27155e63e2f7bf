/*
 * Chooses the handler object, an intXmlObject, for a fiscal document in one of four ways: from the
 * model inside a document key, from the content of a whole XML, or from a model string for either
 * a full document or an event. funcGetClass classifies the XML through funcCheckXMLType, and the
 * other three methods read only the model. Every handler is built from the same branch,
 * configuration and reload flag the caller passes in. Each method returns null when nothing
 * matches, so callers have to check the result.
 */
using System;
using System.Linq;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// Holds no state, so each call builds a new handler and two calls never share one.
    /// </summary>
    public class clsXmlFactory
    {
        /// <summary>
        /// Chooses a handler for a document key from the model embedded in the key, and returns
        /// null for any model that is not NF-e, NFC-e, CT-e or MDF-e.
        /// </summary>
        public intXmlObject funcGetClassByKey(Filial pclsFilial, Configuration pclsConfig, string pDocKey, bool pReload)
        {
            //Usado a definição do documento para CTe - é somente este tipo que abre a possibilidade de ler outros documentos que ele referencia.
            string strModel = clsFunction.funcGetDFeModel(pDocKey);

            // The model tests run in the order NF-e, NFC-e, CT-e, MDF-e, and the first one that
            // accepts the model wins.
            if (clsFunction.funcIsNFe(strModel))
            {
                // The handlers returned here are the Key variants, which clsXMLCTeDoc uses through
                // funcSaveDocKey to record links to referenced documents, passing its own branch,
                // which may have been resolved from the XML parties.
                return new clsXMLNFeKey(pclsFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsNFCe(strModel))
            {
                return new clsXMLNFCeKey(pclsFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsCTe(strModel))
            {
                return new clsXMLCTeKey(pclsFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsMDFe(strModel))
            {
                return new clsXMLMDFeKey(pclsFilial, pclsConfig, pReload);
            }
            return null;
        }
        /// <summary>
        /// Returns null when the XML matches none of the known kinds.
        /// </summary>
        public intXmlObject funcGetClass(Filial pclsFilial, Configuration pclsConfig, XmlDocument pXmlDocument, bool pReload = false)
        {
            // NOT_IDENT and any other value without a case fall to default and give null.
            switch (funcCheckXMLType(pXmlDocument))
            {
                case (enTypeXML.CTE_DOCNT):
                    // Each kind maps to exactly one handler class, and the reload flag defaults to
                    // false when the caller omits it.
                    return new clsXMLCTeDoc(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.CTE_EVENT):
                    return new clsXMLCTeEven(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.CTE_RSEVT):
                    return new clsXMLCTeRsEvt(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFE_DCDFE):
                    return new clsXMLNFeDFe(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFE_DOCNT):
                    return new clsXMLNFeDoc(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFE_EVENT):
                    return new clsXMLNFeEven(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFE_RSEVT):
                    return new clsXMLNFeRsEvt(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.MDFE_DOCNT):
                    return new clsXMLMDFeDoc(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.MDFE_EVENT):
                    return new clsXMLMDFeEven(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.MDFE_RSEVT):
                    return new clsXMLMDFeRsEvt(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFCE_DCDFE):
                    return new clsXMLNFCeDFe(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFCE_DOCNT):
                    return new clsXMLNFCeDoc(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFCE_EVENT):
                    return new clsXMLNFCeEven(pclsFilial, pclsConfig, pReload);
                case (enTypeXML.NFCE_RSEVT):
                    return new clsXMLNFCeRsEvt(pclsFilial, pclsConfig, pReload);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Works like funcGetClassByKey but takes an already extracted model and returns the
        /// full-document handlers instead of the Key handlers.
        /// </summary>
        public intXmlObject funcGetDocClass(Filial pFilial, Configuration pclsConfig, string pModel, bool pReload)
        {
            if (clsFunction.funcIsNFe(pModel))
            {
                return new clsXMLNFeDoc(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsNFCe(pModel))
            {
                return new clsXMLNFCeDoc(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsCTe(pModel))
            {
                return new clsXMLCTeDoc(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsMDFe(pModel))
            {
                return new clsXMLMDFeDoc(pFilial, pclsConfig, pReload);
            }

            return null;
        }
        /// <summary>
        /// Same model dispatch as funcGetDocClass, but returns event handlers, so a model such as
        /// the CT-e one gives clsXMLCTeEven.
        /// </summary>
        public intXmlObject funcGetEventClass(Filial pFilial, Configuration pclsConfig, string pModel, bool pReload)
        {
            if (clsFunction.funcIsNFe(pModel))
            {
                return new clsXMLNFeEven(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsNFCe(pModel))
            {
                return new clsXMLNFCeEven(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsCTe(pModel))
            {
                return new clsXMLCTeEven(pFilial, pclsConfig, pReload);
            }
            else if (clsFunction.funcIsMDFe(pModel))
            {
                return new clsXMLMDFeEven(pFilial, pclsConfig, pReload);
            }
            return null;
        }

        /// <summary>
        /// The kind is found by plain substring tests on the raw XML, so the order of these checks
        /// matters: a CT-e that contains both nCT and infCte is matched first even when it also
        /// mentions NF-e tags.
        /// </summary>
        private enTypeXML funcCheckXMLType(XmlDocument pXMLDocument)
        {
            clsXmlHelper _clsHelper = new clsXmlHelper();
            clsDFeCodes _clsDFeCodes = new clsDFeCodes();
            try
            {
                // InnerXml includes tag names and attributes, so element names can be matched as
                // text; String.Contains is ordinal and case-sensitive, so "infCte" does not match
                // "infCTe".
                string xmlInnerText = pXMLDocument.InnerXml;
                // Both markers must be present, which keeps an XML that holds only one of them,
                // such as a CT-e event, out of this branch.
                if (xmlInnerText.Contains("nCT") && xmlInnerText.Contains("infCte"))
                {
                    return enTypeXML.CTE_DOCNT;
                }
                else if (xmlInnerText.Contains("infEvento") && xmlInnerText.Contains("chCTe"))
                {
                    return enTypeXML.CTE_EVENT;
                }
                else if (xmlInnerText.Contains("resEvento") && xmlInnerText.Contains("chCTe"))
                {
                    return enTypeXML.CTE_RSEVT;
                }
                else if (xmlInnerText.Contains("<resNFe") && xmlInnerText.Contains("</resNFe>"))
                {
                    // NF-e and NFC-e share these tags and are told apart only by the model read
                    // from the chNFe key.
                    string strDocModel = clsFunction.funcGetDFeModel(_clsHelper.Get(pXMLDocument, "", "chNFe", clsXmlHelper.enReturn.InnerTXT));
                    // Any model that funcIsNFCe rejects falls through to the NF-e kind.
                    if (clsFunction.funcIsNFCe(strDocModel))
                    {
                        return enTypeXML.NFCE_DCDFE;
                    }

                    return enTypeXML.NFE_DCDFE;
                }
                else if (xmlInnerText.Contains("nNF") && xmlInnerText.Contains("infNFe"))
                {
                    string strDocModel = clsFunction.funcGetDFeModel(_clsHelper.Get(pXMLDocument, "", "chNFe", clsXmlHelper.enReturn.InnerTXT));
                    if (clsFunction.funcIsNFCe(strDocModel))
                    {
                        return enTypeXML.NFCE_DOCNT;
                    }

                    return enTypeXML.NFE_DOCNT;
                }
                else if (xmlInnerText.Contains("infEvento") && xmlInnerText.Contains("chNFe") && !xmlInnerText.Contains("chMDFe"))
                {
                    string strDocModel = clsFunction.funcGetDFeModel(_clsHelper.Get(pXMLDocument, "", "chNFe", clsXmlHelper.enReturn.InnerTXT));
                    if (clsFunction.funcIsNFCe(strDocModel))
                    {
                        return enTypeXML.NFCE_EVENT;
                    }

                    return enTypeXML.NFE_EVENT;
                }
                else if (xmlInnerText.Contains("resEvento") && xmlInnerText.Contains("chNFe"))
                {
                    string strDocModel = clsFunction.funcGetDFeModel(_clsHelper.Get(pXMLDocument, "", "chNFe", clsXmlHelper.enReturn.InnerTXT));
                    if (clsFunction.funcIsNFCe(strDocModel))
                    {
                        return enTypeXML.NFCE_RSEVT;
                    }

                    return enTypeXML.NFE_RSEVT;
                }
                else if (xmlInnerText.Contains("nMDF") && xmlInnerText.Contains("infMDFe"))
                {
                    return enTypeXML.MDFE_DOCNT;
                }
                else if (xmlInnerText.Contains("infEvento") && xmlInnerText.Contains("chMDFe"))
                {
                    return enTypeXML.MDFE_EVENT;
                }
                else if (xmlInnerText.Contains("resEvento") && xmlInnerText.Contains("chMDFe"))
                {
                    return enTypeXML.MDFE_RSEVT;
                }
                else
                {
                    // funcGetClass maps this value to null.
                    return enTypeXML.NOT_IDENT;
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so a failure in the helper or in key
                // parsing reaches the caller of funcGetClass.
                throw;
            }
        }
        /// <summary>
        /// The number 8 is not used.
        /// </summary>
        public enum enTypeXML
        {
            CTE_DOCNT = 1,//Imported as Doc
            CTE_EVENT = 2,//Imported as Event
            CTE_RSEVT = 3,//Imported as ResEvent
            /// <summary>
            /// Only NF-e and NFC-e have a summary-document kind, and the CT-e and MDF-e groups go
            /// straight from document to event kinds.
            /// </summary>
            NFE_DCDFE = 4,//Imported as ResNFe
            NFE_DOCNT = 5,//Imported as Doc
            NFE_EVENT = 6,//Imported as Event
            NFE_RSEVT = 7,//Imported as ResEvent
            MDFE_DOCNT = 9,//Imported MDFe
            MDFE_EVENT = 10,//Import MDFe Event
            MDFE_RSEVT = 11,//Imported MDFe Res-Event
            /// <summary>
            /// The NFC-e values 12 to 15 follow the same order as the NF-e values 4 to 7: summary,
            /// document, event, event summary.
            /// </summary>
            NFCE_DCDFE = 12,
            NFCE_DOCNT = 13,
            NFCE_EVENT = 14,
            NFCE_RSEVT = 15,

            /// <summary>
            /// 99 sits well clear of the document kinds, so new kinds can take the next free
            /// numbers without colliding with it.
            /// </summary>
            NOT_IDENT = 99//Not Identified.
        }
    }
}
