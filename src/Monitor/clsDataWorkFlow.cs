using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>The decision flows (WorkFlow table).</summary>
    public class clsDataWorkFlow : clsAbsDataAccess
    {
        /// <summary>The flows of the process, by description (every flow, with no process given).</summary>
        public async Task<List<WorkFlow>> funcGetListAsync(string pProcess)
        {
            if (clsFunction.IsEmpty(pProcess))
            {
                return await funcGetByFilter<WorkFlow>("", "Description");
            }
            return await funcGetByFilter<WorkFlow>("Process = @pProcess", "Description", 0, 0, new { pProcess });
        }

        /// <summary>Null when no flow has this ID (or no ID is given).</summary>
        public async Task<WorkFlow> funcGetItemByKeyAsync(string pID)
        {
            if (clsFunction.IsEmpty(pID))
            {
                return null;
            }
            return (await funcGetByFilter<WorkFlow>("ID = @pID", "", 0, 0, new { pID })).FirstOrDefault();
        }

        /// <summary>A new flow takes "WF" and the next number.</summary>
        public Task<int> funcInsertAsync(WorkFlow pObject)
        {
            return Task.Run(() => { pObject.ID = "WF" + funcGetNextId(typeof(WorkFlow)); return funcInsertByObject(typeof(WorkFlow), pObject); });
        }

        public Task<int> funcUpdateAsync(WorkFlow pObject) => Task.Run(() => funcUpdateByObject(typeof(WorkFlow), pObject));

        /// <summary>The flow and its rules.</summary>
        public async Task<int> funcDeleteAsync(WorkFlow pObject)
        {
            await new clsDataWorkFlowRule().funcDeleteAsync(pObject.ID);
            return await Task.Run(() => funcDeleteByObject(typeof(WorkFlow), pObject));
        }
    }

    /// <summary>The rules of the decision flows (WorkFlowRule table).</summary>
    public class clsDataWorkFlowRule : clsAbsDataAccess
    {
        /// <summary>The rules of the flow, in the order they are tried.</summary>
        public async Task<List<WorkFlowRule>> funcGetListByWorkFlowAsync(string pWorkFlowID)
        {
            return await funcGetByFilter<WorkFlowRule>("WorkFlowID = @pWorkFlowID", "Seq", 0, 0, new { pWorkFlowID });
        }

        /// <summary>A new rule takes the next ID and goes after the flow's last rule.</summary>
        public async Task<int> funcInsertAsync(WorkFlowRule pObject)
        {
            List<WorkFlowRule> varRuleList = await funcGetListByWorkFlowAsync(pObject.WorkFlowID);
            pObject.Seq = varRuleList.Select(r => r.Seq).DefaultIfEmpty(0).Max() + 1;
            return await Task.Run(() => { pObject.RuleID = funcGetNextId(typeof(WorkFlowRule)); return funcInsertByObject(typeof(WorkFlowRule), pObject); });
        }

        public Task<int> funcDeleteAsync(WorkFlowRule pObject) => Task.Run(() => funcDeleteByObject(typeof(WorkFlowRule), pObject));

        /// <summary>Every rule of the flow.</summary>
        public async Task<int> funcDeleteAsync(string pWorkFlowID)
        {
            return await _clsDataBase.funcExecuteAsync("Delete from WorkFlowRule Where WorkFlowID = @pWorkFlowID", new { pWorkFlowID });
        }
    }
}
