/*
 * Picks the PDF class for a fiscal document from its model code, so callers can get either the
 * document renderer or the event renderer through the shared intPdfObject interface. Both methods
 * test the model in the same order, NFe, NFCe, CTe and then MDFe, and pass the branch and the
 * parsed XML object to the chosen class.
 */
namespace Monitor
{
    public class clsPdfFactory
    {
        /// <summary>
        /// Returns the first class whose model test matches. A model that matches none of the four
        /// gives null, so callers must check before use.
        /// </summary>
        public intPdfObject funcGetDocClass(Filial pFilial, intXmlObject pXmlObject, string pModel)
        {
            if (clsFunction.funcIsNFe(pModel))
            {
                return new clsPDFNFeDoc(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsNFCe(pModel))
            {
                return new clsPDFNFCeDoc(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsCTe(pModel))
            {
                return new clsPDFCTeDoc(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsMDFe(pModel))
            {
                return new clsPDFMDFeDoc(pFilial, pXmlObject);
            }

            return null;
        }
        /// <summary>
        /// Builds the event classes instead of the document classes. An unrecognized model again
        /// returns null.
        /// </summary>
        public intPdfObject funcGetEventClass(Filial pFilial, intXmlObject pXmlObject, string pModel)
        {
            if (clsFunction.funcIsNFe(pModel))
            {
                return new clsPDFNFeEven(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsNFCe(pModel))
            {
                return new clsPDFNFCeEven(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsCTe(pModel))
            {
                return new clsPDFCTeEven(pFilial, pXmlObject);
            }
            else if (clsFunction.funcIsMDFe(pModel))
            {
                return new clsPDFMDFeEven(pFilial, pXmlObject);
            }
            return null;
        }
    }
}
