namespace Monitor
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;

    /// <summary>
    /// Trata os XML de Evento (NFCe)
    /// </summary>
    /// <seealso cref="Monitor.clsAbsXmlObject" />
    /// <seealso cref="Monitor.intXmlObject" />
    public class clsXMLNFCeEven : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="clsXMLNFCeEven"/>.
        /// </summary>
        /// <param name="pFilial">Empresa cadastrada no Monitor.</param>
        /// <param name="pclsConfig">Dados da configuração local Monitor.</param>
        /// <param name="pReload">Recarregar o XML da base de dados</param>
        public clsXMLNFCeEven(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            this._clsFilial = pFilial;
            this._clsConfig = pclsConfig;
            this._Reload = pReload;
        }

        #region Métodos públicos

        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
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
                // A null event means no registered branch matched the key, the CNPJ/CPF or the
                // certificate.
                var clsEvent = this.funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                if (clsEvent == null)
                {
                    var msg = new clsMessage("W", "888", "Evento de NFCe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    clsReturn.AddMessage(msg);
                    return clsReturn;
                }

                if (pclsChannel != null)
                {
                    // Verifica se oberto do XML deve ser enviado para interface.
                    if (!this.funcCheckInterfaceEvt(pclsChannel, clsEvent, 3))
                    {
                        return clsReturn;
                    }
                }

                var clsDocEventDB = this.funcGetEvent(clsEvent);
                if (clsDocEventDB == null)
                {
                    blnInsert = true;
                }
                else
                {
                    // Unlike the document merge, an existing event only gets its empty fields
                    // filled; stored values are never overwritten. Every Event property must be a
                    // string for these casts.
                    foreach (PropertyInfo pi in typeof(Event).GetProperties())
                    {
                        var strNewValue = (string)pi.GetValue(clsEvent);
                        var strOldValue = (string)pi.GetValue(clsDocEventDB);

                        if (!string.IsNullOrEmpty(strNewValue) && string.IsNullOrEmpty(strOldValue))
                        {
                            // Atualiza os valores antigos com os valores do XML atual.
                            pi.SetValue(clsDocEventDB, strNewValue);
                        }
                    }

                    clsEvent = clsDocEventDB;
                }

                // Salva os dados do XML do evento.
                if (blnInsert)
                {
                    new clsDataEvent().funcInsert(clsEvent);
                }
                else
                {
                    new clsDataEvent().funcUpdate(clsEvent);
                }

                // Atualiza o documento para usarmos os registros abaixo para validação do XML do Documento.
                this.funcSaveEvtStatus(this._clsFilial, clsEvent);

                // Analisa os eventos do documento.
                var clsDocList = this.funcGetDocList(clsEvent.Chave);
                // Every stored document with this key is recomputed, one per branch that holds it.
                foreach (var clsDocTemp in clsDocList)
                {
                    // Caso seja um evento de documento cancelado (Manifestação do destinatário nao é um cancelamento).
                    if (this._clsDFeCodes.IsDocCancel(clsEvent.tpEvento))
                    {
                        // Any event that is not a cancellation clears Canceled, unless the document
                        // already has the cancelled status.
                        clsDocTemp.Canceled = "X";

                        // Força o status na base de dados mesmo o XML já sendo autorizado.
                        clsDocTemp.cStat = "101";

                        // Atualiza o texto do status da NF-e Autorizada que foi cancelada.
                        clsDocTemp.xMotivo = this._clsDFeCodes.GetStatusDesc(clsDocTemp.Model, clsDocTemp.cStat);
                    }
                    else if (clsDocTemp.cStat != "101")
                    {
                        clsDocTemp.Canceled = string.Empty;
                    }

                    if (this._clsDFeCodes.IsEventCancel(clsEvent.tpEvento))
                    {
                        clsDocTemp.HasCancelEvent = "X";
                    }
                    else if (clsDocTemp.HasCancelEvent != "X")
                    {
                        clsDocTemp.HasCancelEvent = string.Empty;
                    }

                    // Sinaliza que a Nf-e possui eventos, para facilitar o filtro no dashboard.
                    clsDocTemp.HasEvent = "X";

                    new clsDataDoc().funcUpdate(clsDocTemp);

                    this.funcDocAnalizer(clsDocTemp);
                }

                // Funções que não vão ser rodadas durante a recarga do XML da base de dados.
                if (!this._Reload)
                {
                    // Salva o XML no HD conforme configurado nos dados das configurações.
                    this.funcSaveBinaryFileEvent(pXmlObject, clsEvent);
                }

                // Atualiza o menu para visualizar os XMLs recebidos.
                if (!this._Reload)
                {
                    this.funcSaveEvtInNsuList(this._clsFilial, clsEvent);
                }

                if (!this._Reload)
                {
                    // Envia para interface WebService.
                    this.funcTaskInterfaceEvent(clsEvent, 3);
                }

                // Outgoing versus incoming is decided by the branch CNPJ appearing in the key, as
                // for documents.
                if (clsEvent.Chave.Contains(this._clsFilial.CNPJ))
                {
                    clsReturn.AddValue(new clsValue("NFCeEventOut", "1"));
                }
                else
                {
                    clsReturn.AddValue(new clsValue("NFCeEventInb", "1"));
                }

                if (pRetObject)
                {
                    clsReturn.AddValue(new clsValue("Object", clsEvent));
                }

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
        /// <param name="pNSUGov">Sequencia gerada pela SEFAZ.</param>
        /// <returns>Dados do evento.</returns>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            bool blnInsert = false;
            string dataTemp = string.Empty;
            var clsEvent = new Event();

            // Chave do documento.
            clsEvent.Chave = this._clsHelper.Get(pXmlDocument, "infEvento", "chNFe", clsXmlHelper.enReturn.InnerTXT);

            // Id SEFAZ.
            clsEvent.NSUGov = pNSUGov;

            // Tipo de evento.
            clsEvent.tpEvento = this._clsHelper.Get(pXmlDocument, "infEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);

            clsEvent.nSeqEvento = this._clsHelper.Get(pXmlDocument, "infEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);

            dataTemp = this._clsHelper.Get(pXmlDocument, "infEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.DtEmi = this._clsHelper.funcGetData(dataTemp);
            clsEvent.HrEmi = this._clsHelper.funcGetHora(dataTemp);

            // Descrição do evento.
            clsEvent.xEvento = this._clsHelper.Get(pXmlDocument, "infEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(clsEvent.xEvento))
            {
                // Some event layouts carry only descEvento, searched anywhere in the XML.
                clsEvent.xEvento = this._clsHelper.Get(pXmlDocument, string.Empty, "descEvento", clsXmlHelper.enReturn.InnerTXT);
            }

            clsEvent.xJust = this._clsHelper.Get(pXmlDocument, string.Empty, "xJust", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(clsEvent.xJust))
            {
                // Correction letters carry the text in xCorrecao rather than xJust, so both end up
                // in xJust.
                clsEvent.xJust = this._clsHelper.Get(pXmlDocument, string.Empty, "xCorrecao", clsXmlHelper.enReturn.InnerTXT);
            }

            clsEvent.xObs = this._clsHelper.Get(pXmlDocument, string.Empty, "xObs", clsXmlHelper.enReturn.InnerTXT);

            dataTemp = this._clsHelper.Get(pXmlDocument, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.DtAut = this._clsHelper.funcGetData(dataTemp);
            clsEvent.HrAut = this._clsHelper.funcGetHora(dataTemp);

            clsEvent.Protc = this._clsHelper.Get(pXmlDocument, "infEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);

            clsEvent.cStat = this._clsHelper.Get(pXmlDocument, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.xMotivo = this._clsHelper.Get(pXmlDocument, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Dados de Certificado digital e filial.
            clsEvent.Cnpj = this._clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.cOrgao = this._clsHelper.Get(pXmlDocument, "infEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);

            // Recupera o certificado digital que transmitiu o evento para a SEFAZ.
            var clsCertif = this.funcSavePartner(pXmlDocument, "X509Data", string.Empty);

            // Pode ser que no futuro nem tenha a TAG CNPJ/CPF, neste caso usamos o certificado digital
            var cTemp = this._clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(cTemp))
            {
                cTemp = this._clsHelper.Get(pXmlDocument, "infEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }

            // Without CNPJ or CPF in infEvento, the certificate's ID identifies who transmitted
            // the event.
            if (string.IsNullOrEmpty(cTemp) && clsCertif != null)
            {
                cTemp = clsCertif.ID;
            }

            // Candidate branches, in order: the stored document's branch, the CNPJ from the key,
            // the transmitter, the certificate.
            if (this._clsFilial == null)
            {
                var filials = new List<string>();
                var clsDocTemp = this.funcGetDocument(clsEvent.Chave);
                if (clsDocTemp != null)
                {
                    filials.Add(clsDocTemp.Filial);
                }

                filials.Add(clsFunction.funcGetCnpj(clsEvent.Chave));
                filials.Add(cTemp);

                if (clsCertif != null)
                {
                    filials.Add(clsCertif.ID);
                }

                this._clsFilial = this.funcGetFilial(filials);

                blnInsert = true;
            }

            if (this._clsFilial == null)
            {
                return null;
            }

            // Transmissor do evento recebeu o evento.
            if (blnInsert)
            {
                // Only the certificate is linked to the branch, and only when the branch was
                // resolved in this call.
                this.funcSavePartnerFilial(clsCertif);
            }

            // TAGs que devem ser “furadas” e atribuídas ao Tomador.
            if (!clsEvent.tpEvento.Equals("210210") && !clsEvent.tpEvento.Equals("210200") && !clsEvent.tpEvento.Equals("210240") && !clsEvent.tpEvento.Equals("210220"))
            {
                cTemp = string.Empty;  // Zera o conteudo, os eventos 210210, 210200 (opcional), 210220 e 210240 podem manter o conteudo.
            }

            this.funcHandleDocKey(pclsChannel, pXmlDocument, clsEvent.Chave, cTemp);

            return clsEvent;
        }

        /// <summary>
        /// Funciones the salva document key.
        /// </summary>
        /// <param name="pclsChannel">The p channel default.</param>
        /// <param name="pXmlDoc">XML object.</param>
        /// <param name="pDocKey">Chave que foi referenciada pelo evento.</param>
        /// <param name="pCnpjCpf">CNPJ/CPF que transmitiu o evento.</param>
        private void funcHandleDocKey(Channel pclsChannel, XmlDocument pXmlDoc, string pDocKey, string pCnpjCpf)
        {
            if (string.IsNullOrEmpty(pDocKey))
            {
                return;
            }

            if (this._clsFilial == null)
            {
                return;
            }

            var classPitch = new clsXmlFactory().funcGetClassByKey(this._clsFilial, this._clsConfig, pDocKey, this._Reload);
            if (classPitch == null)
            {
                return;
            }

            var clsDoc = new Document();
            clsDoc.Chave = pDocKey;

            var strData = this._clsHelper.Get(pXmlDoc, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.DtAut = this._clsHelper.funcGetData(strData);
            clsDoc.HrAut = this._clsHelper.funcGetHora(strData);

            clsDoc.HasEvent = "X";

            // If the branch's CNPJ is in the key, the transmitter is the consumer. If the
            // transmitter's CNPJ/CPF is in the key, the branch is the consumer. Otherwise the key
            // is stored without a consumer.
            if (pDocKey.Contains(this._clsFilial.CNPJ))
            {
                clsDoc.TomaID = pCnpjCpf;
                classPitch.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
            else if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf))
            {
                clsDoc.TomaID = this._clsFilial.CNPJ;
                classPitch.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
            else
            {
                classPitch.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
        }

        #endregion Métodos privados
    }
}
