using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>Companies as the services look them up.</summary>
    public static class clsSrvGeral
    {
        /// <summary>The company of that CNPJ (from the buffered list with pBuffer), or null.</summary>
        public static async Task<FilialView> funcGetFilialAsync(string pCNPJ, bool pBuffer = true)
        {
            return (await new clsDataFilial().funcGetListAsync(pBuffer)).FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, pCNPJ));
        }
    }
}
