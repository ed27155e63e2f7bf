using System;

namespace Monitor
{
    public class clsDatabaseFactory
    {
        /// <summary>
        /// Matching ignores case; a null or empty type and any unrecognised name both fall back to
        /// the SQLite backend.
        /// </summary>
        public intDatabase funcGetClass(string pDbaType, string pConStr, string pDbaName)
        {
            if (string.IsNullOrEmpty(pDbaType))
            {
                return new clsDataBaseSqlLite(pConStr, pDbaName);
            }

            string typeUpper = pDbaType.ToUpper();

            if (typeUpper.Equals("POSTGRESQL"))
            {
                return new clsDataBasePostgreSql(pConStr, pDbaName);
            }

            if (typeUpper.Equals("MYSQL"))
            {
                return new clsDataBaseMySql(pConStr, pDbaName);
            }

            if (typeUpper.Equals("SQLSERVER"))
            {
                throw new NotImplementedException();
            }

            if (typeUpper.Equals("ORACLE"))
            {
                throw new NotImplementedException();
            }

            return new clsDataBaseSqlLite(pConStr, pDbaName);
        }
    }
}
