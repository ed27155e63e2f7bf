namespace Monitor
{
    public class clsDocScanFactory
    {
        /// <summary>
        /// Returns null when the model matches none of the four checks, so callers must handle a
        /// null handler. Checks run in order and the first match wins.
        /// </summary>
        public intDocScan funcGetClass(string pModel, Filial pFilial)
        {
            if (clsFunction.funcIsNFe(pModel)) { return new clsNFeDistribuicao(pFilial); }
            if (clsFunction.funcIsNFCe(pModel)) { return new clsNFCeDistribuicao(pFilial); }
            if (clsFunction.funcIsCTe(pModel)) { return new clsCTeDistribuicao(pFilial); }
            if (clsFunction.funcIsMDFe(pModel)) { return new clsMDFeDistribuicao(pFilial); }
            return null;
        }
    }
}
