using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Monitor
{
    public interface intDatabase : IDisposable
    {
        /// <summary>
        /// Opening and closing are asynchronous and report their outcome through clsReturn rather
        /// than by throwing.
        /// </summary>
        Task<clsReturn> funcOpenAsync();
        Task<clsReturn> funcCloseAsync();

        bool funcIsDbaExist();
        Task<bool> funcIsDbaExistAsync();

        /// <summary>
        /// True for the database kept in a file on this machine.
        /// </summary>
        bool funcIsLocalDba();

        /// <summary>
        /// True when an insert can skip rows whose key already exists.
        /// </summary>
        bool funcHasIgnoreDuplic();

        void funcClearAllPools();
        Task<clsReturn> funcDatabaseShrinkAsync(bool pReindex);
        string funcGetCreationDate();

        string funcGetDbaType();
        string funcGetDbaName();

        /// <summary>
        /// Returns a size in megabytes, not bytes, as a double, so fractional sizes are kept.
        /// </summary>
        double funcGetFileSizeInMegaBytes();
        Task<MemoryStream> funcGetBinaryAsync(string pDocName);
        /// <summary>
        /// Binary content is keyed by document name; the returned int is the database call's
        /// result.
        /// </summary>
        Task<int> funcPutBinaryAsync(string pDocName, MemoryStream pMemoryStream);

        Task<clsReturn> funcGetTablesAsync();
        Task<clsReturn> funcCreateDataBaseAsync();
        Task<clsReturn> funcDeleteDataBaseAsync();

        /// <summary>
        /// The pHardInit flag chooses between two initialisation modes.
        /// </summary>
        /// With pKeepGoing a failing script record is reported and the rest of the script still
        /// runs.
        Task<clsReturn> funcInitializeAsync(bool pHardInit, bool pKeepGoing = false);

        /// <summary>Values go in pParam (an object whose properties name the @parameters).</summary>
        Task<IEnumerable<T>> funcQueryAsync<T>(string pStringSql, object pParam = null);
        Task<object> funcEscalarAsync(string pStringSql);
        /// <summary>
        /// Parameters come as a list of clsObjectType, not as an anonymous object as in
        /// funcExecuteAsync.
        /// </summary>
        Task<int> funcExecuteNonQueryAsync(List<clsObjectType> pParamList,string pStringSql);
        Task<int> funcExecuteAsync(string pStringSql, object pObjectList);

    }
}
