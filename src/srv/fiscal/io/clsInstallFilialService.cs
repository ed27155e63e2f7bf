using System;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// What the program keeps for a company besides its row and its tasks (which the caller
    /// deletes): its links to channels, partners and processes and its selection in the companies
    /// tree. Its documents, events and XML stay: the law keeps them.
    /// </summary>
    public class clsInstallFilialService : clsAbsDataAccess
    {
        /// <summary>Removes the company's links and tree selection; the errors come back in the result.</summary>
        public async Task<clsReturn> funcDeleteAsync(Filial pclsFilial)
        {
            clsReturn varclsReturn = new clsReturn();
            try
            {
                var varParam = new { pFilial = pclsFilial.CNPJ };
                int varCount = await _clsDataBase.funcExecuteAsync("Delete from ChannelFilial Where FilialId = @pFilial", varParam);
                varCount += await _clsDataBase.funcExecuteAsync("Delete from PartnerFilial Where Filial = @pFilial", varParam);
                varCount += await _clsDataBase.funcExecuteAsync("Delete from ProcFilial Where pFilial = @pFilial", varParam);

                clsDataParameter varclsDataParam = new clsDataParameter();
                await varclsDataParam.funcSetAsync("ActFilial-" + pclsFilial.CNPJ, string.Empty);
                if (clsFunction.IsEqual(await varclsDataParam.funcGetAsync("LAST-FILIAL-FOCUSED"), pclsFilial.CNPJ))
                {
                    await varclsDataParam.funcSetAsync("LAST-FILIAL-FOCUSED", string.Empty);
                }
                varclsReturn.AddMessage(new clsMessage("S", "000", "Empresa " + pclsFilial.CNPJ + " removida: " + varCount + " vínculos excluídos."));
            }
            catch (Exception ex)
            {
                varclsReturn.AddException(ex);
            }
            return varclsReturn;
        }
    }
}
