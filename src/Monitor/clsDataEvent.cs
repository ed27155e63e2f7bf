/*
 * Reads and writes Event rows, each identified by access key (Chave), event type (tpEvento) and
 * sequence (nSeqEvento). clsCTeDownload looks an event up with funcGetItemByKey and then inserts
 * or updates it depending on whether it was found. Each filter is built as SQL text with single
 * quotes in the values doubled, so a value stays inside its literal, and is run through the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsDataEvent : clsAbsDataAccess
    {
        public Event funcGetItemByKey(string pChave, string ptpEvento, string pSeqEvento)
        {
            try
            {
                var varFilter = "Chave = '" + pChave?.Replace("'", "''") + "'";
                varFilter += " and tpEvento = '" + ptpEvento?.Replace("'", "''") + "'";
                // The sequence is compared as text, so "1" and "01" select different rows.
                varFilter += " and nSeqEvento = '" + pSeqEvento?.Replace("'", "''") + "'";
                // Result waits synchronously, and a failing query surfaces as an
                // AggregateException, which the catch rethrows unchanged.
                return funcGetByFilter<Event>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public Event funcGetItemByChaveTpEvento(string pChave, string ptpEvento)
        {
            try
            {
                var varFilter = "Chave = '" + pChave?.Replace("'", "''") + "'";
                varFilter += " and tpEvento = '" + ptpEvento?.Replace("'", "''") + "'";
                // No order is given, so when several sequences of the type exist, the first row
                // the database returns is used.
                return funcGetByFilter<Event>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<Event> funcGetListByDoc(Document pDocument)
        {
            try
            {
                // The whole document is passed, but only its Chave is read: the filter is on the
                // key alone.
                var varFilter = "Chave = '" + pDocument.Chave?.Replace("'", "''") + "'";
                return funcGetByFilter<Event>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(Event pObject)
        {
            try
            {
                return base.funcInsertByObject(typeof(Event), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(Event pObject)
        {
            try
            {
                return base.funcUpdateByObject(typeof(Event), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(Event pObject)
        {
            try
            {
                return base.funcDeleteByObject(typeof(Event), pObject);
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalAsync(string ptpEvento)
        {
            try
            {
                var varFilter = "tpEvento = '" + ptpEvento?.Replace("'", "''") + "'";
                return await base.funcGetTotalAsync(typeof(Event), varFilter, "");
            }
            catch
            {
                throw;
            }
        }
        public async Task<long> funcGetTotalAsync(string ptpEvento01, string ptpEvento02, string ptpEvento03, string ptpEvento04)
        {
            try
            {
                // Counts events whose type is any of the four. A null argument becomes '' in the
                // text and so matches only rows whose tpEvento is empty.
                var varFilter = "( tpEvento = '" + ptpEvento01?.Replace("'", "''") + "'";
                varFilter += " OR tpEvento = '" + ptpEvento02?.Replace("'", "''") + "'";
                varFilter += " OR tpEvento = '" + ptpEvento03?.Replace("'", "''") + "'";
                varFilter += " OR tpEvento = '" + ptpEvento04?.Replace("'", "''") + "' )";
                return await base.funcGetTotalAsync(typeof(Event), varFilter, "");
            }
            catch
            {
                throw;
            }
        }
    }
}
