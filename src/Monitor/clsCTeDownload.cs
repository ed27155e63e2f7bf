using System.Threading.Tasks;
using System.Xml;

namespace Monitor
{
    /// <summary>
    ///     Classe para encapsular a funcionalidade de download de CTes.
    /// </summary>
    public class clsCTeDownload : clsAbsWebService, intDocEvent
    {
        /// <summary>
        /// Set in the constructor and read later by the generation and processing steps, so the
        /// same event supplies the key that is sent and is the one recorded after download.
        /// </summary>
        private Event _Event { get; set; }

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public clsCTeDownload(Filial pFilial, Event pEvent)
        {
            _Filial = pFilial;
            _Event = pEvent;
        }

        /// <summary>
        /// Executa o download do CTe no webservice
        /// </summary>
        public async Task<clsReturn> funcExecuteAsync()
        {
            // Starts empty and takes only the messages and values of the inner result, so callers
            // always get a fresh object rather than the one built on the worker thread.
            clsReturn returnClass = new clsReturn();

            // ------------------------------------------------------
            // criação de task, rodando de forma async, da classe.
            // ------------------------------------------------------
            clsReturn retAsync = await Task.Run(() =>
            {
                // ------------------------------------------------------
                // 00 - lê os atributos do web service conforme estrutura
                // e ambiente da filial - Sintegra
                // ------------------------------------------------------
                clsReturn clsRet = funcSetWebService("CTeDistribuicaoDFe", _Filial.Estado, "CTe");
                // Each step returns at its first error, so the request is never posted without a
                // resolved web service and a built XML document.
                if (clsRet.HasError)
                {
                    return clsRet;
                }
                // ------------------------------------------------------
                // 01 - gera o XML com os parâmetros da mensagem
                // ------------------------------------------------------
                clsRet = funcGenerateXML(_Event);
                if (clsRet.HasError)
                {
                    return clsRet;
                }
                // ------------------------------------------------------
                // 02 - envia o arquivo ao webservice
                // ------------------------------------------------------
                clsRet = funcPostDocument();
                if (clsRet.HasError)
                {
                    return clsRet;
                }
                // ------------------------------------
                // 03 - processa o resultado retornado
                // ------------------------------------
                return funcProcessResult(_Event);
            });

            // Copies both the messages and the values, because the inner result can carry values
            // besides messages and dropping them would lose data for the caller.
            returnClass.AddRange(retAsync.Messages);
            returnClass.Values.AddRange(retAsync.Values);
            return returnClass;
        }


