using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Data access for Feature rows. A feature can be found by its own key, by an external code, or
    /// by its software.
    /// </summary>
    public class clsDataFeature : clsAbsDataAccess
    {
        #region "Métodos"

        /// <summary>
        /// Retorna um Feature baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <returns></returns>
        public Feature funcGetItemByKey(string pFeatId)
        {
            try
            {   //Cria filtro...
                string _where = "FeatId = '" + funcEscape(pFeatId) + "'";
                // Result blocks until the query finishes. The method returns null when nothing is
                // found.
                return funcGetByFilter<Feature>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Feature baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <returns></returns>
        public Feature funcIsReleased(string pFeatId)
        {
            // This runs the same query as funcGetItemByKey and returns the row itself, not a flag.
            try
            {   //Cria filtro...
                string _where = "FeatId = '" + funcEscape(pFeatId) + "'";
                return funcGetByFilter<Feature>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Feature baseado no código externo.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pFeatExtId"></param>
        /// <returns></returns>
        public Feature funcGetItemByExtId(string pFeatExtId)
        {
            try
            {   //Cria filtro...
                // If several rows share the external code, only the first one returned is used.
                string _where = "FeatExtId = '" + funcEscape(pFeatExtId) + "'";
                return funcGetByFilter<Feature>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um Feature baseado na chave primária.
        /// </summary>
        /// <param name="pFeatId"></param>
        /// <returns></returns>
        public bool funcExist(string pFeatId)
        {
            try
            {
                // The whole row is loaded only to test that it exists.
                if (funcGetItemByKey(pFeatId) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um Feature baseado no código externo.
        /// </summary>
        /// <param name="pFeatExtId"></param>
        /// <returns></returns>
        public bool funcExistByExtId(string pFeatExtId)
        {
            try
            {
                // Existence is decided through funcGetItemByExtId, so an empty or null code
                // compares against ''.
                if (funcGetItemByExtId(pFeatExtId) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Feature baseado no código do pai.
        /// </summary>
        /// <param name="pSoftId"></param>
        /// <returns></returns>
        public List<Feature> funcGetListBySoftware(string pSoftId)
        {
            try
            {   //Cria filtro...
                // Returns all features of one software. The list is empty when there are none.
                string _where = "SoftId = '" + funcEscape(pSoftId) + "'";
                return funcGetByFilter<Feature>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Same list as funcGetListBySoftware, awaiting the query instead of blocking on it.
        /// </summary>
        /// <param name="pSoftId"></param>
        /// <returns></returns>
        public async Task<List<Feature>> funcGetListBySoftwareAsync(string pSoftId)
        {
            try
            {   //Cria filtro...
                return await funcGetByFilter<Feature>("SoftId = @pSoftId", pParam: new { pSoftId });
            }
            catch { throw; }
        }

        /// <summary>
        /// Insere um novo registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcInsert(Feature pObject)
        {
            try
            {
                return funcInsertByObject(typeof(Feature), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Atualiza um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcUpdate(Feature pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(Feature), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Remove um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcDelete(Feature pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(Feature), pObject);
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
                // The empty filter counts every feature.
                return await funcGetTotalAsync(typeof(Feature), "");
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
