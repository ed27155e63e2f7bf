/*
 * Reads and writes the Configuration row of the running machine, identified by
 * clsFingerPrint.Value(). When no row carries that ID, the first existing row is re-keyed to this
 * machine's ID and inserted as a copy. Whether the lookup finds nothing or fails, the caller still
 * receives a Configuration whose DbaType defaults to SQLLITE when empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataConfig : clsAbsDataAccess
    {
        public Configuration funcGetItemByKey()
        {
            Configuration varCurrent = new Configuration();
            try
            {
                string varStrFilter = " ID = '" + clsFingerPrint.Value() + "'";

                varCurrent = funcGetByFilter<Configuration>(varStrFilter).Result
                    .FirstOrDefault();

                if (varCurrent == null)
                {
                    // Falls back to the first row of an unfiltered read. When the table is empty,
                    // nothing is inserted.
                    varCurrent = funcGetByFilter<Configuration>().Result.FirstOrDefault();

                    if (varCurrent != null)
                    {
                        varCurrent.ID = clsFingerPrint.Value();
                        funcInsert(varCurrent);
                    }
                
                }
            }
            catch {
            }

            // This line is also reached after any exception above, which the empty catch swallows.
            // A database failure therefore shows up as a default object, never as an exception.
            if(varCurrent == null)
                varCurrent = new Configuration();

            if(String.IsNullOrEmpty(varCurrent.DbaType))
                varCurrent.DbaType = "SQLLITE";

            return varCurrent;
        }

        /// <summary>
        /// The row of this machine, or with pID the row of that id (null when there is none).
        /// </summary>
        public async Task<Configuration> funcGetItemByKeyAsync(string pID = "")
        {
            if (String.IsNullOrEmpty(pID))
            {
                return funcGetItemByKey();
            }
            // Loads every Configuration row and picks the match in memory.
            return (await funcGetByFilter<Configuration>()).FirstOrDefault(r => r.ID == pID);
        }

        /// <summary>
        /// Contains no await; funcUpdate runs synchronously and the task completes with its count.
        /// </summary>
        public async Task<int> funcUpdateAsync(Configuration pObject)
        {
            return funcUpdate(pObject);
        }

        #region Base Methods
        /// <summary>
        /// Insert a new Configuration into the DataBase
        /// </summary>
        /// <param name="pObject">Configuration object to insert</param>
        /// <returns>int</returns>
        public int funcInsert(Configuration pObject)
        {
            try
            {
                return funcInsertByObject(typeof(Configuration), pObject);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Update a Configuration into the DataBase
        /// </summary>
        /// <param name="pObject">Configuration object to update</param>
        /// <returns>int</returns>
        public int funcUpdate(Configuration pObject) {
            try
            {
                return funcUpdateByObject(typeof(Configuration), pObject);
                
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
