/*
 * Picks a partner parser: tag "infCad" gives clsXMLPartnerCons and "X509Data" gives
 * clsXMLPartnerCert, checked before content. Otherwise content containing "CNPJ" or "CPF" gives
 * clsXMLPartnerDFe, and anything else returns null.
 */
using System;
using System.Linq;
using static Monitor._clsConstant;

namespace Monitor
{
    public class clsXmlPartnerFactory
    {
        public intXmlPartner funcGetClass(Filial pFilial, string pContent, string pTagPartner, string pTagEnder)
        {
            if (pTagPartner.Equals("infCad"))
                return new clsXMLPartnerCons(pFilial, pTagPartner, pTagEnder);
            else if (pTagPartner.Equals("X509Data")) /* Certificado */
                return new clsXMLPartnerCert(pFilial, pTagPartner, pTagEnder);
            else if (pContent.Contains("CNPJ") || pContent.Contains("CPF"))
                return new clsXMLPartnerDFe(pFilial, pTagPartner, pTagEnder);

            return null;
        }
    }
}
