/*
 * Turns a full NF-e XML into a Document header, its item rows and its header texts, and saves them
 * for the resolved branch. funcSaveXmlObj calls funcReadHeader, which reads the header fields and
 * saves the partners. It also finds the branch when none was given, records the documents the note
 * references and stores the additional texts. The header is then checked against the channel,
 * merged over any stored row and inserted or updated, followed by the items and the status.
 * Without the reload flag it also stores the binary file, the NSU entry and an interface task; the
 * document is analysed in every case.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    public class clsXMLNFeDoc : clsAbsXmlObject, intXmlObject
    {
        #region Constructors
        public clsXMLNFeDoc(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }
        #endregion Constructors
        #region Methods
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            return new clsReturn();
        }
        /// <summary>
        /// Returns a 888 warning when no key or branch is found, and an empty clsReturn when the
        /// channel refuses the document. Otherwise it returns a counter value plus, with
        /// pRetObject, the Document under "Object".
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn clsReturn = new clsReturn();
            Boolean IsNew = false;
            try
            {
                // Reading the header already saves partners, referenced keys and texts, so these
                // writes happen even if the channel check below refuses the document.
                Document clsDataDocument = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                //Verificar se este documento já existe no banco
                Document clsDocument = null;
                if (clsDataDocument == null)
                {
                    clsMessage clsMess = new clsMessage("W", "888", "Documento de NFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    clsReturn.AddMessage(clsMess);
                    return clsReturn;
                }
                if (pclsChannel != null)
                {
                    if (!funcCheckInterfaceDoc(pclsChannel, clsDataDocument, 3))
                    {
                        return clsReturn;
                    }
                }
                clsDocument = funcGetDocument(clsDataDocument.Filial, clsDataDocument.Chave);
                if (clsDocument == null)
                {
                    //Se não existir, então ele realmente é novo para este cliente, gravar no BD
                    IsNew = true;
                }
                else
                {
                    // The merge rule depends on the stored row. If it has no HasXml (e.g. it came
                    // from a summary), every non-empty value from the XML overwrites it. Once
                    // HasXml is set, the XML only fills blanks. Example: stored Valor "10" and XML
                    // "12" gives "12", and a later XML with "15" leaves "12". funcReadHeader
                    // always sets HasXml "X", so the first merge also marks the row as having the
                    // XML.
                    bool isDBWithoutXml = String.IsNullOrEmpty(clsDocument.HasXml);
                    foreach (PropertyInfo clsProp in typeof(Document).GetProperties())
                    {
                        string Valor = (string)clsProp.GetValue(clsDataDocument);
                        string Destino = (string)clsProp.GetValue(clsDocument);
                        if (isDBWithoutXml && !String.IsNullOrEmpty(Valor))
                        {
                            clsProp.SetValue(clsDocument, Valor);
                        }
                        else if (!String.IsNullOrEmpty(Valor) && String.IsNullOrEmpty(Destino))
                        {
                            clsProp.SetValue(clsDocument, Valor);
                        }
                    }
                    clsDataDocument = clsDocument;
                }
                //Verificar se o XML tem eventos
                string hasEvent = funcHasEvent(clsDataDocument);
                // HasEvent is recomputed from the merged document and replaces both the stored and
                // the parsed value.
                clsDataDocument.HasEvent = hasEvent;
                //Salvar o documento no banco
                if (IsNew == true)
                {
                    new clsDataDoc().funcInsert(clsDataDocument);
                }
                else
                {
                    new clsDataDoc().funcUpdate(clsDataDocument);
                }
                // Items and status are written after the header row, in reload mode too. Each item
                // row carries the access key and its nItem.
                funcSaveDocItemList(pXmlObject, clsDataDocument.Chave);
                funcSaveDocStatus(clsDataDocument);
                //Salvar documento em arquivo binario
                if (!_Reload)
                {
                    funcSaveBinaryFileDoc(pXmlObject, clsDataDocument);
                }
                //Salvar documento na lista de nsus
                if (!_Reload)
                {
                    funcSaveDocInNsuList(clsDataDocument);
                }
                //Executar rotina da interface com sefaz
                if (!_Reload)
                {
                    funcTaskInterfaceDoc(clsDataDocument, 3);
                }
                //Executar rotina  de analise do documento
                funcDocAnalizer(clsDataDocument);
                //Contabilizar processamento
                if (clsDataDocument.Chave.Contains(_clsFilial.CNPJ))
                {
                    clsReturn.AddValue(new clsValue("NFeDocOut", "1"));
                }
                else
                {
                    clsReturn.AddValue(new clsValue("NFeDocInb", "1"));
                }
                if (pRetObject)
                {
                    clsReturn.AddValue(new clsValue("Object", clsDataDocument));
                }
                return clsReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Método que lê as informações do Documento de NFe e grava na tabela de cabeçalho
        /// </summary>
        private Document funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            bool IsNewPartner = false;
            string VarDateTime = String.Empty;
            Document clsDocument = new Document();

            #region Atribuições Documento
            // The protocol's chNFe is preferred. The fallback infNFe Id attribute comes without its
            // "NFe" prefix, which GetAtribute drops.
            clsDocument.Chave = _clsHelper.Get(pXmlDocument, "infProt", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(clsDocument.Chave))
            {
                clsDocument.Chave = _clsHelper.GetAtribute(pXmlDocument, "infNFe", "Id");
            }
            // With no key from either source, the caller reports the document as belonging to no
            // branch and nothing is saved.
            if (String.IsNullOrEmpty(clsDocument.Chave))
            {
                return null;
            }
            clsDocument.NSUGov = pNSUGov;
            clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(clsDocument.EmitID))
            {
                clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "emit", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.EmitNome = _clsHelper.Get(pXmlDocument, "emit", "xNome", clsXmlHelper.enReturn.InnerTXT);
            // The taker is the recipient's CNPJ, or its CPF when the CNPJ is empty.
            clsDocument.TomaID = _clsHelper.Get(pXmlDocument, "dest", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(clsDocument.TomaID))
            {
                clsDocument.TomaID = _clsHelper.Get(pXmlDocument, "dest", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.TomaNome = _clsHelper.Get(pXmlDocument, "dest", "xNome", clsXmlHelper.enReturn.InnerTXT);
            VarDateTime = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.DtEmi = _clsHelper.funcGetData(VarDateTime);
            clsDocument.HrEmi = _clsHelper.funcGetHora(VarDateTime);
            clsDocument.TpDoc = _clsHelper.Get(pXmlDocument, "ide", "tpNF", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.NatOper = _clsHelper.Get(pXmlDocument, "ide", "natOp", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Num = _clsHelper.Get(pXmlDocument, "ide", "nNF", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Serie = _clsHelper.Get(pXmlDocument, "ide", "serie", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cUF = _clsHelper.Get(pXmlDocument, "ide", "cUF", clsXmlHelper.enReturn.InnerTXT);
            // Year and month come from key offsets 2-3 and 4-5. State, number, series and model
            // come from ide, so they keep the XML's own text, e.g. nNF "1234" as written.
            clsDocument.Ano = clsDocument.Chave.Substring(2, 2);
            clsDocument.Mes = clsDocument.Chave.Substring(4, 2);
            clsDocument.Model = _clsHelper.Get(pXmlDocument, "ide", "mod", clsXmlHelper.enReturn.InnerTXT);
            VarDateTime = _clsHelper.Get(pXmlDocument, "dup", "dVenc", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.DVenc = _clsHelper.funcGetData(VarDateTime);
            // The amount falls back from total/vNF to ICMSTot/vNF, and then to a vNF read with an
            // empty parent name.
            VarDateTime = _clsHelper.Get(pXmlDocument, "total", "vNF", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "ICMSTot", "vNF", clsXmlHelper.enReturn.InnerTXT);
            }
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "", "vNF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.Valor = _clsHelper.funcGetValor(VarDateTime);
            clsDocument.FinNFe = _clsHelper.Get(pXmlDocument, "ide", "finNFe", clsXmlHelper.enReturn.InnerTXT);
            // The Document returned by funcGetCFOPAndNCMList replaces clsDocument, and every
            // assignment after this line goes to that returned instance.
            clsDocument = funcGetCFOPAndNCMList(pXmlDocument, clsDocument);
            VarDateTime = _clsHelper.Get(pXmlDocument, "ICMSTot", "vBC", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.BaseICMS = _clsHelper.funcGetValor(VarDateTime);
            VarDateTime = _clsHelper.Get(pXmlDocument, "ICMSTot", "vICMS", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.ValorICMS = _clsHelper.funcGetValor(VarDateTime);
            // Authorization date and time fall back to the emission date and time when there is no
            // protocol, so an XML without infProt still gets DtAut and HrAut.
            VarDateTime = _clsHelper.Get(pXmlDocument, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.DtAut = _clsHelper.funcGetData(VarDateTime);
            clsDocument.HrAut = _clsHelper.funcGetHora(VarDateTime);
            clsDocument.Protc = _clsHelper.Get(pXmlDocument, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cStat = _clsHelper.Get(pXmlDocument, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMotivo = _clsHelper.Get(pXmlDocument, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            // HasXml "X" marks a full XML; the merge in funcSaveXmlObj decides its rule from the
            // stored copy of this flag.
            clsDocument.HasXml = "X";

            clsDocument.ModFrete = _clsHelper.Get(pXmlDocument, "transp", "modFrete", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.TranspNome = _clsHelper.Get(pXmlDocument, "transporta", "xNome", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cMunIni = _clsHelper.Get(pXmlDocument, "retirada", "cMun", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMunIni = _clsHelper.Get(pXmlDocument, "retirada", "xMun", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.UFIni = _clsHelper.Get(pXmlDocument, "retirada", "UF", clsXmlHelper.enReturn.InnerTXT);
            // Start and end places come from retirada and entrega. When cMun is empty there, all
            // three fields are taken from the issuer or recipient address instead, so each triple
            // comes from one source.
            if (String.IsNullOrEmpty(clsDocument.cMunIni))
            {
                clsDocument.cMunIni = _clsHelper.Get(pXmlDocument, "enderEmit", "cMun", clsXmlHelper.enReturn.InnerTXT);
                clsDocument.xMunIni = _clsHelper.Get(pXmlDocument, "enderEmit", "xMun", clsXmlHelper.enReturn.InnerTXT);
                clsDocument.UFIni = _clsHelper.Get(pXmlDocument, "enderEmit", "UF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.cMunFim = _clsHelper.Get(pXmlDocument, "entrega", "cMun", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMunFim = _clsHelper.Get(pXmlDocument, "entrega", "xMun", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.UFFim = _clsHelper.Get(pXmlDocument, "entrega", "UF", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(clsDocument.cMunFim))
            {
                clsDocument.cMunFim = _clsHelper.Get(pXmlDocument, "enderDest", "cMun", clsXmlHelper.enReturn.InnerTXT);
                clsDocument.xMunFim = _clsHelper.Get(pXmlDocument, "enderDest", "xMun", clsXmlHelper.enReturn.InnerTXT);
                clsDocument.UFFim = _clsHelper.Get(pXmlDocument, "enderDest", "UF", clsXmlHelper.enReturn.InnerTXT);
            }

            //######################################################
            //Salvar parceiros
            Partner clsPartnerEmit = funcSavePartner(pXmlDocument, "emit", "enderEmit");
            Partner clsPartnerDest = funcSavePartner(pXmlDocument, "dest", "enderDest");
            Partner clsPartnerTransp = funcSavePartner(pXmlDocument, "transporta", "");
            Partner clsPartnerRetira = funcSavePartner(pXmlDocument, "retirada", "");
            Partner clsPartnerEntrega = funcSavePartner(pXmlDocument, "entrega", "");
            Partner clsPartnerTrans = funcSavePartner(pXmlDocument, "X509Data", "");
            if (clsPartnerDest != null)
            {
                clsDocument.DestinID = clsPartnerDest.ID;
                clsDocument.DestinNome = clsPartnerDest.Name;
            }
            if (clsPartnerRetira != null)
            {
                clsDocument.RetiraID = clsPartnerRetira.ID;
            }
            if (clsPartnerEntrega != null)
            {
                clsDocument.EntregID = clsPartnerEntrega.ID;
            }
            if (clsPartnerTransp != null)
            {
                clsDocument.TranspID = clsPartnerTransp.ID;
            }
            //######################################################
            if (_clsFilial == null)
            {
                List<string> VarCNPJs = new List<string>();
                VarCNPJs.Add(clsFunction.funcGetCnpj(clsDocument.Chave));
                if (clsPartnerEmit != null)
                {
                    VarCNPJs.Add(clsPartnerEmit.ID);
                }
                if (clsPartnerDest != null)
                {
                    VarCNPJs.Add(clsPartnerDest.ID);
                }
                if (clsPartnerTransp != null)
                {
                    VarCNPJs.Add(clsPartnerTransp.ID);
                }
                if (clsPartnerRetira != null)
                {
                    VarCNPJs.Add(clsPartnerRetira.ID);
                }
                if (clsPartnerEntrega != null)
                {
                    VarCNPJs.Add(clsPartnerEntrega.ID);
                }
                if (clsPartnerTrans != null)
                {
                    VarCNPJs.Add(clsPartnerTrans.ID);
                }
                _clsFilial = funcGetFilial(VarCNPJs);
                IsNewPartner = true;
            }
            if (_clsFilial == null)
            {
                return null;
            }
            if (IsNewPartner)
            {
                funcSavePartnerFilial(clsPartnerEmit);
                funcSavePartnerFilial(clsPartnerDest);
                funcSavePartnerFilial(clsPartnerTransp);
                funcSavePartnerFilial(clsPartnerEntrega);
                funcSavePartnerFilial(clsPartnerTrans);
            }
            clsDocument.Filial = _clsFilial.CNPJ;

            if (clsDocument.Chave.Contains(clsDocument.Filial))
            {
                clsDocument.Emitida = "X";
            }
            else
            {
                clsDocument.Emitida = string.Empty;
            }
            //######################################################
            //Buscar e salvar chaves de documentos referenciados
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "NFref", "refNFe");
            funcHandleDocKey(pclsChannel, clsDocument, pXmlDocument, "NFref", "refCTe");
            //Salvar textos
            #endregion
            DocHeadText clsDocText = new DocHeadText();
            clsDocText.Chave = clsDocument.Chave;
            clsDocText.infAdFisco = clsFunction.funcClearBreakLine(_clsHelper.Get(pXmlDocument, "infAdic", "infAdFisco", clsXmlHelper.enReturn.InnerTXT));
            clsDocText.infCpl = clsFunction.funcClearBreakLine(_clsHelper.Get(pXmlDocument, "infAdic", "infCpl", clsXmlHelper.enReturn.InnerTXT));
            // The text row is inserted only when at least one of the two fields is non-empty after
            // line breaks are removed.
            if ((!String.IsNullOrEmpty(clsDocText.infAdFisco)) || (!String.IsNullOrEmpty(clsDocText.infCpl)))
            {
                new clsDataDocHeadText().funcInsert(clsDocText);
            }
            return clsDocument;
        }
        /// <summary>
        /// Keeps each item (det/prod) of the NF-e in DocItem with what the export remittance
        /// report reads: product, NCM, CFOP, and the taxable unit, quantities and unit prices.
        /// </summary>
        private void funcSaveDocItemList(XmlDocument pXmlDocument, string pChave)
        {
            // One data object is reused for every item insert.
            data.fiscal.io.clsDataDocItem varclsDataDocItem = new data.fiscal.io.clsDataDocItem();
            // GetElementsByTagName finds det elements at any depth by name, and a det without a
            // prod child is skipped. A missing child of prod gives null through ?., and
            // funcGetValor receives that null for the numeric fields.
            foreach (XmlElement varDet in pXmlDocument.GetElementsByTagName("det"))
            {
                XmlElement varProd = varDet["prod"];
                if (varProd == null)
                {
                    continue;
                }
                varclsDataDocItem.funcInsert(new data.fiscal.io.DocItem
                {
                    Chave = pChave,
                    nItem = varDet.GetAttribute("nItem"),
                    cProd = varProd["cProd"]?.InnerText,
                    xProd = varProd["xProd"]?.InnerText,
                    NCM = varProd["NCM"]?.InnerText,
                    CFOP = varProd["CFOP"]?.InnerText,
                    qCom = _clsHelper.funcGetValor(varProd["qCom"]?.InnerText),
                    vUnCom = _clsHelper.funcGetValor(varProd["vUnCom"]?.InnerText),
                    uTrib = varProd["uTrib"]?.InnerText,
                    qTrib = _clsHelper.funcGetValor(varProd["qTrib"]?.InnerText),
                    vUnTrib = _clsHelper.funcGetValor(varProd["vUnTrib"]?.InnerText)
                });
            }
        }
        /// <summary>
        /// Each pTagHeader element is reloaded as its own XmlDocument, so the helper's lookup of
        /// pTagDocKey sees only that reference and not the whole note. An element that fails to
        /// load or has no key is skipped. Example: one NFref with refNFe and one with refCTe means
        /// the refNFe pass saves the first key and the refCTe pass saves the second.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, Document pDocument, XmlDocument pXmlDoc, string pTagHeader, string pTagDocKey)
        {
            XmlNodeList VarNodeDocs = pXmlDoc.GetElementsByTagName(pTagHeader);
            foreach (XmlNode VarNode in VarNodeDocs)
            {
                System.Xml.XmlDocument clsXmlDoc = new System.Xml.XmlDocument();
                clsXmlDoc.PreserveWhitespace = true;
                try
                {
                    clsXmlDoc.LoadXml(VarNode.OuterXml);
                }
                catch
                {
                    continue;
                }
                string VarDocKey = _clsHelper.Get(clsXmlDoc, "", pTagDocKey, clsXmlHelper.enReturn.InnerTXT);
                if (String.IsNullOrEmpty(VarDocKey))
                {
                    continue;
                }
                funcSaveDocKey(pclsChannel, pXmlDoc, pDocument, VarDocKey);
            }
        }
        /// <summary>
        /// Builds a Document for the referenced key with the current note's taker and its protocol
        /// authorization date and time. It hands this to the handler that clsXmlFactory picks for
        /// that key, with the current note's key as the root key. An empty key or no handler skips
        /// the save.
        /// </summary>
        private void funcSaveDocKey(Channel pclsChannel, XmlDocument pXmlDoc, Document pDocument, string pDocKey)
        {
            if (String.IsNullOrEmpty(pDocKey))
            {
                return;
            }
            intXmlObject clsXmlObject = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            if (clsXmlObject == null)
            {
                return;
            }

            Document clsDoc = new Document();
            clsDoc.Chave = pDocKey;
            clsDoc.TomaID = pDocument.TomaID;
            string VarDateTime = _clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.DtAut = _clsHelper.funcGetData(VarDateTime);
            clsDoc.HrAut = _clsHelper.funcGetHora(VarDateTime);
            clsXmlObject.funcSaveDocKey(pDocument.Chave, clsDoc, pclsChannel);

        }
        #endregion Methods
    }
}
