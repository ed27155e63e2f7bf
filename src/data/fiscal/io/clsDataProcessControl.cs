/*
 * Data access for the gatehouse workflow: processes with their companies and steps, sub-processes
 * in which a truck and driver pass through a process, the passages through steps, the documents of
 * a passage, drivers, trucks and access profiles. Every class reads through funcGetByFilter with a
 * where text, an order text and a parameter object, and writes with the generic insert, update and
 * delete by type. Readers taking a list of passages collect its distinct keys and fetch the linked
 * rows in one query. Counter-keyed inserts set the new ID on the caller's object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>The gatehouse's processes.</summary>
    public class clsDataProcesses : clsAbsDataAccess
    {
        public async Task<List<Processes>> funcGetListAsync()
        {
            return await funcGetByFilter<Processes>("", "ProcName");
        }

        public async Task<Processes> funcGetItemByKeyAsync(string pProcID)
        {
            return (await funcGetByFilter<Processes>("ProcID = @pProcID", "", 0, 0, new { pProcID })).FirstOrDefault();
        }

        /// <summary>The processes the sub-processes run in.</summary>
        public async Task<List<Processes>> funcGetListBySubProcListAsync(List<SubProc> pSubProcList)
        {
            // Distinct keeps the in-list to one entry per process even when many sub-processes
            // share one.
            List<string> pKeyList = pSubProcList.Select(r => r.procID).Distinct().ToList();
            return await funcGetByFilter<Processes>("ProcID in @pKeyList", "ProcName", 0, 0, new { pKeyList });
        }

        /// <summary>A new process takes the next id.</summary>
        public Task<int> funcInsertAsync(Processes pObject)
        {
            // The ID is written into pObject inside the task, so the caller sees it once the
            // returned task has completed.
            return Task.Run(() => { pObject.ProcID = funcGetNextId(typeof(Processes)); return funcInsertByObject(typeof(Processes), pObject); });
        }

        public Task<int> funcUpdateAsync(Processes pObject) => Task.Run(() => funcUpdateByObject(typeof(Processes), pObject));
        public Task<int> funcDeleteAsync(Processes pObject) => Task.Run(() => funcDeleteByObject(typeof(Processes), pObject));
    }

    /// <summary>The companies of each process.</summary>
    public class clsDataProcFilial : clsAbsDataAccess
    {
        public async Task<List<ProcFilial>> funcGetListByProcAsync(string pProcID)
        {
            return await funcGetByFilter<ProcFilial>("ProcID = @pProcID", "pFilial", 0, 0, new { pProcID });
        }

        public async Task<ProcFilial> funcGetItemByKeyAndFilialAsync(string pProcID, string pFilial)
        {
            // Matches a single process-company pair, giving null when the pair is not stored.
            return (await funcGetByFilter<ProcFilial>("ProcID = @pProcID and pFilial = @pFilial", "", 0, 0, new { pProcID, pFilial })).FirstOrDefault();
        }

        public Task<int> funcInsertAsync(ProcFilial pObject) => Task.Run(() => funcInsertByObject(typeof(ProcFilial), pObject));
        public Task<int> funcUpdateAsync(ProcFilial pObject) => Task.Run(() => funcUpdateByObject(typeof(ProcFilial), pObject));
        public Task<int> funcDeleteAsync(ProcFilial pObject) => Task.Run(() => funcDeleteByObject(typeof(ProcFilial), pObject));

        /// <summary>Every company of the process.</summary>
        public async Task<int> funcDeleteAsync(string pProcID)
        {
            // One statement removes every company row of the process, rather than a delete per
            // object as the ProcFilial overload does; the two overloads differ only by argument
            // type.
            return await _clsDataBase.funcExecuteAsync("Delete from ProcFilial Where ProcID = @pProcID", new { pProcID });
        }

        public Task<int> funcDeleteByIdAsync(string pProcID) => funcDeleteAsync(pProcID);
    }

    /// <summary>The steps of each process.</summary>
    public class clsDataProcStep : clsAbsDataAccess
    {
        public async Task<List<ProcStep>> funcGetListByProcIDAsync(string pProcID)
        {
            return await funcGetByFilter<ProcStep>("ProcID = @pProcID", "stepID", 0, 0, new { pProcID });
        }

        /// <summary>The steps the passages went through.</summary>
        public async Task<List<ProcStep>> funcGetListByStepListAsync(List<SubProcStep> pSubProcStepList)
        {
            List<string> pKeyList = pSubProcStepList.Select(r => r.stepID).Distinct().ToList();
            // Keys are the passages' distinct stepIDs, so a step visited by many passages is read
            // once.
            return await funcGetByFilter<ProcStep>("stepID in @pKeyList", "stepID", 0, 0, new { pKeyList });
        }

        public async Task<ProcStep> funcGetItemByProcIdAndName(string pProcID, string pStepName)
        {
            // The name is matched within one process only, so two processes may each have a step
            // of the same name; null when none matches.
            return (await funcGetByFilter<ProcStep>("ProcID = @pProcID and stepName = @pStepName", "", 0, 0, new { pProcID, pStepName })).FirstOrDefault();
        }

        /// <summary>A new step takes the next id; gives the step kept.</summary>
        public Task<ProcStep> funcInsertAsync(ProcStep pObject)
        {
            // Unlike the other inserts here, this returns the stored step itself with its new
            // stepID rather than the insert's int result.
            return Task.Run(() => { pObject.stepID = funcGetNextId(typeof(ProcStep)); funcInsertByObject(typeof(ProcStep), pObject); return pObject; });
        }

        public Task<ProcStep> funcUpdateAsync(ProcStep pObject)
        {
            return Task.Run(() => { funcUpdateByObject(typeof(ProcStep), pObject); return pObject; });
        }

        public Task<int> funcDeleteAsync(ProcStep pObject) => Task.Run(() => funcDeleteByObject(typeof(ProcStep), pObject));

        /// <summary>Every step of the process.</summary>
        public async Task<int> funcDeleteAsync(string pProcID)
        {
            // Removes all steps of the process in one statement; it touches no passage that names
            // those steps.
            return await _clsDataBase.funcExecuteAsync("Delete from ProcStep Where ProcID = @pProcID", new { pProcID });
        }
    }

    /// <summary>The sub-processes: a truck and driver passing through a process for a company.</summary>
    public class clsDataSubProc : clsAbsDataAccess
    {
        public async Task<SubProc> funcGetItemByKeyAsync(string pSubProcID)
        {
            return (await funcGetByFilter<SubProc>("SubProcID = @pSubProcID", "", 0, 0, new { pSubProcID })).FirstOrDefault();
        }

        public async Task<List<SubProc>> funcGetListByProcAsync(string pProcID)
        {
            return await funcGetByFilter<SubProc>("procID = @pProcID", "SubProcID", 0, 0, new { pProcID });
        }

        /// <summary>The sub-processes of the passages.</summary>
        public async Task<List<SubProc>> funcGetListBySubProcListAsync(List<SubProcStep> pSubProcStepList)
        {
            // Each sub-process appears once in the key list however many of its passages are
            // given.
            List<string> pKeyList = pSubProcStepList.Select(r => r.SubProcID).Distinct().ToList();
            return await funcGetByFilter<SubProc>("SubProcID in @pKeyList", "SubProcID", 0, 0, new { pKeyList });
        }

        /// <summary>The sub-processes of the passages that run for the companies (for any, with none given).</summary>
        public async Task<List<SubProc>> funcGetListByFilialSubProcListAsync(List<FilialView> pFilialList, List<SubProcStep> pSubProcStepList)
        {
            // A null company list counts as empty, and companies are matched by CNPJ against each
            // sub-process's Filial.
            List<string> varFilialList = (pFilialList ?? new List<FilialView>()).Select(r => r.CNPJ).ToList();
            // The filter runs in memory after the query: with no companies every sub-process of
            // the passages is kept. Example: companies with CNPJs A and B keep a sub-process whose
            // Filial is A and drop one whose Filial is C.
            return (await funcGetListBySubProcListAsync(pSubProcStepList)).Where(r => varFilialList.Count == 0 || varFilialList.Contains(r.Filial)).ToList();
        }

        /// <summary>
        /// Each total counts SubProc rows whose column holds the key: the driver's CPF in
        /// stepDriver, the plate in stepTruck, the company in Filial.
        /// </summary>
        public async Task<long> funcGetTotalByDriverKeyAsync(string pCPF) => await funcCountAsync("stepDriver", pCPF);
        public async Task<long> funcGetTotalByTruckKeyAsync(string pPlaca) => await funcCountAsync("stepTruck", pPlaca);
        public async Task<long> funcGetTotalByFilialKeyAsync(string pFilial) => await funcCountAsync("Filial", pFilial);

        private async Task<long> funcCountAsync(string pField, string pValue)
        {
            // The column name is spliced into the SQL text while the value travels as a parameter;
            // the three callers above pass fixed column names. FirstOrDefault yields 0 if the
            // query returns no row.
            return (await _clsDataBase.funcQueryAsync<long>("Select count(*) from SubProc Where " + pField + " = @pValue", new { pValue })).FirstOrDefault();
        }

        /// <summary>A new sub-process takes the next id.</summary>
        public Task<int> funcInsertAsync(SubProc pObject)
        {
            // The new SubProcID is set on pObject before the row is written, so the stored row
            // carries it.
            return Task.Run(() => { pObject.SubProcID = funcGetNextId(typeof(SubProc)); return funcInsertByObject(typeof(SubProc), pObject); });
        }

        public Task<int> funcUpdateAsync(SubProc pObject) => Task.Run(() => funcUpdateByObject(typeof(SubProc), pObject));
        public Task<int> funcDeleteAsync(SubProc pObject) => Task.Run(() => funcDeleteByObject(typeof(SubProc), pObject));
    }

    /// <summary>The passages of the sub-processes through the steps.</summary>
    public class clsDataSubProcStep : clsAbsDataAccess
    {
        /// <summary>The passages of the sub-process, in their order.</summary>
        public async Task<List<SubProcStep>> funcGetListByProcAsync(string pSubProcID)
        {
            // Start time first and the ID as tie-break, so passages starting at the same moment
            // keep a fixed order.
            return await funcGetByFilter<SubProcStep>("SubProcID = @pSubProcID", "stepStartDtTime, SubProcStepID", 0, 0, new { pSubProcID });
        }

        /// <summary>The passages that went through the process step.</summary>
        public async Task<List<SubProcStep>> funcGetListBySubProcStepKeyAsync(string pStepID)
        {
            // The key is a process step's stepID, giving every passage through that step in
            // SubProcStepID order.
            return await funcGetByFilter<SubProcStep>("stepID = @pStepID", "SubProcStepID", 0, 0, new { pStepID });
        }

        /// <summary>The passages started within the days (yyyy-MM-dd; an empty bound is open).</summary>
        public async Task<List<SubProcStep>> funcGetListByDateAsync(string pBeginDate, string pEndDate)
        {
            // Bounds compare as text. An empty begin becomes a value below any date and an empty
            // end one above any date, so either side can be left open.
            string pBegin = clsFunction.funcGetValue(pBeginDate, "0000-00-00");
            // The suffix " 99" makes the end bound cover the whole last day: for an end day D, a
            // start stored as D, a space and an hour such as 17 compares below "D 99" because 1 is
            // less than 9, while anything on a later day compares above.
            string pEnd = clsFunction.funcGetValue(pEndDate, "9999-99-99") + " 99";
            return await funcGetByFilter<SubProcStep>("stepStartDtTime >= @pBegin and stepStartDtTime <= @pEnd", "stepStartDtTime, SubProcStepID", 0, 0, new { pBegin, pEnd });
        }

        /// <summary>A new passage takes the next id.</summary>
        public Task<int> funcInsertAsync(SubProcStep pObject)
        {
            return Task.Run(() => { pObject.SubProcStepID = funcGetNextId(typeof(SubProcStep)); return funcInsertByObject(typeof(SubProcStep), pObject); });
        }

        public Task<int> funcUpdateAsync(SubProcStep pObject) => Task.Run(() => funcUpdateByObject(typeof(SubProcStep), pObject));
        public Task<int> funcDeleteAsync(SubProcStep pObject) => Task.Run(() => funcDeleteByObject(typeof(SubProcStep), pObject));
    }

    /// <summary>The documents registered at the passages.</summary>
    public class clsDataSubProcDfe : clsAbsDataAccess
    {
        public async Task<List<SubProcDfe>> funcGetListBySubProcStepAsync(string pSubProcStepId)
        {
            return await funcGetByFilter<SubProcDfe>("SubProcStepId = @pSubProcStepId", "Chave", 0, 0, new { pSubProcStepId });
        }

        public async Task<List<SubProcDfe>> funcGetListBySubProcListAsync(List<SubProcStep> pSubProcStepList)
        {
            // Keyed by the passages' distinct SubProcStepIDs, with results grouped by passage,
            // then by Chave.
            List<string> pKeyList = pSubProcStepList.Select(r => r.SubProcStepID).Distinct().ToList();
            return await funcGetByFilter<SubProcDfe>("SubProcStepId in @pKeyList", "SubProcStepId, Chave", 0, 0, new { pKeyList });
        }

        /// <summary>The documents of every passage of the sub-process.</summary>
        public async Task<List<SubProcDfe>> funcGetListBySubProcIdAsync(string pSubProcID)
        {
            // A subquery finds the sub-process's passages inside the same statement, so one call
            // gives the documents of all of them without first listing the passages.
            return await funcGetByFilter<SubProcDfe>("SubProcStepId in (Select SubProcStepID from SubProcStep Where SubProcID = @pSubProcID)", "SubProcStepId, Chave", 0, 0, new { pSubProcID });
        }

        public Task<int> funcInsertAsync(SubProcDfe pObject) => Task.Run(() => funcInsertByObject(typeof(SubProcDfe), pObject));
        public Task<int> funcDeleteAsync(SubProcDfe pObject) => Task.Run(() => funcDeleteByObject(typeof(SubProcDfe), pObject));
    }

    /// <summary>The drivers, by CPF.</summary>
    public class clsDataDriver : clsAbsDataAccess
    {
        public async Task<List<Driver>> funcGetListAsync() => await funcGetByFilter<Driver>("", "Nome");

        public async Task<Driver> funcGetItemByKeyAsync(string pCPF)
        {
            return (await funcGetByFilter<Driver>("CPF = @pCPF", "", 0, 0, new { pCPF })).FirstOrDefault();
        }

        public Task<int> funcInsertAsync(Driver pObject) => Task.Run(() => funcInsertByObject(typeof(Driver), pObject));
        public Task<int> funcUpdateAsync(Driver pObject) => Task.Run(() => funcUpdateByObject(typeof(Driver), pObject));
        public Task<int> funcDeleteAsync(Driver pObject) => Task.Run(() => funcDeleteByObject(typeof(Driver), pObject));
    }

    /// <summary>The trucks, by plate.</summary>
    public class clsDataTruck : clsAbsDataAccess
    {
        public async Task<List<Truck>> funcGetListAsync() => await funcGetByFilter<Truck>("", "Placa");

        public async Task<Truck> funcGetItemByKeyAsync(string pPlaca)
        {
            return (await funcGetByFilter<Truck>("Placa = @pPlaca", "", 0, 0, new { pPlaca })).FirstOrDefault();
        }

        public Task<int> funcInsertAsync(Truck pObject) => Task.Run(() => funcInsertByObject(typeof(Truck), pObject));
        public Task<int> funcUpdateAsync(Truck pObject) => Task.Run(() => funcUpdateByObject(typeof(Truck), pObject));
        public Task<int> funcDeleteAsync(Truck pObject) => Task.Run(() => funcDeleteByObject(typeof(Truck), pObject));
    }

    /// <summary>The access profiles (AuthProfile), kept in the shared database.</summary>
    public class clsDataAuthProfile : clsAbsDataAccess
    {
        public async Task<List<AuthProfile>> funcGetListAsync() => await funcGetByFilter<AuthProfile>("", "ProfileName");

        public Task<int> funcInsertAsync(AuthProfile pObject)
        {
            // The ID is set synchronously, before the task starts, so the caller's object carries
            // it as soon as this returns; format N gives 32 hex digits with no hyphens. An ID
            // already set is kept.
            if (string.IsNullOrEmpty(pObject.ProfileId)) { pObject.ProfileId = System.Guid.NewGuid().ToString("N"); }
            return Task.Run(() => funcInsertByObject(typeof(AuthProfile), pObject));
        }

        public Task<int> funcUpdateAsync(AuthProfile pObject) => Task.Run(() => funcUpdateByObject(typeof(AuthProfile), pObject));
        public Task<int> funcDeleteAsync(AuthProfile pObject) => Task.Run(() => funcDeleteByObject(typeof(AuthProfile), pObject));

        /// <summary>The rights' entries ("OBJECT" or "OBJECT:ACTION") of a profile.</summary>
        public static List<string> funcGetObjectList(AuthProfile pProfile)
        {
            // Splits on semicolons, trims, uppercases and drops blanks: " tag-manager ;;X:y" gives
            // TAG-MANAGER and X:Y. A null field gives an empty list.
            return (pProfile.ProfileObjects ?? string.Empty).Split(';').Select(r => r.Trim().ToUpper()).Where(r => r.Length > 0).ToList();
        }

        /// <summary>The users of a profile, one a line (or split by ";").</summary>
        public static List<string> funcGetUserList(AuthProfile pProfile)
        {
            // Line breaks and semicolons all separate users, so the form's one-a-line text and a
            // semicolon list read the same; names keep their case.
            return (pProfile.ProfileUsers ?? string.Empty).Split(new[] { '\r', '\n', ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).Where(r => r.Length > 0).ToList();
        }

        /// <summary>
        /// Whether the user holds the right: true while no profile exists; otherwise one of the
        /// user's profiles must name the object, for any action or for the one asked.
        /// </summary>
        public async Task<bool> funcHasAccessAsync(string pUserName, string pAuthObject, string pAction)
        {
            // Loads every profile on each call, so a change saved a moment before is seen at once.
            return funcHasAccess(await funcGetListAsync(), pUserName, pAuthObject, pAction);
        }

        /// <summary>funcHasAccessAsync over the given profiles.</summary>
        public static bool funcHasAccess(List<AuthProfile> pProfileList, string pUserName, string pAuthObject, string pAction)
        {
            // With no profile stored every check passes, whatever the user, object or action.
            if (pProfileList.Count == 0) { return true; }

            // Object and action are trimmed and uppercased to match the form funcGetObjectList
            // gives; null counts as empty.
            string varObject = (pAuthObject ?? string.Empty).Trim().ToUpper();
            string varAction = (pAction ?? string.Empty).Trim().ToUpper();

            // Only profiles that list the user, compared without case, count. An entry OBJECT
            // grants any action and OBJECT:ACTION just that action: with entries TAG-MANAGER and
            // DFE-EXPORT-EXCEL:EXECUTE, TAG-MANAGER passes with any action, DFE-EXPORT-EXCEL
            // passes only with EXECUTE, and an empty action never matches an OBJECT:ACTION entry.
            return pProfileList
                .Where(r => funcGetUserList(r).Any(u => string.Equals(u, pUserName, System.StringComparison.OrdinalIgnoreCase)))
                .SelectMany(funcGetObjectList)
                .Any(r => r.Equals(varObject) || (varAction.Length > 0 && r.Equals(varObject + ":" + varAction)));
        }
    }
}
