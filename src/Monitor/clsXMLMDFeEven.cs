/*
 * Stores an MDFe event read from a full event XML and updates the documents it refers to.
 * funcSaveXmlObj gets the event from funcReadHeader, which also resolves the branch when none was
 * given and updates the referenced document's authorization data. It then merges the event with
 * any stored copy, inserts or updates it, and updates flags on each document with the same key.
 * Unless reloading, it also saves the file, the NSU list entry and the interface task. The
 * returned values count the event as outbound or inbound for the branch.
 */
using FluentFTP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Monitor
{
    public class clsXMLMDFeEven : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// pFilial may be null; funcReadHeader then looks up the branch from the XML and keeps it
        /// in _clsFilial.
        /// </summary>
        public clsXMLMDFeEven(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        /// <summary>
        /// This event handler does not offer document-key saving, so calling it throws.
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
                // Null means no registered branch could be matched, so nothing is stored and a
                // warning is returned.
                if (_Event == null)
                {
                    clsMessage varclsMessage = new clsMessage("W", "888", "Evento de MDFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    varclsReturnFunc.AddMessage(varclsMessage);

                    return varclsReturnFunc;
                }

                //Verifica se evento ja vem da interface configurada
                if ((pclsChannel != null) && !funcCheckInterfaceEvt(pclsChannel, _Event, 03))
                    return varclsReturnFunc;

                // When a stored copy exists, it is kept as the record and only its empty
                // properties are filled from the incoming event.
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
                        // Every public property of Event is read as a string. For example, a
                        // stored Protc that is empty takes the incoming "P", while a stored cStat
                        // "A" is kept when "B" comes in.
                        string lvProperty = (string)lvItem.GetValue(_Event);
                        string lvPropertyDB = (string)lvItem.GetValue(_DBEvent);

                        if (!string.IsNullOrEmpty(lvProperty) && string.IsNullOrEmpty(lvPropertyDB))
                        {
                            lvItem.SetValue(_DBEvent, lvProperty);
                        }
                    }

                    // Continues with the stored object so that the update writes the merged
                    // values.
                    _Event = _DBEvent;
                }

                if (isNew)
                    new clsDataEvent().funcInsert(_Event);
                else
                    new clsDataEvent().funcUpdate(_Event);

                funcSaveEvtStatus(_clsFilial, _Event);
                // Every document row with the event's key gets the same flag changes.
                List<Document> lvListDoc = funcGetDocList(_Event.Chave);
                foreach (var lvDoc in lvListDoc) //OBS: Lista Pode Vir Vazia!!
                {
                    // A cancelling event type forces status 101 and clears nothing else; any other
                    // type clears the Canceled flag only when the document is not at status 101.
                    if (_clsDFeCodes.IsDocCancel(_Event.tpEvento))
                    {
                        lvDoc.Canceled = "X";
                        lvDoc.cStat = "101";
                        lvDoc.xMotivo = _clsDFeCodes.GetStatusDesc(lvDoc.Model, lvDoc.cStat);//monitor-100522-HMG-Arquitetura
                    }
                    else if (lvDoc.cStat != "101")
                        lvDoc.Canceled = "";

                    // HasCancelEvent is sticky: once it is "X", a later event of another type
                    // keeps it.
                    if (_clsDFeCodes.IsEventCancel(_Event.tpEvento))
                        lvDoc.HasCancelEvent = "X";
                    else if (lvDoc.HasCancelEvent != "X")
                        lvDoc.HasCancelEvent = "";

                    // Any event, cancelling or not, marks the document as having events before it
                    // is saved and re-analysed.
                    lvDoc.HasEvent = "X";

                    new clsDataDoc().funcUpdate(lvDoc);
                    funcDocAnalizer(lvDoc);
                }

                // Reload runs update only the database; the event file, the NSU list entry and the
                // interface task are skipped.
                if (!_Reload)
                    funcSaveBinaryFileEvent(pXmlObject, _Event);

                if (!_Reload)
                    funcSaveEvtInNsuList(_clsFilial, _Event);

                if (!_Reload)
                    funcTaskInterfaceEvent(_Event, 03);

                // The event counts as outbound when the key contains the branch's CNPJ and as
                // inbound otherwise; with pRetObject the event itself is also returned under
                // "Object".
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
        /// Fills an Event from infEvento, falling back from xEvento to descEvento and from xJust to
        /// xCorrecao anywhere in the document. Emission date and time are split from dhEvento, and
        /// authorization date and time from dhRegEvento. Returns null when no branch is known or
        /// found.
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            bool lvIsNewFilial = false;
            string lvDateTime = string.Empty;

            // Monta a classe Event
            Event _Event = new Event();
            _Event.Chave = _clsHelper.Get(pXmlDocument, "infEvento", "chMDFe", clsXmlHelper.enReturn.InnerTXT);
            _Event.NSUGov = pNSUGov;
            _Event.tpEvento = _clsHelper.Get(pXmlDocument, "infEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.nSeqEvento = _clsHelper.Get(pXmlDocument, "infEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);
            lvDateTime = _clsHelper.Get(pXmlDocument, "infEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.DtEmi = _clsHelper.funcGetData(lvDateTime);
            _Event.HrEmi = _clsHelper.funcGetHora(lvDateTime);
            _Event.xEvento = _clsHelper.Get(pXmlDocument, "infEvento", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(_Event.xEvento))
                _Event.xEvento = _clsHelper.Get(pXmlDocument, "", "descEvento", clsXmlHelper.enReturn.InnerTXT);

            _Event.xJust = _clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(_Event.xJust))
                _Event.xJust = _clsHelper.Get(pXmlDocument, "", "xCorrecao", clsXmlHelper.enReturn.InnerTXT);

            _Event.xObs = _clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);
            lvDateTime = _clsHelper.Get(pXmlDocument, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            _Event.DtAut = _clsHelper.funcGetData(lvDateTime);
            _Event.HrAut = _clsHelper.funcGetHora(lvDateTime);
            _Event.Protc = _clsHelper.Get(pXmlDocument, "infEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);
            _Event.cStat = _clsHelper.Get(pXmlDocument, "infEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            _Event.xMotivo = _clsHelper.Get(pXmlDocument, "infEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            _Event.Cnpj = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            _Event.cOrgao = _clsHelper.Get(pXmlDocument, "infEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);

            // Verifica se a Filial é do Monitor
            Partner pclsPartner = funcSavePartner(pXmlDocument, "X509Data", "");
            // The author's id is CNPJ, or CPF when CNPJ is empty.
            string lvCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);

            if (string.IsNullOrEmpty(lvCnpjCpf))
                lvCnpjCpf = _clsHelper.Get(pXmlDocument, "infEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);

            //monitor-020321 carregamento da filial para clsXmlMDFeEvent
            if (_clsFilial == null)
            {
                // The branch candidates, in order, are the branch of the stored document with this
                // key, the CNPJ taken from the key, the author's id, and the id of the partner
                // saved from X509Data when there is one; funcGetFilial picks from them.
                List<string> lvListFilial = new List<string>();
                Document DocData = funcGetDocument(_Event.Chave);
                if (DocData != null)
                    lvListFilial.Add(DocData.Filial);
                lvListFilial.Add(clsFunction.funcGetCnpj(_Event.Chave));
                lvListFilial.Add(lvCnpjCpf);
                if (pclsPartner != null)
                    lvListFilial.Add(pclsPartner.ID);

                _clsFilial = funcGetFilial(lvListFilial);
                // Marks the branch as found here, so the partner is linked to it only in that
                // case.
                lvIsNewFilial = true;
            }

            if (_clsFilial == null)
                return null;

            if (lvIsNewFilial)
                funcSavePartnerFilial(pclsPartner);

            // Runs before returning, so the referenced document's authorization data is stored
            // even when the caller's later checks stop the event save.
            funcHandleDocKey(pclsChannel, pXmlDocument, _Event.Chave, lvCnpjCpf);
            return _Event;
        }
        /// <summary>
        /// Builds a partial Document with the key, the authorization date and time from dhRegEvento
        /// and HasEvent, then saves it through the handler the factory picks for the key. TomaID is
        /// the author's id when the key contains the branch CNPJ, the branch CNPJ when the key
        /// contains a non-empty author id, and unset otherwise. Returns without saving on an empty
        /// key, no branch or no handler.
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

            string lvDateTime = _clsHelper.Get(pXmlDoc, "infEvento", "dhRegEvento", clsXmlHelper.enReturn.InnerTXT);
            _Doc.DtAut = _clsHelper.funcGetData(lvDateTime);
            _Doc.HrAut = _clsHelper.funcGetHora(lvDateTime);
            _Doc.HasEvent = "X";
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
