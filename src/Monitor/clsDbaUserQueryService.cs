using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// The user's query scope: the date range and the page size the toolbar shows and the tabs
    /// load with. Kept in the parameters BeginDate, EndDate and PageSize; with nothing kept the
    /// range is the current month up to today and a page holds 1000 documents. The page size is
    /// shown only while DbaQueryLimit is set.
    /// </summary>
    public class clsDbaUserQueryService
    {
        public const int consDefaultPageSize = 1000;

        public struct strScope
        {
            public string BeginDate;
            public string EndDate;
            public int PageSize;
            public bool HasPageSize;
        }

        private readonly clsDataParameter _clsDataParam = new clsDataParameter();

        public async Task<strScope> funcGetAsync()
        {
            DateTime varToday = DateTime.Today;
            strScope varScope = new strScope();
            varScope.BeginDate = funcGetDateText(await _clsDataParam.funcGetAsync("BeginDate"), new DateTime(varToday.Year, varToday.Month, 1));
            varScope.EndDate = funcGetDateText(await _clsDataParam.funcGetAsync("EndDate"), varToday);
            int varPageSize = clsFunction.funcConvStrToInt(await _clsDataParam.funcGetAsync("PageSize"));
            varScope.PageSize = varPageSize > 0 ? varPageSize : consDefaultPageSize;
            varScope.HasPageSize = clsFunction.funcConvStrToBool(await _clsDataParam.funcGetAsync("DbaQueryLimit"));
            return varScope;
        }

        /// <summary>The kept date as dd/MM/yyyy, or the default when none or no date is kept.</summary>
        private static string funcGetDateText(string pValue, DateTime pDefault)
        {
            DateTime varDate;
            if (!DateTime.TryParseExact(clsFunction.funcGetValue(pValue, ""), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out varDate))
            {
                varDate = pDefault;
            }
            return varDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
