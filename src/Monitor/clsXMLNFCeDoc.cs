/*
 * Reads an authorized NFC-e XML into a Document, merges it with any stored record for the same
 * company and key, saves it and starts the follow-up steps. funcSaveXmlObj calls funcReadHeader,
 * which pulls the fields out of the XML. When the constructor got no company, funcReadHeader works
 * one out from the key and the partners and stores it in _clsFilial, so later calls on the same
 * instance reuse it. Referenced document keys go through funcHandleDocKey to the private
 * funcSaveDocKey, which hands each key to the handler that clsXmlFactory picks for it. Back in
 * funcSaveXmlObj, the record is inserted or updated and its status saved. Saving the file,
 * updating the NSU list and queuing the interface task are skipped when the instance was built for
 * reload.
 */
namespace Monitor
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;

    /// <summary>
    /// Trata os XML de documento (NFCe)
    /// </summary>
    /// <seealso cref="Monitor.clsAbsXmlObject" />
    /// <seealso cref="Monitor.intXmlObject" />
    public class clsXMLNFCeDoc : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="clsXMLNFCeDoc"/>.
        /// </summary>
        /// <param name="pFilial">Empresa cadastrada no Monitor.</param>
        /// <param name="pclsConfig">Dados da configuração local Monitor.</param>
        /// <param name="pReload">Recarregar o XML da base de dados</param>
        public clsXMLNFCeDoc(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            // pFilial may be null; funcReadHeader then resolves the company from the XML and keeps
            // it in this field for the rest of the instance's life.
            this._clsFilial = pFilial;
            this._clsConfig = pclsConfig;
            // When true, funcSaveXmlObj skips the file, NSU-list and interface steps, but still
            // writes to the database and runs the analyzer.
            this._Reload = pReload;
        }

        #region Métodos públicos

        /// <summary>
        /// Public three-argument form used when another handler passes a key to this one: it takes
        /// no action on its arguments and returns an empty result.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            // The result has no messages and no values.
            return new clsReturn();
        }

        /// <summary>
        /// Salvars the XML object.
        /// </summary>
        /// <param name="pXmlObject">XML do retorno SEFAZ.</param>
        /// <param name="pclsChannel">Dados do canal de processamento Eletônico.</param>
        /// <param name="pNSUGov">Sequencia SEFAZ.</param>
        /// <param name="pRetObject">if set to <c>true</c> [p ret object].</param>
        /// <returns>Objeto de retorno.</returns>
        /// <exception cref="System.Exception">.</exception>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            var clsReturn = new clsReturn();
            bool blnInsert = false;

            try
            {
                // A null here means the XML had no key, or no registered company matched the key
                // or the partners.
                var clsDoc = this.funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                if (clsDoc == null)
                {
                    // Returned as a warning in the result instead of an exception, so the caller
                    // goes on with its own flow.
                    var msg = new clsMessage("W", "888", "Documento de NFCe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    clsReturn.AddMessage(msg);
                    return clsReturn;
                }

                // With no channel the interface check is skipped and processing always goes on.
                if (pclsChannel != null)
                {
                    // Verifica se oberto do XML deve ser enviado para interface.
                    if (!this.funcCheckInterfaceDoc(pclsChannel, clsDoc, 3))
                    {
                        // The result is returned empty, with no message and no value, and nothing
                        // is written.
                        return clsReturn;
                    }
                }

                // The stored record is looked up by company CNPJ plus key, so the same key under
                // another company counts as a new insert.
                var clsDocDB = this.funcGetDocument(clsDoc.Filial, clsDoc.Chave);
                if (clsDocDB == null)
                {
                    blnInsert = true;
                }
                else
                {
                    // A stored record with an empty HasXml is treated as coming only from a key;
                    // in that case every non-empty value from the XML overwrites it.
                    bool isDBWithoutXml = string.IsNullOrEmpty(clsDocDB.HasXml);
                    // The casts below require every public property of Document to be a string; a
                    // property of any other type would throw InvalidCastException.
                    foreach (PropertyInfo pi in typeof(Document).GetProperties())
                    {
                        // Example: stored EmitNome "" and XML EmitNome "ACME" gives "ACME". Stored
                        // Valor "10" and XML Valor "12" keeps "10" when HasXml is "X", but takes
                        // "12" when HasXml is empty.
                        var vlNew = (string)pi.GetValue(clsDoc);
                        var vlOld = (string)pi.GetValue(clsDocDB);

                        // HasXml is always "X" on clsDoc, so when the stored record lacked it,
                        // this branch also sets the stored flag.
                        if (isDBWithoutXml && !string.IsNullOrEmpty(vlNew))
                        {
                            // Atualiza os valores antigos com os valores do XML atual.
                            pi.SetValue(clsDocDB, vlNew);
                        }
                        else if (!string.IsNullOrEmpty(vlNew) && string.IsNullOrEmpty(vlOld))
                        {
                            // Atualiza os valores antigos com os valores do XML atual.
                            pi.SetValue(clsDocDB, vlNew);
                        }
                    }

                    // From here on the stored record, now merged, is what gets saved, so
                    // database-only values that the XML does not fill are kept.
                    clsDoc = clsDocDB;
                }

                // Eventos no XML (Cancelamento, Carta de Correção, etc.).
                string hasEvent = this.funcHasEvent(clsDoc);

                // Atualiza os dados de validação de eventos no XMl.
                clsDoc.HasEvent = hasEvent;

                // blnInsert is set only when no stored record was found, so an existing key is
                // never inserted twice by this path.
                if (blnInsert)
                {
                    // HasEvent is assigned just before this, so the insert and the update both
                    // carry the freshly computed event flag.
                    new clsDataDoc().funcInsert(clsDoc);
                }
                else
                {
                    // The update goes through the merged stored record, not the Document read from
                    // the XML.
                    new clsDataDoc().funcUpdate(clsDoc);
                }

                // Salva o status do documento na base de dados.
                this.funcSaveDocStatus(clsDoc);

                // Funções que não vão ser rodadas durante a recarga do XML da base de dados.
                if (!this._Reload)
                {
                    // Salva o XML no HD conforme configurado nos dados das configurações.
                    this.funcSaveBinaryFileDoc(pXmlObject, clsDoc);
                }

                // Atualiza o menu para visualizar os XMLs recebidos.
                if (!this._Reload)
                {
                    // Reached only outside reload, like the file save above and the interface task
                    // below.
                    this.funcSaveDocInNsuList(clsDoc);
                }

                if (!this._Reload)
                {
                    // The 3 is passed through as is, the same value used for
                    // funcCheckInterfaceDoc.
                    this.funcTaskInterfaceDoc(clsDoc, 3);
                }

                // Runs in every successful path, reload or not.
                this.funcDocAnalizer(clsDoc);

                // A key that holds the company's CNPJ marks an outbound document, and any other
                // key an inbound one. The value tag says which of the two this XML is.
                if (clsDoc.Chave.Contains(this._clsFilial.CNPJ))
                {
                    // Comprovante de venda (NFCe).
                    clsReturn.AddValue(new clsValue("NFCeDocOut", "1"));
                }
                else
                {
                    // Comprovante de entrega de venda (NFCe).
                    clsReturn.AddValue(new clsValue("NFCeDocInb", "1"));
                }

                // Retorno para Processo de captura do docto
                if (pRetObject)
                {
                    // Added only on request, so callers that just count documents get the two
                    // flags and no object.
                    clsReturn.AddValue(new clsValue("Object", clsDoc));
                }

                // The catch below rethrows with the original stack, so any failure in these steps
                // reaches the caller unchanged.
                return clsReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Métodos públicos

        #region Métodos privados

        /// <summary>
        /// Funciones the read header.
        /// </summary>
        /// <param name="pclsChannel">Dados dos canais de processamento das interfaces.</param>
        /// <param name="pXmlDocument">XML object.</param>
        /// <param name="pNSUGov">The p ns ugov.</param>
        /// <returns>Dados da documento.</returns>
        private Document funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            // Set only when this method resolves the company itself; it decides whether the
            // partner records are linked to that company further down.
            bool blnInsert = false;
            string dtData = string.Empty;
            var clsDoc = new Document();

            // Chave
            clsDoc.Chave = this._clsHelper.Get(pXmlDocument, "infProt", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            // The protocol key is tried first. The Id attribute of infNFe is the fallback for XMLs
            // that have no protocol section.
            if (string.IsNullOrEmpty(clsDoc.Chave))
            {
                clsDoc.Chave = this._clsHelper.GetAtribute(pXmlDocument, "infNFe", "Id");
            }

            if (string.IsNullOrEmpty(clsDoc.Chave))
            {
                // Nothing else is read when both sources are empty.
                return null;
            }

            // Id. SEFAZ
            clsDoc.NSUGov = pNSUGov;
            // A CNPJ is preferred; the CPF is read only when the CNPJ is empty.
            clsDoc.EmitID = this._clsHelper.Get(pXmlDocument, "emit", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(clsDoc.EmitID))
            {
                clsDoc.EmitID = this._clsHelper.Get(pXmlDocument, "emit", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }

            clsDoc.EmitNome = this._clsHelper.Get(pXmlDocument, "emit", "xNome", clsXmlHelper.enReturn.InnerTXT);

            // Consumidor (destinatário).
            clsDoc.TomaID = this._clsHelper.Get(pXmlDocument, "dest", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            // The consumer may be missing from an NFC-e, so TomaID and TomaNome can both stay
            // empty.
            if (string.IsNullOrEmpty(clsDoc.TomaID))
            {
                clsDoc.TomaID = this._clsHelper.Get(pXmlDocument, "dest", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }

            clsDoc.TomaNome = this._clsHelper.Get(pXmlDocument, "dest", "xNome", clsXmlHelper.enReturn.InnerTXT);

            // Data emissão
            dtData = this._clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            // dhEmi carries date and time together. dEmi is the older date-only tag and is used
            // when dhEmi is empty.
            if (string.IsNullOrEmpty(dtData))
            {
                dtData = this._clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }

            // Date and time come from the same string, so both take the fallback above.
            clsDoc.DtEmi = this._clsHelper.funcGetData(dtData);
            clsDoc.HrEmi = this._clsHelper.funcGetHora(dtData);

            // tpNF, natOp, nNF, serie and cUF are taken from ide as text, without conversion.
            clsDoc.TpDoc = this._clsHelper.Get(pXmlDocument, "ide", "tpNF", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.NatOper = this._clsHelper.Get(pXmlDocument, "ide", "natOp", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.Num = this._clsHelper.Get(pXmlDocument, "ide", "nNF", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.Serie = this._clsHelper.Get(pXmlDocument, "ide", "serie", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.cUF = this._clsHelper.Get(pXmlDocument, "ide", "cUF", clsXmlHelper.enReturn.InnerTXT);

            // Year and month are cut from the key: a key starting "3524 01…" gives Ano "24" and
            // Mes "01".
            clsDoc.Ano = clsDoc.Chave.Substring(2, 2);
            clsDoc.Mes = clsDoc.Chave.Substring(4, 2);
            clsDoc.Model = this._clsHelper.Get(pXmlDocument, "ide", "mod", clsXmlHelper.enReturn.InnerTXT);

            // An NFC-e may have no dup section, in which case funcGetData receives the empty
            // result.
            dtData = this._clsHelper.Get(pXmlDocument, "dup", "dVenc", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.DVenc = this._clsHelper.funcGetData(dtData);

            // The total value is searched under total, then under ICMSTot, then with no parent
            // restriction, stopping at the first non-empty result.
            dtData = this._clsHelper.Get(pXmlDocument, "total", "vNF", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(dtData))
            {
                dtData = this._clsHelper.Get(pXmlDocument, "ICMSTot", "vNF", clsXmlHelper.enReturn.InnerTXT);
            }

            if (string.IsNullOrEmpty(dtData))
            {
                dtData = this._clsHelper.Get(pXmlDocument, string.Empty, "vNF", clsXmlHelper.enReturn.InnerTXT);
            }

            // Valor, BaseICMS and ValorICMS all pass through funcGetValor rather than being stored
            // as raw text.
            clsDoc.Valor = this._clsHelper.funcGetValor(dtData);
            clsDoc.FinNFe = this._clsHelper.Get(pXmlDocument, "ide", "finNFe", clsXmlHelper.enReturn.InnerTXT);

            // CFOP e NCM
            clsDoc = this.funcGetCFOPAndNCMList(pXmlDocument, clsDoc);

            // Dados ICMS
            dtData = this._clsHelper.Get(pXmlDocument, "ICMSTot", "vBC", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.BaseICMS = this._clsHelper.funcGetValor(dtData);

            dtData = this._clsHelper.Get(pXmlDocument, "ICMSTot", "vICMS", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.ValorICMS = this._clsHelper.funcGetValor(dtData);

            // Id. NFCe
            dtData = this._clsHelper.Get(pXmlDocument, "infNFeSupl", "qrCode", clsXmlHelper.enReturn.InnerTXT);
            // The QR code query string is split on "&" and each part is upper-cased before
            // matching. For example, "cIdToken=000001&cHashQRCode=ab12" gives IdToken "000001" and
            // HashQRCode "AB12", so stored values are upper-case.
            foreach (var item in dtData.Split('&'))
            {
                // Parts without either marker are ignored; when a marker occurs more than once,
                // the last part wins.
                var linha = item.ToUpper();
                if (linha.Contains("CIDTOKEN="))
                {
                    clsDoc.IdToken = linha.Replace("CIDTOKEN=", string.Empty);
                }
                else if (linha.Contains("CHASHQRCODE="))
                {
                    clsDoc.HashQRCode = linha.Replace("CHASHQRCODE=", string.Empty);
                }
            }

            // Dados de aprovação
            dtData = this._clsHelper.Get(pXmlDocument, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            // The authorization time prefers the protocol receipt time and falls back to the
            // emission date/time, then to the date-only tag.
            if (string.IsNullOrEmpty(dtData))
            {
                dtData = this._clsHelper.Get(pXmlDocument, "ide", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            }

            if (string.IsNullOrEmpty(dtData))
            {
                dtData = this._clsHelper.Get(pXmlDocument, "ide", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }

            clsDoc.DtAut = this._clsHelper.funcGetData(dtData);
            clsDoc.HrAut = this._clsHelper.funcGetHora(dtData);
            // Protocol number, status and reason stay empty for XMLs without infProt.
            clsDoc.Protc = this._clsHelper.Get(pXmlDocument, "infProt", "nProt", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.cStat = this._clsHelper.Get(pXmlDocument, "infProt", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.xMotivo = this._clsHelper.Get(pXmlDocument, "infProt", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Flag indicando que foi baixado o XML autorizado.
            clsDoc.HasXml = "X";

            // Frete
            clsDoc.ModFrete = this._clsHelper.Get(pXmlDocument, "transp", "modFrete", clsXmlHelper.enReturn.InnerTXT);

            // Municipios do transporte.
            clsDoc.cMunIni = this._clsHelper.Get(pXmlDocument, "retirada", "cMun", clsXmlHelper.enReturn.InnerTXT);
            // Name and UF come from the same section as the code, so the three fields stay
            // consistent.
            clsDoc.xMunIni = this._clsHelper.Get(pXmlDocument, "retirada", "xMun", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.UFIni = this._clsHelper.Get(pXmlDocument, "retirada", "UF", clsXmlHelper.enReturn.InnerTXT);

            // The start municipality falls back to the emitter's address only when retirada gave
            // no municipality code, and then all three fields are replaced together.
            if (string.IsNullOrEmpty(clsDoc.cMunIni))
            {
                clsDoc.cMunIni = this._clsHelper.Get(pXmlDocument, "enderEmit", "cMun", clsXmlHelper.enReturn.InnerTXT);
                clsDoc.xMunIni = this._clsHelper.Get(pXmlDocument, "enderEmit", "xMun", clsXmlHelper.enReturn.InnerTXT);
                clsDoc.UFIni = this._clsHelper.Get(pXmlDocument, "enderEmit", "UF", clsXmlHelper.enReturn.InnerTXT);
            }

            // Finalidade do transporte.
            clsDoc.cMunFim = this._clsHelper.Get(pXmlDocument, "entrega", "cMunFim", clsXmlHelper.enReturn.InnerTXT);
            // The end fields read cMunFim, xMunFim and UFFim inside entrega; when cMunFim is
            // empty, all three are taken from the destination address.
            clsDoc.xMunFim = this._clsHelper.Get(pXmlDocument, "entrega", "xMunFim", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.UFFim = this._clsHelper.Get(pXmlDocument, "entrega", "UFFim", clsXmlHelper.enReturn.InnerTXT);

            if (string.IsNullOrEmpty(clsDoc.cMunFim))
            {
                clsDoc.cMunFim = this._clsHelper.Get(pXmlDocument, "enderDest", "cMun", clsXmlHelper.enReturn.InnerTXT);
                clsDoc.xMunFim = this._clsHelper.Get(pXmlDocument, "enderDest", "xMun", clsXmlHelper.enReturn.InnerTXT);
                clsDoc.UFFim = this._clsHelper.Get(pXmlDocument, "enderDest", "UF", clsXmlHelper.enReturn.InnerTXT);
            }

            #region ## Rateio de parceiros ##

            // Dados dos parceiros.
            var clsEmit = this.funcSavePartner(pXmlDocument, "emit", "enderEmit");
            // Each partner may be null when its section is absent; only the destination, pickup,
            // delivery and carrier IDs are copied onto the document.
            var clsDest = this.funcSavePartner(pXmlDocument, "dest", "enderDest");
            var clsTransport = this.funcSavePartner(pXmlDocument, "transporta", string.Empty);
            var clsRetira = this.funcSavePartner(pXmlDocument, "retirada", string.Empty);
            var clsEntrega = this.funcSavePartner(pXmlDocument, "entrega", string.Empty);
            // The signing certificate is read as a partner so its ID can also serve as a candidate
            // company.
            var clsCertif = this.funcSavePartner(pXmlDocument, "X509Data", string.Empty);

            if (clsDest != null)
            {
                clsDoc.DestinID = clsDest.ID;
            }

            if (clsRetira != null)
            {
                clsDoc.RetiraID = clsRetira.ID;
            }

            if (clsEntrega != null)
            {
                clsDoc.EntregID = clsEntrega.ID;
            }

            if (clsTransport != null)
            {
                clsDoc.TranspID = clsTransport.ID;
            }

            #endregion ## Rateio de parceiros ##
            // Without a company from the constructor, candidates are collected in order: the CNPJ
            // from the key, then the emitter, destination, carrier, pickup, delivery and
            // certificate IDs.
            if (this._clsFilial == null)
            {
                var filials = new List<string>();
                filials.Add(clsFunction.funcGetCnpj(clsDoc.Chave));

                if (clsEmit != null)
                {
                    filials.Add(clsEmit.ID);
                }

                if (clsDest != null)
                {
                    filials.Add(clsDest.ID);
                }

                if (clsTransport != null)
                {
                    filials.Add(clsTransport.ID);
                }

                if (clsRetira != null)
                {
                    filials.Add(clsRetira.ID);
                }

                if (clsEntrega != null)
                {
                    filials.Add(clsEntrega.ID);
                }

                if (clsCertif != null)
                {
                    filials.Add(clsCertif.ID);
                }

                // funcGetFilial receives the whole candidate list; the result may still be null.
                this._clsFilial = this.funcGetFilial(filials);

                blnInsert = true;
            }

            if (this._clsFilial == null)
            {
                // Returning null here makes funcSaveXmlObj answer with the 888 warning.
                return null;
            }

            // Salva os dados do parceiro que está negociando a NFC-e, passa a ser o negociador ativo do Monitor.
            if (blnInsert)
            {
                // Partner records are linked to the company only when this call resolved it; with
                // a company from the constructor, this step is skipped.
                this.funcSavePartnerFilial(clsEmit);
                this.funcSavePartnerFilial(clsDest);
                this.funcSavePartnerFilial(clsTransport);
                this.funcSavePartnerFilial(clsEntrega);
                this.funcSavePartnerFilial(clsCertif);
            }

            // The document is stored under the resolved company's CNPJ, which is also the key used
            // later to find the stored record.
            clsDoc.Filial = this._clsFilial.CNPJ;

            // Documentos emitidos são diferentes dos emitidos (Entrada x Saída).
            if (clsDoc.Chave.Contains(clsDoc.Filial))
            {
                // Emitida is "X" when the key holds the company's CNPJ, and empty otherwise,
                // matching the Out/Inb flag in funcSaveXmlObj.
                clsDoc.Emitida = "X";
            }
            else
            {
                clsDoc.Emitida = string.Empty;
            }

            #region  ## Documentos referenciados ##

            // Referenced keys are handled before the document itself is saved, so each referenced
            // key goes through its own handler first.
            this.funcHandleDocKey(pclsChannel, clsDoc, pXmlDocument, "NFref", "refNFe");
            this.funcHandleDocKey(pclsChannel, clsDoc, pXmlDocument, "refNFP", "refCTe");

            #endregion ## Documentos referenciados ##

            return clsDoc;
        }

        /// <summary>
        /// Funcees the handle document key.
        /// </summary>
        /// <param name="pclsChannel">The p channel default.</param>
        /// <param name="pDocument">The p document.</param>
        /// <param name="pXmlDoc">The p XML document.</param>
        /// <param name="pTagHeader">The p tag header.</param>
        /// <param name="pTagDocKey">The p tag document key.</param>
        private void funcHandleDocKey(Channel pclsChannel, Document pDocument, XmlDocument pXmlDoc, string pTagHeader, string pTagDocKey)
        {
            // Every element with the tag name is visited, wherever it sits in the XML.
            foreach (XmlNode pXmlNode in pXmlDoc.GetElementsByTagName(pTagHeader))
            {
                // Each element is loaded into its own XmlDocument so the helper search below only
                // sees that reference.
                XmlDocument pXmlTag = new XmlDocument();
                pXmlTag.PreserveWhitespace = true;

                try
                {
                    // A fragment that fails to load is skipped, and the loop moves to the next
                    // element.
                    pXmlTag.LoadXml(pXmlNode.OuterXml);
                }
                catch
                {
                    // Caso a TAG venha corrompida, não efetua o processamento da chave da NFe
                    continue;
                }

                // The key tag is searched within the fragment with no parent restriction.
                var strDocKey = this._clsHelper.Get(pXmlTag, string.Empty, pTagDocKey, clsXmlHelper.enReturn.InnerTXT);

                if (string.IsNullOrEmpty(strDocKey))
                {
                    // An element with no key ends the whole loop, so later elements with the same
                    // tag are not visited.
                    return;
                }

                // This calls the private four-argument overload, not the public three-argument
                // one.
                this.funcSaveDocKey(pclsChannel, pXmlDoc, pDocument, strDocKey);
            }
        }

        /// <summary>
        /// Funciones the salva document key.
        /// </summary>
        /// <param name="pclsChannel">The p channel default.</param>
        /// <param name="pXmlDoc">XML object.</param>
        /// <param name="pDocument">Dados do documento que tem a chave.</param>
        /// <param name="pDocKey">Chave que foi referenciada.</param>
        private void funcSaveDocKey(Channel pclsChannel, XmlDocument pXmlDoc, Document pDocument, string pDocKey)
        {
            // Guards against an empty key, although funcHandleDocKey already returns before
            // calling with one.
            if (string.IsNullOrEmpty(pDocKey))
            {
                return;
            }

            // The factory picks the handler from the referenced key and gets the same company,
            // configuration and reload flag, so a company resolved here is passed along.
            var classPitch = new clsXmlFactory().funcGetClassByKey(this._clsFilial, this._clsConfig, pDocKey, this._Reload);
            if (classPitch == null)
            {
                // Keys the factory cannot map are dropped silently.
                return;
            }

            // The referenced document gets only its key, the consumer ID of the referencing
            // document, and an authorization time; the handler fills the rest.
            var clsDoc = new Document();
            clsDoc.Chave = pDocKey;
            clsDoc.TomaID = pDocument.TomaID;

            // The authorization time is the referencing XML's protocol receipt time; when that tag
            // is missing, both fields get whatever funcGetData and funcGetHora return for the
            // empty value.
            var strData = this._clsHelper.Get(pXmlDoc, "infProt", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.DtAut = this._clsHelper.funcGetData(strData);
            clsDoc.HrAut = this._clsHelper.funcGetHora(strData);

            // The referencing document's key goes in as the root key, so the handler can link the
            // two.
            classPitch.funcSaveDocKey(pDocument.Chave, clsDoc, pclsChannel);
        }

        #endregion Métodos privados
    }
}
