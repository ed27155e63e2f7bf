using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>The DU-E kept for the companies, as the Portal Único last answered them.</summary>
    public class clsDataDueHeader : clsAbsDataAccess
    {
        /// <summary>The DU-E of those numbers, of any company.</summary>
        public async Task<List<DueHeader>> funcGetItemByDueNumListAsync(List<string> pNumList)
        {
            return await funcGetByFilter<DueHeader>("Num in @pNumList", "Filial, Num", 0, 0, new { pNumList });
        }

        /// <summary>The company's DU-E of that number, or null.</summary>
        public async Task<DueHeader> funcGetItemByKeyAsync(string pFilial, string pNum)
        {
            return (await funcGetByFilter<DueHeader>("Filial = @pFilial and Num = @pNum", "", 0, 0, new { pFilial, pNum })).FirstOrDefault();
        }

        /// <summary>Keeps the DU-E: a new one is added, a known one takes the values given.</summary>
        public async Task funcSaveAsync(DueHeader pObject)
        {
            if (await funcGetItemByKeyAsync(pObject.Filial, pObject.Num) == null) { funcInsertByObject(typeof(DueHeader), pObject); }
            else { funcUpdateByObject(typeof(DueHeader), pObject); }
        }
    }

    /// <summary>The items of the DU-E and the export NF-e items they declare.</summary>
    public class clsDataDueItem : clsAbsDataAccess
    {
        public async Task<List<DueItem>> funcGetListByNumListAsync(List<string> pNumList)
        {
            return await funcGetByFilter<DueItem>("Num in @pNumList", "Filial, Num", 0, 0, new { pNumList });
        }

        public async Task<List<DueItem>> funcGetListByKeyAsync(string pFilial, string pNum)
        {
            return await funcGetByFilter<DueItem>("Filial = @pFilial and Num = @pNum", "", 0, 0, new { pFilial, pNum });
        }

        /// <summary>The keys of the export NF-e the items declare, each once.</summary>
        public List<string> funcGetExpNFeKeyList(List<DueItem> pList)
        {
            return pList.Where(r => !string.IsNullOrEmpty(r.ExpNFe)).Select(r => r.ExpNFe).Distinct().ToList();
        }

        /// <summary>The company's DU-E holds these items from now on.</summary>
        public async Task funcSaveListAsync(string pFilial, string pNum, List<DueItem> pList)
        {
            await _clsDataBase.funcExecuteAsync("Delete from DueItem Where Filial = @pFilial and Num = @pNum", new { pFilial, pNum });
            pList.ForEach(r => funcInsertByObject(typeof(DueItem), r));
        }
    }

    /// <summary>The remittance NF-e items each DU-E item exports, with the quantity.</summary>
    public class clsDataDueItemRem : clsAbsDataAccess
    {
        public async Task<List<DueItemRem>> funcGetListByRemNFeListAsync(List<string> pKeyList)
        {
            return await funcGetByFilter<DueItemRem>("RemNFe in @pKeyList", "Filial, Num", 0, 0, new { pKeyList });
        }

        public async Task<List<DueItemRem>> funcGetListByKeyAsync(string pFilial, string pNum)
        {
            return await funcGetByFilter<DueItemRem>("Filial = @pFilial and Num = @pNum", "", 0, 0, new { pFilial, pNum });
        }

        /// <summary>The numbers of the DU-E, each once.</summary>
        public List<string> funcGetNumList(List<DueItemRem> pList)
        {
            return pList.Select(r => r.Num).Distinct().ToList();
        }

        /// <summary>The company's DU-E exports these remittance items from now on.</summary>
        public async Task funcSaveListAsync(string pFilial, string pNum, List<DueItemRem> pList)
        {
            await _clsDataBase.funcExecuteAsync("Delete from DueItemRem Where Filial = @pFilial and Num = @pNum", new { pFilial, pNum });
            pList.ForEach(r => funcInsertByObject(typeof(DueItemRem), r));
        }
    }

    /// <summary>The items of the NF-e.</summary>
    public class clsDataDocItem : clsAbsDataAccess
    {
        /// <summary>The items of the NF-e of those keys, the items of one NF-e together, in item order.</summary>
        public async Task<List<DocItem>> funcGetListByChaveListAsync(List<string> pKeyList)
        {
            return (await funcGetByFilter<DocItem>("Chave in @pKeyList", "", 0, 0, new { pKeyList }))
                .OrderBy(r => r.Chave).ThenBy(r => clsFunction.funcConvStrToInt(r.nItem)).ToList();
        }

        /// <summary>Adds the item; one already kept for the key and number stays as it is.</summary>
        public int funcInsert(DocItem pObject)
        {
            return funcInsertByObject(typeof(DocItem), pObject);
        }
    }
}
