/*
 * Reads and writes the external systems and the links that say which companies each one serves, as
 * two kinds of rows. A system is inserted or updated according to its ID, and deleting one first
 * removes its links. The link set of a system is always replaced whole, never edited row by row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>The external systems (ExtSyst), by name.</summary>
    public class clsDataExtSyst : clsAbsDataAccess
    {
        public async Task<List<ExtSyst>> funcGetListAsync()
        {
            return await funcGetByFilter<ExtSyst>("", "Name");
        }

        public async Task<ExtSyst> funcGetItemByKeyAsync(string pID)
        {
            return (await funcGetByFilter<ExtSyst>("ID = @ID", "", 0, 0, new { ID = pID })).FirstOrDefault();
        }

        /// <summary>Inserts a new system (its ID taken from the counter) or updates the one kept.</summary>
        public async Task<ExtSyst> funcSaveAsync(ExtSyst pObject)
        {
            // Three cases: no ID means a new system numbered from the counter; an ID not yet
            // stored is inserted as given; a stored ID is updated. The same object comes back,
            // carrying the new ID in the first case.
            if (clsFunction.IsEmpty(pObject.ID))
            {
                pObject.ID = funcGetNextId(typeof(ExtSyst));
                funcInsertByObject(typeof(ExtSyst), pObject);
            }
            else if (await funcGetItemByKeyAsync(pObject.ID) == null)
            {
                funcInsertByObject(typeof(ExtSyst), pObject);
            }
            else
            {
                funcUpdateByObject(typeof(ExtSyst), pObject);
            }
            return pObject;
        }

        /// <summary>Deletes the system with its company links.</summary>
        public async Task funcDeleteAsync(ExtSyst pObject)
        {
            // Links go first so that no ExtSystFilial row keeps naming a system that is gone.
            await new clsDataExtSystFilial().funcDeleteByExtSystAsync(pObject.ID);
            funcDeleteByObject(typeof(ExtSyst), pObject);
        }
    }

    /// <summary>The companies each external system serves (ExtSystFilial).</summary>
    public class clsDataExtSystFilial : clsAbsDataAccess
    {
        public async Task<List<ExtSystFilial>> funcGetListByFilialAsync(string pFilial)
        {
            return await funcGetByFilter<ExtSystFilial>("FilialId = @FilialId", "", 0, 0, new { FilialId = pFilial });
        }

        public async Task<List<ExtSystFilial>> funcGetListByExtSystAsync(string pExtSystId)
        {
            return await funcGetByFilter<ExtSystFilial>("ExtSystId = @ExtSystId", "", 0, 0, new { ExtSystId = pExtSystId });
        }

        /// <summary>The system serves exactly the companies of pFilialList.</summary>
        public async Task funcSetListAsync(string pExtSystId, IEnumerable<string> pFilialList)
        {
            // Delete then insert: the old links are dropped, so an empty list leaves the system
            // with no company, and Distinct keeps one row per company when the list repeats one.
            await funcDeleteByExtSystAsync(pExtSystId);
            foreach (string varFilial in pFilialList.Distinct())
            {
                funcInsertByObject(typeof(ExtSystFilial), new ExtSystFilial { ExtSystId = pExtSystId, FilialId = varFilial });
            }
        }

        public async Task funcDeleteByExtSystAsync(string pExtSystId)
        {
            foreach (ExtSystFilial varItem in await funcGetListByExtSystAsync(pExtSystId))
            {
                funcDeleteByObject(typeof(ExtSystFilial), varItem);
            }
        }
    }
}
