using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// API Monitor - Fiscal - Classe de tratamento para o retorno da NFe.
    /// </summary>
    public class clsXMLNFeEven : clsAbsXmlObject, intXmlObject
    {
        //Construtor
        public clsXMLNFeEven(Filial pFilial, Configuration pclsConfig, Boolean pReload)
        {
            // Filial may be null here; funcReadHeader then resolves it from the event and keeps it
            // on the instance for later calls.
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        /// <summary>
        /// Saving a document by key is not supported by this event class and always throws.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same flow as the summary handler, but reading a full infEvento message.
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, String pNSUGov, Boolean pRetObject=false)
        {
            clsReturn lclsReturn = new clsReturn();
            Boolean lNewInsert=false;

            try
            {
                // Returns null only when no branch can be resolved, which yields warning 888
                // rather than an exception.
                Event lclsEvent = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                if (lclsEvent == null)
                {
                    //Cria a mensagem de Crítica da NFe.
                    clsMessage lCritica = new clsMessage("W", "888", "Evento de NFe não pertence a nenhuma empresa cadastrada no Monitor.", null);

                    //Adiciona a Mensagem de Cŕitica no Objeto de retorno.
                    lclsReturn.AddMessage(lCritica);

                    //Retorna para o processo principal.
                    return lclsReturn;
                }

                //Verifica a integração de processos...
                if (pclsChannel != null && !funcCheckInterfaceEvt(pclsChannel, lclsEvent, 3))
                    return lclsReturn;

                //Verifica se já existe alguma informação de evento gravada.
                Event lOldEvent = funcGetEvent(lclsEvent);
                
                //Faz a atribuição de informações para a base de dados do evento, se já tiver alguma informação.
                if (lOldEvent == null)
                {
                    //Registra a condição de novo evento, pois não foi possível localizar alguma informação da NFe.
                    lNewInsert = true;
                }
                else
                {
                    //Percorre as propriedades da classe.
                    foreach (PropertyInfo lInfo in typeof(Event).GetProperties())
                    {
                        //Obtém o valor na NFe gerada.
                        var lObjeto = lInfo.GetValue(lclsEvent);

                        //Obtém o valor gravado na base de dados.
                        var lBaseObj = lInfo.GetValue(lOldEvent);

                        //Verifica se tem informação no objeto de Evento e não tem informação na classe de base de dados.
                        if (!string.IsNullOrEmpty((string)lObjeto) && string.IsNullOrEmpty((string)lBaseObj))
                            //Faz a atribuição da informação do Nodo para a classe base de dados.
                            lInfo.SetValue(lOldEvent, lObjeto);
                    }

                    //Faz a atribuição de informações.
                    lclsEvent = lOldEvent;
                }

                //Faz a inserção da NFe no banco de dados caso seja nova.
                if (lNewInsert)
                {
                    //Faz a inserção da NFe no banco, pois não existe idCtrlCont na base de dados.
                    new clsDataEvent().funcInsert(lclsEvent);
                }
                else
                {
                    //Executa o update.
                    new clsDataEvent().funcUpdate(lclsEvent);
                }


                //Liberação do arquivo de averbação.
                if (_clsDFeCodes.IsNFeAverbConfirm(lclsEvent.tpEvento))
                {
                    // Averbação release errors are swallowed so they do not block the status and
                    // document updates.
                    clsXMLNFeEven790700 obj790700 = new clsXMLNFeEven790700();
                    try
                    {
                        obj790700.funcSaveXmlObj(lclsEvent, pXmlObject);
                    }
                    catch
                    {
                    }
                }


                //Faz o lançamento dos status da NFe de acordo com o evento...
                funcSaveEvtStatus(_clsFilial, lclsEvent);                

                //Agora faz o update do status da NFe se for evento de cancelamento.                
                foreach (Document doc in funcGetDocList(lclsEvent.Chave))
                {
                    // Cancelling events set cStat 101 with its description; other events clear
                    // Canceled only when the document is not already cancelled (cStat 101).
                    if (_clsDFeCodes.IsDocCancel(lclsEvent.tpEvento))
                    {
                        //Faz o update do status do documento do evento.
                        doc.Canceled = "X";
                        doc.cStat = "101";
                        doc.xMotivo = _clsDFeCodes.GetStatusDesc(doc.Model, doc.cStat);
                    }
                    else if (!"101".Equals(doc.cStat))
                    {
                        doc.Canceled = "";
                    }

                    //Trata a questão do documento que teve evento de cancelamento.
                    if (_clsDFeCodes.IsEventCancel(lclsEvent.tpEvento))
                    {
                        // HasCancelEvent is set by a cancel event and kept for later events.
                        doc.HasCancelEvent = "X";
                    }
                    else if (doc.HasCancelEvent != "X")
                    {
                        doc.HasCancelEvent = "";
                    }
                    doc.HasEvent = "X";
                    if (_clsDFeCodes.IsManifestation(lclsEvent.tpEvento)) { doc.ManifCode = lclsEvent.tpEvento; }
                    // Saved before funcDocAnalizer so the analyser works on the updated flags.
                    new clsDataDoc().funcUpdate(doc);

                    //Faz a análise do documento para a marcação de flags de informação para outras itens do monitor.
                    funcDocAnalizer(doc);
                }

                //Salva uma cópia do objeto em base64 no banco de dados.
                //Essa função não olha para a variavel _Reload, por que o codigo foi desenvolvido com o foco em preencher a tabela do Evento500,
                //Caso tenha que salvar os arquivos de toda maneira quando for Reload, basta setar a variavel _Reload para false.
                //Se já existir o Evento500 gravado em disco, então não precisa atualizar novamente.
                if (!_Reload)
                    funcSaveBinaryFileEvent(pXmlObject, lclsEvent);

                //Faz a atualização do NSU correspondente, se existir.
                if (!_Reload)
                    funcSaveEvtInNsuList(_clsFilial, lclsEvent);

                //Verifica alguma tarefa de interface a ser efetuada.
                if (!_Reload)
                    funcTaskInterfaceEvent(lclsEvent, 3);

                //Verifica as de chaves de consulta daquele evento.
                if (lclsEvent.Chave.Contains(_clsFilial.CNPJ))
                    lclsReturn.AddValue(new clsValue("NFeEventOut", "1"));
                else
                    lclsReturn.AddValue(new clsValue("NFeEventInb", "1"));

                //se solicitado deve retornar o obejto com as informações
                if (pRetObject)
                    lclsReturn.AddValue(new clsValue("Object", lclsEvent));

                // Out when the key contains the branch CNPJ, otherwise Inb.
                return lclsReturn;
            }
            catch (Exception ex)
            {
                // Rethrow keeps the stack trace; earlier database writes are not undone.
                throw;
            }                    
        }

        /// <summary>
        /// Reads a full event (infEvento), falls back to alternative text fields, records the
        /// certificate partner, and resolves the branch when unset.
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, String pNSUGov)
        {
            //Variavel de controle de atualização de filial.
            Boolean lUpdatedFilial = false;

            //Variavel de retorno.
            String lRetorno = string.Empty;

            //Variavel de retorno da função.
            Event lclsEvent = new Event();
            lclsEvent.Chave = _clsHelper.Get(pXmlDocument, "infEvento", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.NSUGov = pNSUGov;
            lclsEvent.tpEvento = _clsHelper.Get(pXmlDocument, "infEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.nSeqEvento = _clsHelper.Get(pXmlDocument, "infEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            lRetorno = _clsHelper.Get(pXmlDocument, "infEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.DtEmi = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrEmi = _clsHelper.funcGetHora(lRetorno);
            // xEvento is searched anywhere; descEvento is the fallback when it is absent.
            lclsEvent.xEvento = _clsHelper.Get(pXmlDocument, "", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lclsEvent.xEvento))
                lclsEvent.xEvento = _clsHelper.Get(pXmlDocument, "", "descEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            // When there is no xJust, the correction text (xCorrecao) is stored in xJust.
            if (string.IsNullOrEmpty(lclsEvent.xJust))
                lclsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xCorrecao", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            // Authorisation time comes from dhRegEvento in the full event, not dhRecbto.
            lRetorno = _clsHelper.Get(pXmlDocument, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.DtAut = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrAut = _clsHelper.funcGetHora(lRetorno);
            lclsEvent.Protc = _clsHelper.Get(pXmlDocument, "infEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cStat = _clsHelper.Get(pXmlDocument, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xMotivo = _clsHelper.Get(pXmlDocument, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.Cnpj = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cOrgao = _clsHelper.Get(pXmlDocument, "infEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);
            //Tenta pegar o X509Data.
            Partner partner = funcSavePartner(pXmlDocument, "X509Data", "");            
            String lCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lCnpjCpf))
                lCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lCnpjCpf) && partner != null)
                lCnpjCpf = partner.ID;

            //Recupera a filial que está sendo controlada e que o documento não pertence.
            #region Busca filial do documento
            if (_clsFilial == null)
            {
                // Candidate order: stored document branch, key issuer CNPJ, author, then
                // certificate partner ID.
                List<String> lstFiliais = new List<string>();

                //Recupera o documento informado no evento.
                Document lclsDoc = funcGetDocument(lclsEvent.Chave);
                if (lclsDoc != null)
                    lstFiliais.Add(lclsDoc.Filial);

                lstFiliais.Add(clsFunction.funcGetCnpj(lclsEvent.Chave));
                lstFiliais.Add(lCnpjCpf);
                if (partner != null)
                    lstFiliais.Add(partner.ID);

                //Recebe o retorno do método para a filial.
                _clsFilial = funcGetFilial(lstFiliais);
                // Marks that the branch was resolved here, so the partner is linked to it once.
                lUpdatedFilial = true;
            }
            #endregion

            //Filial inválida.
            if (_clsFilial == null)
                return null;

            //Insere o parceiro de negócio na empresa.
            if (lUpdatedFilial)
                funcSavePartnerFilial(partner);

            //Somente os eventos de manifestação do destinatário mantêm o CNPJ/CPF do autor.
            if (!lclsEvent.tpEvento.Equals("210210") &&
                !lclsEvent.tpEvento.Equals("210200") &&
                !lclsEvent.tpEvento.Equals("210240") &&
                !lclsEvent.tpEvento.Equals("210220"))
                lCnpjCpf = string.Empty;

            // Called after the branch is known, since the handler reads _clsFilial.CNPJ.
            funcHandleDocKey(pclsChannel, pXmlDocument, lclsEvent.Chave, lCnpjCpf);

            return lclsEvent;
        }

        /// <summary>
        /// Registers the referenced document with its authorisation date and HasEvent through the
        /// factory-chosen class.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, XmlDocument pXmlDoc, String pDocKey, String pCnpjCpf)
        {
            //Verifica se é alguma informação válida.
            if (string.IsNullOrEmpty(pDocKey))
                return;

            //Verifica se a instância da filial é válida.
            if (_clsFilial == null)
                return;

            //cria a classe xml referente ao documento
            intXmlObject clsTarg = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);

            //verifica se a classe é valida
            if (clsTarg == null)
                return;

            //cria a classe documento
            Document lclsDocument = new Document();
            lclsDocument.Chave = pDocKey;

            // Date and time come from dhRegEvento, matching the event header.
            String lDhReBb = _clsHelper.Get(pXmlDoc, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsDocument.DtAut = _clsHelper.funcGetData(lDhReBb);
            lclsDocument.HrAut = _clsHelper.funcGetHora(lDhReBb);
            lclsDocument.HasEvent = "X";
            
            //salva a informação do documento na classe destino
            if (pDocKey.Contains(_clsFilial.CNPJ)) //É um documento gerado pela filial
            {
                // Own document: TomaID is the author, empty for events outside the recipient
                // manifestation list.
                lclsDocument.TomaID = pCnpjCpf;
                clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
            }
            else
            {
                // Empty pCnpjCpf is excluded because Contains("") is always true.
                if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf)) //É um documento recebido pela filial
                {
                    lclsDocument.TomaID = _clsFilial.CNPJ;
                    clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);                    
                }
                else
                    clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
            }
        }        
    }
}
