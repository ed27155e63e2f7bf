/*
 * Manages a Windows Task Scheduler task under a fixed name that runs an updater executable.
 * funcDelete removes the task if it exists. funcCreate replaces it, building each definition
 * through funcGetTaskModel and trying weaker principals until one registers. Both methods catch
 * exceptions into a clsReturn instead of throwing, so callers must check the returned object for
 * errors.
 */
using System;
using Monitor;
using Microsoft.Win32.TaskScheduler;
using System.Security.Principal;
using System.Security.AccessControl;

namespace WIXSetupCustomAction
{
    public class clsUpdaterService
    {

        public clsReturn funcDelete()
        {
            clsReturn result = new clsReturn();

            try
            {
                var taskName = "FISCAL-MONITOR-UPDATER";
                var task = TaskService.Instance.GetTask(taskName);

                // A missing task is not an error, and the empty result reports success.
                if (task == null)
                    return result;

                TaskService.Instance.RootFolder.DeleteTask(taskName, true);
            }
            catch (Exception ex)
            {
                // Scheduler failures, including the lookup, are reported through the result rather
                // than rethrown.
                result.AddException(ex);
            }

            return result;
        }

        public clsReturn funcCreate(string pUpdFile)
        {
            clsReturn result = new clsReturn();

            try
            {

                var taskName = "FISCAL-MONITOR-UPDATER";
                var taskDefinition = funcGetTaskModel(pUpdFile);

                var task = TaskService.Instance.GetTask(taskName);

                if (task != null)
                {
                    // An existing task already running as SYSTEM is left as it is and treated as
                    // success, so repeated installs do not re-register it.
                    if (clsFunction.IsEqual(task.Definition.Principal.UserId, "SYSTEM"))
                    {
                        return result;
                    }

                    TaskService.Instance.RootFolder.DeleteTask(taskName, true);
                }

                try
                {
                    // Each attempt starts from a fresh definition so that principal settings from
                    // a failed attempt do not carry into the next one.
                    taskDefinition = funcGetTaskModel(pUpdFile);
                    taskDefinition.Principal.UserId = "SYSTEM";
                    taskDefinition.Principal.LogonType = TaskLogonType.ServiceAccount;
                    TaskService.Instance.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
                }
                catch (Exception ex)
                {
                    result.AddException(ex);
                }

                // Only a failed service-account registration falls through to the fallbacks, with
                // that exception already held in result.
                if (!result.HasError)
                    return result;

                try
                {
                    taskDefinition = funcGetTaskModel(pUpdFile);
                    taskDefinition.Principal.UserId = "SYSTEM";
                    taskDefinition.Principal.LogonType = TaskLogonType.InteractiveToken;
                    TaskService.Instance.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
                    // A new clsReturn discards the exceptions from earlier attempts once a
                    // fallback succeeds.
                    return new clsReturn();
                }
                catch (Exception ex)
                {
                    result.AddException(ex);
                }

                try
                {
                    // UserId keeps whatever NewTask produced, so this attempt registers under the
                    // definition's default principal with an interactive token.
                    taskDefinition = funcGetTaskModel(pUpdFile);
                    taskDefinition.Principal.LogonType = TaskLogonType.InteractiveToken;
                    TaskService.Instance.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
                    return new clsReturn();
                }

                catch (Exception ex)
                {
                    result.AddException(ex);
                }
            }
            catch (Exception ex)
            {
                result.AddException(ex);
            }

            // Reached when all three registrations failed or an outer step threw, with every
            // collected exception in result.
            return result;
        }

        /// <summary>
        /// Builds an unregistered definition that callers finish and register; the highest run
        /// level requests elevated rights.
        /// </summary>
        public TaskDefinition funcGetTaskModel(string pUpdFile)
        {
            TaskDefinition result = TaskService.Instance.NewTask();

            result.RegistrationInfo.Description = "Atualizador automático do Fiscal.io Monitor";
            result.Principal.RunLevel = TaskRunLevel.Highest;

            result.Triggers.Clear();

            // Executa no logon e a cada 1h
            result.Triggers.Add(new LogonTrigger());
            // The repetition makes this trigger fire again every hour, alongside each logon.
            result.Triggers.Add(new TimeTrigger() { Repetition = { Interval = TimeSpan.FromHours(1) } });

            result.Actions.Clear();
            // pUpdFile is the executable path, the arguments are fixed, and no working directory
            // is given.
            result.Actions.Add(new ExecAction(pUpdFile, "/silentall -nofreqcheck", null));

            return result;
        }
    }
}
