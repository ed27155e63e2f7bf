using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// API Monitor - Fiscal - Classe de tratamento para o retorno da CT-e.
    /// </summary>
    public class clsXMLCTeEven : clsAbsXmlObject, intXmlObject
    {
        //Construtor
        public clsXMLCTeEven(Filial pFilial, Configuration pclsConfig, Boolean pReload)
        {
            // Filial may be null here; funcReadHeader resolves it and keeps it for later calls on
            // this instance.
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        /// <summary>
        /// Saving a document by key is not supported by this CT-e event class and always throws.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same flow as the NF-e event handler, with CT-e keys and CTeEventOut/CTeEventInb result
        /// flags; there is no averbação step.
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, String pNSUGov, Boolean pRetObject=false)
        {
            clsReturn lclsReturn = new clsReturn();
            Boolean lNewInsert=false;

            try
            {
                // Null means no branch matched the CT-e or MDF-e candidates; warning 888 is
                // returned instead.
                Event lclsEvent = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                if (lclsEvent == null)
                {
                    //Cria a mensagem de Crítica da CTe.
                    clsMessage lCritica = new clsMessage("W", "888", "Evento de CTe não pertence a nenhuma empresa cadastrada no Monitor.", null);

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


                

                //Faz o lançamento dos status da NFe de acordo com o evento...
                funcSaveEvtStatus(_clsFilial, lclsEvent);                

                //Agora faz o update do status da NFe se for evento de cancelamento.                
                foreach (Document doc in funcGetDocList(lclsEvent.Chave))
                {
                    // Cancelling events force cStat 101 with its description; other events clear
                    // Canceled only on documents whose cStat is not 101.
                    if (_clsDFeCodes.IsDocCancel(lclsEvent.tpEvento))
                    {
                        //Faz o update do status do documento do evento.
                        doc.Canceled = "X";
                        doc.cStat = "101";
                        doc.xMotivo = _clsDFeCodes.GetStatusDesc(doc.Model, doc.cStat);
                    }
                    else if (doc.cStat != "101")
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
                    // Saved before funcDocAnalizer so the analyser reads the updated flags.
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
                    lclsReturn.AddValue(new clsValue("CTeEventOut", "1"));
                else
                    lclsReturn.AddValue(new clsValue("CTeEventInb", "1"));

                //se solicitado deve retornar o obejto com as informações
                if (pRetObject)
                    lclsReturn.AddValue(new clsValue("Object", lclsEvent));

                // Out when the CT-e key contains the branch CNPJ, otherwise Inb.
                return lclsReturn;
            }
            catch (Exception ex)
            {
                // Rethrow keeps the stack trace; previous writes stay.
                throw;
            }                    
        }

        /// <summary>
        /// Reads the CT-e event, builds xJust from fallbacks, resolves the branch using the CT-e
        /// and a referenced MDF-e, then registers both keys.
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, String pNSUGov)
        {
            //Variavel de controle de atualização de filial.
            Boolean lUpdatedFilial = false;

            //Variavel de retorno.
            String lRetorno = string.Empty;

            //Variavel de retorno da função.
            Event lclsEvent = new Event();
            lclsEvent.Chave = _clsHelper.Get(pXmlDocument, "infEvento", "chCTe", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.NSUGov = pNSUGov;
            lclsEvent.tpEvento = _clsHelper.Get(pXmlDocument, "infEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.nSeqEvento = _clsHelper.Get(pXmlDocument, "infEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            lRetorno = _clsHelper.Get(pXmlDocument, "infEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.DtEmi = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrEmi = _clsHelper.funcGetHora(lRetorno);
            lclsEvent.xEvento = _clsHelper.Get(pXmlDocument, "infEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lclsEvent.xEvento))
                lclsEvent.xEvento = _clsHelper.Get(pXmlDocument, "", "descEvento", clsXmlHelper.enReturn.InnerTXT);//NOTA TECNICA 06/2020 - 1101-Prestação de Serviço Desacordado - Manifestação
            lclsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lclsEvent.xJust))
                lclsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xCorrecao", clsXmlHelper.enReturn.InnerTXT);//NOTA TECNICA 06/2020 - 1110-Pedido de Cancelamento de Redespacho - Informações Cancelada
            // Only when neither xJust nor xCorrecao exists are the changed value, field and group
            // concatenated, e.g. "Valor Alterado : 10 / Campo Alterado : x / ".
            if (string.IsNullOrEmpty(lclsEvent.xJust))
            {
                String valorAlterado = _clsHelper.Get(pXmlDocument, "", "valorAlterado", clsXmlHelper.enReturn.InnerTXT);
                if (!string.IsNullOrEmpty(valorAlterado))
                    lclsEvent.xJust = lclsEvent.xJust + "Valor Alterado : " + valorAlterado + " / ";

                String campoAlterado = _clsHelper.Get(pXmlDocument, "", "campoAlterado", clsXmlHelper.enReturn.InnerTXT);
                if (!string.IsNullOrEmpty(campoAlterado))
                    lclsEvent.xJust = lclsEvent.xJust + "Campo Alterado : " + campoAlterado + " / ";

                String grupoAlterado = _clsHelper.Get(pXmlDocument, "", "grupoAlterado", clsXmlHelper.enReturn.InnerTXT);
                if (!string.IsNullOrEmpty(grupoAlterado))
                    lclsEvent.xJust = lclsEvent.xJust + "Grupo Alterado : " + grupoAlterado;//NOTA TECNICA 06/2020 - 1110-Pedido de Cancelamento de Redespacho - Informações Cancelada
            }
            lclsEvent.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            lRetorno = _clsHelper.Get(pXmlDocument, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.DtAut = _clsHelper.funcGetData(lRetorno);
            lclsEvent.HrAut = _clsHelper.funcGetHora(lRetorno);
            lclsEvent.Protc = _clsHelper.Get(pXmlDocument, "infEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cStat = _clsHelper.Get(pXmlDocument, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.xMotivo = _clsHelper.Get(pXmlDocument, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.Cnpj = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            lclsEvent.cOrgao = _clsHelper.Get(pXmlDocument, "infEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);

            //Tenta pegar o CNPJ do EMIT...
            Partner partner = funcSavePartner(pXmlDocument, "emit", "");

            //Tenta pegar o X509Data.
            Partner partnerX509Data = funcSavePartner(pXmlDocument, "X509Data", "");
            
            String lCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lCnpjCpf))
                lCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);
            // Only the certificate partner, not emit, fills in a missing author.
            if(string.IsNullOrEmpty(lCnpjCpf) && partnerX509Data != null)
                lCnpjCpf = partnerX509Data.ID;

            // dhRegEvento is passed as the CT-e authorisation date/time and no emission date is
            // set.
            String lDhRegEvento = _clsHelper.Get(pXmlDocument, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);

            //Recupera a filial que está sendo controlada e que o documento não pertence.
            #region Busca filial do documento
            if (_clsFilial == null)
            {
                // Candidates: stored document branch, key issuer, author, certificate ID, then the
                // issuer CNPJ from the MDF-e key.
                List<String> lstFiliais = new List<string>();

                //Recupera o documento e a chave do MDFe informados no evento.
                Document lclsDoc = funcGetDocument(lclsEvent.Chave);
                if (lclsDoc != null)
                    lstFiliais.Add(lclsDoc.Filial);

                lstFiliais.Add(clsFunction.funcGetCnpj(lclsEvent.Chave));
                lstFiliais.Add(lCnpjCpf);
                if (partnerX509Data != null)
                    lstFiliais.Add(partnerX509Data.ID);

                // The MDF-e key may be absent; its extracted CNPJ is still added as a candidate.
                String lChvMDFeFilial = _clsHelper.Get(pXmlDocument, "MDFe", "chMDFe", clsXmlHelper.enReturn.InnerTXT);
                lstFiliais.Add(clsFunction.funcGetCnpj(lChvMDFeFilial));

                //Recebe o retorno do método para a filial.
                _clsFilial = funcGetFilial(lstFiliais);
                // Marks the branch as resolved here so both partners are linked to it.
                lUpdatedFilial = true;
            }
            #endregion

            //Filial inválida.
            if (_clsFilial == null)
                return null;

            //Insere o parceiro de negócio na empresa.
            if (lUpdatedFilial)
            {
                // Both partners are passed even when null.
                funcSavePartnerFilial(partner);
                funcSavePartnerFilial(partnerX509Data);
            }
            
            //Somente o evento de prestação de serviço em desacordo mantém o CNPJ/CPF do autor.
            if (!lclsEvent.tpEvento.Equals("610110"))
                    lCnpjCpf = string.Empty;
            
            // The protocol and emission date are empty, so the CT-e gets only dhRegEvento as
            // authorisation time.
            funcHandleCTeKey(pclsChannel, pXmlDocument, lclsEvent.Chave, lCnpjCpf, "", lDhRegEvento, "");

            //TRATAMENTO DO MDFE QUE - Chave de Acesso do MDF-e
            String lChvMDFe = _clsHelper.Get(pXmlDocument, "MDFe", "chMDFe", clsXmlHelper.enReturn.InnerTXT);
            // The MDF-e issuer is the emit CNPJ, or CPF when no CNPJ exists.
            String lCnpjCpfEmi = _clsHelper.Get(pXmlDocument, "emit", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(lCnpjCpfEmi))
                lCnpjCpfEmi = _clsHelper.Get(pXmlDocument, "emit", "CPF", clsXmlHelper.enReturn.InnerTXT);

            String DhEmi = _clsHelper.Get(pXmlDocument, "MDFe", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            String DhReBb = _clsHelper.Get(pXmlDocument, "MDFe", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            String LProtocolo = _clsHelper.Get(pXmlDocument, "MDFe", "nProt", clsXmlHelper.enReturn.InnerTXT);

            // The CT-e key goes as root key, so the MDF-e is saved under the CT-e it references.
            funcHandleMDFeKey(pclsChannel, pXmlDocument, lChvMDFe, lCnpjCpfEmi, DhEmi, DhReBb, LProtocolo, lclsEvent.Chave);

            return lclsEvent;
        }

        /// <summary>
        /// Unlike the NF-e handler, a document that is neither the branch's own nor contains the
        /// author is not saved at all.
        /// </summary>
        private void funcHandleCTeKey(Channel pclsChannel, XmlDocument pXmlDoc, String pDocKey, String pCnpjCpf, String pDhEmi = "", String pDhRecbto = "", String pProtocol = "")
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
            lclsDocument.DtEmi = _clsHelper.funcGetData(pDhEmi);
            lclsDocument.HrEmi = _clsHelper.funcGetHora(pDhEmi);
            lclsDocument.DtAut = _clsHelper.funcGetData(pDhRecbto);
            lclsDocument.HrAut = _clsHelper.funcGetHora(pDhRecbto);
            lclsDocument.Protc = pProtocol;
            lclsDocument.HasEvent = "X";

            //salva a informação do documento na classe destino
            if (pDocKey.Contains(_clsFilial.CNPJ)) //É um documento gerado pela filial
            {
                lclsDocument.TomaID = pCnpjCpf;
                clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);
                // Returns so the received-document check is not also applied.
                return;
            }


            // Empty pCnpjCpf is excluded since Contains("") is always true.
            if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf)) //É um documento recebido pela filial
            {
                lclsDocument.TomaID = _clsFilial.CNPJ;
                clsTarg.funcSaveDocKey(pDocKey, lclsDocument, pclsChannel);                
            }
        }

        /// <summary>
        /// Saves the MDF-e data through the class chosen by the MDF-e key, but under pRootKey.
        /// </summary>
        private void funcHandleMDFeKey(Channel pclsChannel, XmlDocument pXmlDoc, String pDocKey, String pCnpjCpf, String pDhEmi = "", String pDhRecbto = "", String pProtocol = "", string pRootKey="")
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

            // Only null stops here; an empty issuer is still saved as TomaID.
            if (pCnpjCpf == null)
                return;

            //cria a classe documento
            Document lclsDocument = new Document();
            lclsDocument.Chave = pDocKey;
            lclsDocument.DtEmi = _clsHelper.funcGetData(pDhEmi);
            lclsDocument.HrEmi = _clsHelper.funcGetHora(pDhEmi);
            lclsDocument.DtAut = _clsHelper.funcGetData(pDhRecbto);
            lclsDocument.HrAut = _clsHelper.funcGetHora(pDhRecbto);
            lclsDocument.Protc = pProtocol;
            lclsDocument.HasEvent = "X";

            lclsDocument.TomaID = pCnpjCpf;
            // pRootKey, not pDocKey, is passed as the root key, linking the MDF-e to the CT-e.
            clsTarg.funcSaveDocKey(pRootKey, lclsDocument, pclsChannel);                
            
        }       
    }
}
