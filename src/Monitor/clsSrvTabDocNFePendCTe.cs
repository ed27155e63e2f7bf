using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The query of the report of NF-e whose hired freight has no CT-e yet: the documents of the
    /// filter that the analyser marked NFE_TRANSPORT_PENDEN. Its values are in Parameters.
    /// </summary>
    public class clsSrvTabDocNFePendCTe
    {
        public Dapper.DynamicParameters Parameters { get; private set; }

        public Task<string> funcGetSqlStrSelectAsync(clsDataFilter pclsDataFilter)
        {
            Parameters = new Dapper.DynamicParameters();
            return Task.FromResult(new clsDataDoc().funcGetSqlByFilter(pclsDataFilter, new List<string> { clsAbsAnalizer.consNFE_TRANSPORT_PENDEN }, Parameters));
        }
    }
}
