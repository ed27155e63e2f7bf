using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Data access for Software rows. A software can be found by its key, by an external code, or
    /// by its company.
    /// </summary>
    public class clsDataSoftware : clsAbsDataAccess
    {
        #region "Métodos"

        /// <summary>
        /// Retorna um Software baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public Software funcGetItemByKey(string pCode)
        {
            try
            {   //Cria filtro...
                // The parameter is named pCode, but it is compared with the SoftId column.
                string _where = "SoftId = '" + funcEscape(pCode) + "'";
                // Result blocks until the query finishes. The method returns null when nothing
                // matches.
                return funcGetByFilter<Software>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Software baseado no código externo.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pSoftExtId"></param>
        /// <returns></returns>
        public Software funcGetItemByExtId(string pSoftExtId)
        {
            try
            {   //Cria filtro...
                string _where = "SoftExtId = '" + funcEscape(pSoftExtId) + "'";
                // If several rows share the external code, only the first one returned is used.
                return funcGetByFilter<Software>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Same lookup as funcGetItemByExtId, awaiting the query instead of blocking on it.
        /// Returns null when no software has the external code.
        /// </summary>
        /// <param name="pSoftExtId"></param>
        /// <returns></returns>
        public async Task<Software> funcGetItemByExtIdAsync(string pSoftExtId)
        {
            try
            {   //Cria filtro...
                return (await funcGetByFilter<Software>("SoftExtId = @pSoftExtId", pParam: new { pSoftExtId })).FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um Software baseado na chave primária.
        /// </summary>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public bool funcExist(string pCode)
        {
            try
            {
                // The whole row is loaded only to test that it exists.
                if (funcGetItemByKey(pCode) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna se existe um registro baseado no código externo.
        /// </summary>
        /// <param name="pSoftExtId"></param>
        /// <returns></returns>
        public bool funcExistByExtId(string pSoftExtId)
        {
            try
            {
                // A null or empty code is compared against '', so it matches rows whose code is
                // empty.
                if (funcGetItemByExtId(pSoftExtId) != null)
                {
                    return true;
                }
                return false;
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna um Software baseado no código do pai.
        /// </summary>
        /// <param name="pComId"></param>
        /// <returns></returns>
        public List<Software> funcGetListByCompany(string pComId)
        {
            try
            {   //Cria filtro...
                string _where = "ComId = '" + funcEscape(pComId) + "'";
                // Returns every software of one company. The list is empty when there are none.
                return funcGetByFilter<Software>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Insere um novo registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcInsert(Software pObject)
        {
            try
            {
                return funcInsertByObject(typeof(Software), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Atualiza um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcUpdate(Software pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(Software), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Remove um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcDelete(Software pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(Software), pObject);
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
                // The empty filter counts every software.
                return await funcGetTotalAsync(typeof(Software), "");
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
