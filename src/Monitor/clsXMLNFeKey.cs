using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Monitor
{
    /// <summary>
    /// Stores an NFe header known only by its key and decides whether to schedule the XML download.
    /// </summary>
    public class clsXMLNFeKey : clsAbsXmlObject, intXmlObject
    {

        public clsXMLNFeKey(Filial pFilial,Configuration pclsConfig,Boolean pReload)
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

            try
            {
                //Verify if the document is strange
                if (pDocData.Chave.Contains("99999999999999999999999999"))
                    return varclsReturn;

                //Link between NSU and Document: More than one key can be received in one request
                funcSaveDocLink(pRootKey, pDocData.Chave);

                //Read the header to generate a Document Data
                Document varDocHeader = funcReadHeader(pDocData);
                
                #region Save all data about xml nfe in the database

                //Errror: Enterprise is not in the monitor register
                if (varDocHeader == null)
                {
                    clsMessage varclsMessage = new clsMessage("W", "888", "Chave de NFe não pertence a nenhuma empresa cadastrada no Monitor.");
                    varclsReturn.AddMessage(varclsMessage);
                    return varclsReturn;
                }

                //Any kind of xml is saved in database 
                Document varDocHeaderDb = new clsDataDoc().funcGetItemByKey(varDocHeader.Filial, varDocHeader.Chave);
                // A new header is inserted. An existing one only has its empty Tomador ID, Tomador
                // name or issuer name filled in from the incoming data.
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
                    funcTaskConsultaProtoc(varDocHeader, 3);

                //Generate task to consult the cad of partners (Tomador and Emitente)
                funcDocAnalizer(varDocHeader);

                #endregion

                // If dont have REAL XML and is not Emitida => Must download. some especific XML like TENs must be downloaded by NSU
                if (String.IsNullOrEmpty(varDocHeader.HasXml) && String.IsNullOrEmpty(varDocHeader.Emitida))
                {
                    //If dont accept Cienciar, download the XML directly
                    if (String.IsNullOrEmpty(_clsFilial.NFeDownAuto))
                    {
                        if (!_Reload)
                            funcTaskDownloadXml(varDocHeader, 1);
                    }
                    else
                    {
                        if (!_Reload)
                            funcTaskCienciaDownload(varDocHeader, 3);//Download Automatico    
                    }

                }


                return varclsReturn;
            }
            catch
            {
                throw;
            }
        }

        #region Funções Exclusivas XML - NFe
        /// <summary>
        /// Reads the key the same way as for MDFe: state 0-1, year 2-3, month 4-5, issuer 6-19,
        /// model 20-21, series 22-24, number 25-33. A key under 34 characters throws.
        /// </summary>
        private Document funcReadHeader(Document pDocData)
        {
            String varStrData = String.Empty;

            Partner varclsPartner = null;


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


            string varEstado = varDocHeader.Chave.Substring(0, 2);

            // The document counts as issued by the branch when the key contains the branch CNPJ
            // anywhere in it.
            if (varDocHeader.Chave.Contains(varDocHeader.Filial))
                varDocHeader.Emitida = "X";
            else
                varDocHeader.Emitida = String.Empty;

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

            // A missing authorization date falls back to the current local date and time.
            if (String.IsNullOrEmpty(varDocHeader.DtAut))
            {
                varStrData = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                varDocHeader.DtAut = _clsHelper.funcGetData(varStrData);
                varDocHeader.HrAut = _clsHelper.funcGetHora(varStrData);
            }

            varDocHeader.Valor = pDocData.Valor;
            varDocHeader.HasEvent = pDocData.HasEvent;

            varDocHeader.Num = varDocHeader.Chave.Substring(25, 9);
            // Leading zeros are dropped, for example "000001234" becomes "1234".
            varDocHeader.Num = Convert.ToInt64(varDocHeader.Num).ToString();

            varDocHeader.Serie = varDocHeader.Chave.Substring(22, 3);
            varDocHeader.Serie = Convert.ToInt64(varDocHeader.Serie).ToString();

            varDocHeader.cUF = varDocHeader.Chave.Substring(0, 2);

            varDocHeader.Ano = varDocHeader.Chave.Substring(2, 2);
            varDocHeader.Mes = varDocHeader.Chave.Substring(4, 2);

            varDocHeader.Model = varDocHeader.Chave.Substring(20, 2);

            varDocHeader.cStat = "100";
            varDocHeader.xMotivo = new clsDFeCodes().GetStatusDesc(varDocHeader.Model, "100");

            return varDocHeader;
        }
        #endregion
    }
}
