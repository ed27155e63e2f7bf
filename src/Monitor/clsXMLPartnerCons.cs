/*
 * Reads a partner record from a registry-query XML document and stores it. funcReadData maps the
 * tags under _TagPartner to a Partner. funcSaveXmlObj then either skips a partner the buffer
 * already holds, or inserts or updates it through clsDataPartner. On update, contact fields this
 * XML does not carry are copied from the stored row so they are not blanked. After the row is
 * written, the partner's filial link and e-mail are saved and the object is added to the buffer.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Monitor
{
    /// <summary>
    /// Classe para leitura e armazenamento de dados do emitente/destinatário/remetente/tomador em arquivo XML - formato consulta cadastro
    /// </summary>
    public class clsXMLPartnerCons : clsAbsXmlPartner, intXmlPartner
    {

        /// <summary>
        /// Stores the filial and the partner and address tag names in base-class fields;
        /// funcReadData reads _TagPartner, so these must be set before funcSaveXmlObj runs.
        /// </summary>
        public clsXMLPartnerCons(Filial pFilial, string pTagPartner, string pTagEnder) 
        {
            _Filial = pFilial;
            _TagPartner = pTagPartner;
            _TagEnder = pTagEnder;
        }

        #region "Salvar XMlObject"

        public clsReturn funcSaveXmlObj(string pXmlObject, bool pRetObject)
        {
            clsReturn Ret = new clsReturn();
            bool bInsert = false; ;

            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                // Whitespace nodes are kept when loading, so the document is parsed as received.
                XmlDoc.PreserveWhitespace = true;
                XmlDoc.LoadXml(pXmlObject);

                Partner Obj = funcReadData(XmlDoc);

                // A partner already buffered for the SrcCert source ends the call with an empty
                // result: nothing is written to the database and no object is returned, even when
                // pRetObject is true.
                if (funcExistInBuffer(Obj, global::Monitor.clsAbsXmlPartner.enSource.SrcCert))
                {
                    return Ret;
                }

                Partner Item = new clsDataPartner().funcGetItemByKey(Obj.ID);
                if (Item == null) // Insert
                {
                    bInsert = true;
                }
                else // Update
                {
                    // funcReadData never reads Email, FoneNum, CodISuf or CodIMun, so non-empty
                    // stored values are copied onto the new object before the update overwrites
                    // the row; for example, a stored phone '1234' survives a query that has no
                    // phone.
                    if (!string.IsNullOrEmpty(Item.Email))
                    {
                        Obj.Email = Item.Email;
                    }
                    if (!string.IsNullOrEmpty(Item.FoneNum))
                    {
                        Obj.FoneNum = Item.FoneNum;
                    }
                    if (!string.IsNullOrEmpty(Item.CodISuf))
                    {
                        Obj.CodISuf = Item.CodISuf;
                    }
                    if (!string.IsNullOrEmpty(Item.CodIMun))
                    {
                        Obj.CodIMun = Item.CodIMun;
                    }
                    // EmailSetted is copied from the stored row unconditionally, unlike the fields
                    // above.
                    Obj.EmailSetted = Item.EmailSetted;
                }

                // The current local time is formatted as date, 'T', time and UTC offset, and the
                // helper splits it into the update date and hour fields.
                string pDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                Obj.DatUpdt = _clsHelper.funcGetData(pDateTime);
                Obj.HorUpdt = _clsHelper.funcGetHora(pDateTime);

                if (bInsert)
                {
                    new clsDataPartner().funcInsert(Obj);
                }
                else
                {
                    new clsDataPartner().funcUpdate(Obj);
                }

                // Linked records are saved only after the partner row is inserted or updated, and
                // the buffer is filled last, so a failure in any earlier step leaves the partner
                // out of the buffer and is rethrown to the caller.
                funcSavePartnerFilial(Obj);
                funcSavePartnerEmail(Obj);

                funcAddInBuffer(Obj);

                if (pRetObject)
                {
                    // The saved object is returned under the key 'Object' only when the caller
                    // asks for it.
                    Ret.AddValue(new clsValue("Object", Obj));
                }

                return Ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion "Salvar XMlObject"

        #region "Métodos privados"

        /// <summary>
        /// Métedo para leitura do xml transformando em objeto da classe especifica
        /// </summary>
        /// <param name="pXmlDocument">Objeto xml nota</param>
        private Partner funcReadData(XmlDocument pXmlDocument)
        {
            string sStrfy = String.Empty;

            Partner Obj = new Partner();
            // ID takes the CNPJ and falls back to the CPF when CNPJ is missing or empty.
            Obj.ID = _clsHelper.Get(pXmlDocument, _TagPartner, "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(Obj.ID))
            {
                Obj.ID = _clsHelper.Get(pXmlDocument, _TagPartner, "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            Obj.Name = _clsHelper.Get(pXmlDocument, _TagPartner, "xNome", clsXmlHelper.enReturn.InnerTXT);
            Obj.NmFant = _clsHelper.Get(pXmlDocument, _TagPartner, "xFant", clsXmlHelper.enReturn.InnerTXT);

            // funcReadAddress returns the Partner it fills, so the result is reassigned to Obj.
            Obj = funcReadAddress(pXmlDocument, Obj);

            Obj.CodUf = _clsHelper.Get(pXmlDocument, _TagPartner, "UF", clsXmlHelper.enReturn.InnerTXT);

            Obj.InscEst = _clsHelper.Get(pXmlDocument, _TagPartner, "IE", clsXmlHelper.enReturn.InnerTXT);
            Obj.CodCnae = _clsHelper.Get(pXmlDocument, _TagPartner, "CNAE", clsXmlHelper.enReturn.InnerTXT);
            Obj.RegApur = _clsHelper.Get(pXmlDocument, _TagPartner, "xRegApur", clsXmlHelper.enReturn.InnerTXT);
            sStrfy = _clsHelper.Get(pXmlDocument, _TagPartner, "dIniAtiv", clsXmlHelper.enReturn.InnerTXT);
            // dIniAtiv, dUltSit and dBaixa are each read as raw text and converted to dates by the
            // helper.
            Obj.dIniAtiv = _clsHelper.funcGetData(sStrfy);
            sStrfy = _clsHelper.Get(pXmlDocument, _TagPartner, "dUltSit", clsXmlHelper.enReturn.InnerTXT);
            Obj.dUltSit = _clsHelper.funcGetData(sStrfy);
            sStrfy = _clsHelper.Get(pXmlDocument, _TagPartner, "dBaixa", clsXmlHelper.enReturn.InnerTXT);
            Obj.dBaixa = _clsHelper.funcGetData(sStrfy);
            Obj.IEUnica = _clsHelper.Get(pXmlDocument, _TagPartner, "IEUnica", clsXmlHelper.enReturn.InnerTXT);
            Obj.IEAtual = _clsHelper.Get(pXmlDocument, _TagPartner, "IEAtual", clsXmlHelper.enReturn.InnerTXT);
            Obj.indCredNFe = _clsHelper.Get(pXmlDocument, _TagPartner, "indCredNFe", clsXmlHelper.enReturn.InnerTXT);
            Obj.indCredCTe = _clsHelper.Get(pXmlDocument, _TagPartner, "indCredCTe", clsXmlHelper.enReturn.InnerTXT);
            Obj.CodSit = _clsHelper.Get(pXmlDocument, _TagPartner, "cSit", clsXmlHelper.enReturn.InnerTXT);
            // dhCons is looked up with an empty parent tag instead of _TagPartner, and its date
            // and hour parts go to DatCons and HorCons.
            sStrfy = _clsHelper.Get(pXmlDocument, "", "dhCons", clsXmlHelper.enReturn.InnerTXT);
            Obj.DatCons = _clsHelper.funcGetData(sStrfy);
            Obj.HorCons = _clsHelper.funcGetHora(sStrfy);
            // Sets the query-source flag to 'X'; the DFe reader sets SrcDFe instead.
            Obj.SrcCons = "X";

            return Obj;
        }

        #endregion "Métodos privados"
    }
}
