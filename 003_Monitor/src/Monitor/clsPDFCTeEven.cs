using NFe.Danfe.Base;
using NFe.Danfe.Fast;
using FastReport;
using FastReport.Export;
namespace Monitor
{
     /// <summary>
     /// PDF object for CTe events; holds the filial and XML object for the shared base.
     /// </summary>
     public class clsPDFCTeEven : clsAbsPdfObject, intPdfObject
    {
        public clsPDFCTeEven(Filial pclsFilial, intXmlObject pXmlObject)
        {
            _clsFilial = pclsFilial;
            _XmlObject = pXmlObject;
        }
    }
}
