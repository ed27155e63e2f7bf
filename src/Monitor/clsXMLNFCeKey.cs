namespace Monitor
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Trata as chaves das NFCe
    /// </summary>
    public class clsXMLNFCeKey : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="clsXMLNFCeKey"/> class.
        /// Inicializa uma nova instância da classe <see cref="clsXMLNFCeKey"/>.
        /// </summary>
        /// <param name="pFilial">Empresa cadastrada no Monitor.</param>
        /// <param name="pclsConfig">Dados da configuração local Monitor.</param>
        /// <param name="pReload">Recarregar o XML da base de dados</param>
        public clsXMLNFCeKey(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            this._clsFilial = pFilial;
            this._clsConfig = pclsConfig;
            this._Reload = pReload;
        }

        /// <summary>
        /// Download do XML (sem processamento para a chave de NFCe).
        /// </summary>
        /// <param name="pChave">Chave da NFC-e</param>
        /// <param name="pFolderPath">Diretório do consultar protocolo.</param>
        /// <returns>Retorno padrão vazio.</returns>
        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            /* Nenhum download é efetuado para a chave de NFCe */
            return new clsReturn();
        }

        /// <summary>
        /// Funcites the save document key.
        /// </summary>
        /// <param name="pRootKey">The p root key.</param>
        /// <param name="pDocData">The p document data.</param>
        /// <param name="pclsChannel">The p clas channel.</param>
        /// <returns>Object de retorno padrão do Monitor.</returns>
        public clsReturn funcSaveXmlObj(System.Xml.XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            throw new NotSupportedException();
        }

        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            var clsReturn = new clsReturn();
            try
            {
                // Keys containing a run of 26 nines are ignored before any link or row is written.
                if (pDocData.Chave.Contains("99999999999999999999999999"))
                {
                    return clsReturn;
                }

                // Processo que salva a referencia dos documentos
                this.funcSaveDocLink(pRootKey, pDocData.Chave);

                var clsDoc = this.funcReadHeader(pDocData);
                if (clsDoc == null)
                {
                    var msg = new clsMessage("W", "888", "Chave de NFCe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    clsReturn.AddMessage(msg);
                    return clsReturn;
                }

                var clsDocDB = new clsDataDoc().funcGetItemByKey(clsDoc.Filial, clsDoc.Chave);
                if (clsDocDB == null)
                {
                    // A HasEvent flag passed in by the caller (events set "X") is kept; only
                    // otherwise is it looked up.
                    if (string.IsNullOrEmpty(clsDoc.HasEvent))
                    {
                        clsDoc.HasEvent = this.funcHasEvent(clsDoc);
                    }

                    new clsDataDoc().funcInsert(clsDoc);
                }
                else if (string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocDB.TomaID)) ||
                    string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocDB.TomaNome)) ||
                    string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocDB.EmitNome)))
                {
                    // Completa os dados vazios do documento já gravado com os dados recebidos.
                    if (string.IsNullOrEmpty(clsDocDB.TomaID))
                    {
                        clsDocDB.TomaID = pDocData.TomaID;
                    }

                    if (string.IsNullOrEmpty(clsDocDB.TomaNome))
                    {
                        clsDocDB.TomaNome = pDocData.TomaNome;
                    }

                    if (string.IsNullOrEmpty(clsDocDB.EmitNome))
                    {
                        clsDocDB.EmitNome = pDocData.EmitNome;
                    }

                    new clsDataDoc().funcUpdate(clsDocDB);
                }

                // Funções que não vão ser rodadas durante a recarga do XML da base de dados.
                if (!this._Reload)
                {
                    // Atualiza a lista de XMLs baixados conforme a NSU SEFAZ.
                    this.funcSaveDocInNsuList(clsDoc);
                }

                // Processo que envia as NFC-e para consultar protocolo.
                if (!this._Reload)
                {
                    // A row built from a key alone holds an assumed status 100, so it is queued
                    // for a protocol check.
                    this.funcTaskConsultaProtoc(clsDoc, 3);
                }

                this.funcDocAnalizer(clsDoc);

                // Configuração de ciência caso a Filial tenha atributo válido de confiabilidade caso contrário não faz NADA
                if (string.IsNullOrEmpty(clsDoc.HasXml) && string.IsNullOrEmpty(clsDoc.Emitida))
                {
                    if (string.IsNullOrEmpty(this._clsFilial.NFeDownAuto))
                    {
                        // Envia para realizar o download do XML SEFAZ.
                        if (!this._Reload)
                        {
                            this.funcTaskDownloadXml(clsDoc, 1);
                        }
                    }
                    else
                    {
                        // Envia para enviar ciência da operação.
                        if (!this._Reload)
                        {
                            this.funcTaskCienciaDownload(clsDoc, 3);
                        }
                    }
                }

                return clsReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Função para ler o header do XML.
        /// </summary>
        /// <param name="pDocData">XML object.</param>
        /// <returns>Dados da documento.</returns>
        private Document funcReadHeader(Document pDocData)
        {
            var strTemp = string.Empty;

            // Caso a empresa não esteja cadastrado no Monitor, não grava.
            Partner clsPartner = null;
            var clsDoc = new Document();

            if (this._clsFilial == null)
            {
                var filials = new List<string>();
                // Branch candidates are the CNPJ from the key and the consumer ID passed in by the
                // referencing document or event.
                filials.Add(clsFunction.funcGetCnpj(pDocData.Chave));
                filials.Add(pDocData.TomaID);
                this._clsFilial = this.funcGetFilial(filials);
            }

            if (this._clsFilial == null)
            {
                return null;
            }

            clsDoc.Filial = this._clsFilial.CNPJ;

            clsDoc.Chave = pDocData.Chave;
            if (string.IsNullOrEmpty(clsDoc.Chave))
            {
                return null;
            }

            // Extrai a UF da chave
            strTemp = clsDoc.Chave.Substring(0, 2);

            // Documentos emitidos pela filial (Entrada x Saída).
            if (clsDoc.Chave.Contains(clsDoc.Filial))
            {
                clsDoc.Emitida = "X";
            }
            else
            {
                clsDoc.Emitida = string.Empty;
            }

            // Id. emitente na  base de dados.
            clsDoc.EmitID = clsDoc.Chave.Substring(6, 14);

            // Dados do emitente.
            clsPartner = new clsDataPartner().funcGetItemByKey(clsDoc.EmitID);

            if (clsPartner != null)
            {
                clsDoc.EmitNome = clsPartner.Name;
            }
            else
            {
                // Envia para baixar cadastro do parceiro
                this.funcTaskConsultaCad(strTemp, clsDoc.EmitID, 3);
            }

            clsDoc.TomaID = pDocData.TomaID;
            clsPartner = new clsDataPartner().funcGetItemByKey(clsDoc.TomaID);

            if (clsPartner != null)
            {
                clsDoc.TomaNome = clsPartner.Name;
            }
            else
            {
                // Envia para baixar cadastro do parceiro
                this.funcTaskConsultaCad(strTemp, clsDoc.TomaID, 3);
            }

            clsDoc.DtEmi = pDocData.DtEmi;
            clsDoc.HrEmi = pDocData.HrEmi;

            clsDoc.DtAut = pDocData.DtAut;
            clsDoc.HrAut = pDocData.HrAut;
            if (string.IsNullOrEmpty(clsDoc.DtAut))
            {
                // With no authorization time from the caller, the current local time is used, in
                // the same ISO form the XML dates use.
                strTemp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                clsDoc.DtAut = this._clsHelper.funcGetData(strTemp);
                clsDoc.HrAut = this._clsHelper.funcGetHora(strTemp);
            }

            clsDoc.Valor = pDocData.Valor;
            clsDoc.HasEvent = pDocData.HasEvent;

            // Number is positions 25–33 and series 22–24, with leading zeros stripped: "000001234"
            // gives "1234". Non-numeric digits there make Convert throw.
            clsDoc.Num = clsDoc.Chave.Substring(25, 9);
            clsDoc.Num = Convert.ToInt64(clsDoc.Num).ToString();
            clsDoc.Serie = clsDoc.Chave.Substring(22, 3);
            clsDoc.Serie = Convert.ToInt64(clsDoc.Serie).ToString();
            clsDoc.cUF = clsDoc.Chave.Substring(0, 2);
            clsDoc.Ano = clsDoc.Chave.Substring(2, 2);
            clsDoc.Mes = clsDoc.Chave.Substring(4, 2);
            clsDoc.Model = clsDoc.Chave.Substring(20, 2);

            // Atribui o status 100 para verificar se o XML se encontra na listagem da SEFAZ.
            clsDoc.cStat = "100";
            clsDoc.xMotivo = new clsDFeCodes().GetStatusDesc(clsDoc.Model, "100");

            return clsDoc;
        }
    }
}
