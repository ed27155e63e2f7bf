using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Data access for Event790700 rows. Every filter is built as SQL text, so each value passes
    /// through funcEscape before it is placed between single quotes.
    /// </summary>
    public class clsDataEvent790700 : clsAbsDataAccess
    {
        #region "Métodos"

        /// <summary>
        /// Retorna um Event790700 baseado na chave primária.
        /// Caso não encontre nenhum retorno NULL.
        /// </summary>
        /// <param name="pChave"></param>
        /// <param name="ptpEvento"></param>
        /// <param name="pSeqEvento"></param>
        /// <param name="nDue"></param>
        /// <param name="nItem"></param>
        /// <returns></returns>
        public Event790700 funcGetItemByKey(
            string pChave,
            string ptpEvento,
            string pSeqEvento,
            string nDue,
            string nItem
            )
        {
            try
            {   //Cria filtro...
                // The key has five parts: Chave, tpEvento, nSeqEvento, nDue and nItem. All five
                // are compared as quoted text.
                string _where = "Chave = '" + funcEscape(pChave) + "'";
                _where = _where + " and tpEvento = '" + funcEscape(ptpEvento) + "'";
                _where = _where + " and nSeqEvento = '" + funcEscape(pSeqEvento) + "'";
                _where = _where + " and nDue = '" + funcEscape(nDue) + "'";
                _where = _where + " and nItem = '" + funcEscape(nItem) + "'";
                // Result blocks the calling thread until the query finishes. FirstOrDefault
                // returns null when no row matches.
                return funcGetByFilter<Event790700>(_where).Result.FirstOrDefault();
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna os Event790700 baseado no documento pai.
        /// </summary>
        /// <param name="pDocument"></param>
        /// <returns></returns>
        public List<Event790700> funcGetListByDoc(Document pDocument)
        {
            try
            {   //Cria filtro...
                // pDocument must not be null, because Chave is read from it before any query runs.
                string _where = "Chave = '" + funcEscape(pDocument.Chave) + "'";
                return funcGetByFilter<Event790700>(_where).Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Insere um novo registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcInsert(Event790700 pObject)
        {
            try
            {
                return funcInsertByObject(typeof(Event790700), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Atualiza um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcUpdate(Event790700 pObject)
        {
            try
            {
                return funcUpdateByObject(typeof(Event790700), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Remove um registro.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public int funcDelete(Event790700 pObject)
        {
            try
            {
                return funcDeleteByObject(typeof(Event790700), pObject);
            }
            catch { throw; }
        }

        /// <summary>
        /// Retorna o total de registros.
        /// </summary>
        /// <returns></returns>
        public async Task<long> funcGetTotalAsync(string ptpEvento)
        {
            try
            {
                // Counts only the rows of the given event type.
                string _where = "tpEvento = '" + funcEscape(ptpEvento) + "'";
                return await funcGetTotalAsync(typeof(Event790700), _where);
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
            // Doubling each quote keeps the value inside its literal, so O'Brien becomes O''Brien.
            // A null value stays null, and the concatenation then turns it into an empty string,
            // so the filter becomes Code = ''.
            return pValue == null ? null : pValue.Replace("'", "''");
        }
        #endregion

    }
}
