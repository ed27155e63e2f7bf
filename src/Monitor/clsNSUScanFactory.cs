/*
 * Builds the NSU query object matching a document type (NFE, CTE, MDFE or NFCE), compared in upper
 * case, passing branch and NSU number through unchanged.
 */
namespace Monitor
{
    public class clsNSUScanFactory
    {
        public intNSUScan funcGetClass(string pDocType, Filial pFilial, string pNSUNumber)
        {
            // A null pDocType throws here before any match.
            string typeUpper = pDocType.ToUpper();

            if (typeUpper.Equals("NFE"))
            {
                return new clsNFeConsNSU(pFilial, pNSUNumber);
            }

            if (typeUpper.Equals("CTE"))
            {
                return new clsCTeConsNSU(pFilial, pNSUNumber);
            }

            if (typeUpper.Equals("MDFE"))
            {
                return new clsMDFeConsNSU(pFilial, pNSUNumber);
            }

            if (typeUpper.Equals("NFCE"))
            {
                return new clsNFCeConsNSU(pFilial, pNSUNumber);
            }

            // Any other type yields null, so callers must check the result.
            return null;
        }
    }
}
