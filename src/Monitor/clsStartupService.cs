using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Progress of the start: a result with errors, or else a plain message; with neither, the
    /// main form clears its status line. ShowStatus tells whether the start shows its progress.
    /// </summary>
    public delegate void EventStartupSrvHandler(object sender, EventStartupSrvEventArgs e);

    public class EventStartupSrvEventArgs : EventArgs
    {
        public bool ShowStatus { get; set; }
        public clsReturn ReturnFunc { get; set; }
        public string RetMessage { get; set; }
    }

    /// <summary>
    /// The steps of the program's start that need no screen: the database in use opened and its
    /// structure created or brought up to this version, the certificate stores read, and the
    /// program's own background tasks scheduled. Each step reports through EventStartupSrv.
    /// </summary>
    public class clsStartupService
    {
        public event EventStartupSrvHandler EventStartupSrv;

        private readonly bool _ShowStatus;

        /// <summary>True once this process has read the certificate stores at a start.</summary>
        private static bool _CertificatesLoaded;

        public clsStartupService(bool pShowStatus)
        {
            _ShowStatus = pShowStatus;
        }

        /// <summary>
        /// Opens the database in use (the SQLite file is created when missing) and runs the
        /// program's SqlScript on it once per program version (clsAbsDataBase.funcInitializeAsync
        /// without hard init: the script saved for the version marks it as done).
        /// </summary>
        public async Task<clsReturn> funcOpenDbaAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                funcRaise("Abrindo o banco de dados...");
                intDatabase varclsDataBase = new clsDbaFactory().funcGetClass();
                varclsReturnFunc = await varclsDataBase.funcOpenAsync();
                if (!varclsReturnFunc.HasError)
                {
                    funcRaise("Atualizando a estrutura do banco de dados...");
                    varclsReturnFunc = await varclsDataBase.funcInitializeAsync(false);
                }
                // the SQL tracer the console turned on stays on at the next starts
                if (!varclsReturnFunc.HasError && clsFunction.IsEqual(await new clsDataParameter().funcGetAsync("SQL-TRACE-ACTIVE", true), "X"))
                {
                    clsFunction.funcEnableSqlTracer();
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            // a database file held by another process (SQLite's "database is locked", a file in use) gets the help topic the main form names
            if (varclsReturnFunc.Messages.Any(r => r.TExpection is System.IO.IOException || clsFunction.Contains(r.Message, "locked", true)))
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "999", clsFunction.funcAlertFileInUseResume(), null, "DBA-ALREADY-IN-USE"));
            }
            funcRaise(varclsReturnFunc);
            return varclsReturnFunc;
        }

        /// <summary>
        /// Reads the certificate stores into clsSingleCertificates: at the first start of the
        /// process the stores the companies name are read at once and the others in the
        /// background; a later call with pReload reads them all again (new certificates show).
        /// </summary>
        public async Task<clsReturn> funcLoadCertificatesAsync(bool pReload, bool pShowStatus)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                funcRaise("Carregando os certificados digitais...", pShowStatus);
                bool varWasLoaded = _CertificatesLoaded;
                List<Certificate> varList = await Task.Run(() =>
                {
                    List<clsStoreLocat> varStoreList = new clsDataFilial().funcGetList()
                        .Where(r => !clsFunction.IsEmpty(r.StoreName) && !clsFunction.IsEmpty(r.StoreLocation))
                        .Select(r => new clsStoreLocat { Store = r.StoreName, Location = r.StoreLocation })
                        .GroupBy(r => r.Store + "|" + r.Location).Select(r => r.First()).ToList();
                    clsSingleCertificates varInstance = clsSingleCertificates.Initialize(varStoreList);
                    return varInstance.funcGetList(pReload && varWasLoaded);
                });
                _CertificatesLoaded = true;
                funcRaise(varList.Count + " certificado(s) digital(is) encontrado(s).", pShowStatus);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            funcRaise(varclsReturnFunc, pShowStatus);
            return varclsReturnFunc;
        }

        /// <summary>
        /// Schedules the program's own recurring work as TaskAction rows, which the system task
        /// timer runs (clsTaskManager): the update check of clsTaskRunner (SOFTWARE-UPDATE, every
        /// 30 minutes: installer, software and alert syncs) and the receivers' tasks
        /// (clsChannelManager). A row that exists is kept.
        /// </summary>
        public async Task<clsReturn> funcExecuteBackgroundTasks()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                funcRaise("Agendando as tarefas do sistema...");
                await Task.Run(() => new clsTaskRunner(null, null).funAddTasksToCheckForUpdate());
                await Task.Run(() => new clsChannelManager().funcSyncInbound());
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            funcRaise(varclsReturnFunc);
            return varclsReturnFunc;
        }

        private void funcRaise(string pMessage, bool? pShowStatus = null)
        {
            EventStartupSrv?.Invoke(this, new EventStartupSrvEventArgs { ShowStatus = pShowStatus ?? _ShowStatus, RetMessage = pMessage });
        }

        /// <summary>A result with errors is shown as such; a good one clears the status.</summary>
        private void funcRaise(clsReturn pclsReturn, bool? pShowStatus = null)
        {
            EventStartupSrv?.Invoke(this, new EventStartupSrvEventArgs { ShowStatus = pShowStatus ?? _ShowStatus, ReturnFunc = pclsReturn.HasError ? pclsReturn : null });
        }
    }
}
