using NFe.Danfe.Base.NFCe;
using FastReport;

namespace Monitor
{
    /// <summary>
    /// PDF handler for NFCe events. It only keeps the Filial and the XML source.
    /// </summary>
    public class clsPDFNFCeEven : Monitor.clsAbsPdfObject, intPdfObject
    {
        public clsPDFNFCeEven(Monitor.Filial pclsFilial, intXmlObject pXmlObject)
        {
            this._clsFilial = pclsFilial;
            this._XmlObject = pXmlObject;
        }
    }
}
