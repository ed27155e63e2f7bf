using DFe.Utils;
using FastReport;
using MDFe.Damdfe.Base;
using MDFe.Damdfe.Fast;

namespace Monitor
{
    /// <summary>
    /// Holds the branch and XML source used to print MDF-e events.
    /// </summary>
    public class clsPDFMDFeEven : clsAbsPdfObject, intPdfObject
    {
        public clsPDFMDFeEven(Filial pclsFilial, intXmlObject pXmlObject)
        {
            _clsFilial = pclsFilial;
            _XmlObject = pXmlObject;
        }

    }
}
