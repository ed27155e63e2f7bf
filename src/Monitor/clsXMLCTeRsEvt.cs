/*
 * Turns a CT-e event summary (resEvento) into an Event record, merges it with any stored event and
 * saves it, then flags every document that shares its key. funcSaveXmlObj drives the flow. First,
 * funcReadHeader parses the XML and resolves the branch into the shared _clsFilial field when the
 * constructor got none. Through funcHandleDocKey it also asks the handler that clsXmlFactory picks
 * for the key to record the referenced document. The event is then checked against the channel,
 * inserted or updated, and the matching documents are updated and analysed. Unless the instance
 * was built for reload, it also stores the binary file, the NSU entry and an interface task.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    public class clsXMLCTeRsEvt : clsAbsXmlObject, intXmlObject
    {
        #region Constructors
        /// <summary>
        /// Keeps the branch, configuration and reload flag in base-class fields. A null branch
        /// makes funcReadHeader look one up from the XML and keep it in _clsFilial for later calls
        /// on this instance.
        /// </summary>
        public clsXMLCTeRsEvt(Filial pFilial, Configuration pclsConfig, bool pReload)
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
        /// Returns a clsReturn with a warning, code 888, when no branch matches. It comes back
        /// empty when the channel refuses the event. Otherwise it carries one counter value and, if
        /// pRetObject is set, the saved Event under "Object".
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn clsReturn = new clsReturn();
            Boolean IsNew = false;
            try
            {
                // Reading the header already has a side effect: funcHandleDocKey records the
                // referenced document before the channel check below. A refused event therefore
                // still leaves that record.
                Event clsDataEvento = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                //Verificar se este documento já existe no banco
                Event clsEvento = null;
                if (clsDataEvento == null)
                {
                    clsMessage clsMess = new clsMessage("W", "888", "Evento de CTe não pertence a nenhuma empresa cadastrada no Monitor.");
                    clsReturn.AddMessage(clsMess);
                    return clsReturn;
                }
                if (pclsChannel != null)
                {
                    // When the channel refuses the event, nothing is written for the event itself
                    // and the caller gets an empty clsReturn with no warning.
                    if (!funcCheckInterfaceEvt(pclsChannel, clsDataEvento, 3))
                    {
                        return clsReturn;
                    }
                }
                clsEvento = funcGetEvent(clsDataEvento);
                if (clsEvento == null)
                {
                    //Se não existir, então ele realmente é novo para este cliente, gravar no BD
                    IsNew = true;
                }
                else
                {
                    // Merge rule: the stored event wins, and a value from the XML only fills a
                    // property that is null or empty in the stored record. Example: stored xJust
                    // "" and XML "abc" gives "abc"; stored "old" stays "old". Every public
                    // property of Event is read as a string.
                    foreach (PropertyInfo clsProp in typeof(Event).GetProperties())
                    {
                        string Valor = (string)clsProp.GetValue(clsDataEvento);
                        string Destino = (string)clsProp.GetValue(clsEvento);
                        if (!String.IsNullOrEmpty(Valor) && String.IsNullOrEmpty(Destino))
                        {
                            clsProp.SetValue(clsEvento, Valor);
                        }
                    }
                    // From here on the stored instance, now filled in, is what gets updated and
                    // passed on.
                    clsDataEvento = clsEvento;
                }
                //Salvar o documento no banco
                if (IsNew == true)
                {
                    new clsDataEvent().funcInsert(clsDataEvento);
                }
                else
                {
                    new clsDataEvent().funcUpdate(clsDataEvento);
                }
                funcSaveEvtStatus(_clsFilial, clsDataEvento);
                // The list is fetched by the event key alone. An empty list skips the loop, so no
                // document is flagged or analysed.
                List<Document> clsDocs = funcGetDocList(clsDataEvento.Chave);
                // A cancel-type event sets 101 and canceled on each document with this key. Any
                // other event clears the canceled flag unless the document already has status 101,
                // and keeps a cancel-event mark set earlier.
                foreach (Document clsDoc in clsDocs)
                {
                    //Marcar o documento para saber que ele tem evento (Cancelamento, CCe, etc)
                    if (_clsDFeCodes.IsDocCancel(clsDataEvento.tpEvento))
                    {
                        clsDoc.Canceled = "X";
                        clsDoc.cStat = "101";
                        clsDoc.xMotivo = _clsDFeCodes.GetStatusDesc(clsDoc.Model, clsDoc.cStat);
                    }
                    else if (clsDoc.cStat != "101")
                    {
                        // A document already at 101 keeps its canceled flag even when a later
                        // non-cancel event arrives.
                        clsDoc.Canceled = "";
                    }
                    // HasCancelEvent is sticky: a cancel event sets it, and once it is "X" this
                    // loop never clears it.
                    if (_clsDFeCodes.IsEventCancel(clsDataEvento.tpEvento) || clsDoc.HasCancelEvent == "X")
                    {
                        clsDoc.HasCancelEvent = "X";
                    }
                    else
                    {
                        clsDoc.HasCancelEvent = "";
                    }
                    // Each document with the key is marked as having an event and written back
                    // before funcDocAnalizer sees it.
                    clsDoc.HasEvent = "X";
                    new clsDataDoc().funcUpdate(clsDoc);
                    //Processar Documento
                    funcDocAnalizer(clsDoc);
                }
                //Salvar documento em arquivo binario               
                if (!_Reload)
                {
                    funcSaveBinaryFileEvent(pXmlObject, clsDataEvento);
                }
                //Salvar documento na lista de nsus
                if (!_Reload)
                {
                    funcSaveEvtInNsuList(_clsFilial, clsDataEvento);
                }
                //Executar rotina da interface com sefaz
                if (!_Reload)
                {
                    funcTaskInterfaceEvent(clsDataEvento, 3);
                }
                //Contabilizar processamento
                if (clsDataEvento.Chave.Contains(_clsFilial.CNPJ))
                {
                    clsReturn.AddValue(new clsValue("CTeEventOut", "1"));
                }
                else
                {
                    clsReturn.AddValue(new clsValue("CTeEventInb", "1"));
                }
                if (pRetObject)
                {
                    clsReturn.AddValue(new clsValue("Object", clsDataEvento));
                }
                return clsReturn;
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers get any parsing or database
                // error directly.
                throw;
            }
        }
        /// <summary>
        /// Método que lê as informações do Resumo de Evento e grava na tabela de cabeçalho
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            string VarDateTime = String.Empty;
            Event clsEvent = new Event();
            clsEvent.Chave = _clsHelper.Get(pXmlDocument, "resEvento", "chCTe", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.NSUGov = pNSUGov;
            clsEvent.tpEvento = _clsHelper.Get(pXmlDocument, "resEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.nSeqEvento = _clsHelper.Get(pXmlDocument, "resEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            VarDateTime = _clsHelper.Get(pXmlDocument, "resEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.DtEmi = _clsHelper.funcGetData(VarDateTime);
            clsEvent.HrEmi = _clsHelper.funcGetHora(VarDateTime);
            clsEvent.xEvento = _clsHelper.Get(pXmlDocument, "resEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            VarDateTime = _clsHelper.Get(pXmlDocument, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.DtAut = _clsHelper.funcGetData(VarDateTime);
            clsEvent.HrAut = _clsHelper.funcGetHora(VarDateTime);
            clsEvent.Protc = _clsHelper.Get(pXmlDocument, "resEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.cStat = _clsHelper.Get(pXmlDocument, "resEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.xMotivo = _clsHelper.Get(pXmlDocument, "resEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.Cnpj = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            clsEvent.cOrgao = _clsHelper.Get(pXmlDocument, "resEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);
            // Branch lookup runs only when none was given. The candidates, in order, are the
            // branch of a stored document with this key, the CNPJ that funcGetCnpj takes from the
            // key, and the resEvento CNPJ (or the CPF when the CNPJ is empty). The result of
            // funcGetFilial is kept in _clsFilial.
            if (_clsFilial == null)
            {
                string VarCPJCFP = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
                if (String.IsNullOrEmpty(VarCPJCFP))
                {
                    VarCPJCFP = _clsHelper.Get(pXmlDocument, "resEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);
                }

                List<string> VarCNPJs = new List<string>();
                Document clsDocExists = funcGetDocument(clsEvent.Chave);
                if (clsDocExists != null)
                {
                    VarCNPJs.Add(clsDocExists.Filial);
                }
                VarCNPJs.Add(clsFunction.funcGetCnpj(clsEvent.Chave));
                VarCNPJs.Add(VarCPJCFP);
                _clsFilial = funcGetFilial(VarCNPJs);
            }
            // No matching branch gives null, which funcSaveXmlObj turns into the 888 warning.
            if (_clsFilial == null)
            {
                return null;
            }
            //Informações adicionais
            string VarToma = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(VarToma))
            {
                VarToma = _clsHelper.Get(pXmlDocument, "resEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            // Only for event type 610110 is the resEvento CNPJ/CPF passed on as the taker. Every
            // other type passes an empty string, which sends funcHandleDocKey to its first or last
            // branch.
            if (!clsEvent.tpEvento.Equals("610110")) //Prestação Desacordo
            {
                VarToma = string.Empty;
            }
            funcHandleDocKey(pclsChannel, pXmlDocument, clsEvent.Chave, VarToma);
            return clsEvent;
        }
        /// <summary>
        /// Builds a minimal Document holding the key, the authorization date and time from
        /// dhRecbto, and HasEvent "X". It hands this to the handler that clsXmlFactory picks for
        /// the key. An empty key, no branch or no handler means nothing is saved.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, XmlDocument pXmlDoc, string pDocKey, string pCnpjCpf)
        {
            if (String.IsNullOrEmpty(pDocKey))
            {
                return;
            }
            if (_clsFilial == null)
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
            string VarDateTime = _clsHelper.Get(pXmlDoc, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            clsDoc.DtAut = _clsHelper.funcGetData(VarDateTime);
            clsDoc.HrAut = _clsHelper.funcGetHora(VarDateTime);
            clsDoc.HasEvent = "X";
            // TomaID depends on the branch's role. If the branch CNPJ is in the key, the taker is
            // the event's CNPJ/CPF. If instead the event's CNPJ/CPF is in the key, the branch
            // itself is the taker. Otherwise TomaID stays unset. Example: the key contains the
            // branch CNPJ, the type is 610110 and the event CNPJ is X, so TomaID becomes X.
            if (pDocKey.Contains(_clsFilial.CNPJ))
            {
                clsDoc.TomaID = pCnpjCpf;
                clsXmlObject.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
            else if ((!String.IsNullOrEmpty(pCnpjCpf))&&(pDocKey.Contains(pCnpjCpf)))
            {
                //Porque o XML do Evento será salvo na empresa tomadora, e não na emitente
                clsDoc.TomaID = _clsFilial.CNPJ;
                clsXmlObject.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
            else
            {
                clsXmlObject.funcSaveDocKey(pDocKey, clsDoc, pclsChannel);
            }
        }
        #endregion Methods
    }
}
