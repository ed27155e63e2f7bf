/*
 * Base for migration steps. It raises progress events carrying a message and a list index, and
 * builds per-table insert and update SQL by finding the class that describes the table and handing
 * its Type to clsDataConfig. The insert text is then adapted to the target database's syntax for
 * skipping duplicate keys.
 */
using System;
using System.Data.Common;
using System.Linq;

namespace Monitor
{
    /// <summary>
    /// Payload of MigrationStatusProcess; ObjIndex ties the message to the list entry being
    /// processed.
    /// </summary>
    public class MigrationStatusProcessEventArgs : EventArgs
    {
        public string Message { get; set; }
        public clsReturn ReturnFunc { get; set; }
        public int ObjIndex { get; set; }
    }

    public abstract class clsAbsMigration
    {
        public event MigrationStatusProcessHandler MigrationStatusProcess;

        protected virtual void OnMigrationStatusProcess(MigrationStatusProcessEventArgs e)
        {
            // Copying the delegate to a local before the null check keeps a handler removed on
            // another thread from causing a null call.
            MigrationStatusProcessHandler handler = this.MigrationStatusProcess;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Example: page 100, total 250, start 200 gives an end of 300, clamped to 250:
        /// "Processando de [ 201 até 250 ] em 250 registros ...". With total 40 below page 100 and
        /// start 0: "Processando de [ 1 até 40 ] ...".
        /// </summary>
        protected void funcShowItemStatus(int pListIndex, long pPageSize, long pTotalRows, long pStartPoint)
        {
            string TotalShow;
            if (pTotalRows >= pPageSize)
            {
                long EndItemRow = pStartPoint + pPageSize;
                if (EndItemRow > pTotalRows) EndItemRow = pTotalRows;

                TotalShow = (pStartPoint + 1).ToString() + " até " + EndItemRow.ToString() + " ] em " + pTotalRows.ToString() + " registros ...";
            }
            else
            {
                TotalShow = (pStartPoint + 1).ToString() + " até " + pTotalRows.ToString() + " ] ...";
            }
            var _pEvento = new MigrationStatusProcessEventArgs();
            _pEvento.Message = "Processando de [ " + TotalShow;
            _pEvento.ObjIndex = pListIndex;
            OnMigrationStatusProcess(_pEvento);
        }

        protected string funcGetInsertSql(string pObjName, string pDbaType)
        {
            string _sql = String.Empty;
            clsDataConfig obj = new clsDataConfig();

            // Servers may give the table names in lower case; the classes of the gatehouse, Comex
            // and external system tables live in the data.* namespaces.
            Type destTypes = Type.GetType("Monitor." + pObjName, false, true)
                ?? typeof(clsAbsMigration).Assembly.GetTypes().FirstOrDefault(r => r.Name.Equals(pObjName, StringComparison.OrdinalIgnoreCase) && (r.Namespace ?? "").StartsWith("data."));
            // The lookup tries Monitor first, ignoring case; failing that, it takes any type of
            // that name in a namespace starting with "data."; with no match the result is an empty
            // string.
            if (destTypes == null) return string.Empty;

            _sql = obj.funcGetInsertSql(destTypes);

            if (pDbaType.Equals("SQLLITE"))
            { _sql = _sql.Replace("INSERT INTO", "INSERT OR IGNORE INTO"); }

            // SQLLITE has already become INSERT OR IGNORE, which no longer contains INSERT INTO,
            // so this leaves it alone; every other non-PostgreSQL type gets INSERT IGNORE.
            if (!pDbaType.Equals("POSTGRESQL"))
            { _sql = _sql.Replace("INSERT INTO", "INSERT IGNORE INTO"); }

            // PostgreSQL keeps plain INSERT INTO and skips duplicates through the appended
            // conflict clause.
            if (pDbaType.Equals("POSTGRESQL"))
            { _sql += " ON CONFLICT DO NOTHING"; }

            return _sql;
        }

        protected string funcGetUpdateSql(string pObjName, string pDbaType)
        {
            string _sql = String.Empty;
            clsDataConfig obj = new clsDataConfig();

            // Unlike funcGetInsertSql, this lookup is case-sensitive and searches only the Monitor
            // namespace.
            Type destTypes = Type.GetType("Monitor." + pObjName);

            _sql = obj.funcGetUpdateSql(destTypes, true);

            return _sql;
        }

    }
}
