/*
 * Stores an MDF-e XML received by the monitor. funcSaveXmlObj parses the header into a Document
 * (funcReadHeader) and merges it with any stored record for the same branch and key. It then
 * inserts or updates the record and, unless reloading, also saves the XML file, the NSU entry and
 * the interface task. Parsing finds the branch when none was given and keeps it on the instance.
 * Keys the MDF-e references (CT-e, NF-e, MDF-e) go to the handler the factory picks, each with a
 * minimal Document.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Monitor
{
    public class clsXMLMDFeDoc : clsAbsXmlObject, intXmlObject
    {

        /// <summary>
        /// When _Reload is true, writing the XML file, the NSU list entry and the interface task is
        /// skipped, but the database record, status and analysis are still updated.
        /// </summary>
        public clsXMLMDFeDoc(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            return new clsReturn();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            bool varNewDoc = false;
            try
            {
                // A null header means the XML had no key or no registered branch matched; the
                // caller gets warning 888 and nothing is stored.
                Document varDocHeader = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                if (varDocHeader == null)
                {
                    clsMessage varMsg = new clsMessage("W", "888", "Documento de MDFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    varclsReturnFunc.AddMessage(varMsg);
                    return varclsReturnFunc;
                }

                if (pclsChannel != null)
                {
                    // With a channel, funcCheckInterfaceDoc with type 3 can reject the document,
                    // in which case an empty result is returned and nothing is stored.
                    if (!funcCheckInterfaceDoc(pclsChannel, varDocHeader, 3))
                    { return varclsReturnFunc; }
                }

                var varDocDB = funcGetDocument(varDocHeader.Filial, varDocHeader.Chave);
                if (varDocDB == null)
                {
                    varNewDoc = true;
                }
                else
                {
                    // HasXml decides the merge. A stored record without HasXml takes every
                    // non-empty parsed field. Otherwise only empty stored fields are filled: a
                    // stored Num of 12 stays when the XML says 13, but an empty stored Protc takes
                    // the parsed one. varValueOld holds the parsed value and varValueNew the
                    // stored one.
                    bool varDBWithoutXml = string.IsNullOrEmpty(varDocDB.HasXml);
                    foreach (PropertyInfo varProp in typeof(Document).GetProperties())
                    {
                        // The casts to string require every public property of Document to be a
                        // string; any other type makes this loop throw.
                        string varValueOld = (string)varProp.GetValue(varDocHeader);
                        string varValueNew = (string)varProp.GetValue(varDocDB);
                        if (varDBWithoutXml && !string.IsNullOrEmpty(varValueOld))
                        {
                            varProp.SetValue(varDocDB, varValueOld);
                        }
                        else if (!string.IsNullOrEmpty(varValueOld) && string.IsNullOrEmpty(varValueNew))
                        {
                            varProp.SetValue(varDocDB, varValueOld);
                        }
                    }
                    // From here on the merged stored record is the one written, so its existing
                    // database fields are kept.
                    varDocHeader = varDocDB;
                }

                // HasEvent is worked out after the merge, from the record that will be saved.
                string varHasEvent = funcHasEvent(varDocHeader);
                varDocHeader.HasEvent = varHasEvent;

                if (varNewDoc)
                { new clsDataDoc().funcInsert(varDocHeader); }
                else
                { new clsDataDoc().funcUpdate(varDocHeader); }

                funcSaveDocStatus(varDocHeader);

                // These three steps are skipped when _Reload is set.
                if (!_Reload)
                {
                    funcSaveBinaryFileDoc(pXmlObject, varDocHeader);
                }

                if (!_Reload)
                {
                    funcSaveDocInNsuList(varDocHeader);
                }

                if (!_Reload)
                {
                    funcTaskInterfaceDoc(varDocHeader, 3);
                }

                funcDocAnalizer(varDocHeader);
               
              
                // MDFeDocInb is set to 1 on every successful save; Object carries the saved
                // Document only when pRetObject is true.
                varclsReturnFunc.AddValue(new clsValue("MDFeDocInb", "1"));

                if (pRetObject) { varclsReturnFunc.AddValue(new clsValue("Object", varDocHeader)); }

                return varclsReturnFunc;

            }
            catch (Exception)
            {
                throw;
            }
        }

        private Document funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {

            bool varNewFilial = false;
            string varWork = string.Empty;

            Document varDocument = new Document();
            // The key comes from the protocol's chMDFe, or else from the infMDFe Id attribute;
            // with neither, null is returned and the document is skipped.
            varDocument.Chave = _clsHelper.Get(pXmlDocument, "infProt", "chMDFe", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varDocument.Chave)) { varDocument.Chave = _clsHelper.GetAtribute(pXmlDocument, "infMDFe", "Id"); }
            if (string.IsNullOrEmpty(varDocument.Chave)) { return null; }

            varDocument.NSUGov = pNSUGov;

            varDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varDocument.EmitID)) { varDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CPF", clsXmlHelper.enReturn.InnerTXT); }
            varDocument.EmitNome = _clsHelper.Get(pXmlDocument, "emit", "xNome", clsXmlHelper.enReturn.InnerTXT);

            // The taker fields copy the emitter because no separate taker is read from the XML.
            varDocument.TomaID = varDocument.EmitID;
            varDocument.TomaNome = varDocument.EmitNome;

            varWork = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varWork)) { varWork = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT); }
            varDocument.DtEmi = _clsHelper.funcGetData(varWork);
            varDocument.HrEmi = _clsHelper.funcGetHora(varWork);
            varDocument.TpDoc = _clsHelper.Get(pXmlDocument, "ide", "modal", clsXmlHelper.enReturn.InnerTXT);
            varDocument.Num = _clsHelper.Get(pXmlDocument, "ide", "nMDF", clsXmlHelper.enReturn.InnerTXT);
            varDocument.Serie = _clsHelper.Get(pXmlDocument, "ide", "serie", clsXmlHelper.enReturn.InnerTXT);
            varDocument.cUF = _clsHelper.Get(pXmlDocument, "ide", "cUF", clsXmlHelper.enReturn.InnerTXT);
            // Ano and Mes take DtEmi positions 2–3 and 5–6, which fits a yyyy-MM-dd shape; a DtEmi
            // shorter than 7 characters throws here.
            varDocument.Ano = varDocument.DtEmi.Substring(2, 2);
            varDocument.Mes = varDocument.DtEmi.Substring(5, 2);
            varDocument.Model = _clsHelper.Get(pXmlDocument, "ide", "mod", clsXmlHelper.enReturn.InnerTXT);
            varDocument.CFOPList = _clsHelper.Get(pXmlDocument, "ide", "CFOP", clsXmlHelper.enReturn.InnerTXT);
            varDocument.NCMList = string.Empty;

            varWork = _clsHelper.Get(pXmlDocument, "tot", "vCarga", clsXmlHelper.enReturn.InnerTXT);
            varDocument.Valor = _clsHelper.funcGetValor(varWork);

            // The authorization time prefers the protocol's dhRecbto and falls back to the
            // emission date fields.
            varWork = _clsHelper.Get(pXmlDocument, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varWork)) { varWork = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT); }
            if (string.IsNullOrEmpty(varWork)) { varWork = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT); }
            varDocument.DtAut = _clsHelper.funcGetData(varWork);
            varDocument.HrAut = _clsHelper.funcGetHora(varWork);
            varDocument.Protc = _clsHelper.Get(pXmlDocument, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            varDocument.cStat = _clsHelper.Get(pXmlDocument, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            varDocument.xMotivo = _clsHelper.Get(pXmlDocument, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // HasXml X marks the record as built from full XML, which drives the merge rule in
            // funcSaveXmlObj.
            varDocument.HasXml = "X";

            Partner varEmitPartner = funcSavePartner(pXmlDocument, "emit", "enderEmit");
            Partner varPropPartner = funcSavePartner(pXmlDocument, "prop", "");
            Partner varSignPartner = funcSavePartner(pXmlDocument, "X509Data", "");

            // With no branch given, the candidates are the CNPJ that funcGetCnpj takes from the
            // key plus the emitter, owner and signer IDs. The branch found stays in _clsFilial, so
            // later documents on this instance reuse it and skip partner linking.
            if (_clsFilial == null)
            {
                var varCNPJs = new System.Collections.Generic.List<string>();
                varCNPJs.Add(clsFunction.funcGetCnpj(varDocument.Chave));
                if (varEmitPartner != null) { varCNPJs.Add(varEmitPartner.ID); }
                if (varPropPartner != null) { varCNPJs.Add(varPropPartner.ID); }
                if (varSignPartner != null) { varCNPJs.Add(varSignPartner.ID); }
                _clsFilial = funcGetFilial(varCNPJs);
                varNewFilial = true;
            }
            if (_clsFilial == null) { return null; }
            // Partners are linked to the branch only when it was found in this call.
            if (varNewFilial)
            {
                funcSavePartnerFilial(varEmitPartner);
                funcSavePartnerFilial(varPropPartner);
                funcSavePartnerFilial(varSignPartner);
            }

            varDocument.Filial = _clsFilial.CNPJ;
            // Emitida is X when the branch CNPJ appears anywhere in the key.
            if (varDocument.Chave.Contains(varDocument.Filial)) { varDocument.Emitida = "X"; }
            else { varDocument.Emitida=string.Empty; }

            // Related keys are handled only after the branch is known, because funcSaveDocKey
            // passes _clsFilial to the factory.
            funcHandleDocKey(pclsChannel, varDocument, pXmlDocument, "infCTe", "chCTe");
            funcHandleDocKey(pclsChannel, varDocument, pXmlDocument, "infNFe", "chNFe");
            funcHandleDocKey(pclsChannel, varDocument, pXmlDocument, "infMDFeTransp", "chMDFe");

            return varDocument;
        }

        private void funcHandleDocKey(Channel pclsChannel, Document pDocument, XmlDocument pXmlDoc, string pTagHeader, string pTagDocKey)
        {
            // Trata Documentos Dependentes, Cte, Nfe, Mdfe relacionados
            foreach (XmlNode varXmlInfCTeNode in pXmlDoc.GetElementsByTagName(pTagHeader))
            {
                var varXmlInfCTeDocument = new XmlDocument();
                varXmlInfCTeDocument.PreserveWhitespace = true;
                // Each node is reloaded as its own document so the key search stays inside it. A
                // node that fails to parse is skipped, and an empty key ends the scan of that tag.
                try { varXmlInfCTeDocument.LoadXml(varXmlInfCTeNode.OuterXml); }
                catch { continue; }
                var varChave = _clsHelper.Get(varXmlInfCTeDocument, "", pTagDocKey, clsXmlHelper.enReturn.InnerTXT);
                if (string.IsNullOrEmpty(varChave)) { return; }
                funcSaveDocKey(pclsChannel, pXmlDoc, pDocument, varChave);
            }
        }

        private void funcSaveDocKey(Channel pclsChannel, XmlDocument pXmlDoc, Document pDocument, string pDocKey)
        {
            if (string.IsNullOrEmpty(pDocKey)) { return; }

            // The factory picks the handler by key; a key with no handler is dropped.
            intXmlObject clsIXmlObject = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            if (clsIXmlObject == null) { return; }

            Document varNewDocData = new Document();
            varNewDocData.Chave = pDocKey;
            varNewDocData.TomaID = pDocument.TomaID;
            varNewDocData.TomaNome = pDocument.TomaNome;

            // The related record gets only the key, the taker and the MDF-e's dhRecbto, with no
            // fallback to the emission date; the MDF-e key is passed as its root key.
            var varWorkDHAuto = _clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            varNewDocData.DtAut = _clsHelper.funcGetData(varWorkDHAuto);
            varNewDocData.HrAut = _clsHelper.funcGetHora(varWorkDHAuto);

            clsIXmlObject.funcSaveDocKey(pDocument.Chave, varNewDocData, pclsChannel);
        }

    }
}
