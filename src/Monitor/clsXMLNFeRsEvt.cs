using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// API Monitor - Fiscal - Classe de tratamento para o retorno da NFe.
    /// </summary>
    public class clsXMLNFeRsEvt : clsAbsXmlObject, intXmlObject
    {
        //Construtor
        public clsXMLNFeRsEvt(Filial pFilial, Configuration pclsConfig, Boolean pReload)
        {
            // Filial may be null here; funcReadHeader then resolves it from the event and keeps it
            // on the instance, so later calls reuse the first branch found.
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        /// <summary>
        /// This class only consumes event XML; saving a document by key is not supported and always
        /// throws.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Flow: read the header and resolve the branch, check the channel, merge with any stored
        /// event, persist, update linked documents, then run the side effects that are skipped on
        /// reload.
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, String pNSUGov, Boolean pRetObject = false)
        {
            clsReturn lclsReturn = new clsReturn();
            Boolean lNewInsert = false;

            try
            {
                // Returns null only when no branch can be resolved; the caller then gets a warning
                // 888 instead of an exception.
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
                        if (!string.IsNullOrEmpty((String)lObjeto) && string.IsNullOrEmpty((String)lBaseObj))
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
                    // Failures while releasing the averbação file are swallowed so they never stop
                    // the status and document updates that follow.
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
                    // A document-cancelling event forces cStat 101 and its description; any other
                    // event keeps Canceled when the document is already cancelled (cStat 101).
                    if (_clsDFeCodes.IsDocCancel(lclsEvent.tpEvento))
                    {
                        //Faz o update do status do documento do evento.
                        doc.Canceled = "X";
                        doc.cStat = "101";
                        doc.xMotivo = _clsDFeCodes.GetStatusDesc(doc.Model, doc.cStat);
                    }
                    else if (!"101".Equals(doc.cStat))
                    {
                        // Canceled is reset only when the document was not cancelled earlier;
                        // every listed document is rewritten on each event.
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
                    // The document is saved before funcDocAnalizer runs, so the analyser sees the
                    // updated flags.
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

                // Channel is Out when the access key contains the branch CNPJ, else Inb; with an
                // empty branch CNPJ Contains is always true.
                return lclsReturn;
            }
            catch (Exception ex)
            {
                // Rethrow keeps the original stack trace; nothing is rolled back, so inserts done
                // before the failure stay.
                throw;
            }                    
        }

        /// <summary>
        /// Reads a resEvento summary, resolves the branch if not set, and forwards the key to the
        /// document handler; returns null when no branch matches.
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, String pNSUGov)
        {
            //Variavel de retorno.
            String lRetorno = string.Empty;

            //Variavel de retorno da função.
            Event lclsEvent = new Event();
            // Fields come from the resEvento node, while xJust and xObs are searched anywhere in
            // the document (empty parent name).
            lclsEvent.Chave = _clsHelper.Get(pXmlDocument, "resEvento", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.NSUGov = pNSUGov;
            lclsEvent.tpEvento = _clsHelper.Get(pXmlDocument, "resEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.nSeqEvento = _clsHelper.Get(pXmlDocument, "resEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            lRetorno = _clsHelper.Get(pXmlDocument, "resEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            // dhEvento is split into separate date and time fields; the same is done for dhRecbto
            // below.
            lclsEvent.DtEmi = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrEmi = _clsHelper.funcGetHora(lRetorno);
            lclsEvent.xEvento = _clsHelper.Get(pXmlDocument, "resEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            lRetorno = _clsHelper.Get(pXmlDocument, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.DtAut = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrAut = _clsHelper.funcGetHora(lRetorno);
            lclsEvent.Protc = _clsHelper.Get(pXmlDocument, "resEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cStat = _clsHelper.Get(pXmlDocument, "resEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xMotivo = _clsHelper.Get(pXmlDocument, "resEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.Cnpj = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cOrgao = _clsHelper.Get(pXmlDocument, "resEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);
            // The author is the CNPJ, or the CPF when no CNPJ is present.
            String lCnpjCpf = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lCnpjCpf))
                lCnpjCpf = _clsHelper.Get(pXmlDocument, "resEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);

            //Recupera a filial que está sendo controlada e que o documento não pertence.
            #region Busca filial do documento
            if (_clsFilial == null)
            {
                // Candidates are tried from the stored document's branch, then the CNPJ taken from
                // the key, then the author; entries may be null or empty.
                List<String> lstFiliais = new List<string>();

                //Recupera o documento informado no evento.
                Document lclsDoc = funcGetDocument(lclsEvent.Chave);
                if (lclsDoc != null)
                    lstFiliais.Add(lclsDoc.Filial);

                // Keeps the key's issuer CNPJ as a candidate even when the document is not stored
                // yet.
                lstFiliais.Add(clsFunction.funcGetCnpj(lclsEvent.Chave));
                lstFiliais.Add(lCnpjCpf);

                //Recebe o retorno do método para a filial.
                _clsFilial = funcGetFilial(lstFiliais);
            }
            #endregion

            //Filial inválida.
            if (_clsFilial == null)
                return null;

            //Somente os eventos de manifestação do destinatário mantêm o CNPJ/CPF do autor.
            if (!lclsEvent.tpEvento.Equals("210210") &&
                !lclsEvent.tpEvento.Equals("210200") &&
                !lclsEvent.tpEvento.Equals("210240") &&
                !lclsEvent.tpEvento.Equals("210220"))
                lCnpjCpf = string.Empty;

            // Runs only after the branch is known, because the handler reads _clsFilial.CNPJ.
            funcHandleDocKey(pclsChannel, pXmlDocument, lclsEvent.Chave, lCnpjCpf);

            // The event returned carries the branch only through _clsFilial, not through its own
            // fields.
            return lclsEvent;
        }

        /// <summary>
        /// Registers the referenced document through the class the factory picks for its key,
        /// marking it as having an event.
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
            // Only key, authorisation date/time and HasEvent are set, so the target class receives
            // a partial document.
            lclsDocument.Chave = pDocKey;

            // Authorisation date comes from dhRecbto of the resEvento summary.
            String lDhReBb = _clsHelper.Get(pXmlDoc, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            lclsDocument.DtAut = _clsHelper.funcGetData(lDhReBb);
            lclsDocument.HrAut = _clsHelper.funcGetHora(lDhReBb);
            lclsDocument.HasEvent = "X";

            //salva a informação do documento na classe destino
            if (pDocKey.Contains(_clsFilial.CNPJ)) //É um documento gerado pela filial
            {
                // For the branch's own document the author becomes TomaID; outside the recipient
                // manifestation events it is empty.
                lclsDocument.TomaID = pCnpjCpf;
                clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
            }
            else
            {
                // Empty pCnpjCpf is checked first because Contains("") is always true.
                if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf)) //É um documento recebido pela filial
                {
                    // A received document whose key contains the author gets the branch CNPJ as
                    // TomaID.
                    lclsDocument.TomaID = _clsFilial.CNPJ;
                    clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
                }
                else
                    clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
            }
        }
    }
}
