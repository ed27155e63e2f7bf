/*
 * Turns an NF-e summary (resNFe) into a Document header and saves it for the resolved branch.
 * funcSaveXmlObj calls funcReadHeader, which parses the summary, derives number, series, state,
 * year, month and model from the access key, and maps cSitNFe to a status. It also finds the
 * branch when none was given. The result is checked against the channel, merged over any stored
 * row, inserted or updated, and analysed. Without the reload flag it also stores the binary file,
 * the NSU entry and an interface task, plus a download task when no full XML is on record.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Monitor
{
    public class clsXMLNFeDFe : clsAbsXmlObject, intXmlObject
    {
        #region Constructors
        public clsXMLNFeDFe(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }
        #endregion Constructors
        #region Methods
        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            clsReturn clsReturn = new clsReturn();
            
            return clsReturn;
        }
        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            return new clsReturn();
        }
        /// <summary>
        /// Returns a 888 warning when the summary has no key or no branch, and an empty clsReturn
        /// when the channel refuses it. Otherwise it returns an NFeDocOut or NFeDocInb counter,
        /// plus the Document under "Object" when pRetObject is set.
        /// </summary>
        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            clsReturn clsReturn = new clsReturn();
            Boolean IsNew = false;
            try
            {
                Document clsDataDocument = funcReadHeader(pXmlObject, pNSUGov);
                //Verificar se este documento já existe no banco
                Document clsDocument = null;
                if (clsDataDocument == null)
                {
                    clsMessage clsMess = new clsMessage("W", "888", "Resumo de NFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    clsReturn.AddMessage(clsMess);
                    return clsReturn;
                }
                if (pclsChannel != null)
                {
                    if (!funcCheckInterfaceDoc(pclsChannel, clsDataDocument, 3))
                    {
                        return clsReturn;
                    }
                }
                // The stored row is looked up by the branch CNPJ set in funcReadHeader together
                // with the key.
                clsDocument = new clsDataDoc().funcGetItemByKey(clsDataDocument.Filial, clsDataDocument.Chave);
                if (clsDocument == null)
                {
                    //Se não existir, então ele realmente é novo para este cliente, gravar no BD
                    IsNew = true;
                }
                else
                {
                    // Merge rule: the summary wins. Every non-empty value overwrites the stored
                    // one, and empty ones leave it alone. Example: stored cStat "100" and summary
                    // cSitNFe 3 (giving "101") makes the stored row "101". Fields the summary
                    // never fills, such as HasXml, keep their stored value.
                    foreach (PropertyInfo clsProp in typeof(Document).GetProperties())
                    {
                        string Valor = (string)clsProp.GetValue(clsDataDocument);
                        string Destino = (string)clsProp.GetValue(clsDocument);
                        if (!String.IsNullOrEmpty(Valor))
                        {
                            clsProp.SetValue(clsDocument, Valor);
                        }                       
                    }
                    clsDataDocument = clsDocument;
                }

                //Verificar se o XML tem eventos
                string hasEvent = funcHasEvent(clsDataDocument);
                // HasEvent is recomputed after the merge, so it replaces whatever the stored row
                // or the summary held.
                clsDataDocument.HasEvent = hasEvent;
                //Salvar o documento no banco
                if (IsNew == true)
                {
                    new clsDataDoc().funcInsert(clsDataDocument);
                }
                else
                {
                    new clsDataDoc().funcUpdate(clsDataDocument);
                }
                //Salvar documento em arquivo binario               
                if (!_Reload)
                {
                    funcSaveBinaryFileDoc(pXmlObject, clsDataDocument);
                }
                //Salvar documento na lista de nsus
                if (!_Reload)
                {
                    funcSaveDocInNsuList(clsDataDocument);
                }
                //Executar rotina da interface com sefaz
                if (!_Reload)
                {
                    funcTaskInterfaceDoc(clsDataDocument, 3);
                }
                //Executar rotina de analise do documento
                funcDocAnalizer(clsDataDocument);
                //Executar rotina de download do xml
                if (String.IsNullOrEmpty(clsDataDocument.HasXml))
                {
                    if (String.IsNullOrEmpty(_clsFilial.NFeDownAuto))
                    {
                        if (!_Reload)
                        {
                            funcTaskDownloadXml(clsDataDocument, 1);//Alta
                        }
                    }
                    else
                    {
                        if (!_Reload)
                        {
                            funcTaskCienciaDownload(clsDataDocument, 3);//Baixa
                        }                        
                    }
                }
                //Contabilizar processamento
                if (clsDataDocument.Chave.Contains(_clsFilial.CNPJ))
                {
                    clsReturn.AddValue(new clsValue("NFeDocOut", "1"));
                }
                else
                {
                    clsReturn.AddValue(new clsValue("NFeDocInb", "1"));
                }
                if (pRetObject)
                {
                    clsReturn.AddValue(new clsValue("Object", clsDataDocument));
                }
                return clsReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Método que lê as informações do Resumo de NFe e grava na tabela de cabeçalho
        /// </summary>
        private Document funcReadHeader(XmlDocument pXmlDocument, string pNSUGov)
        {
            string VarDateTime = String.Empty;
            bool IsNewPartner = false;
            Document clsDocument = new Document();
            clsDocument.Chave = _clsHelper.Get(pXmlDocument, "resNFe", "chNFe", clsXmlHelper.enReturn.InnerTXT);
            // Without a key the summary is dropped before any partner or branch work, and the
            // caller reports it as belonging to no branch.
            if (String.IsNullOrEmpty(clsDocument.Chave))
            {
                return null;
            }
            clsDocument.NSUGov = pNSUGov;
            clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "resNFe", "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(clsDocument.EmitID))
            {
                clsDocument.EmitID = _clsHelper.Get(pXmlDocument, "resNFe", "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.EmitNome = _clsHelper.Get(pXmlDocument, "resNFe", "xNome", clsXmlHelper.enReturn.InnerTXT);
            VarDateTime = _clsHelper.Get(pXmlDocument, "resNFe", "dhEmi", clsXmlHelper.enReturn.InnerTXT);
            if (String.IsNullOrEmpty(VarDateTime))
            {
                VarDateTime = _clsHelper.Get(pXmlDocument, "resNFe", "dEmi", clsXmlHelper.enReturn.InnerTXT);
            }
            clsDocument.DtEmi = _clsHelper.funcGetData(VarDateTime);
            clsDocument.HrEmi = _clsHelper.funcGetHora(VarDateTime);
            clsDocument.TpDoc = _clsHelper.Get(pXmlDocument, "resNFe", "tpNF", clsXmlHelper.enReturn.InnerTXT);
            // The fixed offsets follow the 44-digit NF-e access key: 0-1 state, 2-3 year, 4-5
            // month, 20-21 model, 22-24 series, 25-33 number. Number and series pass through
            // Convert.ToInt64 to drop leading zeros, e.g. "000001234" gives "1234" and "001" gives
            // "1". A key shorter than 34 characters makes Substring throw here.
            clsDocument.Num = clsDocument.Chave.Substring(25, 9);
            clsDocument.Num = Convert.ToInt64(clsDocument.Num).ToString();
            clsDocument.Serie = clsDocument.Chave.Substring(22, 3);
            clsDocument.Serie = Convert.ToInt64(clsDocument.Serie).ToString();
            clsDocument.cUF = clsDocument.Chave.Substring(0, 2);
            clsDocument.Ano = clsDocument.Chave.Substring(2, 2);
            clsDocument.Mes = clsDocument.Chave.Substring(4, 2);
            clsDocument.Model = clsDocument.Chave.Substring(20, 2);
            clsDocument.DVenc = _clsHelper.Get(pXmlDocument, "resNFe", "dVenc", clsXmlHelper.enReturn.InnerTXT);
            // VarDateTime is reused here to hold the amount text, which funcGetValor converts.
            VarDateTime = _clsHelper.Get(pXmlDocument, "resNFe", "vNF", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.Valor = _clsHelper.funcGetValor(VarDateTime);
            VarDateTime = _clsHelper.Get(pXmlDocument, "resNFe", "dhRecbto", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.DtAut = _clsHelper.funcGetData(VarDateTime);
            clsDocument.HrAut = _clsHelper.funcGetHora(VarDateTime);
            clsDocument.Protc = _clsHelper.Get(pXmlDocument, "resNFe", "nProt", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.cStat = _clsHelper.Get(pXmlDocument, "resNFe", "cStat", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.xMotivo = _clsHelper.Get(pXmlDocument, "resNFe", "xMotivo", clsXmlHelper.enReturn.InnerTXT);
            clsDocument.FinNFe = _clsHelper.Get(pXmlDocument, "resNFe", "finNFe", clsXmlHelper.enReturn.InnerTXT);
            // cSitNFe overrides the cStat read above. 1 gives 100 and not canceled, 2 gives 110
            // and canceled, 3 gives 101 and canceled. Any other value keeps the XML cStat and
            // leaves Canceled unset.
            string VarTemp = _clsHelper.Get(pXmlDocument, "resNFe", "cSitNFe", clsXmlHelper.enReturn.InnerTXT);
            if (VarTemp.Equals("1"))
            {
                clsDocument.cStat = "100";
                clsDocument.Canceled = "";
            }
            else if (VarTemp.Equals("2"))
            {
                clsDocument.cStat = "110";
                clsDocument.Canceled = "X";
            }
            else if (VarTemp.Equals("3"))
            {
                clsDocument.cStat = "101";
                clsDocument.Canceled = "X";
            }
            // The description is derived from model and final status only when the summary had no
            // xMotivo. Example: cSitNFe 3 with no xMotivo gives the description for 101.
            if (String.IsNullOrEmpty(clsDocument.xMotivo))
            {
                clsDocument.xMotivo = _clsDFeCodes.GetStatusDesc(clsDocument.Model, clsDocument.cStat);
            }

            //######################################################
            //Salvar parceiro
            Partner clsPartner = funcSavePartner(pXmlDocument, "resNFe", "");
            //######################################################
            if (_clsFilial == null)
            {
                List<string> VarCNPJs = new List<string>();
                Document clsDocExists = funcGetDocument(clsDocument.Chave);
                if (clsDocExists != null)
                {
                    VarCNPJs.Add(clsDocExists.Filial);
                }
                VarCNPJs.Add(clsFunction.funcGetCnpj(clsDocument.Chave));
                if (clsPartner != null)
                {
                    VarCNPJs.Add(clsPartner.ID);
                }
                _clsFilial = funcGetFilial(VarCNPJs);
                IsNewPartner = true;
            }
            if (_clsFilial == null)
            {
                return null;
            }
            if (IsNewPartner)
            {
                funcSavePartnerFilial(clsPartner);
            }
            // TomaID and TomaNome are always set to the branch itself. Emitida is set only when
            // the branch CNPJ is in the key and is otherwise left unset, so a stored value
            // survives the merge.
            clsDocument.Filial = _clsFilial.CNPJ;

            if (clsDocument.Chave.Contains(clsDocument.Filial))
            {
               clsDocument.Emitida = "X";
            }

            clsDocument.TomaID = _clsFilial.CNPJ;
            clsDocument.TomaNome = _clsFilial.Nome;
           
            return clsDocument;
        }       
        #endregion Methods
    }
}
