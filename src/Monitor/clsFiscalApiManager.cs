/*
 * Runs the per-area synchronisation services in a fixed order on a thread-pool thread and merges
 * their outcomes into one clsReturn. Both sync methods first load monitor metrics with
 * clsMetricService and pass the resulting MetricModel to the services that take it. The soft sync
 * covers only clsMauticService and clsUsabilityService; the hard sync covers every service. Only
 * each service's Messages are merged, so values such as an "Object" are dropped, and an error in
 * one step does not stop later steps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Monitor
{
    public class clsFiscalApiManager
    {
        /// <summary>
        /// Looks a partner up by public key without saving it, unlike clsPartnerService.funcSync,
        /// which writes the result into the configuration; the returned clsReturn keeps the
        /// PartnerModel under "Object".
        /// </summary>
        public async Task<clsReturn> funcGetPartner(string pPubKey)
        {
            return await Task.Run(() =>
            {
                clsPartnerService varclsPartnerService = new clsPartnerService();

                return varclsPartnerService.funcGet(pPubKey);
            });
        }
        public async Task<clsReturn> funcSoftSyncDataAsync()
        {
            return await Task.Run(() =>
            {
                // Criar objeto clsReturn
                clsReturn functionReturn = new clsReturn();

                // Obter métricas do monitor e criar objeto de model para uso
                clsMetricService varclsDataMetricaMonitor = new clsMetricService();
                // funcGetMetricsAsync is waited on with .Result; because this already runs inside
                // Task.Run, it blocks a pool thread, not the caller.
                clsReturn varMetrics = varclsDataMetricaMonitor.funcGetMetricsAsync().Result;
                functionReturn.AddRange(varMetrics.Messages);
                // The MetricModel is derived even when the metrics result carried error messages,
                // and is then handed on to the sync services.
                MetricModel varMetric = varclsDataMetricaMonitor.funcGetMetricResult(varMetrics);

                // Executar a sincronização do Mautic
                clsMauticService varclsMauticService = new clsMauticService();
                clsReturn varMauticReturn = varclsMauticService.funcSync(varMetric);
                functionReturn.AddRange(varMauticReturn.Messages);

                // Executar a sincronização de User Experience
                clsUsabilityService varclsUsabilityService = new clsUsabilityService();
                clsReturn varUsabilityReturn = varclsUsabilityService.funcSync(varMetric);
                functionReturn.AddRange(varUsabilityReturn.Messages);

                return functionReturn;
            });
        }
        /// <summary>
        /// Full sync order: metrics, clsMauticService, devices, contacts, installations, software,
        /// trials, alerts, partner, installers and usability. Each call finishes before the next
        /// starts, and a failing service only adds its error messages while the sequence continues.
        /// </summary>
        public async Task<clsReturn> funcHardSyncDataAsync()
        {
            return await Task.Run(() =>
            {
                // Criar objeto clsReturn
                clsReturn functionReturn = new clsReturn();

                // Obter métricas do monitor e criar objeto de model para uso
                clsMetricService varclsDataMetricaMonitor = new clsMetricService();
                clsReturn varMetrics = varclsDataMetricaMonitor.funcGetMetricsAsync().Result;
                functionReturn.AddRange(varMetrics.Messages);
                MetricModel varMetric = varclsDataMetricaMonitor.funcGetMetricResult(varMetrics);

                // Executar a sincronização do Mautic
                clsMauticService varclsMauticService = new clsMauticService();
                clsReturn varMauticReturn = varclsMauticService.funcSync(varMetric);
                functionReturn.AddRange(varMauticReturn.Messages);

                // Executar a sincronização dos Dispositivos
                clsDeviceService varclsDeviceService = new clsDeviceService();
                clsReturn varDeviceReturn = varclsDeviceService.funcSync();
                functionReturn.AddRange(varDeviceReturn.Messages);

                // Executar a sincronização de Contatos
                clsContactService varclsContactService = new clsContactService();
                clsReturn varContactReturn = varclsContactService.funcSync();
                functionReturn.AddRange(varContactReturn.Messages);

                // Executar a sincronização das Instalações
                clsInstallationService varclsInstallationService = new clsInstallationService();
                clsReturn varInstallationReturn = varclsInstallationService.funcSync();
                functionReturn.AddRange(varInstallationReturn.Messages);

                // Executar a sincronização dos Sofwares
                clsSoftwareService varclsSoftwareService = new clsSoftwareService();
                clsReturn varSoftwareReturn = varclsSoftwareService.funcSync();
                functionReturn.AddRange(varSoftwareReturn.Messages);

                // Executar a sincronização dos Trials
                clsTrialService varclsTrialService = new clsTrialService();
                clsReturn varTrialReturn = varclsTrialService.funcSync(false);
                functionReturn.AddRange(varTrialReturn.Messages);

                // Executar a sincronização de mensagens do cliente
                clsAlertService varclsMessageService = new clsAlertService();
                clsReturn varAlertReturn = varclsMessageService.funcSync();
                functionReturn.AddRange(varAlertReturn.Messages);

                // Executar a sincronização de conta do parceiro
                clsPartnerService varclsPartnerService = new clsPartnerService();
                clsReturn varPartnerReturn = varclsPartnerService.funcSync();
                functionReturn.AddRange(varPartnerReturn.Messages);

                // Executar a sincronização dos Installers
                clsInstallerService varclsInstallerService = new clsInstallerService();
                // clsInstallerService.funcSync also downloads pending setup files and waits for
                // them, so this step lasts as long as those downloads.
                clsReturn varInstallerReturn = varclsInstallerService.funcSync();
                functionReturn.AddRange(varInstallerReturn.Messages);

                // Executar a sincronização de User Experience
                clsUsabilityService varclsUsabilityService = new clsUsabilityService();
                clsReturn varUsabilityReturn = varclsUsabilityService.funcSync(varMetric);
                functionReturn.AddRange(varUsabilityReturn.Messages);

                return functionReturn;
            });
        }
    }
}
