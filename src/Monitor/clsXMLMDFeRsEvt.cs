/*
 * Stores an MDFe event read from a resEvento summary and updates the documents it refers to. The
 * flow matches the full event handler: funcReadHeader builds the event and resolves the branch,
 * and the event is merged with any stored copy and inserted or updated. Documents sharing the key
 * get their flags changed, and unless reloading, the file, the NSU list entry and the interface
 * task are saved. Values come from resEvento, and the reception time dhRecbto serves as the
 * authorization time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Monitor
{
    public class clsXMLMDFeRsEvt : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// With a null pFilial, funcReadHeader resolves the branch and stores it in _clsFilial.
        /// </summary>
        public clsXMLMDFeRsEvt(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        /// <summary>
        /// Throws, because this handler saves events, not document keys.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            bool isNew = false;

            try
            {
                Event _Event = funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                // A null event means no branch matched, so a warning is returned and nothing is
                // written.
                if (_Event == null)
                {
                    clsMessage varclsMessage = new clsMessage("W", "888", "Evento de MDFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    varclsReturnFunc.AddMessage(varclsMessage);

                    return varclsReturnFunc;
                }

                //Verifica se evento ja vem da interface configurada
                if ((pclsChannel != null) && !funcCheckInterfaceEvt(pclsChannel, _Event, 03))
                    return varclsReturnFunc;

                // A stored copy, when found, becomes the record and receives only the values it
                // lacks.
                Event _DBEvent = funcGetEvent(_Event);

                if (_DBEvent == null)
                {
                    isNew = true;
                }
                else
                {
                    // Regra para atualizar propriedades
                    foreach (var lvItem in typeof(Event).GetProperties())
                    {
                        // Each Event property is read as a string and copied only into an empty
                        // stored value, so stored non-empty values always win; for example, a
                        // stored xMotivo "A" stays "A" when the summary brings "B".
                        string lvProperty = (string)lvItem.GetValue(_Event);
                        string lvPropertyDB = (string)lvItem.GetValue(_DBEvent);

                        if (!string.IsNullOrEmpty(lvProperty) && string.IsNullOrEmpty(lvPropertyDB))
                        {
                            lvItem.SetValue(_DBEvent, lvProperty);
                        }
                    }

                    _Event = _DBEvent;
                }

                if (isNew)
                    new clsDataEvent().funcInsert(_Event);
                else
                    new clsDataEvent().funcUpdate(_Event);

                funcSaveEvtStatus(_clsFilial, _Event);
                // Every document row with this key gets the same flag updates.
                List<Document> lvListDoc = funcGetDocList(_Event.Chave);
                foreach (var lvDoc in lvListDoc) //OBS: Lista Pode Vir Vazia!!
                {
                    // A cancelling type sets status 101; any other type clears the Canceled flag
                    // unless the document already has status 101.
                    if (_clsDFeCodes.IsDocCancel(_Event.tpEvento))
                    {
                        lvDoc.Canceled = "X";
                        lvDoc.cStat = "101";
                        lvDoc.xMotivo = _clsDFeCodes.GetStatusDesc(lvDoc.Model, lvDoc.cStat);//monitor-100522-HMG-Arquitetura
                    }
                    else if (lvDoc.cStat != "101")
                        lvDoc.Canceled = "";

                    // A cancel event sets HasCancelEvent; otherwise an existing "X" is kept, so
                    // the flag never clears here.
                    if (_clsDFeCodes.IsEventCancel(_Event.tpEvento))
                        lvDoc.HasCancelEvent = "X";
                    else if (lvDoc.HasCancelEvent != "X")
                        lvDoc.HasCancelEvent = "";

                    // HasEvent is set for every event type before the row is saved and analysed.
                    lvDoc.HasEvent = "X";

                    new clsDataDoc().funcUpdate(lvDoc);
                    funcDocAnalizer(lvDoc);
                }

                // When reloading, only the database rows change; the file, the NSU list entry and
                // the interface task are not repeated.
                if (!_Reload)
                    funcSaveBinaryFileEvent(pXmlObject, _Event);

                if (!_Reload)
                    funcSaveEvtInNsuList(_clsFilial, _Event);

                if (!_Reload)
                    funcTaskInterfaceEvent(_Event, 03);

                // The event counts as outbound when the key contains the branch's CNPJ, and as
                // inbound otherwise.
                if (_Event.Chave.Contains(_clsFilial.CNPJ))
                    varclsReturnFunc.AddValue(new clsValue("MDFeEventOut", "1"));//-eventos de MDFe - out event
                else
                    varclsReturnFunc.AddValue(new clsValue("MDFeEventInb", "1"));//-eventos de MDFe - inb event


                if (pRetObject)
                {
                    varclsReturnFunc.AddValue(new clsValue("Object", _Event));
                }

                return varclsReturnFunc;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads every field from resEvento; unlike the full event, there is no fallback for
        /// xEvento or xJust, and xJust and xObs are searched anywhere in the document.
        /// Authorization date and time come from dhRecbto.
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            string lvDateTime = string.Empty;

            // Monta a classe Event
            Event _Event = new Event();
            _Event.Chave = _clsHelper.Get(pXmlDocument, "resEvento", "chMDFe", clsXmlHelper.enReturn.InnerTXT);
            _Event.NSUGov = pNSUGov;
            _Event.tpEvento = _clsHelper.Get(pXmlDocument, "resEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.nSeqEvento = _clsHelper.Get(pXmlDocument, "resEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            lvDateTime = _clsHelper.Get(pXmlDocument, "resEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.DtEmi = _clsHelper.funcGetData(lvDateTime);
            _Event.HrEmi = _clsHelper.funcGetHora(lvDateTime);
            _Event.xEvento = _clsHelper.Get(pXmlDocument, "resEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            _Event.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            lvDateTime = _clsHelper.Get(pXmlDocument, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            _Event.DtAut = _clsHelper.funcGetData(lvDateTime);
            _Event.HrAut = _clsHelper.funcGetHora(lvDateTime);
            _Event.Protc = _clsHelper.Get(pXmlDocument, "resEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            _Event.cStat = _clsHelper.Get(pXmlDocument, "resEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            _Event.xMotivo = _clsHelper.Get(pXmlDocument, "resEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            _Event.Cnpj = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            _Event.cOrgao = _clsHelper.Get(pXmlDocument, "resEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);

            // Verifica se a Filial é do Monitor
            string lvCnpjCpf = _clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);

            // Falls back to CPF when the summary has no CNPJ.
            if (string.IsNullOrEmpty(lvCnpjCpf))
                lvCnpjCpf = _clsHelper.Get(pXmlDocument, "resEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);

            //monitor-020321 carregamento da filial para clsXmlMDFeRsEvt
            if (_clsFilial == null)
            {
                // The branch candidates are the stored document's branch, the CNPJ taken from the
                // key and the author's id; no partner is saved or linked for summaries.
                List<string> lvListFilial = new List<string>();
                Document DocData = funcGetDocument(_Event.Chave);
                if (DocData != null)
                    lvListFilial.Add(DocData.Filial);
                lvListFilial.Add(clsFunction.funcGetCnpj(_Event.Chave));
                lvListFilial.Add(lvCnpjCpf);

                _clsFilial = funcGetFilial(lvListFilial);
            }

            // If the branch is still null after the lookup, the caller skips the event with a
            // warning.
            if (_clsFilial == null)
                return null;

            // Runs before the caller's channel check, so the referenced document is updated even
            // when the event itself is not saved.
            funcHandleDocKey(pclsChannel, pXmlDocument, _Event.Chave, lvCnpjCpf);

            return _Event;
        }

        /// <summary>
        /// Saves a partial Document with the key, dhRecbto as the authorization time and HasEvent,
        /// through the handler picked for the key. TomaID becomes the author's id for the branch's
        /// own keys, the branch CNPJ when the key contains a non-empty author id, and stays unset
        /// otherwise.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, XmlDocument pXmlDoc, string pDocKey, string pCnpjCpf)
        {
            if (string.IsNullOrEmpty(pDocKey)) return;

            if (_clsFilial == null) return;

            intXmlObject _XmlDoc = new clsXmlFactory().funcGetClassByKey(_clsFilial, _clsConfig, pDocKey, _Reload);
            if (_XmlDoc == null) return;

            // Atualiza a tabela DOC com as informações de Autorização
            Document _Doc = new Document();
            _Doc.Chave = pDocKey;

            string lvDateTime = _clsHelper.Get(pXmlDoc, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            _Doc.DtAut = _clsHelper.funcGetData(lvDateTime);
            _Doc.HrAut = _clsHelper.funcGetHora(lvDateTime);
            _Doc.HasEvent = "X";

            // Because the branch is checked first, a key that contains both ids is treated as the
            // branch's own.
            if (pDocKey.Contains(_clsFilial.CNPJ))
            {
                // Evento de saída
                // Muda o parametro da funcao de save e atualiza somente a DtAut e HrAut do DOC;
                _Doc.TomaID = pCnpjCpf;
                _XmlDoc.funcSaveDocKey(pDocKey, _Doc, pclsChannel);
            }
            else if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf))
            {
                // Indica que o evento é de RECEBIMENTO da nota foi emitida contra a filial
                // Insere o registro de DOC para ciencia da opreação na integração BI
                _Doc.TomaID = _clsFilial.CNPJ;
                _XmlDoc.funcSaveDocKey(pDocKey, _Doc, pclsChannel);
            }
            else
            {
                _XmlDoc.funcSaveDocKey(pDocKey, _Doc, pclsChannel);
            }

        }
    }
}