        /// <summary>
        /// Processa o resultado do envio do XML
        /// </summary>
        private clsReturn funcProcessResult(Event pEvent)
        {
            var clsXMLFactory = new clsXmlFactory();
            clsReturn clsRet = new clsReturn();
            var clsDFeCodes = new clsDFeCodes();
            bool varCTeExists = false;

            // ------------------------------
            // verifica o status da resposta
            // ------------------------------
            string varStatus = _clsXmlHelper.Get(_DocResponse, "", "cStat", clsXmlHelper.enReturn.InnerTXT);
            string varReason = _clsXmlHelper.Get(_DocResponse, "", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            // Any status that is not a download success is returned as a warning and nothing is
            // saved, so a rejection never writes files or events.
            if (clsDFeCodes.IsStatusOKDownload(varStatus))
            {
                clsRet.AddMessage(new clsMessage("S", varStatus, varReason, null));
            }
            else
            {
                clsRet.AddMessage(new clsMessage("W", varStatus, varReason, null));
                return clsRet;
            }

            // ------------------------------------
            // Salva em disco os documentos XML
            // ------------------------------------
            foreach (XmlNode clsNode in _DocResponse.GetElementsByTagName("docZip"))
            {
                // Each docZip node holds compressed text that must be unzipped and parsed before
                // the factory can pick a handler class for it.
                XmlDocument varXml = clsXmlHandler.funcGetStr(clsCompress.funcUnzipText(clsNode.InnerXml));
                intXmlObject vardocClasse = clsXMLFactory.funcGetClass(_Filial, _Configuration, varXml, false);
                // A null class means the factory found no handler for this content, so the node is
                // skipped and nothing is saved for it.
                if (vardocClasse != null)
                {
                    // ------------------------------------------
                    // salva o XML em disco, conforme a instância
                    // ------------------------------------------
                    vardocClasse.funcSaveXmlObj(varXml, null, funcGetNSUNumber(clsNode), false);

                    // --------------------
                    // verifica se é CTe
                    // --------------------
                    if (typeof(clsXMLCTeDoc).Equals(vardocClasse.GetType()))
                    {
                        varCTeExists = true;
                    }
                }


            }

            // A success status with no CTe among the returned documents still produces a warning,
            // and no download event is recorded.
            if (varCTeExists)
            {
                // -----------------------------------
                // insere um evento de download local
                // -----------------------------------
                funcSaveEventDownload(pEvent);
            }
            else
            {
                clsRet.AddMessage(new clsMessage("W", "999", "Download do XML não liberado pela SEFAZ.", null));
            }

            return clsRet;
        }

        /// <summary>
        /// Insere um evento de download efetuado localmente.
        /// </summary>
        private clsReturn funcSaveEventDownload(Event pEvent)
        {
            bool varInsertEvent = false;
            clsReturn clsRet = new clsReturn();

            // A single timestamp feeds both the emission and authorization fields, so the date and
            // hour always agree with each other.
            string varNow = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            Document clsDocument = new clsDataDoc().funcGetItemByKey(_Filial.CNPJ, pEvent.Chave);
            // No event is recorded when the branch has no stored header for this key, and the
            // result carries no message in that case.
            if (clsDocument == null)
            {
                return clsRet;
            }
            // Looks up by key, event type and sequence so that a repeated download updates the
            // existing row instead of inserting a duplicate.
            var clsEvent = new clsDataEvent().funcGetItemByKey(pEvent.Chave, pEvent.tpEvento, pEvent.nSeqEvento);
            if (clsEvent == null)
            {
                varInsertEvent = true;
            }
            // The protocol is copied from the stored document header, since this event has no
            // protocol of its own.
            pEvent.Protc = clsDocument.Protc;
            pEvent.DtEmi = _clsXmlHelper.funcGetData(varNow);
            pEvent.HrEmi = _clsXmlHelper.funcGetHora(varNow);
            pEvent.DtAut = _clsXmlHelper.funcGetData(varNow);
            pEvent.HrAut = _clsXmlHelper.funcGetHora(varNow);
            // Marks the event as recorded with status 135 and a local reason, so it can be told
            // apart from events returned by the web service.
            pEvent.cStat = "135";
            pEvent.xMotivo = "Download realizado no Monitor";

            if (varInsertEvent)
            {
                new clsDataEvent().funcInsert(pEvent);
            }
            else
            {
                new clsDataEvent().funcUpdate(pEvent);
            }

            return clsRet;
        }

        /// <summary>
        /// Método que lê o XML de configuração e monta XML para chamar o método
        /// de webservice.
        /// </summary>
        private clsReturn funcGenerateXML(Event pEvent)
        {
            clsReturn clsRet = new clsReturn();

            // Any failure while building the request is turned into an error message, and the
            // caller stops before posting.
            try
            {
                // --------------------------------
                // monta o Xml de comunicação
                // --------------------------------
                funcSetDocument();

                // Criando o atributo "envelope soap model"
                XmlNode varXmlEnvSoap = funcSetEnvelope(_WebService.WBSOAP);

                // setando o body
                XmlNode varXMLBodyMSG = funcSetBody(varXmlEnvSoap, _WebService.WBSOAP, _WebService.WBSACT);

                // Criando tag principal do corpo do xml de envio
                varXMLBodyMSG = funcSetService(varXMLBodyMSG, _WebService.WBSTAG, _WebService.WBSACT);

                // Criando tag principal do projeto
                varXMLBodyMSG = funcSetDadosMsg(varXMLBodyMSG, "cte", _WebService.WBSACT);

                // Criando o elemento do corpo da mensagem
                XmlElement varConsDist = _DocRequest.CreateElement("distDFeInt");
                // Sets the namespace as an attribute on the element that is already created; the
                // element itself is not in that namespace.
                varConsDist.SetAttribute("xmlns", "http://www.portalfiscal.inf.br/cte");
                varConsDist.SetAttribute("versao", _WebService.WBSVRS);
                varXMLBodyMSG.AppendChild(varConsDist);
                // Later child nodes are appended under distDFeInt, so the order of these calls
                // defines the element order in the request.
                varXMLBodyMSG = varConsDist;

                //<!-- TIPO DO AMBIENTE --><tpAmb>

                funcAddNode(varXMLBodyMSG, "tpAmb", _WebService.WBSENV);

                //<!-- CÓDIGO DA UF DO AUTOR --><cUFAutor>
                funcAddNode(varXMLBodyMSG, "cUFAutor", _Filial.Estado);

                //<!-- CPF DO AUTOR OU CNPJ DO AUTOR --><CPF> || <CNPJ>
                if (_Filial.CNPJ.Length <= 11)
                {
                    funcAddNode(varXMLBodyMSG, "CPF", _Filial.CNPJ);
                }
                else
                {
                    funcAddNode(varXMLBodyMSG, "CNPJ", _Filial.CNPJ);
                }

                XmlElement varConsChCTe = _DocRequest.CreateElement("consChCTe");
                varXMLBodyMSG.AppendChild(varConsChCTe);
                // chCTe must sit inside consChCTe, so the working node moves down one level before
                // the key is added.
                varXMLBodyMSG = varConsChCTe;

                //<!-- CHAVE DE ACESSO PARA DOWNLOAD DE CTe: PREENCHIMENTO OBRIGATÓRIO --><chCTe>
                funcAddNode(varXMLBodyMSG, "chCTe", pEvent.Chave);
            }
            catch (System.Exception ex)
            {
                clsRet.AddMessage(new clsMessage("E", "999", "Erro ao gerar o arquivo XML para download do CTe na SEFAZ.", ex));
            }
            return clsRet;
        }
    }
}
