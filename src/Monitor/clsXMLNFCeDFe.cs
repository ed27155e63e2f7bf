/*
 * Handles NFC-e summaries (resNFe) received from distribution. funcSaveXmlObj reads the summary
 * into a Document through funcReadHeader and merges it into any stored copy. It then inserts or
 * updates the row and schedules follow-up work such as storing the file, the NSU list, interface
 * tasks and the XML download. funcReadHeader fills fields from the resNFe tags and from fixed
 * positions of the access key, and it resolves the Filial when none was given. With _Reload set,
 * only the database save and funcDocAnalizer run. funcDownload and funcSaveDocKey return empty
 * results.
 */
using System;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Net.Http;

namespace Monitor
{
    public class clsXMLNFCeDFe : clsAbsXmlObject, intXmlObject
    {
        public clsXMLNFCeDFe(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            this._clsFilial = pFilial;
            this._clsConfig = pclsConfig;
            this._Reload = pReload;
        }
        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            // Returns an empty clsReturn with no messages, and does nothing with the key or
            // folder.
            clsReturn varclsReturnFunc = new clsReturn();
            return varclsReturnFunc;
        }
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            return new clsReturn();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            bool flagIsNew = false;
            try
            {
                Document pDocument = funcReadHeader(pXmlObject, pNSUGov);
                if (pDocument == null)
                {
                    // A null header means either no chNFe or no matching filial, and both are
                    // reported as this W/888 warning.
                    clsMessage varclsMessage = new clsMessage("W", "888", "Resumo de NFCe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    varclsReturnFunc.AddMessage(varclsMessage);
                    return varclsReturnFunc;
                }
                // A channel that fails funcCheckInterfaceDoc with code 3 ends the save with an
                // empty result and nothing stored.
                if (pclsChannel != null && !this.funcCheckInterfaceDoc(pclsChannel, pDocument, 3))
                {
                    return varclsReturnFunc;
                }
                Document pDocOld = new clsDataDoc().funcGetItemByKey(pDocument.Filial, pDocument.Chave);
                if (pDocOld == null)
                {
                    flagIsNew = true;
                }
                else
                {
                    // Merge rule: each non-empty value from the new summary overwrites the stored
                    // one, and empty or null values keep the stored one. Every Document property
                    // is cast to string here, so the merge needs all of them to be strings.
                    PropertyInfo[] xPropertyInfoList = typeof(Document).GetProperties();
                    foreach (PropertyInfo xPropertyInfo in xPropertyInfoList)
                    {
                        string vNewValue = (string)xPropertyInfo.GetValue(pDocument);
                        string vOldValue = (string)xPropertyInfo.GetValue(pDocOld);
                        if (!string.IsNullOrEmpty(vNewValue))
                        {
                            xPropertyInfo.SetValue(pDocOld, vNewValue);
                        }
                    }
                    pDocument = pDocOld;
                }
                // HasEvent is worked out on the merged document just before it is written.
                string xHasEvent = funcHasEvent(pDocument);
                pDocument.HasEvent = xHasEvent;
                if (flagIsNew)
                {
                    new clsDataDoc().funcInsert(pDocument);
                }
                else
                {
                    new clsDataDoc().funcUpdate(pDocument);
                }
                // On a reload the file, the NSU list and the interface task are skipped, because
                // they were produced on the first pass.
                if (!this._Reload)
                {
                    this.funcSaveBinaryFileDoc(pXmlObject, pDocument);
                }
                if (!this._Reload)
                {
                    this.funcSaveDocInNsuList(pDocument);
                }
                if (!this._Reload)
                {
                    this.funcTaskInterfaceDoc(pDocument, 3);
                }
                this.funcDocAnalizer(pDocument);
                // With no XML yet, an empty NFeDownAuto on the filial queues funcTaskDownloadXml
                // with 1, and any other value queues funcTaskCienciaDownload with 3.
                if (string.IsNullOrEmpty(pDocument.HasXml))
                {
                    if (string.IsNullOrEmpty(this._clsFilial.NFeDownAuto))
                    {
                        if (!this._Reload)
                        {
                            this.funcTaskDownloadXml(pDocument, 1);
                        }
                    }
                    else
                    {
                        if (!this._Reload)
                        {
                            this.funcTaskCienciaDownload(pDocument, 3);
                        }
                    }
                }
                // A key containing the filial's CNPJ counts as one outgoing NFC-e (NFCeDocOut),
                // and any other key counts as incoming (NFCeDocInb).
                if (pDocument.Chave.Contains(this._clsFilial.CNPJ))
                {
                    varclsReturnFunc.AddValue(new clsValue("NFCeDocOut", "1"));
                }
                else
                {
                    varclsReturnFunc.AddValue(new clsValue("NFCeDocInb", "1"));
                }
                if (pRetObject)
                {
                    // The saved, merged Document is returned under "Object" only when the caller
                    // asks for it.
                    varclsReturnFunc.AddValue(new clsValue("Object", pDocument));
                }
                return varclsReturnFunc;
            }
            catch (Exception err)
            {
                throw;
            }
        }
        private Monitor.Document funcReadHeader(XmlDocument pXmlDocument, string pNSUGov)
        {
            string varDhEv = string.Empty;
            bool varIsUpdFilial = false;
            Document varDocument = new Document();
            // Without chNFe inside resNFe, no document is built and null is returned.
            varDocument.Chave = this._clsHelper.Get(pXmlDocument, "resNFe", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varDocument.Chave))
            {
                return null;
            }
            varDocument.NSUGov = pNSUGov;
            varDocument.EmitID = this._clsHelper.Get(pXmlDocument, "resNFe", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varDocument.EmitID))
            {
                // A CPF is used as EmitID when the summary carries no CNPJ.
                varDocument.EmitID = this._clsHelper.Get(pXmlDocument, "resNFe", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            varDocument.EmitNome = this._clsHelper.Get(pXmlDocument, "resNFe", "xNome", clsXmlHelper.enReturn.InnerTXT);
            varDhEv = this._clsHelper.Get(pXmlDocument, "resNFe", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(varDhEv))
            {
                // dEmi, which has no time part, is used when dhEmi is missing.
                varDhEv = this._clsHelper.Get(pXmlDocument, "resNFe", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            varDocument.DtEmi = this._clsHelper.funcGetData(varDhEv);
            varDocument.HrEmi = this._clsHelper.funcGetHora(varDhEv);
            varDocument.TpDoc = this._clsHelper.Get(pXmlDocument, "resNFe", "tpNF", clsXmlHelper.enReturn.InnerTXT);
            // These are access-key positions: 0–1 cUF, 2–3 year, 4–5 month, 20–21 model, 22–24
            // series and 25–33 number. Converting through Int64 strips leading zeros, so
            // "000001234" becomes "1234" and "001" becomes "1". A non-numeric slice throws.
            varDocument.Num = varDocument.Chave.Substring(25, 9);
            varDocument.Num = Convert.ToInt64(varDocument.Num).ToString();
            varDocument.Serie = varDocument.Chave.Substring(22, 3);
            varDocument.Serie = Convert.ToInt64(varDocument.Serie).ToString();
            varDocument.cUF = varDocument.Chave.Substring(0, 2);
            varDocument.Ano = varDocument.Chave.Substring(2, 2);
            varDocument.Mes = varDocument.Chave.Substring(4, 2);
            varDocument.Model = varDocument.Chave.Substring(20, 2);
            varDocument.DVenc = this._clsHelper.Get(pXmlDocument, "resNFe", "dVenc", clsXmlHelper.enReturn.InnerTXT);
            // varDhEv is reused here to hold the vNF amount text before it is converted.
            varDhEv = this._clsHelper.Get(pXmlDocument, "resNFe", "vNF", clsXmlHelper.enReturn.InnerTXT);
            varDocument.Valor = this._clsHelper.funcGetValor(varDhEv);
            varDhEv = this._clsHelper.Get(pXmlDocument, "resNFe", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            varDocument.DtAut = this._clsHelper.funcGetData(varDhEv);
            varDocument.HrAut = this._clsHelper.funcGetHora(varDhEv);
            varDocument.Protc = this._clsHelper.Get(pXmlDocument, "resNFe", "nProt", clsXmlHelper.enReturn.InnerTXT);
            varDocument.cStat = this._clsHelper.Get(pXmlDocument, "resNFe", "cStat", clsXmlHelper.enReturn.InnerTXT);
            varDocument.xMotivo = this._clsHelper.Get(pXmlDocument, "resNFe", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            varDocument.FinNFe = this._clsHelper.Get(pXmlDocument, "resNFe", "finNFe", clsXmlHelper.enReturn.InnerTXT);
            string varcSitNFe = this._clsHelper.Get(pXmlDocument, "resNFe", "cSitNFe", clsXmlHelper.enReturn.InnerTXT);
            // cSitNFe 1 sets 100 and clears Canceled, 2 sets 110 and 3 sets 101 with Canceled "X";
            // any other value keeps the tag's cStat and leaves Canceled unset.
            if (varcSitNFe.Equals("1"))
            {
                varDocument.cStat = "100";
                varDocument.Canceled = "";
            }
            else if (varcSitNFe.Equals("2"))
            {
                varDocument.cStat = "110";
                varDocument.Canceled = "X";
            }
            else if (varcSitNFe.Equals("3"))
            {
                varDocument.cStat = "101";
                varDocument.Canceled = "X";
            }
            if (string.IsNullOrEmpty(varDocument.xMotivo))
            {
                // A missing reason is filled from the code table for this model and status.
                varDocument.xMotivo = this._clsDFeCodes.GetStatusDesc(varDocument.Model, varDocument.cStat);
            }
            // The partner is saved before the filial is known, and it is linked to the filial
            // further down.
            Partner varclsPartner = this.funcSavePartner(pXmlDocument, "resNFe", "");
            if (this._clsFilial == null)
            {
                // Candidate CNPJs are, in order, the filial of an existing document with this key,
                // the CNPJ inside the key, and the partner's ID. The filial found is kept in
                // _clsFilial for later calls on this instance.
                List<string> varFilialIDs = new List<string>();
                Document varDocEntrad = this.funcGetDocument(varDocument.Chave);
                if (varDocEntrad != null)
                {
                    varFilialIDs.Add(varDocEntrad.Filial);
                }
                varFilialIDs.Add(Monitor.clsFunction.funcGetCnpj(varDocument.Chave));
                if (varclsPartner != null)
                {
                    varFilialIDs.Add(varclsPartner.ID);
                }
                this._clsFilial = this.funcGetFilial(varFilialIDs);
                varIsUpdFilial = true;
            }
            if (_clsFilial == null)
            {
                // No matching registered filial means the summary is dropped.
                return null;
            }
            if (varIsUpdFilial)
            {
                // The partner-filial link is saved only when the filial was resolved in this call.
                this.funcSavePartnerFilial(varclsPartner);
            }
            varDocument.Filial = this._clsFilial.CNPJ;
            if (varDocument.Chave.Contains(varDocument.Filial))
            {
                // The filial's CNPJ inside the key marks the document as issued by the filial.
                varDocument.Emitida = "X";
            }
            // The filial is always recorded as the taker, whatever the direction.
            varDocument.TomaID = this._clsFilial.CNPJ;
            varDocument.TomaNome = this._clsFilial.Nome;
            return varDocument;
        }
    }
}
