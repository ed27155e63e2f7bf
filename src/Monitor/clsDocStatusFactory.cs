/*
 * Builds the status checker for a document's model from the Filial and the document, testing NFe,
 * NFCe, CTe and MDFe in that order.
 */
namespace Monitor
{
    public class clsDocStatusFactory
    {
        public intDocStatus funcGetClass(string pModel, Filial pFilial, Document pDocument)
        {
            if (clsFunction.funcIsNFe(pModel)) { return new clsNFeStatus(pFilial, pDocument); }
            if (clsFunction.funcIsNFCe(pModel)) { return new clsNFCeStatus(pFilial, pDocument); }
            if (clsFunction.funcIsCTe(pModel)) { return new clsCTeStatus(pFilial, pDocument); }
            if (clsFunction.funcIsMDFe(pModel)) { return new clsMDFeStatus(pFilial, pDocument); }
            // Any other model gets no checker and returns null.
            return null;
        }
    }
}
