using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>
    /// Base of the services that look into the database engine's own structures: what each table
    /// takes on disk, asked of the engine in its own way.
    /// </summary>
    public abstract class clsAbsEngineer
    {
        /// <summary>A category of the stored data and the space it takes.</summary>
        public class clsDbaCategorySizeModel
        {
            public string CatIdent { get; set; }
            public string Category { get; set; }
            public string CateDesc { get; set; }
            /// <summary>Megabytes, with two decimals.</summary>
            public decimal CateSize { get; set; }
            /// <summary>The category's share of all the space, in percent, with one decimal.</summary>
            public decimal CatePerc { get; set; }
            /// <summary>Fiscal data the law requires to be kept: no release removes it.</summary>
            public bool CatLock { get; set; }
        }

        protected class clsTableSize
        {
            public string TableName { get; set; }
            public decimal Bytes { get; set; }
        }

        /// <summary>
        /// Bytes each table takes with its indexes, by table name (any case). The name "" holds
        /// the space the database keeps free for reuse (SQLite's free pages, MySQL's data_free;
        /// PostgreSQL reports none).
        /// </summary>
        protected async Task<Dictionary<string, decimal>> funcGetTableSizeAsync(intDatabase pDba)
        {
            string varSql;
            switch (clsFunction.funcGetValue(pDba.funcGetDbaType()).ToUpper())
            {
                case "MYSQL":
                    varSql = "Select table_name As TableName, data_length + index_length As Bytes From information_schema.tables Where table_schema = database() And table_type = 'BASE TABLE'"
                        + " Union All Select '' As TableName, Sum(data_free) As Bytes From information_schema.tables Where table_schema = database() And table_type = 'BASE TABLE'";
                    break;
                case "POSTGRESQL":
                    varSql = "Select c.relname As TableName, pg_total_relation_size(c.oid) As Bytes From pg_class c Join pg_namespace n On n.oid = c.relnamespace Where c.relkind = 'r' And n.nspname = current_schema()";
                    break;
                default:
                    varSql = "Select m.tbl_name As TableName, Sum(s.pgsize) As Bytes From dbstat s Join sqlite_master m On m.name = s.name Group By m.tbl_name"
                        + " Union All Select '' As TableName, f.freelist_count * p.page_size As Bytes From pragma_freelist_count() f, pragma_page_size() p";
                    break;
            }
            IEnumerable<clsTableSize> varList = await pDba.funcQueryAsync<clsTableSize>(varSql);
            return varList.GroupBy(r => clsFunction.funcGetValue(r.TableName), StringComparer.OrdinalIgnoreCase).ToDictionary(r => r.Key, r => r.Sum(t => t.Bytes), StringComparer.OrdinalIgnoreCase);
        }
    }
}
