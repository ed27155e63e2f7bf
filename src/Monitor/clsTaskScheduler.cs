using System;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Schedules the program's own background work as TaskAction rows, which the task runner
    /// picks up when they are due: the migration of a large table or folder, and the daily
    /// backups of a local database.
    /// </summary>
    public class clsTaskScheduler
    {
        private const string consActionMigration = "MIGRATION";
        private const string consActionBackup = "BACKUP";
        private const string consBackupLocalDba = "LOCAL-DBA";
        private const string consBackupUserData = "USER-DATA";

        /// <summary>
        /// pType is TABLE or FOLDER and pName the table or the folder path; the task runs once,
        /// at the runner's next pass, and the result carries a warning that says so.
        /// </summary>
        public async Task<clsReturn> funcCreateTaskToMigrationAsync(string pType, string pName)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                funcSave(new TaskAction
                {
                    Action = consActionMigration,
                    DocType = pType,
                    DocKey = pName,
                    Channel = string.Empty,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Times = "3"
                });
                varclsReturnFunc.AddMessage(new clsMessage("W", "0001", "Volume grande: a migração de [ " + pName + " ] foi agendada e será feita em segundo plano."));
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        public async Task<clsReturn> funcAddTaskToBackupLocalDbaAsync()
        {
            return funcAddDailyBackup(consBackupLocalDba);
        }

        public async Task<clsReturn> funcAddTaskToBackupUserDataAsync()
        {
            return funcAddDailyBackup(consBackupUserData);
        }

        public async Task<clsReturn> funcDeleteTaskToBackupLocalDbaAsync()
        {
            return funcDeleteBackup(consBackupLocalDba);
        }

        public async Task<clsReturn> funcDeleteTaskToBackupUserDataAsync()
        {
            return funcDeleteBackup(consBackupUserData);
        }

        /// <summary>
        /// A backup runs every day (1440 minutes), the first time at the next runner pass; a task
        /// already scheduled keeps its last and next run.
        /// </summary>
        private clsReturn funcAddDailyBackup(string pBackup)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                funcSave(new clsDataTaskAction().funcGetItemByKey(consActionBackup, pBackup, string.Empty, string.Empty) ?? new TaskAction
                {
                    Action = consActionBackup,
                    DocType = pBackup,
                    DocKey = string.Empty,
                    Channel = string.Empty,
                    NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Frequency = "1440"
                });
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        private clsReturn funcDeleteBackup(string pBackup)
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
                TaskAction varTaskAction = varclsDataTaskAction.funcGetItemByKey(consActionBackup, pBackup, string.Empty, string.Empty);
                if (varTaskAction != null)
                {
                    varclsDataTaskAction.funcDelete(varTaskAction);
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }

        /// <summary>
        /// A task that already exists is scheduled again instead of added twice.
        /// </summary>
        private void funcSave(TaskAction pTaskAction)
        {
            clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
            if (varclsDataTaskAction.funcGetItemByKey(pTaskAction.Action, pTaskAction.DocType, pTaskAction.DocKey, pTaskAction.Channel) == null)
            {
                varclsDataTaskAction.funcInsert(pTaskAction);
            }
            else
            {
                varclsDataTaskAction.funcUpdate(pTaskAction);
            }
        }

        /// <summary>
        /// The daily backup of the user's data (its LastRun and NextRun are what the main form
        /// shows); when there is none, null, or an empty task with pNewIfMissing.
        /// </summary>
        public async Task<TaskAction> funcGetTaskToBackupSlfProfileUserDataAsync(bool pNewIfMissing)
        {
            TaskAction varTaskAction = new clsDataTaskAction().funcGetItemByKey(consActionBackup, consBackupUserData, string.Empty, string.Empty);
            if (varTaskAction == null && pNewIfMissing)
            {
                varTaskAction = new TaskAction { Action = consActionBackup, DocType = consBackupUserData, DocKey = string.Empty, Channel = string.Empty };
            }
            return varTaskAction;
        }

        /// <summary>The licence sync (the vendor's hard sync of clsMetricService) that the task runner runs.</summary>
        public const string consActionLicenseSync = "LICENSE-SYNC";

        /// <summary>
        /// Schedules the licence sync every day (1440 minutes), the first time at the runner's next
        /// pass; a task already scheduled keeps its next run.
        /// </summary>
        public async Task<clsReturn> funcAddTaskActionToLicenseSyncAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();
            try
            {
                if (new clsDataTaskAction().funcGetItemByKey(consActionLicenseSync, string.Empty, string.Empty, string.Empty) == null)
                {
                    funcSave(new TaskAction
                    {
                        Action = consActionLicenseSync,
                        DocType = string.Empty,
                        DocKey = string.Empty,
                        Channel = string.Empty,
                        NextRun = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                        Frequency = "1440"
                    });
                }
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }
            return varclsReturnFunc;
        }
}
}
