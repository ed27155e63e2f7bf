using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Data access for Product rows. A product can be found by its key, by an external code, or by
    /// its software.
    /// </summary>
    public class clsDataProduct : clsAbsDataAccess
    {
        #region "Métodos"

        /// <summary>
        /// Retorna um Product baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pProdId"></param>
        /// <returns></returns>
        public Product funcGetItemByKey(string pProdId)
        {
            try
            {   //Cria filtro...
                string _where = "ProdId = '" + funcEscape(pProdId) + "'";
                // Result blocks until the query finishes. The method returns null when no product
                // matches.
                return funcGetByFilter<Product>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Product baseado no código externo.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pProdExtId"></param>
        /// <returns></returns>
        public Product funcGetItemByExtId(string pProdExtId)
        {
            try
            {   //Cria filtro...
                string _where = "ProdExtId = '" + funcEscape(pProdExtId) + "'";
                // If several rows share the external code, only the first one returned is used.
                return funcGetByFilter<Product>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um Product baseado na chave primária.
        /// </summary>
        /// <param name="pProdId"></param>
        /// <returns></returns>
        public bool funcExist(string pProdId)
        {
            try
            {
                // The whole row is loaded only to test that it exists.
                if (funcGetItemByKey(pProdId) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um Product baseado no código externo.
        /// </summary>
        /// <param name="pProdIdExt"></param>
        /// <returns></returns>
        public bool funcExistByExtId(string pProdIdExt)
        {
            try
            {
                // A null or empty code is compared against '', so it matches rows whose code is
                // empty.
                if (funcGetItemByExtId(pProdIdExt) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Product baseado no código do pai.
        /// </summary>
        /// <param name="pSoftId"></param>
        /// <returns></returns>
        public List<Product> funcGetListBySoftware(string pSoftId)
        {
            try
            {   //Cria filtro...
                string _where = "SoftId = '" + funcEscape(pSoftId) + "'";
                // Returns all products of one software. The list is empty when there are none.
                return funcGetByFilter<Product>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Same list as funcGetListBySoftware, awaiting the query instead of blocking on it.
        /// </summary>
        /// <param name="pSoftId"></param>
        /// <returns></returns>
        public async Task<List<Product>> funcGetListBySoftwareAsync(string pSoftId)
        {
            try
            {   //Cria filtro...
                return await funcGetByFilter<Product>("SoftId = @pSoftId", pParam: new { pSoftId });
            }
            catch { throw; }
        }

        /// <summary>
        /// Insere um novo registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcInsert(Product pObject)
        {
            try
            {
                return funcInsertByObject(typeof(Product), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Atualiza um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcUpdate(Product pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(Product), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Remove um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcDelete(Product pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(Product), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna o total de registros.
        /// </summary>
        /// <returns></returns>
        public async Task<long> funcGetTotalAsync()
        {
            try
            {
                // The empty filter counts every product.
                return await funcGetTotalAsync(typeof(Product), "");
            }
            catch { throw; }
        }

        /// <summary>
        /// Duplica as aspas simples do valor usado no filtro.
        /// </summary>
        /// <param name="pValue"></param>
        /// <returns></returns>
        private static string funcEscape(string pValue)
        {
            // Single quotes are doubled so the value stays inside its literal. A null value
            // becomes an empty literal.
            return pValue == null ? null : pValue.Replace("'", "''");
        }
        #endregion

    }
}
