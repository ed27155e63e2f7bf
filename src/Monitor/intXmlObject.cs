/*
 * Saves and fetches XML for the Document, Event and Partner types, with pChave keying the
 * existence check, download and binary fetch. Saving takes the Channel it came through and, for
 * funcSaveXmlObj, a pNSUGov value; pRetObject defaults to false.
 */
using System.Xml;

namespace Monitor
{
    public interface intXmlObject
    {
        clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false);
        clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel);
        clsReturn funcDownload(string pChave, string pFolderPath);
        /// <summary>
        /// Each funcTask method takes pTimes, which defaults to 3, and reports its outcome only as
        /// a bool.
        /// </summary>
        bool funcTaskInterfaceDoc(Document pDocument, int pTimes = 3);
        bool funcTaskInterfaceEvent(Event pEvent, int pTimes = 3);
        bool funcTaskCienciaDownload(Document pDocument, int pTimes = 3);
        bool funcTaskDownloadXml(Document pDocument, int pTimes = 3);
        bool funcTaskConsultaCad(string pCodUf, string pPartnerId, int pTimes = 3);
        bool funcSaveBinaryFileDoc(XmlDocument pXmlDoc, Document pDocument);
        bool funcSaveBinaryFileEvent(XmlDocument pXmlDoc, Event pEvent);
        bool funcXmlExist(string pChave);
        string funcGetBinaryFile(string pChave);
        Partner funcSavePartner(XmlDocument pXmlDoc, string pTagPartner, string pTagEnder);
        Partner funcGetPartner(XmlDocument pXmlDocument, string pPartnerTag);
    }
}
