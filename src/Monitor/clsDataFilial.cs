using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataFilial : clsAbsDataAccess
    {
        public Filial funcGetItemByKey(string pCNPJ)
        {
            try
            {
                var varFilter = "Cnpj = '" + pCNPJ?.Replace("'", "''") + "'";
                // Ordering by name only matters when more than one row shares the CNPJ; the first
                // row in that order is returned.
                var varOrder = "Nome";
                return base.funcGetByFilter<Filial>(varFilter, varOrder).Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The companies as shown on screen; kept for every instance until funcResetBufferAsync.
        /// </summary>
        private static List<FilialView> _Buffer;

        public async Task<List<FilialView>> funcGetListAsync(bool pBuffer)
        {
            if (pBuffer && _Buffer != null)
            {
                return _Buffer;
            }
            _Buffer = funcGetList().Select(r => (FilialView)funcCopy<Filial, FilialView>(r)).ToList();
            _Buffer.ForEach(r => { r.CNPJView = r.CNPJ; r.NomeView = r.Nome; });
            return _Buffer;
        }

        /// <summary>
        /// The companies as shown on screen; with pNoDummy, without the placeholder company
        /// (clsDataGeral.funcGetFilialDummnyIdnt) that keeps the deposit/cross-docking documents.
        /// </summary>
        public async Task<List<FilialView>> funcGetListAsync(bool pBuffer, bool pNoDummy)
        {
            List<FilialView> varList = await funcGetListAsync(pBuffer);
            return pNoDummy ? varList.Where(r => !clsFunction.IsEqual(r.CNPJ, clsDataGeral.funcGetFilialDummnyIdnt())).ToList() : varList;
        }

        /// <summary>The company as shown on screen; null when none has the CNPJ.</summary>
        public async Task<FilialView> funcGetItemByKeyAsync(string pCNPJ, bool pBuffer = true)
        {
            return (await funcGetListAsync(pBuffer)).FirstOrDefault(r => clsFunction.IsEqual(r.CNPJ, pCNPJ));
        }

        public async Task funcResetBufferAsync()
        {
            _Buffer = null;
        }

        public List<Filial> funcGetList()
        {
            try
            {
                var varFilter = "";
                return base.funcGetByFilter<Filial>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public List<Filial> funcGetListByCertifType(string pCertType)
        {
            try
            {
                // Values are embedded in the filter with single quotes doubled.
                string sqlFilter = $"CertifType = '{pCertType?.Replace("'", "''")}'";
                return base.funcGetByFilter<Filial>(sqlFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The companies with the given certificate type as shown on screen (CNPJView and
        /// NomeView filled like funcGetListAsync); read from the table, not from the buffer.
        /// </summary>
        public async Task<List<FilialView>> funcGetListByCertifTypeAsync(string pCertType)
        {
            try
            {
                List<Filial> varFilialList = await base.funcGetByFilter<Filial>("CertifType = @pCertType", pParam: new { pCertType });
                List<FilialView> varViewList = varFilialList.Select(r => (FilialView)funcCopy<Filial, FilialView>(r)).ToList();
                varViewList.ForEach(r => { r.CNPJView = r.CNPJ; r.NomeView = r.Nome; });
                return varViewList;
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(Filial pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(Filial), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Filial pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(Filial), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Filial pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(Filial), pObject);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>Deletes the company's row; the companies kept on screen are read again.</summary>
        public async Task<int> funcDeleteAsync(Filial pObject)
        {
            int varCount = funcDelete(pObject);
            await funcResetBufferAsync();
            return varCount;
        }
        /// <summary>Updates the company's row; with pResetBuffer the companies kept on screen are read again.</summary>
        public async Task<int> funcUpdateAsync(Filial pObject, bool pResetBuffer)
        {
            int varCount = funcUpdate(pObject);
            if (pResetBuffer) { await funcResetBufferAsync(); }
            return varCount;
        }
        /// <summary>
        /// A new company made from another: its state, environment, certificate and scan settings,
        /// with no CNPJ/CPF (the user gives the new one) and no scan progress (NSUs, last scans).
        /// </summary>
        public FilialView funcCopyFilial(FilialView pFilial)
        {
            FilialView varCopy = (FilialView)funcCopy<FilialView, FilialView>(pFilial);
            foreach (var varField in typeof(Filial).GetProperties().Where(r => r.Name.StartsWith("NSU") || (r.Name.Contains("Scan") && r.Name != nameof(Filial.DisableAutoScan))))
            {
                varField.SetValue(varCopy, null);
            }
            varCopy.CNPJ = varCopy.CNPJView = string.Empty;
            varCopy.TreeOpen = null;
            return varCopy;
        }
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                return await base.funcGetTotalAsync(typeof(Filial), "", "");
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalByCnpjSubStrAsync(int pStart, int pEnd)
        {
            try
            {
                // pStart and pEnd are passed straight to substr as start position and length, e.g.
                // substr(CNPJ,1,8) takes the first eight characters; the distinct values are counted.
                var strSql = "(Select distinct substr(CNPJ," + pStart + "," + pEnd + ") as Raiz from Filial) Raizes";
                return await base.funcGetTotalAsync(strSql, "", "");
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalByCertifTypeAsync(string pCertType)
        {
            try
            {
                // This condition is passed as the filter, unlike the substr text above.
                var strSql = $"CertifType = '{pCertType?.Replace("'", "''")}'";
                return await base.funcGetTotalAsync(typeof(Filial), strSql, "");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Fills the companies kept for every instance (the buffer funcGetListAsync(true) reads).</summary>
        public async Task funcBufferDataAsync()
        {
            await funcGetListAsync(false);
        }
    }
}
