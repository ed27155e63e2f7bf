/*
 * Reads the signing certificate embedded in an XML document and stores its holder as a Partner.
 * funcSaveXmlObj gets a Partner from funcReadData. It returns early if the base buffer already
 * holds this partner and filial with a certificate source. Otherwise it inserts the partner, or
 * merges its non-empty fields and e-mail lists into the stored record. After stamping the update
 * date and time, it links the partner to the filial, shares its e-mails with partners of the same
 * root, and records it in the buffer.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace Monitor
{
    public class clsXMLPartnerCert : clsAbsXmlPartner, intXmlPartner
    {
        /// <summary>
        /// Supplies the filial and tag names that the base helpers read.
        /// </summary>
        public clsXMLPartnerCert(Filial pFilial, string pTagPartner, string pTagEnder)
        {
            this._Filial = pFilial;
            this._TagPartner = pTagPartner;
            this._TagEnder = pTagEnder;
        }

        /// <summary>
        /// Returns an empty clsReturn when nothing was read or the pair is already buffered; when
        /// pRetObject is set, the result carries the saved Partner under "Object". Exceptions are
        /// rethrown to the caller.
        /// </summary>
        public clsReturn funcSaveXmlObj(string pXmlObject, bool pRetObject)
        {
            var varRetorno = new clsReturn();
            bool varIsInsert = false;

            try
            {
                XmlDocument varXmlDocument = new XmlDocument();
                varXmlDocument.PreserveWhitespace = true;
                varXmlDocument.LoadXml(pXmlObject);

                Partner varPartner = funcReadData(varXmlDocument);
                if (varPartner == null)
                {
                    return varRetorno;
                }
                if (this.funcExistInBuffer(varPartner, enSource.SrcCert))
                {
                    return varRetorno;
                }

                Partner varPartnerFinded = new clsDataPartner().funcGetItemByKey(varPartner.ID);
                if (varPartnerFinded == null)
                {
                    varIsInsert = true;
                    // A new partner without an Email uses its certificate e-mail.
                    if (string.IsNullOrEmpty(varPartner.Email))
                    {
                        varPartner.Email = varPartner.EmailCert;
                    }
                }
                else
                {
                    // Kept aside because the property loop below overwrites both fields.
                    string varEmailCertOld = varPartnerFinded.EmailCert;
                    string varEmailOld = varPartnerFinded.Email;
                    // Copies every non-empty property of the read Partner onto the stored one, so
                    // stored values survive where the certificate gives none. The string cast
                    // requires each public property of Partner to be a string.
                    System.Reflection.PropertyInfo[] varPropertyInfoList = typeof(Partner).GetProperties();
                    foreach (System.Reflection.PropertyInfo varPropertyInfo in varPropertyInfoList)
                    {
                        string varValueNew = (string)varPropertyInfo.GetValue(varPartner);
                        if (!string.IsNullOrEmpty(varValueNew))
                        {
                            varPropertyInfo.SetValue(varPartnerFinded, varValueNew); 
                        }
                    }

                    varPartnerFinded.EmailCert = this.funcDefineEmail(varEmailCertOld, varPartner.EmailCert);

                    // A record that had no Email starts from the merged certificate list.
                    if (string.IsNullOrEmpty(varEmailOld))
                    {
                        varEmailOld = varPartnerFinded.EmailCert;
                    }

                    varPartnerFinded.Email = this.funcDefineEmail(varEmailOld, varPartner.Email);
                    
                    varPartner = varPartnerFinded;
                }

                // One timestamp with its offset is split by the helper into the date field and the
                // time field.
                string varDatHor = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                varPartner.DatUpdt = _clsHelper.funcGetData(varDatHor);
                varPartner.HorUpdt = _clsHelper.funcGetHora(varDatHor);

                if (varIsInsert == true)
                {
                    new clsDataPartner().funcInsert(varPartner);
                }
                else
                {
                    new clsDataPartner().funcUpdate(varPartner);
                }

                // These steps run after the record is saved. Buffering comes last, so an exception
                // in the earlier steps leaves the pair unbuffered, and the next call repeats the
                // save.
                this.funcSavePartnerFilial(varPartner);
                this.funcSavePartnerEmail(varPartner);
                this.funcAddInBuffer(varPartner);
                if (pRetObject)
                {
                    varRetorno.AddValue(new clsValue("Object",varPartner));
                }

                return varRetorno;
            }
            catch (Exception ex)
            {
                throw;
            }

        }


        /// <summary>
        /// Builds a Partner from the X509Data/X509Certificate text in the node. It returns null if
        /// the XML cannot be parsed or the certificate cannot be built, and the caller then returns
        /// an empty result.
        /// </summary>
        private Partner funcReadData(XmlNode pXmlNode)
        {
            XmlDocument varXmlDocument = new XmlDocument();
            varXmlDocument.PreserveWhitespace = true;
            try
            {
                varXmlDocument.LoadXml(pXmlNode.OuterXml);
            }
            catch
            {
                return null;
            }

            clsBaseAssinatura varBaseAssinatura = new clsBaseAssinatura();
            try
            {
                string varCertificado = _clsHelper.Get(varXmlDocument, "X509Data", "X509Certificate", clsXmlHelper.enReturn.InnerTXT);

                X509Certificate2 varX509Certificate2 = new X509Certificate2(Encoding.ASCII.GetBytes(varCertificado));

                varBaseAssinatura.funcGetData(varX509Certificate2);
            }
            catch
            {
                return null;
            }

            if (varBaseAssinatura == null)
            {
                return null;
            }

            Partner varPartner = new Partner();
            // The CNPJ is preferred; the CPF is used only when the CNPJ is empty.
            varPartner.ID = varBaseAssinatura.ECNPJ;
            if (string.IsNullOrEmpty(varPartner.ID))
            {
                varPartner.ID = varBaseAssinatura.ECPF;
            }
            varPartner.Name = varBaseAssinatura.Titular;
            varPartner.NmFant = varBaseAssinatura.Titular;
            varPartner.EmailCert = varBaseAssinatura.Email;
            varPartner.EmailCert = varPartner.EmailCert.ToLower();
            varPartner.DesMun = varBaseAssinatura.Cidade;
            varPartner.CodUf = varBaseAssinatura.CodUf;
            // This "X" marker lets later funcExistInBuffer checks for SrcCert hit once this
            // partner is buffered.
            varPartner.SrcCert = "X";
            return varPartner;
        }
    }
}
