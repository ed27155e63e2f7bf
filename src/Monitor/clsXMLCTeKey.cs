/*
 * Turns the key data of a received CTe into a stored Document row. funcSaveDocKey records the link
 * to the root key and builds the Document in funcReadHeader from the access key and pDocData. It
 * then inserts the Document or fills gaps in the existing row, and finally runs the follow-up
 * calls and the analyser. funcReadHeader finds the owning company when none was given and keeps it
 * in _clsFilial, so later keys on the same instance reuse that company.
 */
using System.Collections.Generic;
using System.Xml;
using System;

namespace Monitor
{
    /// <summary>
    ///     Descreve tags da CTe recebida
    /// </summary>
    public class clsXMLCTeKey : clsAbsXmlObject, intXmlObject
    {
        public clsXMLCTeKey(Filial pFilial, Configuration pclsConfig, bool pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            // Nothing is downloaded; an empty result is returned.
            return new clsReturn();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            // Storing a full XML is refused with NotSupportedException; this class stores
            // documents only through funcSaveDocKey.
            throw new NotSupportedException();
        }

        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            clsReturn clsRet = new clsReturn();

            try
            {
                // ----------------------------------
                // ignora chaves provisórias
                // ----------------------------------
                if (pDocData.Chave.Contains("99999999999999999999999999"))
                {
                    return clsRet;
                }
                // ----------------------------------
                // grava o documento vinculado
                // ----------------------------------
                funcSaveDocLink(pRootKey, pDocData.Chave);
                // The link to the root key is saved on the line before, so it is kept even when no
                // company owns the key and the method returns early below.
                Document clsDocument = funcReadHeader(pDocData);

                if (clsDocument == null)
                {
                    clsMessage clsMsg = new clsMessage("W", "888", "Chave de CTe não pertence a nenhuma empresa cadastrada no Monitor.", null);
                    clsRet.AddMessage(clsMsg);
                    return clsRet;
                }
                // The lookup is by company and key, so the same CTe held by another company is a
                // separate row.
                var clsDocumentTmp = new clsDataDoc().funcGetItemByKey(clsDocument.Filial, clsDocument.Chave);
                if (clsDocumentTmp == null)
                {
                    // A new row's HasEvent comes from funcHasEvent only when the key data left it
                    // empty.
                    if (string.IsNullOrEmpty(clsDocument.HasEvent))
                        clsDocument.HasEvent = funcHasEvent(clsDocument);
                    new clsDataDoc().funcInsert(clsDocument);
                }
                else
                {
                    // An existing row is left as it is unless taker id, taker name or issuer name
                    // is missing. In that case only those empty fields are taken from pDocData and
                    // the row is updated.
                    bool varExistsNullValues = string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocumentTmp.TomaID));
                    varExistsNullValues = varExistsNullValues || string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocumentTmp.TomaNome));
                    varExistsNullValues = varExistsNullValues || string.IsNullOrEmpty(clsFunction.funcGetValue(clsDocumentTmp.EmitNome));
                    if (varExistsNullValues)
                    {
                        if (string.IsNullOrEmpty(clsDocumentTmp.TomaID))
                            clsDocumentTmp.TomaID = pDocData.TomaID;
                        if (string.IsNullOrEmpty(clsDocumentTmp.TomaNome))
                            clsDocumentTmp.TomaNome = pDocData.TomaNome;
                        if (string.IsNullOrEmpty(clsDocumentTmp.EmitNome))
                            clsDocumentTmp.EmitNome = pDocData.EmitNome;
                        clsDataDoc clsData = new clsDataDoc();
                        clsData.funcUpdate(clsDocumentTmp);
                    }
                }
                // ----------------------------
                // salva a entrada na tabela de nsu
                // ----------------------------
                if (!_Reload)
                {
                    // On a reload both the NSU entry and funcTaskConsultaProtoc are skipped, but
                    // funcDocAnalizer at the end still runs.
                    funcSaveDocInNsuList(clsDocument);
                }
                // ----------------------------
                // processa task
                // ----------------------------
                if (!_Reload)
                {
                    funcTaskConsultaProtoc(clsDocument, 3);
                }
                funcDocAnalizer(clsDocument);
                return clsRet;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private Document funcReadHeader(Document pDocData)
        {
            // --------------------------------------
            // lê os dados do cabeçalho do CTe
            // --------------------------------------            
            string varDtHoraEvento = string.Empty;
            Partner clsPartner = null;


            // ------------------------------------ 
            // localiza a filial
            // ------------------------------------
            if (_clsFilial == null)
            {
                // The company is sought among the CNPJ read from the access key and the taker's
                // id.
                List<string> varListChaveCte = new List<string>();
                varListChaveCte.Add(clsFunction.funcGetCnpj(pDocData.Chave));
                varListChaveCte.Add(pDocData.TomaID);
                _clsFilial = funcGetFilial(varListChaveCte);
            }
            if (_clsFilial == null)
            {
                // With no company, funcSaveDocKey reports the key as belonging to no registered
                // company.
                return null;
            }

            Document clsDocument = new Document();
            // ------------------------------------
            // Dados do emitente
            // ------------------------------------
            clsDocument.Filial = _clsFilial.CNPJ;
            clsDocument.Chave = pDocData.Chave;
            if (string.IsNullOrEmpty(clsDocument.Chave))
            {
                return null;
            }
            // --------------------------------
            // Sigla do painel para buscar
            // --------------------------------
            var varPainel = clsDocument.Chave.Substring(0, 2);

            // Emitida is "X" when the company's CNPJ appears anywhere in the key.
            if (clsDocument.Chave.Contains(clsDocument.Filial)) 
            {
                clsDocument.Emitida = "X";
            }
            else
            {
                clsDocument.Emitida = string.Empty;
            }
                // --------------------------------------
                // CNPJ
                // --------------------------------------
            clsDocument.EmitID = clsDocument.Chave.Substring(6, 14);
            // EmitID is the 14 characters of the key from position 6. A known partner gives the
            // issuer name; otherwise funcTaskConsultaCad is called with the key's first two
            // characters and that id.
            clsPartner = new clsDataPartner().funcGetItemByKey(clsDocument.EmitID);
            if (clsPartner != null)
            {
                clsDocument.EmitNome = clsPartner.Name;
            }
            else
            {
                funcTaskConsultaCad(varPainel, clsDocument.EmitID, 3);
            }

            clsDocument.TomaID = pDocData.TomaID;
            // Same handling for the taker, whose id comes from pDocData rather than from the key.
            clsPartner = new clsDataPartner().funcGetItemByKey(clsDocument.TomaID);
            if (clsPartner != null)
            {
                clsDocument.TomaNome = clsPartner.Name;
            }
            else
            {
                funcTaskConsultaCad(varPainel, clsDocument.TomaID, 3);
            }
            // --------------------------------------
            // dados do título do documento
            // --------------------------------------            
            clsDocument.DtEmi = pDocData.DtEmi;
            clsDocument.HrEmi = pDocData.HrEmi;
            clsDocument.DtAut = pDocData.DtAut;
            clsDocument.HrAut = pDocData.HrAut;

            // Se não encontrar a data, limpar variavel e setar data atual como autorizada
            if (string.IsNullOrEmpty(clsDocument.DtAut))
            {
                // With no authorisation date in the key data, the current local time is used
                // instead. It is formatted as yyyy-MM-ddTHH:mm:sszzz and split by the helper into
                // date and hour.
                varDtHoraEvento = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                clsDocument.DtAut = _clsHelper.funcGetData(varDtHoraEvento);
                clsDocument.HrAut = _clsHelper.funcGetHora(varDtHoraEvento);
            }
            clsDocument.Valor = pDocData.Valor;
            clsDocument.HasEvent = pDocData.HasEvent;
            // Key positions: 0-1 state code, 2-3 year, 4-5 month, 6-19 issuer CNPJ, 20-21 model,
            // 22-24 series, 25-33 number. For example, number "000001234" is parsed as a long and
            // stored as "1234", and series "001" as "1".
            clsDocument.Num = clsDocument.Chave.Substring(25, 9);
            clsDocument.Num = Convert.ToInt64(clsDocument.Num).ToString();

            clsDocument.Serie = clsDocument.Chave.Substring(22, 3);
            clsDocument.Serie = Convert.ToInt64(clsDocument.Serie).ToString();

            clsDocument.cUF = clsDocument.Chave.Substring(0, 2);
            clsDocument.Ano = clsDocument.Chave.Substring(2, 2);
            clsDocument.Mes = clsDocument.Chave.Substring(4, 2);

            clsDocument.Model = clsDocument.Chave.Substring(20, 2);
            // Every document built here gets status "100", with its description read from
            // clsDFeCodes for the model.
            clsDocument.cStat = "100";
            clsDocument.xMotivo = new clsDFeCodes().GetStatusDesc(clsDocument.Model, "100");

            return clsDocument;
        }
    }
}
