/*
 * Keeps the scheduled INTEGRAÇÃO tasks in step with the receiving channels. For each channel and
 * each of the folder, FTP and e-mail inbound kinds, it creates, updates or deletes that channel's
 * task. Only the kind matching the channel's type stays scheduled, and only while the channel
 * applies to at least one company.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class clsChannelManager
    {
        public void funcSyncInbound()
        {
            try
            {
                List<Channel> varChannels = new clsDataChannel().funcGetReceivList();
                foreach (Channel varItemChannel in varChannels)
                {
                    var varType = varItemChannel.TypeInt;
                    // Every channel is checked against all three kinds, with only its own type
                    // flagged. A channel switched from FOLDER to FTP therefore loses its
                    // PASTA-ENTRADA task and gains an FTP-ENTRADA task.
                    funcCheckInterface(varItemChannel, "PASTA-ENTRADA", varType.Equals("FOLDER"));
                    funcCheckInterface(varItemChannel, "FTP-ENTRADA", varType.Equals("FTP"));
                    funcCheckInterface(varItemChannel, "EMAIL-ENTRADA", varType.Equals("EMAIL"));
                }
            }
            catch
            {
                throw;
            }
        }

        private void funcCheckInterface(Channel pclsChannel, string pDocKey, bool pTypeActive)
        {
            // The channel is active when ForAllCompanies holds any non-empty value or when at
            // least one filial is linked to it. A null or empty filial list means inactive.
            bool blnAtivo = false;
            if (!string.IsNullOrEmpty(pclsChannel.ForAllCompanies))
            {
                blnAtivo = true;
            }
            else
            {
                var varlstFilials = new clsDataChannelFilial().funcGetListByChannel(pclsChannel.ID);
                if (varlstFilials == null)
                {
                    blnAtivo = false;
                }
                else
                {
                    if (varlstFilials.Count > 0)
                    {
                        blnAtivo = true;
                    }
                    else
                    {
                        blnAtivo = false;
                    }
                }
            }
            clsDataTaskAction varclsDataTaskAction = new clsDataTaskAction();
            TaskAction varclsTaskAction = varclsDataTaskAction.funcGetItemActionDocTypeChannel("INTEGRAÇÃO", pDocKey, pclsChannel.ID);
            // Order of decisions: an existing task is deleted if the channel is inactive or of
            // another type. Otherwise the existing task is refreshed with the current description
            // and frequency. A missing task is created only when both flags hold, and in every
            // other case nothing happens.
            if (varclsTaskAction != null && !blnAtivo)
            {
                varclsDataTaskAction.funcDelete(varclsTaskAction);
                return;
            }
            if (varclsTaskAction != null && !pTypeActive)
            {
                varclsDataTaskAction.funcDelete(varclsTaskAction);
                return;
            }
            if ((varclsTaskAction != null) & pTypeActive)
            {
                varclsTaskAction.DocKey = clsFunction.funcGetValue(pclsChannel.Description);
                varclsTaskAction.Frequency = pclsChannel.Frequency;
                varclsDataTaskAction.funcUpdate(varclsTaskAction);
                return;
            }

            if ((varclsTaskAction == null) & pTypeActive & blnAtivo)
            {
                funcScheduleInterface(pDocKey, pclsChannel);
                return;
            }
        }

        private void funcScheduleInterface(string pDocType, Channel pclsChannel)
        {
            try
            {
                // Action and DocType must match the lookup in funcCheckInterface, or the next sync
                // will not find this task and will insert a second one. The first run is set two
                // minutes ahead, written with the local UTC offset.
                TaskAction varclsTaskAction = new TaskAction()
                {
                    Action = "INTEGRAÇÃO",
                    DocType = pDocType,
                    DocKey = clsFunction.funcGetValue(pclsChannel.Description),
                    Channel = pclsChannel.ID,
                    NextRun = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    Frequency = pclsChannel.Frequency,
                    Times = "1"
                };
                new clsDataTaskAction().funcInsert(varclsTaskAction);
            }
            catch
            {
                throw;
            }
        }
    }
}
