using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Data access for the link table between features and products. Its key has two parts, FeatId
    /// and ProdId.
    /// </summary>
    public class clsDataFeatureProduct : clsAbsDataAccess
    {
        #region "Métodos"

        /// <summary>
        /// Retorna um FeatureProduct baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <param name="pProdId"></param>
        /// <returns></returns>
        public FeatureProduct funcGetItemByKey(string pFeatId, string pProdId)
        {
            try
            {   //Cria filtro...
                // Both parts of the key must match. Each part is escaped on its own.
                string _where = "FeatId = '" + funcEscape(pFeatId) + "' AND ProdId = '" + funcEscape(pProdId) + "'";
                // Result blocks until the query completes. The method returns null when no link
                // exists.
                return funcGetByFilter<FeatureProduct>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um FeatureProduct baseado na chave primária.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <param name="pProdId"></param>
        /// <returns></returns>
        public bool funcExist(string pFeatId, string pProdId)
        {
            try
            {
                // The existence check loads the whole row through funcGetItemByKey. It does not
                // run a separate count query.
                if (funcGetItemByKey(pFeatId, pProdId) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um FeatureProduct baseado no código do pai.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <returns></returns>
        public List<FeatureProduct> funcGetListByFeature(string pFeatId)
        {
            try
            {   //Cria filtro...
                // Returns every product linked to one feature. The list is empty when there are
                // none.
                string _where = "FeatId = '" + funcEscape(pFeatId) + "'";
                return funcGetByFilter<FeatureProduct>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um FeatureProduct baseado no código do pai.
        /// </summary>
        /// <param name="pSoftId"></param>
        /// <returns></returns>
        public List<FeatureProduct> funcGetListBySoftware(string pSoftId)
        {
            try
            {   //Cria filtro...
                // This filters on a SoftId column of the link table, not on FeatId.
                string _where = "SoftId = '" + funcEscape(pSoftId) + "'";
                return funcGetByFilter<FeatureProduct>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Insere um novo registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcInsert(FeatureProduct pObject)
        {
            try
            {
                return funcInsertByObject(typeof(FeatureProduct), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Atualiza um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcUpdate(FeatureProduct pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(FeatureProduct), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Remove um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcDelete(FeatureProduct pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(FeatureProduct), pObject);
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
                // The empty filter counts every row in the table.
                return await funcGetTotalAsync(typeof(FeatureProduct), "");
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
            // Single quotes are doubled so a value cannot end its SQL literal early. A null value
            // becomes an empty literal in the filter.
            return pValue == null ? null : pValue.Replace("'", "''");
        }
        #endregion
    }
}
