/*
 * Processes one event-summary XML (resEvento) for a branch and its referenced fiscal document.
 * funcReadHeader parses the header into an Event and resolves the Filial when none was given. It
 * also has the key's document created through the XML object that clsXmlFactory picks for that
 * key. funcSaveXmlObj then merges the event with any stored copy, inserts or updates it and saves
 * its status. It flags each related document as having an event and maybe as cancelled, and,
 * unless reloading, stores the XML blob, the NSU-list entry and the outbound interface task. The
 * result reports whether the event counts as outgoing or inbound for the branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Monitor
{
    public class clsXMLNFCeRsEvt : clsAbsXmlObject, intXmlObject
    {
        /// <summary>
        /// pFilial may be null; funcReadHeader then resolves a branch and keeps it in _clsFilial
        /// for later calls on this instance. pReload true skips the blob, NSU-list and interface
        /// steps in funcSaveXmlObj.
        /// </summary>
        public clsXMLNFCeRsEvt(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            this._clsFilial = pFilial;
            this._clsConfig = pclsConfig;
            this._Reload = pReload;
        }

        /// <summary>
        /// An event summary has no document of its own to create by key, so this entry point is
        /// refused.
        /// </summary>
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            throw new NotSupportedException();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn _clsReturn = new clsReturn();
            bool vrIF_Event_New = false;

            try
            {
                Event varclsPorEvento = this.funcReadHeader(pclsChannel, pXmlObject, pNSUGov);
                // Null means no registered branch matched; a warning with code 888 is returned and
                // nothing is stored for the event.
                if (varclsPorEvento == null)
                {
                    clsMessage varclsMessage = new clsMessage("W", "888", "Evento de NFCe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    _clsReturn.AddMessage(varclsMessage);
                    return _clsReturn;
                }

                /* Verifica se a Interface esta configurada para Gerar o documento de saída / Pasta ou FTP */
                if (pclsChannel != null && funcCheckInterfaceEvt(pclsChannel, varclsPorEvento, (int)enumInterfaceEvt.OUT) == false)
                    return _clsReturn;

                // Reached only when the channel is null or its interface check passed; a failed
                // check returns an empty result, although funcReadHeader has already saved the
                // document key. funcGetEvent's result decides whether the event is new.
                Event varclsPorEventoDB = this.funcGetEvent(varclsPorEvento);
                if (varclsPorEventoDB == null)
                {
                    vrIF_Event_New = true;
                }
                else
                {
                    /* Clonando como se fosse um MemoryCopy */
                    foreach (System.Reflection.PropertyInfo varForOutRaiz in typeof(Event).GetProperties())
                    {
                        // Stored values win and only gaps are filled: a stored xJust of "" with a
                        // parsed "abc" becomes "abc", while a stored cStat of "135" stays "135"
                        // even if the XML says "136". The cast assumes every public property of
                        // Event holds a string; any other non-null value throws
                        // InvalidCastException.
                        string varHnvColunaRaiz = (string)varForOutRaiz.GetValue(varclsPorEvento);
                        string varHnvColunaDB = (string)varForOutRaiz.GetValue(varclsPorEventoDB);

                        if (!string.IsNullOrEmpty(varHnvColunaRaiz) && string.IsNullOrEmpty(varHnvColunaDB))
                            varForOutRaiz.SetValue(varclsPorEventoDB, varHnvColunaRaiz);
                    }

                    // The merged stored object becomes the working event, so the update below
                    // writes the stored row with its gaps filled.
                    varclsPorEvento = varclsPorEventoDB;
                }

                if (vrIF_Event_New == true)
                    new clsDataEvent().funcInsert(varclsPorEvento);
                else
                    new clsDataEvent().funcUpdate(varclsPorEvento);

                // Runs after the insert or update, so the status is saved for an event that exists
                // in storage.
                this.funcSaveEvtStatus(this._clsFilial, varclsPorEvento);

                /**************************************/
                /* Trata o documento fiscal referente */
                /**************************************/
                foreach (Document varclsPorDocumento in this.funcGetDocList(varclsPorEvento.Chave))
                {
                    // A cancelling event type forces status 101 with its description for the
                    // document's model. Any other type clears the Canceled flag unless the document
                    // already carries the cancelled status 101.
                    if (this._clsDFeCodes.IsDocCancel(varclsPorEvento.tpEvento))
                    {
                        varclsPorDocumento.Canceled = "X";

                        varclsPorDocumento.cStat = "101";
                        varclsPorDocumento.xMotivo = this._clsDFeCodes.GetStatusDesc(varclsPorDocumento.Model, varclsPorDocumento.cStat);
                    }
                    else if (varclsPorDocumento.cStat != "101")
                        varclsPorDocumento.Canceled = "";

                    // Once a document has HasCancelEvent "X", it keeps it; an event that does not
                    // cancel only turns other values into "".
                    if (this._clsDFeCodes.IsEventCancel(varclsPorEvento.tpEvento) == true)
                        varclsPorDocumento.HasCancelEvent = "X";
                    else if (varclsPorDocumento.HasCancelEvent != "X")
                        varclsPorDocumento.HasCancelEvent = "";

                    // Each document is marked as having an event and stored before funcDocAnalizer
                    // sees it, so the analysis works on the updated flags.
                    varclsPorDocumento.HasEvent = "X";

                    new clsDataDoc().funcUpdate(varclsPorDocumento);

                    this.funcDocAnalizer(varclsPorDocumento);
                }

                /*********************/
                /* Salva o Blob Xml  */
                /*********************/
                if (this._Reload == false)
                    this.funcSaveBinaryFileEvent(pXmlObject, varclsPorEvento);

                /********************/
                /* Em Lista de Notas*/
                /********************/
                if (this._Reload == false)
                    this.funcSaveEvtInNsuList(this._clsFilial, varclsPorEvento);

                /**************/
                /* Integração */
                /**************/
                if (this._Reload == false)
                    this.funcTaskInterfaceEvent(varclsPorEvento, (int)enumInterfaceEvt.OUT);

                // A key that contains the branch CNPJ counts as an outgoing event (NFCeEventOut),
                // any other as inbound (NFCeEventInb), each with the value "1".
                if (varclsPorEvento.Chave.Contains(this._clsFilial.CNPJ))
                    _clsReturn.AddValue(new clsValue("NFCeEventOut", "1"));
                else
                    _clsReturn.AddValue(new clsValue("NFCeEventInb", "1"));

                // The event object itself is added only on request, after the counters.
                if (pRetObject)
                    _clsReturn.AddValue(new clsValue("Object", varclsPorEvento));

                return _clsReturn;
            }
            catch (System.Exception)
            {
                // Rethrows unchanged; steps that already ran, such as the event insert, are not
                // undone.
                throw;
            }
        }

        /// <summary>
        /// Rotina responsável por realizar a leitura do cabeçalho de um resumo de evento
        /// </summary>
        private Event funcReadHeader(Channel pclsChannel, XmlDocument pXmlDocument, string pNSUGov)
        {
            string varStringVar = string.Empty;
            Event varclsPorEvento = new Event();

            varclsPorEvento.Chave = this._clsHelper.Get(pXmlDocument, "resEvento", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.NSUGov = pNSUGov;
            varclsPorEvento.tpEvento = this._clsHelper.Get(pXmlDocument, "resEvento", "tpEvento", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.nSeqEvento = this._clsHelper.Get(pXmlDocument, "resEvento", "nSeqEvento", clsXmlHelper.enReturn.InnerTXT);

            varStringVar = this._clsHelper.Get(pXmlDocument, "resEvento", "dhEvento", clsXmlHelper.enReturn.InnerTXT);
            // Date and time both come from the same dhEvento text, split by the helper.
            varclsPorEvento.DtEmi = this._clsHelper.funcGetData(varStringVar);
            varclsPorEvento.HrEmi = this._clsHelper.funcGetHora(varStringVar);

            varclsPorEvento.xEvento = this._clsHelper.Get(pXmlDocument, "", "xEvento", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.xJust = this._clsHelper.Get(pXmlDocument, "", "xJust", clsXmlHelper.enReturn.InnerTXT);

            varclsPorEvento.xObs = this._clsHelper.Get(pXmlDocument, "", "xObs", clsXmlHelper.enReturn.InnerTXT);

            varStringVar = this._clsHelper.Get(pXmlDocument, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.DtAut = this._clsHelper.funcGetData(varStringVar);
            varclsPorEvento.HrAut = this._clsHelper.funcGetHora(varStringVar);
            varclsPorEvento.Protc = this._clsHelper.Get(pXmlDocument, "resEvento", "nProt", clsXmlHelper.enReturn.InnerTXT);

            varclsPorEvento.cStat = this._clsHelper.Get(pXmlDocument, "resEvento", "cStat", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.xMotivo = this._clsHelper.Get(pXmlDocument, "resEvento", "xMotivo", clsXmlHelper.enReturn.InnerTXT);

            varclsPorEvento.Cnpj = this._clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            varclsPorEvento.cOrgao = this._clsHelper.Get(pXmlDocument, "resEvento", "cOrgao", clsXmlHelper.enReturn.InnerTXT);

            // The partner identifier is the CNPJ of the summary, or its CPF when no CNPJ is found.
            string varCnpjCpfPartner = this._clsHelper.Get(pXmlDocument, "resEvento", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varCnpjCpfPartner))
                varCnpjCpfPartner = this._clsHelper.Get(pXmlDocument, "resEvento", "CPF", clsXmlHelper.enReturn.InnerTXT);

            // Only when no branch was given, candidates are collected in this order: the stored
            // document's Filial, the CNPJ taken from the key, then the partner CNPJ/CPF, which may
            // be empty. funcGetFilial decides which one is used.
            if (this._clsFilial == null)
            {
                List<string> varLstCnpjCpf = new List<string>();

                Document varclsPorDocumento = this.funcGetDocument(varclsPorEvento.Chave);

                if (varclsPorDocumento != null)
                    varLstCnpjCpf.Add(varclsPorDocumento.Filial);

                // Added even when no stored document exists, so the key itself can still identify
                // the branch.
                varLstCnpjCpf.Add(clsFunction.funcGetCnpj(varclsPorEvento.Chave));
                varLstCnpjCpf.Add(varCnpjCpfPartner); //Buscando o CPF/CNPJ do Request

                this._clsFilial = this.funcGetFilial(varLstCnpjCpf);
            }

            //permite avançar se a Filial estiver localizado entre uma das Filiais Cadastradas.
            if (this._clsFilial == null)
                return null;

            /* Adiciona o CPF/CNPJ apenas para os eventos abaixo. Outros eventos poderam vir a se enquadrar também, levando em conta que pode se tratar de outros órgaos */
            /* 210200 → Confirmação da Operação
            * 210210 → Ciência da Operação
            * 210220 → Desconhecimento da Operação
            * 210240 → Operação não realizada
            */
            if (!varclsPorEvento.tpEvento.Equals("210210") &&
                !varclsPorEvento.tpEvento.Equals("210200") &&
                !varclsPorEvento.tpEvento.Equals("210240") &&
                !varclsPorEvento.tpEvento.Equals("210220"))
            {
                // For any tpEvento outside that list, the partner is cleared, so funcHandleDocKey
                // sets TomaID from it only for the four listed events. A null tpEvento throws at
                // the first Equals call.
                varCnpjCpfPartner = string.Empty;
            }

            /* Trata as chaves de acesso encontradas */
            this.funcHandleDocKey(pclsChannel, pXmlDocument, varclsPorEvento.Chave, varCnpjCpfPartner);

            // By now the referenced document key has already been handled, even if the caller
            // later stops at the interface check.
            return varclsPorEvento;
        }

        /// <summary>
        /// Trata as chaves de acesso encontradas e cria o documento fiscal no banco de dados.
        /// </summary>
        private void funcHandleDocKey(Channel pclsChannel, XmlDocument pXmlDoc, string pDocKey, string pCnpjCpf)
        {
            // Nothing is created without a key or a branch, or when the factory has no XML class
            // for this key.
            if (string.IsNullOrEmpty(pDocKey))
                return;

            if (this._clsFilial == null)
                return;

            intXmlObject intXmlObject = new clsXmlFactory().funcGetClassByKey(this._clsFilial, this._clsConfig, pDocKey, this._Reload);
            if (intXmlObject == null)
                return;

            Document varclsPorDocumento = new Document();
            varclsPorDocumento.Chave = pDocKey;

            // The summary's receipt time dhRecbto becomes the document's authorization date and
            // time.
            string varDate = this._clsHelper.Get(pXmlDoc, "resEvento", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);

            varclsPorDocumento.DtAut = this._clsHelper.funcGetData(varDate);
            varclsPorDocumento.HrAut = this._clsHelper.funcGetHora(varDate);
            varclsPorDocumento.HasEvent = "X";

            //trata o CNPJ/CPF quando esse estiver implicitamente no XML
            if (pDocKey.Contains(this._clsFilial.CNPJ))
            {
                // If the key contains the branch CNPJ, the branch is the issuer and the partner
                // becomes TomaID, possibly empty. If instead it contains the partner, the branch
                // CNPJ becomes TomaID: with branch A and partner B in the key, TomaID is A.
                varclsPorDocumento.TomaID = pCnpjCpf;
                intXmlObject.funcSaveDocKey(pDocKey, varclsPorDocumento, pclsChannel);
            }
            else if (!string.IsNullOrEmpty(pCnpjCpf) && pDocKey.Contains(pCnpjCpf))
            {
                varclsPorDocumento.TomaID = this._clsFilial.CNPJ;
                intXmlObject.funcSaveDocKey(pDocKey, varclsPorDocumento, pclsChannel);
            }
            else
                intXmlObject.funcSaveDocKey(pDocKey, varclsPorDocumento, pclsChannel);
        }
    }
}
