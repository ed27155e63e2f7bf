/*
 * Reads a partner from a DFe-format XML document and merges it into the stored partner record.
 * funcReadData maps the tags under the partner tag to a Partner, including the e-mail, phone, ISUF
 * and IM values. funcSaveXmlObj then skips partners already buffered, inserts new ones with an
 * e-mail fallback, or overlays every non-empty XML property onto the stored row by reflection
 * before updating it. As in the query variant, the filial link and e-mail are saved after the row,
 * and the buffer is updated last.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Monitor
{
    /// <summary>
    /// Classe para leitura e armazenamento de dados do emitente/destinatário/remetente/tomador em arquivo XML - formato DFe
    /// </summary>
    public class clsXMLPartnerDFe : clsAbsXmlPartner, intXmlPartner
    {
        /// <summary>
        /// Keeps the filial and tag names in base-class fields; funcSaveXmlObj passes the tag names
        /// on to funcReadData.
        /// </summary>
        public clsXMLPartnerDFe(Filial pFilial, string pTagPartner, string pTagEnder) 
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
                XmlDoc.PreserveWhitespace = true;
                XmlDoc.LoadXml(pXmlObject);

                Partner Obj = funcReadData(XmlDoc, _TagPartner, _TagEnder);
                // A partner already present in the buffer for SrcCert stops the call with an empty
                // result and no database writes.
                if (funcExistInBuffer(Obj, global::Monitor.clsAbsXmlPartner.enSource.SrcCert))
                {
                    return Ret;
                }

                Partner Item = new clsDataPartner().funcGetItemByKey(Obj.ID);
                if (Item == null) // Insert
                {
                    bInsert = true;

                    // A new partner with no e-mail in the XML takes its EmailCert value instead.
                    if (string.IsNullOrEmpty(Obj.Email))
                    {
                        Obj.Email = Obj.EmailCert;
                    }
                }
                else // Update
                {
                    // Every public Partner property with a non-empty XML value overwrites the
                    // stored one, while empty XML values keep the stored value. For example, XML
                    // Name 'A' with an empty phone over stored Name 'B' and phone '1234' gives
                    // Name 'A' and phone '1234'. The casts need every property value to be a
                    // string or null, or they throw InvalidCastException.
                    foreach (var pItemXml in typeof(Partner).GetProperties())
                    {
                        string PropVlXml = (string)pItemXml.GetValue(Obj);
                        string PropVlDB = (string)pItemXml.GetValue(Item);

                        if (!string.IsNullOrEmpty(PropVlXml))
                        {
                            pItemXml.SetValue(Item, PropVlXml);
                        }
                    }

                    // After the overlay, both e-mails pass through funcDefineEmail with the merged
                    // value first and the XML value second; an empty Email first inherits
                    // EmailCert.
                    Item.EmailCert = funcDefineEmail(Item.EmailCert, Obj.EmailCert);
                    if (string.IsNullOrEmpty(Item.Email))
                    {
                        Item.Email = Item.EmailCert;
                    }
                    Item.Email = funcDefineEmail(Item.Email, Obj.Email);
                    // The merged stored record replaces Obj, so the update, the linked saves and
                    // the buffer all use it.
                    Obj = Item;
                }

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

                funcSavePartnerFilial(Obj);
                funcSavePartnerEmail(Obj);

                funcAddInBuffer(Obj);

                if (pRetObject)
                {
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
        /// <param name="pXmlNode"></param>
        /// <param name="pTagPartner"></param>
        /// <param name="pTagEnder"></param>
        /// <returns name="Obj">Item lido</returns>
        private Partner funcReadData(XmlNode pXmlNode, string pTagPartner, string pTagEnder)
        {
            XmlDocument pXmlDocument = new XmlDocument();
            pXmlDocument.PreserveWhitespace = true;
            try
            {
                // Re-parsing the node's outer XML gives a standalone document; if the text does
                // not load, the method returns null.
                pXmlDocument.LoadXml(pXmlNode.OuterXml);
            }
            catch
            {
                return null;
            }

            Partner Obj = new Partner();
            // ID takes the CNPJ and falls back to the CPF when CNPJ is missing or empty.
            Obj.ID = _clsHelper.Get(pXmlDocument, pTagPartner, "CNPJ", clsXmlHelper.enReturn.InnerTXT);
            if (string.IsNullOrEmpty(Obj.ID))
            {
                Obj.ID = _clsHelper.Get(pXmlDocument, pTagPartner, "CPF", clsXmlHelper.enReturn.InnerTXT);
            }
            Obj.Name = _clsHelper.Get(pXmlDocument, pTagPartner, "xNome", clsXmlHelper.enReturn.InnerTXT);
            Obj.NmFant = _clsHelper.Get(pXmlDocument, pTagPartner, "xFant", clsXmlHelper.enReturn.InnerTXT);

            Obj = funcReadAddress(pXmlDocument, Obj);

            Obj.Email = _clsHelper.Get(pXmlDocument, pTagPartner, "email", clsXmlHelper.enReturn.InnerTXT);
            // The e-mail is lowercased, which expects Get to return a string rather than null for
            // a missing tag.
            Obj.Email = Obj.Email.ToLower();

            Obj.CodISuf = _clsHelper.Get(pXmlDocument, pTagPartner, "ISUF", clsXmlHelper.enReturn.InnerTXT);
            Obj.CodIMun = _clsHelper.Get(pXmlDocument, pTagPartner, "IM", clsXmlHelper.enReturn.InnerTXT);
            Obj.CodUf = _clsHelper.Get(pXmlDocument, pTagPartner, "UF", clsXmlHelper.enReturn.InnerTXT);
            Obj.FoneNum = _clsHelper.Get(pXmlDocument, pTagPartner, "fone", clsXmlHelper.enReturn.InnerTXT);
            Obj.InscEst = _clsHelper.Get(pXmlDocument, pTagPartner, "IE", clsXmlHelper.enReturn.InnerTXT);
            Obj.CodCnae = _clsHelper.Get(pXmlDocument, pTagPartner, "CNAE", clsXmlHelper.enReturn.InnerTXT);
            // RegApur is filled from the CRT tag here, whereas the query reader uses xRegApur.
            Obj.RegApur = _clsHelper.Get(pXmlDocument, pTagPartner, "CRT", clsXmlHelper.enReturn.InnerTXT);

            // Sets the DFe source flag to 'X'.
            Obj.SrcDFe = "X";
            return Obj;
        }

        #endregion "Métodos privados"
    }
}
