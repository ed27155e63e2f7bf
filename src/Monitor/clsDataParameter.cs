using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    /// <summary>
    /// Reads and writes Code/Value settings. These include counters stored as text.
    /// </summary>
    public class clsDataParameter : clsAbsDataAccess
    {
        #region "Atributos"

        /// <summary>
        /// Cache used only when funcGet is called with pBuffer true. It stays empty until
        /// funcBufferData has run.
        /// </summary>
        private List<Parameter> varParamList = new List<Parameter>();
        #endregion

        #region "Métodos"

        public void funcBufferData()
        {
            // The list is loaded through a new instance, and then only this instance's cache is
            // replaced.
            varParamList = new clsDataParameter().funcGetList();
        }

        /// <summary>
        /// Rotorna um parametro baseado no CODE.
        /// </summary>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public string funcGet(string pCode, bool pBuffer = false)
        {
            try
            {
                Parameter _Param = new Parameter();

                if (pBuffer)
                {
                    // A cached entry whose Code is null makes this Equals call throw.
                    _Param = varParamList.Where(r => r.Code.Equals(pCode)).FirstOrDefault();
                }
                else
                {
                    string _Where = "Code = '" + (pCode == null ? null : pCode.Replace("'", "''")) + "'";
                    _Param = funcGetByFilter<Parameter>(_Where).Result.FirstOrDefault();
                }
                // A missing parameter is returned as an empty string, never as null.
                if (_Param == null)
                {
                    return String.Empty;
                }
                return _Param.Value;
            }
            catch { throw; }
        }

        /// <summary>
        /// Rotorna um parametro baseado no CODE, sem bloquear a thread.
        /// pNullAccept true gives null for a code that is not stored, so the caller can tell it
        /// from a stored empty value; false gives String.Empty, as funcGet does.
        /// pSecondCrypt and pMaskField each remove one layer of the clsSecurity cipher, the second
        /// layer first; a value that does not decrypt was stored in plain text and is returned as
        /// stored.
        /// </summary>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<string> funcGetAsync(string pCode, bool pNullAccept = false, bool pMaskField = false, bool pSecondCrypt = false)
        {
            try
            {
                Parameter _Param = (await funcGetByFilter<Parameter>("Code = @pCode", pParam: new { pCode })).FirstOrDefault();

                if (_Param == null || _Param.Value == null)
                {
                    return pNullAccept ? null : String.Empty;
                }

                string _Valor = _Param.Value;
                if (pSecondCrypt)
                {
                    _Valor = funcUnmask(_Valor);
                }
                if (pMaskField)
                {
                    _Valor = funcUnmask(_Valor);
                }
                return _Valor;
            }
            catch { throw; }
        }

        /// <summary>
        /// One decryption with the program's symmetric cipher. Text that is not a cipher (plain
        /// values such as "5" or "S") comes back unchanged.
        /// </summary>
        private string funcUnmask(string pValue)
        {
            if (String.IsNullOrEmpty(pValue))
            {
                return pValue;
            }
            try
            {
                return new clsSecurity().funcDecryptSymetric(pValue, true);
            }
            catch
            {
                return pValue;
            }
        }

        /// <summary>
        /// Rotorna a lista de parametros.
        /// </summary>
        /// <returns></returns>
        public List<Parameter> funcGetList()
        {
            try
            {
                return funcGetByFilter<Parameter>().Result;
            }
            catch { throw; }
        }

        /// <summary>
        /// Adiciona +1 ao contador.
        /// </summary>
        /// <param name="pCode"></param>
        public bool funcAddCounter(string pCode, bool pBuffer = false)
        {
            try
            {
                string _Valor = funcGet(pCode, pBuffer);
                try
                {
                    // Text that is empty or not numeric falls into the catch and restarts the
                    // counter at 1. For example, "41" becomes "42".
                    _Valor = (Convert.ToInt64(_Valor) + 1).ToString();
                }
                catch
                {
                    _Valor = "1";
                }
                // The read and the write are separate steps. Two concurrent callers can read the
                // same value, and one increment is then lost.
                return funcSet(pCode, _Valor);
                
            }
            catch { return false; }
        }

        public System.Threading.Tasks.Task<bool> funcAddCounterAsync(string pCode, bool pBuffer = false)
        {
            return System.Threading.Tasks.Task.Run(() => funcAddCounter(pCode, pBuffer));
        }

        /// <summary>
        /// Atualiza um parametro.
        /// Caso não exista o parametro, o mesmo será incluído.
        /// </summary>
        /// <param name="pCode"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public bool funcSet(string pCode, string pValue)
        {
            try
            {
                Parameter _Param = new Parameter() { Code = pCode, Value = pValue };
                try
                {   //Caso não tenha atualizado nenhum registro é porque não existe ainda ...
                    // Update first, then insert. An update that affects zero rows means the code
                    // does not exist yet.
                    if (funcUpdateByObject(typeof(Parameter), _Param) == 0)
                    {
                        funcInsertByObject(typeof(Parameter), _Param);
                    }
                    return true;
                }
                catch (Exception) { return false; }

            }
            catch { return false; }
        }

        /// <summary>
        /// Atualiza um parametro sem bloquear a thread; caso não exista, o mesmo será incluído.
        /// pMaskField and pSecondCrypt each add one layer of the clsSecurity cipher, the mask
        /// layer first, so funcGetAsync with the same flags gives the value back.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> funcSetAsync(string paramKey, string paramValue, bool pMaskField = false, bool pSecondCrypt = false)
        {
            string _Valor = paramValue;
            if (pMaskField)
            {
                _Valor = new clsSecurity().funcEncryptTextSymetric(_Valor, true);
            }
            if (pSecondCrypt)
            {
                _Valor = new clsSecurity().funcEncryptTextSymetric(_Valor, true);
            }

            Parameter _Param = new Parameter() { Code = paramKey, Value = _Valor };
            // Update first, then insert, as funcSet does.
            if (await _clsDataBase.funcExecuteAsync(funcGetUpdateSql(typeof(Parameter)), _Param) == 0)
            {
                await _clsDataBase.funcExecuteAsync(funcGetInsertSql(typeof(Parameter)), _Param);
            }
            return true;
        }

        /// <summary>Sets each parameter of the list, as funcSetAsync does one.</summary>
        public async System.Threading.Tasks.Task<bool> funcSetAsync(List<Parameter> pParamList, bool pMaskField = false)
        {
            foreach (Parameter varParam in pParamList)
            {
                await funcSetAsync(varParam.Code, varParam.Value, pMaskField);
            }
            return true;
        }
        #endregion

        /// <summary>Empties this instance's cache (funcBufferData), so funcGet reads again.</summary>
        public void funcResetBuffer()
        {
            varParamList = new List<Parameter>();
        }

        /// <summary>funcBufferData without blocking the thread: this instance's cache for funcGet(pCode, true).</summary>
        public async System.Threading.Tasks.Task funcBufferDataAsync()
        {
            varParamList = await funcGetByFilter<Parameter>();
        }
    }
}
