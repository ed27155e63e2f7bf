using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using data.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The companies' SAT equipments kept in the SatSerial table.
    /// </summary>
    public class clsDataSatSerial : clsAbsDataAccess
    {
        /// <summary>The rows read last, kept for every instance until an update resets them.</summary>
        private static List<SatSerial> _Buffer;

        /// <summary>The equipments of the company (pCNPJ), in serial order; pBuffer reads the kept rows.</summary>
        public async Task<List<SatSerial>> funcGetListByFilialAsync(string pCNPJ, bool pBuffer)
        {
            if (!pBuffer || _Buffer == null)
            {
                _Buffer = await funcGetByFilter<SatSerial>("", "Filial, Serial");
            }
            return _Buffer.Where(r => clsFunction.IsEqual(r.Filial, pCNPJ)).ToList();
        }

        /// <summary>Keeps the row; pResetBuffer drops the kept rows so the next read sees it.</summary>
        public async Task<int> funcUpdateAsync(SatSerial pObject, bool pResetBuffer)
        {
            int varTotal = await Task.Run(() => funcUpdateByObject(typeof(SatSerial), pObject));
            if (pResetBuffer)
            {
                _Buffer = null;
            }
            return varTotal;
        }
    }
}
