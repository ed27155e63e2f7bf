/*
 * Saves the header of an MDFe known only by its access key; funcSaveXmlObj is not supported and
 * funcDownload returns an empty result. funcSaveDocKey first links the key to the root NSU key,
 * then derives a Document from fixed positions of the key plus the passed data. It inserts that
 * Document or fills missing partner fields of the stored row, then queues the NSU-list, protocol
 * and partner steps. With _Reload set, only the NSU-list and protocol steps are skipped. When no
 * filial matches, a "W 888" message is returned and nothing beyond the link is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Monitor
{
    public class clsXMLMDFeKey : clsAbsXmlObject, intXmlObject
    {

        /// <summary>
        /// pFilial may be null; funcReadHeader then resolves it from the key and keeps it in
        /// _clsFilial for later calls on this instance.
        /// </summary>
        public clsXMLMDFeKey(Filial pFilial,Configuration pclsConfig,Boolean pReload)
        {
            _clsFilial = pFilial;
            _clsConfig = pclsConfig;
            _Reload = pReload;
        }

        public clsReturn funcDownload(string pChave, string pFolderPath)
        {
            return new clsReturn();
        }

        public clsReturn funcSaveXmlObj(XmlDocument pXmlObject, Channel pclsChannel, string pNSUGov, bool pRetObject = false)
        {
            throw new NotSupportedException();
        }

        public clsReturn funcSaveDocKey(string pRootKey, Document pDocData, Channel pclsChannel)
        {
            clsReturn varclsReturn = new clsReturn();

            try {
                //Verify if the document is strange
                if (pDocData.Chave.Contains("99999999999999999999999999"))
                    return varclsReturn;

                //Link between NSU and Document: More than one key can be received in one request
                funcSaveDocLink(pRootKey, pDocData.Chave);

                //Read the header to generate a Document Data
                Document varDocHeader = funcReadHeader(pDocData);

                //Error: Enterprise is not in the monitor register
                if (varDocHeader == null) { 
                    clsMessage varclsMessage = new clsMessage("W", "888", "Chave de MDFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    varclsReturn.AddMessage(varclsMessage);
                    return varclsReturn;
                }

                //Save the header document if it not exists. 
                Document varDocHeaderDb = new clsDataDoc().funcGetItemByKey(varDocHeader.Filial, varDocHeader.Chave);
                // A new row gets HasEvent from funcHasEvent when the passed data left it empty. An
                // existing row is updated only when TomaID, TomaNome or EmitNome is empty, and
                // only those empty fields are filled from pDocData.
                if (varDocHeaderDb == null) {

                    if (String.IsNullOrEmpty(varDocHeader.HasEvent))
                        varDocHeader.HasEvent = funcHasEvent(varDocHeader);

                    new clsDataDoc().funcInsert(varDocHeader);
                }
                else if (String.IsNullOrEmpty(clsFunction.funcGetValue(varDocHeaderDb.TomaID)) || String.IsNullOrEmpty(clsFunction.funcGetValue(varDocHeaderDb.TomaNome)) || String.IsNullOrEmpty(clsFunction.funcGetValue(varDocHeaderDb.EmitNome)))
                {
                    //Complete the partner data missing in the saved document
                    if (String.IsNullOrEmpty(varDocHeaderDb.TomaID))
                        varDocHeaderDb.TomaID = pDocData.TomaID;

                    if (String.IsNullOrEmpty(varDocHeaderDb.TomaNome))
                        varDocHeaderDb.TomaNome = pDocData.TomaNome;

                    if (String.IsNullOrEmpty(varDocHeaderDb.EmitNome))
                        varDocHeaderDb.EmitNome = pDocData.EmitNome;

                    new clsDataDoc().funcUpdate(varDocHeaderDb);
                }

                //If not has xml, link the document to NSU and analize if the document must have trigger for download or endorsement
                if (!_Reload)
                    funcSaveDocInNsuList(varDocHeader);

                //Generate the task to analize the cert status
                if (!_Reload)
                    funcTaskConsultaProtoc(varDocHeader, 1);

                //Generate task to consult the cad of partners (Tomador and Emitente)
                funcDocAnalizer(varDocHeader);

                return varclsReturn;
            } catch {
                throw;
            }
        }

        #region Funções Exclusivas XML - MDFe
        /// <summary>
        /// Builds a Document from character positions of the key. A non-empty key shorter than 34
        /// characters makes Substring throw ArgumentOutOfRangeException. The method returns null
        /// when no filial is found or the key is empty.
        /// </summary>
        private Document funcReadHeader(Document pDocData)
        {
            String varStrData = String.Empty;

            Partner varclsPartner = null;


            // The CNPJ taken from the key is tried first and TomaID second; a filial found here
            // stays cached for later keys handled by the same instance.
            if (_clsFilial == null)
            {
                List<string> varLstCpNpj = new List<string>();

                //Find using the Key to get the C(P)NPJ
                varLstCpNpj.Add(clsFunction.funcGetCnpj(pDocData.Chave));

                //Find using the Tomador Id if exists
                varLstCpNpj.Add(pDocData.TomaID);
                _clsFilial = funcGetFilial(varLstCpNpj);
            }


            //Enterprise not in monitor - return null document
            if (_clsFilial == null)
                return null;

            Document varDocHeader = new Document();
            varDocHeader.Filial = _clsFilial.CNPJ;
            varDocHeader.Chave = pDocData.Chave;

            if (String.IsNullOrEmpty(varDocHeader.Chave))
                return null;

            // The first two characters are passed as the state to any registry lookup queued for
            // an unknown partner.
            string varEstado = varDocHeader.Chave.Substring(0, 2);

            // Marks the document "X" when the filial CNPJ appears anywhere in the key text.
            if (varDocHeader.Chave.Contains(varDocHeader.Filial))
                varDocHeader.Emitida = "X";
            else
                varDocHeader.Emitida = String.Empty;

            // Characters 6 to 19 become EmitID. An unknown partner leaves EmitNome unset and
            // queues a registry lookup instead.
            varDocHeader.EmitID = varDocHeader.Chave.Substring(6, 14);
            varclsPartner = new clsDataPartner().funcGetItemByKey(varDocHeader.EmitID);
            if (varclsPartner != null)
                varDocHeader.EmitNome = varclsPartner.Name;
            else
                funcTaskConsultaCad(varEstado, varDocHeader.EmitID, 3); //Sincronism the unknown cad

            varDocHeader.TomaID = pDocData.TomaID;
            varclsPartner = new clsDataPartner().funcGetItemByKey(varDocHeader.TomaID);
            if (varclsPartner != null)
                varDocHeader.TomaNome = varclsPartner.Name;
            else
                funcTaskConsultaCad(varEstado, varDocHeader.TomaID, 3); //Sincronism the unknown cad

            varDocHeader.DtEmi = pDocData.DtEmi;
            varDocHeader.HrEmi = pDocData.HrEmi;

            varDocHeader.DtAut = pDocData.DtAut;
            varDocHeader.HrAut = pDocData.HrAut;

            // A missing authorisation date is replaced by the current date and hour.
            if (String.IsNullOrEmpty(varDocHeader.DtAut))
            {
                varStrData = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                varDocHeader.DtAut = _clsHelper.funcGetData(varStrData);
                varDocHeader.HrAut = _clsHelper.funcGetHora(varStrData);
            }

            varDocHeader.Valor = pDocData.Valor;
            varDocHeader.HasEvent = pDocData.HasEvent;

            // Characters 25 to 33 become Num, and 22 to 24 become Serie, both with leading zeros
            // removed through Int64: "000001234" becomes "1234" and "001" becomes "1". Non-digits
            // in these positions make Convert throw.
            varDocHeader.Num = varDocHeader.Chave.Substring(25, 9);
            varDocHeader.Num = Convert.ToInt64(varDocHeader.Num).ToString();

            varDocHeader.Serie = varDocHeader.Chave.Substring(22, 3);
            varDocHeader.Serie = Convert.ToInt64(varDocHeader.Serie).ToString();

            // cUF is characters 0 to 1, Ano 2 to 3, Mes 4 to 5 and Model 20 to 21.
            varDocHeader.cUF = varDocHeader.Chave.Substring(0, 2);

            varDocHeader.Ano = varDocHeader.Chave.Substring(2, 2);
            varDocHeader.Mes = varDocHeader.Chave.Substring(4, 2);

            varDocHeader.Model = varDocHeader.Chave.Substring(20, 2);

            // The status is always set to "100", and its description is looked up for the model
            // taken from the key.
            varDocHeader.cStat = "100";
            varDocHeader.xMotivo = new clsDFeCodes().GetStatusDesc(varDocHeader.Model, "100");

            return varDocHeader;
        }
        #endregion
    }
}
