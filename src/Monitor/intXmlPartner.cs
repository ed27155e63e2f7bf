/*
 * Fills an address into a given Partner and saves XML passed as a string.
 */
using System.Xml;

namespace Monitor
{
    public interface intXmlPartner
    {
        Partner funcReadAddress(XmlDocument pXmlDocument, Partner pPartner);
        clsReturn funcSaveXmlObj(string pXmlObject, bool pRetObject = false);
    }
}
