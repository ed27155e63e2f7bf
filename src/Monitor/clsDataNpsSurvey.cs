using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using data.fiscal.io;

namespace Monitor
{
    /// <summary>
    /// The satisfaction surveys kept in the NpsSurvey table.
    /// </summary>
    public class clsDataNpsSurvey : clsAbsDataAccess
    {
        /// <summary>
        /// The installation's surveys not answered yet whose days include today, in id order.
        /// </summary>
        public async Task<List<NpsSurvey>> funcGetNotAwnserListAsync(string pInstallId)
        {
            if (clsFunction.IsEmpty(pInstallId))
            {
                return new List<NpsSurvey>();
            }

            List<NpsSurvey> varList = await funcGetByFilter<NpsSurvey>("InstallId = @pInstallId", "NpsId", pParam: new { pInstallId });
            DateTime varToday = DateTime.Today;
            return varList.Where(r => clsFunction.IsEmpty(r.NpsAnswerDate)
                    && (clsFunction.IsEmpty(r.NpsBeginDate) || clsFunction.funcGetDateTime(r.NpsBeginDate).Date <= varToday)
                    && (clsFunction.IsEmpty(r.NpsEndDate) || clsFunction.funcGetDateTime(r.NpsEndDate).Date >= varToday))
                .ToList();
        }

        /// <summary>
        /// Keeps the user's answer (score, comment and answer date) on the survey's row.
        /// </summary>
        public Task<int> funcUpdateAsync(NpsSurvey pObject)
        {
            return Task.Run(() => funcUpdateByObject(typeof(NpsSurvey), pObject));
        }
    }
}
