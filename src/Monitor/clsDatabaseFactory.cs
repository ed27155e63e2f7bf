using System;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDbaFactory
    {
        /// <summary>
        /// The database of this program: one shared instance, built from the registry settings.
        /// </summary>
        public intDatabase funcGetClass()
        {
            return clsSingleTDataBase.Instance();
        }

        /// <summary>
        /// A database object of its own, built from the same settings, for one caller to use and
        /// dispose.
        /// </summary>
        public async Task<intDatabase> funcGetClassAsync()
        {
            return clsSingleTDataBase.funcNewInstance();
        }

        /// <summary>
        /// Drops the shared instance, so the next funcGetClass reads the registry settings again.
        /// </summary>
        public void funcClearBuffer()
        {
            clsSingleTDataBase.Reset();
        }

        public bool funcIsLocalDba()
        {
            return funcGetClass().funcIsLocalDba();
        }

        public string funcGetDbaType()
        {
            return funcGetClass().funcGetDbaType();
        }

        /// <summary>
        /// The database name saved for a server engine; empty for the local database.
        /// </summary>
        public string funcGetDbaDesc()
        {
            return clsFunction.funcGetRegisterValue("DbaName");
        }

        /// <summary>
        /// The saved connection string, decrypted; empty for the local database.
        /// </summary>
        public string funcGetDbaCStr()
        {
            return new clsRijndaelSimple().funcDecrypt(clsFunction.funcGetRegisterValue("DbaConStr"));
        }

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
