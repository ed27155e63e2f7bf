/*
 * Base class for readers that turn an XML document into a stored Partner. Subclasses set _Filial
 * and the two tag names, read a Partner, and then call the protected helpers. These helpers link
 * the partner to the filial, copy its e-mails to partners that share its ID root, and record it in
 * a buffer. The buffer is a static list shared by every instance and subclass, keyed by partner ID
 * plus filial CNPJ. funcExistInBuffer uses it so a later call can skip a pair already processed
 * from the same source. funcDefineEmail merges semicolon-separated e-mail lists when a stored
 * record is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Monitor
{
    public abstract class clsAbsXmlPartner
    {
        /// <summary>
        /// Chooses which of the three source markers in a buffered clsObjType funcExistInBuffer
        /// requires to be non-empty.
        /// </summary>
        protected enum enSource
        {
            SrcCert = 1,
            SrcDFe = 2,
            SrcCons = 3
        }

        protected clsXmlHelper _clsHelper = new clsXmlHelper();

        /// <summary>
        /// Tag names set by subclasses; _TagEnder is the parent element whose children
        /// funcReadAddress reads.
        /// </summary>
        protected string _TagPartner = string.Empty;
        protected string _TagEnder = string.Empty;
        /// <summary>
        /// Filial whose CNPJ keys the buffer and the partner-filial links; while it is null, the
        /// buffer and link helpers return false and do nothing.
        /// </summary>
        protected Filial _Filial = null;

        /// <summary>
        /// One buffer entry: the partner ID and filial CNPJ pair, plus the Partner's SrcCert,
        /// SrcCons and SrcDFe values from the moment it was buffered.
        /// </summary>
        protected class clsObjType
        {
            public PartnerFilial mPartnerFilial = new PartnerFilial();
            public string mSrcCert;
            public string mSrcCons;
            public string mSrcDFe;
        }

        /// <summary>
        /// Static, so entries persist across instances for the life of the process; funcAddInBuffer
        /// caps it at 200 entries and drops the oldest first.
        /// </summary>
        protected static List<clsObjType> _BufferList = new List<clsObjType>();

        /// <summary>
        /// Fills the seven address fields of the given Partner from children of _TagEnder and
        /// returns the same instance, so callers may ignore the return value.
        /// </summary>
        public Partner funcReadAddress(XmlDocument pXmlDocument, Partner pPartner)
        {
            pPartner.Lograd = _clsHelper.Get(pXmlDocument, _TagEnder, "xLgr", clsXmlHelper.enReturn.InnerTXT);
            pPartner.Numero = _clsHelper.Get(pXmlDocument, _TagEnder, "nro", clsXmlHelper.enReturn.InnerTXT);
            pPartner.Complt = _clsHelper.Get(pXmlDocument, _TagEnder, "xCpl", clsXmlHelper.enReturn.InnerTXT);
            pPartner.Bairro = _clsHelper.Get(pXmlDocument, _TagEnder, "xBairro", clsXmlHelper.enReturn.InnerTXT);
            pPartner.CodMun = _clsHelper.Get(pXmlDocument, _TagEnder, "cMun", clsXmlHelper.enReturn.InnerTXT);
            pPartner.DesMun = _clsHelper.Get(pXmlDocument, _TagEnder, "xMun", clsXmlHelper.enReturn.InnerTXT);
            pPartner.CodCep = _clsHelper.Get(pXmlDocument, _TagEnder, "CEP", clsXmlHelper.enReturn.InnerTXT);
            return pPartner;
        }

        /// <summary>
        /// Returns true only when an entry exists for the partner ID and filial CNPJ and its marker
        /// for pSource is non-empty. For example, an entry buffered after a certificate read has
        /// mSrcCert "X", so a SrcCert query hits, while a SrcCons query misses if mSrcCons was
        /// empty.
        /// </summary>
        protected bool funcExistInBuffer(Partner pclsPartner, enSource pSource)
        {
            if (pclsPartner == null)
            {
                return false;
            }
            if (this._Filial == null)
            {
                return false;
            }
            try
            {
                // Both key parts pass through clsFunction.funcGetValue before they are compared.
                string varPartner = clsFunction.funcGetValue(pclsPartner.ID);
                string varFilial = clsFunction.funcGetValue(this._Filial.CNPJ);
                clsObjType varObj = _BufferList.FirstOrDefault(r => (
                    (r.mPartnerFilial.Partner.Equals(varPartner)) &&
                    (r.mPartnerFilial.Filial.Equals(varFilial))));

                if (varObj == null)
                {
                    return false;
                }

                if (pSource == enSource.SrcCert)
                {
                    if (string.IsNullOrEmpty(varObj.mSrcCert))
                    {
                        return false;
                    }
                }
                if (pSource == enSource.SrcCons)
                {
                    if (string.IsNullOrEmpty(varObj.mSrcCons))
                    {
                        return false;
                    }
                }
                if (pSource == enSource.SrcDFe)
                {
                    if (string.IsNullOrEmpty(varObj.mSrcDFe))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the lookup counts as a miss, so the caller goes on with the
                // full save.
                return false;
            }
        }

        /// <summary>
        /// Ensures a PartnerFilial row links the partner to _Filial. An existing row returns true
        /// with no write; otherwise one is inserted. It returns false only when either input is
        /// null.
        /// </summary>
        protected bool funcSavePartnerFilial(Partner pclsPartner)
        {
            if (pclsPartner == null)
            {
                return false;
            }
            if (this._Filial == null)
            {
                return false;
            }

            PartnerFilial varObj = new clsDataPartnerFilial().funcGetItemByKey(pclsPartner.ID, this._Filial.CNPJ);
            if (varObj != null)
            {
                return true;
            }

            varObj = new PartnerFilial();
            varObj.Filial = this._Filial.CNPJ;
            varObj.Partner = pclsPartner.ID;
            new clsDataPartnerFilial().funcInsert(varObj);
            return true;
        }

        protected string funcDefineEmail(string pActualEmail, string pNewValue)
        {
            string varActualEmail = clsFunction.funcGetValue(pActualEmail);
            string varNewValue = clsFunction.funcGetValue(pNewValue);

            // Two empty inputs yield an empty string without entering the loop.
            if (string.IsNullOrEmpty(varActualEmail) && string.IsNullOrEmpty(varNewValue))
            {
                return string.Empty;
            }

            // Identical strings are returned as they are, without validation.
            if (varActualEmail.Equals(varNewValue))
            {
                return varActualEmail;
            }

            string[] varEmails = (varActualEmail + ";" + varNewValue).Split(';');
            string varValue = string.Empty;
            foreach (string varEmail in varEmails)
            {
                if (clsFunction.funcIsValidEmail(varEmail) && !string.IsNullOrEmpty(varEmail))
                {
                    if (string.IsNullOrEmpty(varValue))
                    {
                        varValue = varEmail;
                    }
                    else
                    {
                        varValue = varValue + ";" + varEmail;
                    }
                }
            }
            return varValue;
        }
        
        /// <summary>
        /// Copies this partner's e-mails to other partners whose ID shares its first eight
        /// characters, filling only fields that are empty there; every path that returns gives
        /// true.
        /// </summary>
        protected bool funcSavePartnerEmail(Partner pclsPartner)
        {
            if (pclsPartner == null)
            {
                return true;
            }

            // IDs shorter than 14 characters skip the root lookup entirely.
            if (pclsPartner.ID.Length < 14)
            {
                return true;
            }

            if (string.IsNullOrEmpty(pclsPartner.Email) && string.IsNullOrEmpty(pclsPartner.EmailSetted))
            {
                return true;
            }

            string varRoot = pclsPartner.ID.Substring(0, 8);

            var varDtbPartner = new clsDataPartner();
            var varPartnerList = varDtbPartner.funcGetItemByRoot(varRoot);

            if (varPartnerList == null)
            {
                return true;
            }
            foreach (Partner varPartner in varPartnerList)
            {

                if (pclsPartner.ID.Equals(varPartner) == false)
                {
                    bool varModifiedPartner = false;
                    if (!string.IsNullOrEmpty(pclsPartner.EmailCert) && string.IsNullOrEmpty(varPartner.EmailCert))
                    {
                        varPartner.EmailCert = pclsPartner.EmailCert;
                        varModifiedPartner = true;
                    }

                    if (!string.IsNullOrEmpty(pclsPartner.Email) && string.IsNullOrEmpty(varPartner.Email))
                    {
                        varPartner.Email = pclsPartner.Email;
                        varModifiedPartner = true;
                    }
                    // After the copies, a partner that still has no Email takes its own EmailCert.
                    if (!string.IsNullOrEmpty(varPartner.EmailCert) && string.IsNullOrEmpty(varPartner.Email))
                    {
                        varPartner.Email = varPartner.EmailCert;
                        varModifiedPartner = true;
                    }

                    // Only partners that had a field filled are written back.
                    if (varModifiedPartner)
                    {
                        new clsDataPartner().funcUpdate(varPartner);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces any entry for the same partner and filial with a fresh one. The list therefore
        /// holds at most one entry per pair, and its markers reflect the latest Partner.
        /// </summary>
        protected bool funcAddInBuffer(Partner pclsPartner)
        {
            try
            {
                if (pclsPartner == null)
                {
                    return false;
                }
                if (this._Filial == null)
                {
                    return false;
                }

                _BufferList.RemoveAll((r) =>
                {
                    return (
                    (r.mPartnerFilial.Partner.Equals(pclsPartner.ID)) &&
                    (r.mPartnerFilial.Filial.Equals(this._Filial.CNPJ)));
                });
                clsObjType varObj = new clsObjType();
                varObj.mPartnerFilial.Partner = pclsPartner.ID;
                varObj.mPartnerFilial.Filial = this._Filial.CNPJ;
                varObj.mSrcCert = pclsPartner.SrcCert;
                varObj.mSrcCons = pclsPartner.SrcCons;
                varObj.mSrcDFe = pclsPartner.SrcDFe;
                _BufferList.Add(varObj);
                // Adding the 201st entry drops the one at index 0, which is the oldest still held.
                if (_BufferList.Count > 200)
                {
                    _BufferList.RemoveAt(0);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported only as false; callers may ignore the result.
                return false;
            }
        }
    }
}
