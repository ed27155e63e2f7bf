/*
 * Stores TaskAction rows, identified by Action, DocType, DocKey and Channel. An empty Channel and
 * a NULL Channel are treated as one: insert writes null as empty, and the key filters of lookup,
 * update and delete match both. Pending rows are those whose Finished is empty or NULL; they can
 * be listed all together or split by the SystemAct flag. Most filters are SQL text with doubled
 * quotes, while the delete-by-company and delete-pending commands are sent straight to the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    public class clsDataTaskAction : clsAbsDataAccess
    {
        public TaskAction funcGetItemByKey(string pAction, string pDocType, string pDocKey, string pChannel)
        {
            try
            {
                var varFilter = "Action = '" + pAction?.Replace("'", "''") + "'";
                varFilter += " and DocType = '" + pDocType?.Replace("'", "''") + "'";
                varFilter += " and DocKey = '" + pDocKey.Replace("'", "''") + "'";
                // With a channel, the row must match it exactly. Without one, rows whose channel
                // is empty or NULL both count, in line with how funcInsert stores them.
                if (!string.IsNullOrEmpty(pChannel))
                {
                    varFilter += " and Channel = '" + pChannel.Replace("'", "''") + "'";
                }
                else
                {
                    varFilter += " and ( Channel = '' OR Channel IS NULL )";
                }

                // With several matches the first returned row is used; with none the result is
                // null.
                return funcGetByFilter<TaskAction>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public TaskAction funcGetItemActionDocTypeChannel(string pAction, string pDocType, string pChannel)
        {
            try
            {
                var varFilter = "Action = '" + pAction?.Replace("'", "''") + "'";
                varFilter += " and DocType = '" + pDocType?.Replace("'", "''") + "'";
                // Unlike funcGetItemByKey there is no empty-channel branch. A null channel ends up
                // as Channel = '', which skips rows whose Channel is NULL.
                varFilter += " and Channel = '" + pChannel?.Replace("'", "''") + "'";
                return funcGetByFilter<TaskAction>(varFilter, "").Result.FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }
        public List<TaskAction> funcGetPendentList()
        {
            try
            {
                // A row stays pending until Finished holds some text.
                var varFilter = "( Finished = '' OR Finished IS NULL )";
                return funcGetByFilter<TaskAction>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public List<TaskAction> funcGetList()
        {
            try
            {
                var varFilter = "";
                return funcGetByFilter<TaskAction>(varFilter, "").Result;
            }
            catch
            {
                throw;
            }
        }
        public int funcInsert(TaskAction pObject)
        {
            try
            {
                // A missing channel is written as empty, so rows without a channel are all stored
                // one way.
                if(pObject.Channel == null)
                {
                    pObject.Channel = string.Empty;
                }
                return base.funcInsertByObject(typeof(TaskAction), pObject);
            }
            catch
            {
                throw;
            }
        }
        public int funcUpdate(TaskAction pObject)
        {
            try
            {
                // The update is limited by this filter, built like the one in funcGetItemByKey, so
                // the same empty/NULL channel rule applies.
                var varFilter = "Action = '" + pObject.Action?.Replace("'", "''") + "'";
                varFilter += " and DocType = '" + pObject.DocType?.Replace("'", "''") + "'";
                varFilter += " and DocKey = '" + pObject.DocKey.Replace("'","''") + "'";
                if (!string.IsNullOrEmpty(pObject.Channel))
                {
                    varFilter += " and Channel = '" + pObject.Channel.Replace("'", "''") + "'";
                }
                else
                {
                    varFilter += " and ( Channel = '' OR Channel IS NULL )";
                }
                return base.funcUpdateByObject(typeof(TaskAction), pObject, varFilter);
            }
            catch
            {
                throw;
            }
        }
        public void funcUpdateRange(List<TaskAction> pObjectList)
        {
            try
            {
                // Each row is its own update call. The first one that throws is rethrown and stops
                // the loop, so later rows are not updated.
                foreach (var varObj in pObjectList)
                {
                    funcUpdate(varObj);
                }
            }
            catch
            {
                throw;
            }
        }
        public int funcDelete(TaskAction pObject)
        {
            try
            {
                var varFilter = "Action = '" + pObject.Action?.Replace("'", "''") + "'";
                varFilter += " and DocType = '" + pObject.DocType?.Replace("'", "''") + "'";
                varFilter += " and DocKey = '" + pObject.DocKey.Replace("'", "''") + "'";
                if (!string.IsNullOrEmpty(pObject.Channel))
                {
                    varFilter += " and Channel = '" + pObject.Channel.Replace("'", "''") + "'";
                }
                else
                {
                    varFilter += " and ( Channel = '' OR Channel IS NULL )";
                }
                // Deletes by filter, so every row matching the four fields is removed, not only
                // one.
                return base.funcDeleteByFilter(typeof(TaskAction), varFilter);
            }
            catch
            {
                throw;
            }
        }
        public void funcDeleteRange(List<TaskAction> pObjectList)
        {
            try
            {
                // Same one-by-one rule as funcUpdateRange.
                foreach (var varObj in pObjectList)
                {
                    funcDelete(varObj);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>Deletes the company's tasks.</summary>
        public async System.Threading.Tasks.Task<int> funcDeleteByFilialAsync(string pFilial)
        {
            // The company goes as the parameter @pFilial rather than being spliced into the text.
            return await _clsDataBase.funcExecuteAsync("Delete from TaskAction Where Filial = @pFilial", new { pFilial });
        }
        public int funcDeleteByChannel(string pChannelId)
        {
            try
            {
                // Removes every task row of that channel, pending or finished alike.
                var varFilter = "Channel = '" + pChannelId?.Replace("'", "''") + "'";
                return base.funcDeleteByFilter(typeof(TaskAction), varFilter);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The two kinds of rows the main form's timers run apart: ObjectsTask, the rows of the
        /// documents and channels (SystemAct empty), and SystemMtrc, the program's own rows
        /// (SystemAct "X": update check, document lists, XML reloads, downloads).
        /// </summary>
        public enum enProcType
        {
            ObjectsTask,
            SystemMtrc
        }

        /// <summary>The pending rows of one kind (see enProcType).</summary>
        public List<TaskAction> funcGetPendentList(enProcType pProcType)
        {
            // SystemMtrc adds SystemAct = 'X'. ObjectsTask adds SystemAct IS NULL OR SystemAct <>
            // 'X', and the NULL test is needed because <> alone never matches a NULL in SQL.
            string varFilter = "( Finished = '' OR Finished IS NULL ) and " + (pProcType == enProcType.SystemMtrc ? "SystemAct = 'X'" : "( SystemAct IS NULL OR SystemAct <> 'X' )");
            return funcGetByFilter<TaskAction>(varFilter, "").Result;
        }

        /// <summary>Deletes the pending rows (the console's "resettask"); finished rows are kept.</summary>
        public async System.Threading.Tasks.Task<int> funcDeletePendentAsync()
        {
            return await _clsDataBase.funcExecuteAsync("Delete from TaskAction Where Finished = '' OR Finished IS NULL", null);
        }
    }
}
