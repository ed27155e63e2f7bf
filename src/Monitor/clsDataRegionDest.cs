using System.Linq;

namespace Monitor
{
    /// <summary>
    ///     Classe que utiliza o Linq para recuperar os dados do DB.
    /// </summary>
    public class clsDataRegionDest : clsAbsDataAccess
    {
        public RegionDest funcGetItemByKey(string pRegion, string pWbsIdn)
        {
            try
            {
                // Both region and service id must match the row.
                var varFilter = "Region = '" + pRegion?.Replace("'", "''") + "' and WbsIdn = '" + pWbsIdn?.Replace("'", "''") + "'";
                return base.funcGetByFilter<RegionDest>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
    }
}
