/*
 * Runs the program's sync passes against the remote services, each as a fixed chain of awaited
 * calls that share one clsReturn. Every pass first syncs the server date, then awaits each service
 * in turn and appends that service's messages, so no two steps overlap. The soft and hard passes
 * load the metric model once and hand that same object to clsMauticService and
 * clsUsabilityService. An exception in any step stops the rest of that pass. The pass then returns
 * the messages gathered so far plus the exception instead of throwing.
 */
using System;
using System.Threading.Tasks;
using util.fiscal.io;
using srv.fiscal.io;

namespace Monitor
{
    public class clsApiManager
    {
        /// <summary>
        /// On success the partner service's own result is returned unchanged; only when the call
        /// throws does the caller get a new clsReturn holding just that exception.
        /// </summary>
        public async Task<clsReturn> funcGetPartnerAsync(string pPubKey)
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                return await new clsPartnerService().funcGetAsync(pPubKey);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }

        public async Task<clsReturn> funcSoftSyncDataAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                //incia todo o processo de consistencia de dados
                await clsSrvGeral.funcSyncServerDateAsync();

                //obtem os dados da metrica -> e envia para o mautic
                var varclsMetricService = new clsMetricService();
                // The metric load catches its own failures: it records an error message instead of
                // throwing and stores no model. In that case varMetricData is null below and goes
                // on as null to both consumers.
                var varclsReturnLoadMetrics = await varclsMetricService.funcGetMetricsAsync();
                varclsReturnFunc.AddRange(varclsReturnLoadMetrics.Messages);

                var varMetricData = varclsMetricService.funcGetMetricResult(varclsReturnLoadMetrics);

                var varclsReturnSendMetrics = await new clsMauticService().funcSyncAsync(varMetricData);
                varclsReturnFunc.AddRange(varclsReturnSendMetrics.Messages);

                // Reuses the model loaded above rather than reading metrics again, so both
                // consumers get the same snapshot.
                var varclsReturnUsabilityService = await new clsUsabilityService().funcSyncAsync(varMetricData);
                varclsReturnFunc.AddRange(varclsReturnUsabilityService.Messages);

                var varclsReturnTrialService = await new clsTrialService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnTrialService.Messages);

                var varclsReturnInstallationService = await new clsMeasureService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnInstallationService.Messages);

            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Unlike the soft pass, this one loads no metrics; it syncs the license-related services
        /// in the order written, each awaited before the next starts.
        /// </summary>
        public async Task<clsReturn> funcLicenseSyncDataAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                //incia todo o processo de consistencia de dados
                await clsSrvGeral.funcSyncServerDateAsync();

                // If any call in this chain throws, the ones after it are skipped for this pass,
                // while the ones already finished keep their effects and their messages.
                var varclsReturnDeviceService = await new clsDeviceService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnDeviceService.Messages);

                var varclsReturnContactService = await new clsContactService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnContactService.Messages);

                var varclsReturnInstallationService = await new clsInstallationService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnInstallationService.Messages);

                var varclsReturnSoftwareService = await new clsSoftwareService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnSoftwareService.Messages);

                var varclsReturnTrialService = await new clsTrialService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnTrialService.Messages);

                var varclsReturnAlertService = await new clsAlertService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnAlertService.Messages);

                // Only the Web batch type is synced here, the same type the hard pass uses.
                var varclsReturnBatchScanService = await new clsBatchScanService().funcSyncAsync(clsBatchScanService.enBatchType.Web);
                varclsReturnFunc.AddRange(varclsReturnBatchScanService.Messages);

                var varclsReturnMeasureService = await new clsMeasureService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnMeasureService.Messages);
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }


        /// <summary>
        /// Covers what the other two passes do, metrics first, plus partner and installer sync,
        /// with usability and measures at the end.
        /// </summary>
        public async Task<clsReturn> funcHardSyncDataAsync()
        {
            clsReturn varclsReturnFunc = new clsReturn();

            try
            {
                //incia todo o processo de consistencia de dados
                await clsSrvGeral.funcSyncServerDateAsync();

                //obtem os dados da metrica -> e envia para o mautic
                var varclsMetricService = new clsMetricService();
                var varclsReturnLoadMetrics = await varclsMetricService.funcGetMetricsAsync();
                varclsReturnFunc.AddRange(varclsReturnLoadMetrics.Messages);

                // May be null when the metric load stored no model, exactly as in the soft pass.
                MetricModel varMetricData = varclsMetricService.funcGetMetricResult(varclsReturnLoadMetrics);

                var varclsReturnSendMetrics = await new clsMauticService().funcSyncAsync(varMetricData);
                varclsReturnFunc.AddRange(varclsReturnSendMetrics.Messages);

                var varclsReturnDeviceService = await new clsDeviceService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnDeviceService.Messages);

                var varclsReturnContactService = await new clsContactService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnContactService.Messages);

                var varclsReturnInstallationService = await new clsInstallationService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnInstallationService.Messages);

                var varclsReturnSoftwareService = await new clsSoftwareService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnSoftwareService.Messages);

                var varclsReturnTrialService = await new clsTrialService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnTrialService.Messages);

                var varclsReturnAlertService = await new clsAlertService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnAlertService.Messages);

                var varclsReturnBatchScanService = await new clsBatchScanService().funcSyncAsync(clsBatchScanService.enBatchType.Web);
                varclsReturnFunc.AddRange(varclsReturnBatchScanService.Messages);

                var varclsReturnPartnerService = await new clsPartnerService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnPartnerService.Messages);

                var varclsInstallerService = await new clsInstallerService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsInstallerService.Messages);

                // Although usability runs near the end, it gets the model loaded before any other
                // service ran, not data read after those syncs.
                var varclsReturnUsabilityService = await new clsUsabilityService().funcSyncAsync(varMetricData);
                varclsReturnFunc.AddRange(varclsReturnUsabilityService.Messages);

                var varclsReturnMeasureService = await new clsMeasureService().funcSyncAsync();
                varclsReturnFunc.AddRange(varclsReturnMeasureService.Messages);
            }
            catch (Exception ex)
            {
                // Reached from any step above; earlier steps are not undone and their messages
                // stay in the returned result.
                varclsReturnFunc.AddException(ex);
            }

            return varclsReturnFunc;
        }
    }
}
