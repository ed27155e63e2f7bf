/*
 * Parses a CT-e XML, merges it with any stored row for the same key, saves it and links every
 * document key it references. funcSaveXmlObj drives the flow. funcReadHeader builds a Document
 * from the XML and, when no branch was given, resolves one from the partners. The stored row is
 * then merged, inserted or updated, and given its status, binary file, NSU entry and interface
 * task. funcReadHeader finally hands each referenced key to funcHandleDocKey, which sends it to
 * the NFe, NFCe or CTe handler; each handler stores a minimal Document through the class that
 * clsXmlFactory returns for that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dapper;
using Npgsql;

namespace Monitor
{
    /// <summary>
    /// The branch, configuration, reload flag and XML helper are inherited fields shared by every
    /// method below.
    /// </summary>
    public class clsXMLCTeDoc : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// pFilial may be null. funcReadHeader then resolves the branch and stores it in
        /// _clsFilial, and later calls on the same instance reuse that branch.
        /// </summary>
        public clsXMLCTeDoc(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            return new clsReturn();
        }

        /// <summary>
        /// Returns a clsReturn carrying a "CTeDocToma" or "CTeDocOther" value, plus the saved
        /// Document under "Object" when pRetObject is set. A CT-e that matches no registered branch
        /// yields only a warning message and nothing is saved.
        /// </summary>
        public clsReturn funcSaveXmlObj(System.Xml.XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn clsReturn = new clsReturn();
            bool isInsert = false;

            try
            {
                Document pclsDocument = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                // Null means either no key was found in the XML or no branch matched.
                if (pclsDocument == null)
                {
                    clsMessage clsMessage = new clsMessage("W", "888", "Documento de CTe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    clsReturn.AddMessage(clsMessage);
                    return clsReturn;
                }

                // Type 3 identifies CTe to the interface check. A refused document returns an
                // empty result and adds no message.
                if (pclsChannel != null && !funcCheckInterfaceDoc(pclsChannel, pclsDocument, 3))
                {//3-CTe
                    return clsReturn;
                }

                Document pclsDocumentDB = funcGetDocument(pclsDocument.Filial, pclsDocument.Chave);
                if (pclsDocumentDB == null)
                {
                    isInsert = true;
                }
                else
                {
                    // Every Document property is read as a string, so all of them must be strings
                    // or the cast throws. A stored row without HasXml was created from a bare
                    // reference, so it takes every non-empty XML value. A row that already has XML
                    // only gets its blank fields filled.
                    PropertyInfo[] properties = typeof(Document).GetProperties();
                    bool isDBWithoutXml = string.IsNullOrEmpty(pclsDocumentDB.HasXml);

                    foreach (var property in properties)
                    {
                        var pDocumentValue = (string)property.GetValue(pclsDocument); // pDocument is the new valid document (comes from XML).
                        var pDocumentDBValue = (string)property.GetValue(pclsDocumentDB); //pDocumentDB is the document from Database.

                        if (isDBWithoutXml && !string.IsNullOrEmpty(pDocumentValue))
                        {
                            property.SetValue(pclsDocumentDB, pDocumentValue);
                        }
                        else if (!string.IsNullOrEmpty(pDocumentValue) && string.IsNullOrEmpty(pDocumentDBValue))
                        {//Condição alterada para permitir atualizar os documentos que eu chamo de INVÁLIDOS.
                            property.SetValue(pclsDocumentDB, pDocumentValue);
                        }
                    }

                    // The merged stored object is the one saved, so values that exist only in the
                    // database are kept.
                    pclsDocument = pclsDocumentDB;
                }

                // HasEvent is computed on the merged document, just before it is written.
                string strHasEvent = funcHasEvent(pclsDocument);
                pclsDocument.HasEvent = strHasEvent;

                if (isInsert)
                {
                    new clsDataDoc().funcInsert(pclsDocument);
                }
                else
                {
                    new clsDataDoc().funcUpdate(pclsDocument);
                }

                // The status is saved after the row exists, whether it was inserted or updated.
                funcSaveDocStatus(pclsDocument);

                // A reload skips the binary file, the NSU list and the interface task, so only the
                // database row, status and analysis are refreshed.
                if (!_Reload)
                {
                    funcSaveBinaryFileDoc(pXmlObject, pclsDocument);
                }

                if (!_Reload)
                {
                    funcSaveDocInNsuList(pclsDocument);
                }

                if (!_Reload)
                {
                    funcTaskInterfaceDoc(pclsDocument, 3);//3-CTe
                }

                funcDocAnalizer(pclsDocument);

                // _clsFilial here may be the branch that funcReadHeader resolved.
                if (pclsDocument.TomaID.Equals(_clsFilial.CNPJ))
                {
                    clsReturn.AddValue(new clsValue("CTeDocToma", "1"));
                }
                else
                {
                    clsReturn.AddValue(new clsValue("CTeDocOther", "1"));
                }

                if (pRetObject)
                {
                    clsReturn.AddValue(new clsValue("Object", pclsDocument));
                }

                return clsReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Fills a Document from the CT-e header, the taker, the dates, the values and the
        /// protocol, and saves partners when it had to resolve the branch itself. It ends by
        /// linking the referenced keys. Returns null when there is no key or no branch matches.
        /// </summary>
        private Document funcReadHeader(Channel pclsChannel, System.Xml.XmlDocument pXmlDocument, string pNSUGov)
        {
            bool _IsFilialInsert = false;

            Document clsDocument = new Document();

            //Ler os dados do cabeçalho do documento
            clsDocument.Chave = _clsHelper.Get(pXmlDocument, "infProt", "chCTe", clsXmlHelper.enReturn.InnerTXT);//Nó chCTe pode ser <chCTe></chCTe> vazio no enviCTe (TAGS.xlsx)
            // The key is taken from infProt/chCTe first; when that is empty, the Id attribute of
            // infCte is used, which GetAtribute gives without its "CTe" prefix.
            if (string.IsNullOrEmpty(clsDocument.Chave))
            {
                clsDocument.Chave = _clsHelper.GetAtribute(pXmlDocument, "infCte", "Id");
            }
            if (string.IsNullOrEmpty(clsDocument.Chave))
            {
                return null;
            }
            // The NSU comes from the caller, not from the XML.
            clsDocument.NSUGov = pNSUGov;
            
            // The issuer ID is the CNPJ, or the CPF when there is no CNPJ.
            clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(clsDocument.EmitID))
            {
                clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }

            clsDocument.EmitNome = _clsHelper.Get(pXmlDocument, "emit", "xNome", clsXmlHelper.enReturn.InnerTXT);

            // The taker code is read from toma3, then toma03, then toma4 and then toma04. When all
            // of them are empty the document is handled as a CTeOs, whose taker node is "toma".
            // For example, toma3 with toma "3" maps to the node "dest", so TomaID comes from
            // dest/CNPJ.
            string strToma = _clsHelper.Get(pXmlDocument, "toma3", "toma", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(strToma))
            {
                strToma = _clsHelper.Get(pXmlDocument, "toma03", "toma", clsXmlHelper.enReturn.InnerTXT);
            }
            if (string.IsNullOrEmpty(strToma))
            {
                strToma = _clsHelper.Get(pXmlDocument, "toma4", "toma", clsXmlHelper.enReturn.InnerTXT);
                if (string.IsNullOrEmpty(strToma))
                {
                    strToma = _clsHelper.Get(pXmlDocument, "toma04", "toma", clsXmlHelper.enReturn.InnerTXT);
                }
            }
            if (string.IsNullOrEmpty(strToma))
            {//CTeOs
                strToma = "CTeOs";
            }

            string strTomaNode = string.Empty;
            if (strToma.Equals("0")) { strTomaNode = "rem"; }//0-Remetente
            else if (strToma.Equals("1")) { strTomaNode = "exped"; }//1-Expedidor
            else if (strToma.Equals("2")) { strTomaNode = "receb"; }//2-Recebedor
            else if (strToma.Equals("3")) { strTomaNode = "dest"; }//3-Destinatário
            else if (strToma.Equals("4")) { strTomaNode = "toma4"; }//4-Outros
            else if (strToma.Equals("CTeOs")) { strTomaNode = "toma"; }//4-Outros

            clsDocument.TomaID = _clsHelper.Get(pXmlDocument, strTomaNode, "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(clsDocument.TomaID))
            {
                clsDocument.TomaID = _clsHelper.Get(pXmlDocument, strTomaNode, "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.TomaNome = _clsHelper.Get(pXmlDocument, strTomaNode, "xNome", clsXmlHelper.enReturn.InnerTXT);
            
            // The issue time is read from dhEmi, with dEmi used when dhEmi is empty.
            string strDtHr = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(strDtHr))
            {
                strDtHr = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.DtEmi = _clsHelper.funcGetData(strDtHr);
            clsDocument.HrEmi = _clsHelper.funcGetHora(strDtHr);
            
            clsDocument.TpDoc = _clsHelper.Get(pXmlDocument, "ide", "tpCTe", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.NatOper = _clsHelper.Get(pXmlDocument, "ide", "natOp", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Num = _clsHelper.Get(pXmlDocument, "ide", "nCT", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Serie = _clsHelper.Get(pXmlDocument, "ide", "serie", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cUF = _clsHelper.Get(pXmlDocument, "ide", "cUF", clsXmlHelper.enReturn.InnerTXT);
            // Takes two characters from position 2 as the year and two from position 5 as the
            // month, so DtEmi must have at least seven characters or Substring throws.
            clsDocument.Ano = clsDocument.DtEmi.Substring(2, 2);
            clsDocument.Mes = clsDocument.DtEmi.Substring(5, 2);

            clsDocument.Model = _clsHelper.Get(pXmlDocument, "ide", "mod", clsXmlHelper.enReturn.InnerTXT);

            strDtHr = _clsHelper.Get(pXmlDocument, "dup", "dVenc", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.DVenc = _clsHelper.funcGetData(strDtHr);

            strDtHr = _clsHelper.Get(pXmlDocument, "vPrest", "vTPrest", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Valor = _clsHelper.funcGetValor(strDtHr);

            // An empty parent is passed here, unlike the ide, dup and vPrest lookups above.
            strDtHr = _clsHelper.Get(pXmlDocument, "", "vBC", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.BaseICMS = _clsHelper.funcGetValor(strDtHr);

            strDtHr = _clsHelper.Get(pXmlDocument, "", "vICMS", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.ValorICMS = _clsHelper.funcGetValor(strDtHr);

            // The authorization time is the protocol receipt time. It falls back to the issue time
            // when the XML has no protocol.
            strDtHr = _clsHelper.Get(pXmlDocument, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(strDtHr))
            {
                strDtHr = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            if (string.IsNullOrEmpty(strDtHr))
            {
                strDtHr = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.DtAut = _clsHelper.funcGetData(strDtHr);
            clsDocument.HrAut = _clsHelper.funcGetHora(strDtHr);
            
            clsDocument.Protc = _clsHelper.Get(pXmlDocument, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cStat = _clsHelper.Get(pXmlDocument, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMotivo = _clsHelper.Get(pXmlDocument, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // "X" marks a row built from a full XML; funcSaveXmlObj relies on this flag when it
            // merges.
            clsDocument.HasXml = "X";

            clsDocument.tpServ = _clsHelper.Get(pXmlDocument, "ide", "tpServ", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cMunIni = _clsHelper.Get(pXmlDocument, "ide", "cMunIni", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMunIni = _clsHelper.Get(pXmlDocument, "ide", "xMunIni", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.UFIni = _clsHelper.Get(pXmlDocument, "ide", "UFIni", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cMunFim = _clsHelper.Get(pXmlDocument, "ide", "cMunFim", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMunFim = _clsHelper.Get(pXmlDocument, "ide", "xMunFim", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.UFFim = _clsHelper.Get(pXmlDocument, "ide", "UFFim", clsXmlHelper.enReturn.InnerTXT);


            clsDocument.CFOPList = _clsHelper.Get(pXmlDocument, "ide", "CFOP", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.NCMList = string.Empty;

            string strModel = _clsHelper.Get(pXmlDocument, "infNF", "mod", clsXmlHelper.enReturn.InnerTXT);
            string strDoc = _clsHelper.Get(pXmlDocument, "infNF", "nDoc", clsXmlHelper.enReturn.InnerTXT);
            // HasDocA1 is set only for an infNF of model "01" that also has a document number.
            if (strModel.Equals("01") && !string.IsNullOrEmpty(strDoc))
            {
                clsDocument.HasDocA1 = "X";
            }

            //Ler os dados dos parceiros do documento
            Partner clsPartner00 = funcSavePartner(pXmlDocument, "emit", "enderEmit");
            // Each partner is built from its own node and its address node. The checks below treat
            // a null result as an absent node, and the last three partners have no address node.
            Partner clsPartner00_1 = funcSavePartner(pXmlDocument, "rem", "enderReme");
            Partner clsPartner00_2 = funcSavePartner(pXmlDocument, "exped", "enderExped");
            Partner clsPartner00_3 = funcSavePartner(pXmlDocument, "receb", "enderReceb");
            Partner clsPartner00_4 = funcSavePartner(pXmlDocument, "dest", "enderDest");
            Partner clsPartner00_5 = funcSavePartner(pXmlDocument, strTomaNode, "enderToma");

            Partner clsPartner00_6 = funcSavePartner(pXmlDocument, "ferroEnv", "enderFerro");
            Partner clsPartner00_7 = funcSavePartner(pXmlDocument, "emiOcc", "");
            Partner clsPartner00_8 = funcSavePartner(pXmlDocument, "emiDocAnt", "");
            Partner clsPartner00_9 = funcSavePartner(pXmlDocument, "X509Data", "");

            if (clsPartner00_1 != null) { clsDocument.RemeteID = clsPartner00_1.ID; }
            if (clsPartner00_2 != null) { clsDocument.ExpediID = clsPartner00_2.ID; }
            if (clsPartner00_3 != null) { clsDocument.RecebeID = clsPartner00_3.ID; }
            if (clsPartner00_4 != null) { clsDocument.DestinID = clsPartner00_4.ID; }

            // Without a branch, the candidates are the CNPJ taken from the key followed by every
            // partner ID, and funcGetFilial picks the match. _IsFilialInsert then makes the
            // partners be stored for that branch. Because _clsFilial keeps the result, later
            // documents on this instance skip both the lookup and the partner save.
            if (_clsFilial == null)
            {
                List<string> lstPartners = new List<string>();
                lstPartners.Add(clsFunction.funcGetCnpj(clsDocument.Chave));
                if (clsPartner00 != null) { lstPartners.Add(clsPartner00.ID); }
                if (clsPartner00_1 != null) { lstPartners.Add(clsPartner00_1.ID); }
                if (clsPartner00_2 != null) { lstPartners.Add(clsPartner00_2.ID); }
                if (clsPartner00_3 != null) { lstPartners.Add(clsPartner00_3.ID); }
                if (clsPartner00_4 != null) { lstPartners.Add(clsPartner00_4.ID); }
                if (clsPartner00_5 != null) { lstPartners.Add(clsPartner00_5.ID); }

                if (clsPartner00_6 != null) { lstPartners.Add(clsPartner00_6.ID); }
                if (clsPartner00_7 != null) { lstPartners.Add(clsPartner00_7.ID); }
                if (clsPartner00_8 != null) { lstPartners.Add(clsPartner00_8.ID); }
                if (clsPartner00_9 != null) { lstPartners.Add(clsPartner00_9.ID); }

                _clsFilial = funcGetFilial(lstPartners);
                _IsFilialInsert = true;
            }

            if (_clsFilial == null)
            {
                return null;//Pode ser feito um insert de qualquer maneira nesse ponto do código com a informação vindo da CHAVE.
            }

            if (_IsFilialInsert)
            {
                funcSavePartnerFilial(clsPartner00);
                funcSavePartnerFilial(clsPartner00_1);
                funcSavePartnerFilial(clsPartner00_2);
                funcSavePartnerFilial(clsPartner00_3);
                funcSavePartnerFilial(clsPartner00_4);
                funcSavePartnerFilial(clsPartner00_5);

                funcSavePartnerFilial(clsPartner00_6);
                funcSavePartnerFilial(clsPartner00_7);
                funcSavePartnerFilial(clsPartner00_8);
                funcSavePartnerFilial(clsPartner00_9);
            }

            clsDocument.Filial = _clsFilial.CNPJ;

            // Contains is a plain substring test, so the document counts as emitted whenever the
            // branch CNPJ appears anywhere in the key.
            if (clsDocument.Chave.Contains(clsDocument.Filial))
            {
                clsDocument.Emitida = "X";
            }
            else
            {
                clsDocument.Emitida = string.Empty;
            }

            //Ler os dados das chaves referenciadas.
            //infNFe
            string strVlCarga = string.Empty;
            // The cargo value is read only when exactly one infNFe or one tomaICMS element exists.
            // With none or several it stays empty, so no referenced key receives it.
            if (pXmlDocument.GetElementsByTagName("infNFe").Count == 1)
            {
                strDtHr = _clsHelper.Get(pXmlDocument, "infCarga", "vCarga", clsXmlHelper.enReturn.InnerTXT);
                strVlCarga = _clsHelper.funcGetValor(strDtHr);
            }
            if (pXmlDocument.GetElementsByTagName("tomaICMS").Count == 1)
            {
                strDtHr = _clsHelper.Get(pXmlDocument, "infCarga", "vCarga", clsXmlHelper.enReturn.InnerTXT);
                strVlCarga = _clsHelper.funcGetValor(strDtHr);
            }

            // Only the infNFe and tomaICMS/refNFe references carry the cargo value; every other
            // reference passes an empty value.
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infNFe", "chave", strVlCarga);
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "tomaICMS", "refNFe", strVlCarga);
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "tomaICMS", "refCte", "");

            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCteComp", "chCTe", "");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCteAnu", "chCTe", "");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCTeMultimodal", "chCTeMultimodal", "");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCteSub", "infCteSub", "");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCteSub", "chCte", "");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "infCteSub", "refCteAnu", "");

            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "trafMut", "chCTeFerroOrigem", "");

            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "idDocAntEle", "chCTe", "");

            return clsDocument;
        }
        /// <summary>
        /// Each element with the header tag is reparsed as a document of its own, so the lookup
        /// with an empty parent finds the key only inside that element. A fragment that fails to
        /// parse is skipped. The handlers still receive the whole CT-e, so their partners and dates
        /// come from the full document.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, Document pDocument, System.Xml.XmlDocument pXmlDoc, string pTagHeader, string pTagDocKey, string pValue = "")
        {
            foreach (System.Xml.XmlNode item in pXmlDoc.GetElementsByTagName(pTagHeader))
            {
                System.Xml.XmlDocument pXmlDocument = new System.Xml.XmlDocument { PreserveWhitespace = true };
                try
                {
                    pXmlDocument.LoadXml(item.OuterXml);
                }
                catch
                {
                    continue;
                }

                string strDocKey = _clsHelper.Get(pXmlDocument, "", pTagDocKey, clsXmlHelper.enReturn.InnerTXT);
                if (string.IsNullOrEmpty(strDocKey))
                {
                    return;
                }

                // The model is read from the referenced key itself. Keys of any model other than
                // NFe, NFCe or CTe are ignored.
                string strDocModel = clsFunction.funcGetDFeModel(strDocKey);
                if (clsFunction.funcIsNFe(strDocModel))
                {
                    //NF-e
                    funcHandleNFeKey(pclsChannel, pXmlDoc, pDocument, strDocKey, pValue);
                }
                else if (clsFunction.funcIsNFCe(strDocModel))
                {
                    //NFC-e
                    funcHandleNFCeKey(pclsChannel, pXmlDoc, pDocument, strDocKey, pValue);
                }
                else if (clsFunction.funcIsCTe(strDocModel))
                {
                    //CT-e
                    funcHandleCTeKey(pclsChannel, pXmlDoc, pDocument, strDocKey, pValue);
                }
            }
        }
        /// <summary>
        /// Stores the referenced NFe key with the CT-e receipt time and the cargo value, linked to
        /// this CT-e's key. The receiver is used as taker, or the recipient when there is no
        /// receiver; with neither, nothing is saved.
        /// </summary>
        private void funcHandleNFeKey(Channel pclsChannel, System.Xml.XmlDocument pXmlDoc, Document pDocument, string pDocKey, string pValue = "")
        {
            if (string.IsNullOrEmpty(pDocKey))
            {
                return;
            }

            // The factory chooses the class that stores this key, based on the model the key
            // carries.
            intXmlObject XmlObject = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            
            Partner clsPartner01_3 = funcGetPartner(pXmlDoc, "receb");
            Partner clsPartner01_4 = funcGetPartner(pXmlDoc, "dest");

            Document Document = new Document();
            Document.Chave = pDocKey;
            string strDtHr = _clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            Document.DtAut = _clsHelper.funcGetData(strDtHr);
            Document.HrAut = _clsHelper.funcGetHora(strDtHr);

            Document.Valor = pValue;

            if (clsPartner01_3 != null)
            {//2-Recebedor
                Document.TomaID = clsPartner01_3.ID;
                Document.TomaNome = clsPartner01_3.Name;
                XmlObject.funcSaveDocKey(pDocument.Chave, Document, pclsChannel);
                return;
            }
            if (clsPartner01_4 != null)
            {//3-Destinatário
                Document.TomaID = clsPartner01_4.ID;
                Document.TomaNome = clsPartner01_4.Name;
                XmlObject.funcSaveDocKey(pDocument.Chave, Document, pclsChannel);
                return;
            }
        }
        /// <summary>
        /// Handles an NFCe reference the same way as funcHandleNFeKey: receiver first, recipient
        /// second, and nothing is saved when both are absent.
        /// </summary>
        private void funcHandleNFCeKey(Channel pclsChannel, System.Xml.XmlDocument pXmlDoc, Document pDocument, string pDocKey, string pValue = "")
        {
            if (string.IsNullOrEmpty(pDocKey))
            {
                return;
            }

            intXmlObject XmlObject = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            
            Partner clsPartner01_3 = funcGetPartner(pXmlDoc, "receb");
            Partner clsPartner01_4 = funcGetPartner(pXmlDoc, "dest");

            Document Document = new Document();
            Document.Chave = pDocKey;
            string strDtHr = _clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            Document.DtAut = _clsHelper.funcGetData(strDtHr);
            Document.HrAut = _clsHelper.funcGetHora(strDtHr);

            Document.Valor = pValue;

            if (clsPartner01_3 != null)
            {//2-Recebedor
                Document.TomaID = clsPartner01_3.ID;
                Document.TomaNome = clsPartner01_3.Name;
                XmlObject.funcSaveDocKey(pDocument.Chave, Document, pclsChannel);
                return;
            }
            if (clsPartner01_4 != null)
            {//3-Destinatário
                Document.TomaID = clsPartner01_4.ID;
                Document.TomaNome = clsPartner01_4.Name;
                XmlObject.funcSaveDocKey(pDocument.Chave, Document, pclsChannel);
                return;
            }
        }
        /// <summary>
        /// A referenced CT-e inherits this CT-e's taker and receipt time and is always saved,
        /// unless the factory returns no class for the key.
        /// </summary>
        private void funcHandleCTeKey(Channel pclsChannel, System.Xml.XmlDocument pXmlDoc, Document pDocument, string pDocKey, string pValue = "")
        {
            if (string.IsNullOrEmpty(pDocKey))
            {
                return;
            }

            intXmlObject XmlObject = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            
            if(XmlObject==null)
            {
                return;
            }

            Document Document = new Document();
            Document.Chave = pDocKey;
            Document.TomaID = pDocument.TomaID;
            Document.TomaNome = pDocument.TomaNome;
            string strDtHr = _clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            Document.DtAut = _clsHelper.funcGetData(strDtHr);
            Document.HrAut = _clsHelper.funcGetHora(strDtHr);

            Document.Valor = pValue;

            // pDocument.Chave is passed as the root key, which ties the stored reference to the
            // CT-e that cited it.
            XmlObject.funcSaveDocKey(pDocument.Chave, Document, pclsChannel);
        }
    }
}
