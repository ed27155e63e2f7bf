using System.Threading.Tasks;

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

        /// <summary>
        /// The scan of a model for the company: the documents it received (pScanOut false) come
        /// from the SEFAZ distribution of the model (funcGetClass). Null for the documents it
        /// issued (pScanOut true), which no SEFAZ service here gives apart from that distribution
        /// (asking it again would only repeat the same NSU), and for models without a
        /// distribution here (NFS-e, CF-e).
        /// </summary>
        public Task<intDocScan> funcGetClassAsync(string pModel, Filial pFilial, bool pScanOut)
        {
            if (pScanOut || pFilial == null) { return Task.FromResult<intDocScan>(null); }
            return Task.FromResult(funcGetClass(pModel, pFilial));
        }
    }
}
