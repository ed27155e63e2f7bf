/*
 * Collects local usage figures into one MetricModel and starts the sync passes that send it.
 * funcSyncAsync counts running passes in a static counter shared by all instances and hands off to
 * clsApiManager, whose soft and hard passes call funcGetMetricsAsync and read the model back with
 * funcGetMetricResult. funcGetMetricsAsync fills each field in its own try, so one failed query
 * yields a fallback value without losing the rest, and stores the model under the key "Object".
 * The onboarding and aha-moment setters write their parameters once, and later metric loads read
 * those values back.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Monitor
{
    public class clsMetricService
    {
        /// <summary>
        /// Data-access helpers created with each instance and reused by the methods below;
        /// clsApiManager builds a fresh clsMetricService for each pass, so nothing here carries
        /// from one pass to the next.
        /// </summary>
        private clsDataFilial varclsDataFilial = new clsDataFilial();
        private clsDataEvent varclsDataEvent = new clsDataEvent();
        private clsDataDoc varclsDataDoc = new clsDataDoc();
        private clsDataParameter varclsDataParam = new clsDataParameter();
        private clsFeatureService varclsFeatureService = new clsFeatureService();
        private clsDataSoftware varclsDataSoftware = new clsDataSoftware();
        /// <summary>
        /// Static so it spans instances: with two overlapping passes it reads 2, then 1 when one
        /// ends, and funcIsRunning stays true until both are done.
        /// </summary>
        private static int _RunningSyncs;

        /// <summary>
        /// True while a sync started through any instance is still running.
        /// </summary>
        public bool funcIsRunning()
        {
            return _RunningSyncs > 0;
        }

        /// <summary>
        /// Sends the metrics to the vendor through clsApiManager: a soft sync to the CRM and
        /// usability (with the trial and the measures); otherwise the hard sync, which also records
        /// the device, contact, installation and licences and downloads the missing XML in batches.
        /// </summary>
        public async Task<clsReturn> funcSyncAsync(bool pSoftSync)
        {
            // Interlocked keeps the count exact when passes start or end on different threads, and
            // the finally block lowers it even when the pass throws.
            System.Threading.Interlocked.Increment(ref _RunningSyncs);
            try
            {
                clsApiManager varclsApiManager = new clsApiManager();
                // The task is awaited inside the try, so the decrement waits until the whole pass
                // has finished, not just until the task was created.
                return pSoftSync ? await varclsApiManager.funcSoftSyncDataAsync() : await varclsApiManager.funcHardSyncDataAsync();
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref _RunningSyncs);
            }
        }

        /// <summary>
        /// Reads back the model stored under "Object" by funcGetMetricsAsync. A null result or a
        /// missing value gives null, and a stored value of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public MetricModel funcGetMetricResult(clsReturn pclsReturnFunc)
        {
            if (pclsReturnFunc == null)
            {
                return null;
            }

            var varObject = pclsReturnFunc.GetObject("Object");
            if (varObject == null)
            {
                return null;
            }

            return (MetricModel)varObject;
        }

        /// <summary>
        /// The model is stored in the result after the feature list is built, with an empty list
        /// when that fails; if the config read fails, no model is returned.
        /// </summary>
        public async Task<clsReturn> funcGetMetricsAsync()
        {
            // The per-model counts are kept as numbers in these locals, besides their text in the
            // model, so the overall total below can add them; each starts at 0, so a query that
            // failed adds nothing.
            clsReturn varclsReturnFunc = new clsReturn();
            clsObjData varclsObjData = new clsObjData();
            long varTotalCTeModel57 = 0;
            long varTotalCTeModel67 = 0;
            long varTotalNFeTotalDocs = 0;
            long varTotalMDFeTotalDocs = 0;
            long varTotalNFCeTotalDocs = 0;

            var varMetricData = new MetricModel();

            #region Entidade
            ////////////////////////////////////////////////////////////////
            try
            {
                // Read first and used by many fields below. If this read throws, control jumps to
                // the outer catch, which records an error message and stores no model at all.
                var varclsConfig = await new clsDataConfig().funcGetItemByKeyAsync();
                //cadastro de CNPJ (unicos)
                try
                {
                    long varTotalCNPJ = await varclsDataFilial.funcGetTotalAsync();
                    varMetricData.monitor_cnpj_recorded = varTotalCNPJ.ToString();
                }
                catch (Exception ex)
                {
                    // Each counter falls back to "0" on failure so that the remaining queries
                    // still run and every field gets a value.
                    varMetricData.monitor_cnpj_recorded = "0";
                }

                //cadastro de empresas (unicas por raiz de cnpj)
                try
                {
                    // Counts distinct CNPJ roots (the first eight digits), so branches sharing
                    // that root count as one company.
                    long varTotalEmpresas = await varclsDataFilial.funcGetTotalByCnpjSubStrAsync(1, 8);
                    varMetricData.monitor_company_recorded = varTotalEmpresas.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_company_recorded = "0";
                }

                //total de certificados digitais
                try
                {
                    // A1 and A3 are counted by separate queries, so a failure in one leaves the
                    // other's count intact.
                    long varCertA1 = await varclsDataFilial.funcGetTotalByCertifTypeAsync("A1");
                    varMetricData.monitor_total_cert_a1 = varCertA1.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_total_cert_a1 = "0";
                }

                //total de certificados digitais
                try
                {
                    long varCertA3 = await varclsDataFilial.funcGetTotalByCertifTypeAsync("A3");
                    varMetricData.monitor_total_cert_a3 = varCertA3.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_total_cert_a3 = "0";
                }

                //total de nfe_eventos (totais)
                try
                {
                    // One total across all the listed event codes, stored as a single figure.
                    long varTotalEventNFe = await varclsDataEvent.funcGetTotalAsync("210210", "210200", "210240", "210220");
                    varMetricData.monitor_nfe_events = varTotalEventNFe.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_nfe_events = "0";
                }

                //total de cte_eventos (totais)
                try
                {
                    long varTotalEventCTe = await varclsDataEvent.funcGetTotalAsync("610110");
                    varMetricData.monitor_cte_events = varTotalEventCTe.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_cte_events = "0";
                }

                //total de mdfe_eventos (totais)
                try
                {
                    long varTotalEventMDFe = await varclsDataEvent.funcGetTotalAsync("310620");
                    varMetricData.monitor_mdfe_events = varTotalEventMDFe.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_mdfe_events = "0";
                }

                //total de nfe_totaldocs (totais)
                try
                {
                    long varTotalModelo = await varclsDataDoc.funcGetTotalAsync("55");
                    varTotalNFeTotalDocs = varTotalModelo;
                    varMetricData.monitor_nfe_total_docs = varTotalNFeTotalDocs.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_nfe_total_docs = "0";
                }

                //total de cte_totaldocs (totais)
                try
                {
                    // The two models are added into one figure. If the second query throws after
                    // the first succeeded, this field falls back to "0" but varTotalCTeModel57
                    // keeps its count. Example: 57 gives 10 and 67 throws, so this field is "0"
                    // while those 10 still reach monitor_geral_total_docs.
                    long varTotalModelo = await varclsDataDoc.funcGetTotalAsync("57");
                    varTotalCTeModel57 = varTotalModelo;
                    varTotalModelo = await varclsDataDoc.funcGetTotalAsync("67");
                    varTotalCTeModel67 = varTotalModelo;
                    varMetricData.monitor_cte_total_docs = (varTotalCTeModel57 + varTotalCTeModel67).ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_cte_total_docs = "0";
                }

                //total de mdfe_totaldocs (totais)
                try
                {
                    long varTotalModelo = await varclsDataDoc.funcGetTotalAsync("58");
                    varTotalMDFeTotalDocs = varTotalModelo;
                    varMetricData.monitor_mdfe_total_docs = varTotalMDFeTotalDocs.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_mdfe_total_docs = "0";
                }

                //total de nfce_totaldocs (totais)
                try
                {
                    long varTotalModelo = await varclsDataDoc.funcGetTotalAsync("65");
                    varTotalNFCeTotalDocs = varTotalModelo;
                    varMetricData.monitor_nfce_total_docs = varTotalNFCeTotalDocs.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_nfce_total_docs = "0";
                }

                //total de geral_totaldocs (totais)
                try
                {
                    // Adds the five per-model locals; e.g. 100 + 10 + 2 + 5 + 30 gives "147".
                    long varTotal = varTotalCTeModel57 + varTotalCTeModel67 + varTotalNFeTotalDocs + varTotalMDFeTotalDocs + varTotalNFCeTotalDocs;
                    varMetricData.monitor_geral_total_docs = varTotal.ToString();
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_geral_total_docs = "0";
                }

                //versão do Software
                try
                {
                    // Product version of the running application, read through Windows Forms.
                    varMetricData.monitor_software_version = Application.ProductVersion;
                }
                catch (Exception ex)
                {
                    varMetricData.monitor_software_version = "0";
                }

                //total de emails de referral
                try
                {
                    // A bare catch here, but the outcome is the same as above: "0" on any failure.
                    var varTotalReferral = await new clsDataReferralEmail().funcGetTotalAsync();
                    varMetricData.monitor_total_referral = varTotalReferral.ToString();
                }
                catch
                {
                    varMetricData.monitor_total_referral = "0";
                }
            #endregion

            #region Dados de Instalação
                try
                {
                    // Prefers the creation date reported by the database class; only when that is
                    // null or empty does it fall back to the date kept in the config read at the
                    // top.
                    var varDba = new clsDbaFactory().funcGetClass();
                    varMetricData.monitor_first_access = varDba.funcGetCreationDate();
                    if (string.IsNullOrEmpty(varMetricData.monitor_first_access))
                    {
                        varMetricData.monitor_first_access = varclsConfig.FirstAccessDate;
                    }
                }
                catch
                {
                    varMetricData.monitor_first_access = string.Empty;
                }

                try
                {
                    // Set to today's local date on every load, so each pass reports itself as the
                    // latest access.
                    varMetricData.monitor_last_access = DateTime.Now.ToString("yyyy-MM-dd");
                }
                catch
                {
                    varMetricData.monitor_last_access = string.Empty;
                }

                try
                {
                    varMetricData.monitor_uninstaller_date = string.Empty;
                }
                catch
                {
                    varMetricData.monitor_uninstaller_date = string.Empty;
                }

                try
                {
                    varMetricData.monitor_email_docs = clsFunction.funcGetValue(varclsConfig.EmailForDocs);
                }
                catch
                {
                    varMetricData.monitor_email_docs = "0";
                }

                try
                {
                    varMetricData.monitor_email_events = clsFunction.funcGetValue(varclsConfig.EmailForEvents);
                }
                catch
                {
                    varMetricData.monitor_email_events = "0";
                }

                try
                {
                    // Built from the A1 filials, the receive channels and the config flag; see
                    // funcGetAutoStartupAsync for how one of its three labels is chosen.
                    varMetricData.monitor_auto_startup = await funcGetAutoStartupAsync();
                }
                catch
                {
                    varMetricData.monitor_auto_startup = string.Empty;
                }

                try
                {
                    // A null list makes .Count throw, which lands in the catch and reports "0",
                    // the same as an empty list.
                    var varReceivList = await new clsDataChannel().funcGetReceivListAsync();
                    varMetricData.monitor_channels_inb = varReceivList.Count.ToString();
                }
                catch
                {
                    varMetricData.monitor_channels_inb = "0";
                }

                try
                {
                    // Read through a separate clsDataChannel call, so a failure here does not
                    // affect the receive count above.
                    var varSenderList = await new clsDataChannel().funcGetSenderListAsync();
                    varMetricData.monitor_channels_out = varSenderList.Count.ToString();
                }
                catch
                {
                    varMetricData.monitor_channels_out = "0";
                }

                try
                {
                    varMetricData.monitor_trial_begindate = clsFunction.funcGetValue(varclsConfig.TrialBeginDate);
                }
                catch
                {
                    varMetricData.monitor_trial_begindate = string.Empty;
                }

                try
                {
                    varMetricData.monitor_trial_enddate = clsFunction.funcGetValue(varclsConfig.TrialEndDate);
                }
                catch
                {
                    varMetricData.monitor_trial_enddate = string.Empty;
                }

                try
                {
                    varMetricData.monitor_pricing_date = await varclsDataParam.funcGetAsync("PRICING_CALL_DATE", true, false);
                }
                catch
                {
                    varMetricData.monitor_pricing_date = string.Empty;
                }

                try
                {
                    varMetricData.monitor_payed_plans = await funcGetPayedPlansAsync();
                }
                catch
                {
                    varMetricData.monitor_payed_plans = string.Empty;
                }

                try
                {
                    var varBackupService = new srv.fiscal.io.clsBackupService();
                    // The size comes from the same config object read at the start of this method.
                    varMetricData.monitor_dbasize_mega = varBackupService.funcGetDbaSizeInMegaBytes(varclsConfig);
                }
                catch
                {
                    varMetricData.monitor_dbasize_mega = string.Empty;
                }

                try
                {
                    varMetricData.monitor_backup_active = varclsConfig.BackupActive;
                }
                catch
                {
                    varMetricData.monitor_backup_active = string.Empty;
                }

                try
                {
                    varMetricData.monitor_dba_type = varclsConfig.DbaType;
                }
                catch
                {
                    varMetricData.monitor_dba_type = string.Empty;
                }

                try
                {
                    varMetricData.monitor_event_757575 = await varclsDataParam.funcGetAsync("monitor_event_757575", true, false);
                }
                catch
                {
                    varMetricData.monitor_event_757575 = string.Empty;
                }

                try
                {
                    varMetricData.monitor_event_858585 = await varclsDataParam.funcGetAsync("monitor_event_858585", true, false);
                }
                catch
                {
                    varMetricData.monitor_event_858585 = string.Empty;
                }

                try
                {
                    varMetricData.monitor_first_intent = await varclsDataParam.funcGetAsync("FIRST_INTENTION", true, false);
                }
                catch
                {
                    varMetricData.monitor_first_intent = string.Empty;
                }

                try
                {
                    // Both parameters share one try: if the second read fails, the first value,
                    // even though it was read, is also replaced with an empty string. The keys are
                    // the constants the once-only setters at the end of this class write.
                    varMetricData.monitor_onboard_date = await varclsDataParam.funcGetAsync(consParOnboardDone, true, false);
                    varMetricData.monitor_aha_moment = await varclsDataParam.funcGetAsync(consParAhaMoment, true, false);
                }
                catch
                {
                    varMetricData.monitor_onboard_date = varMetricData.monitor_aha_moment = string.Empty;
                }

                try
                {
                    // A throw here still leaves a model to store, only with an empty feature list
                    // and without the mon_features totaliser.
                    varMetricData.FeatureList = await funcGetFeatMetricListAsync();
                }
                catch
                {
                    varMetricData.FeatureList = new List<MetricModelItem>();
                }
                // Reached only when the config read succeeded; this is the key funcGetMetricResult
                // looks for.
                varclsReturnFunc.AddValue(new clsValue("Object", varMetricData));
            #endregion
            }
            catch (Exception ex)
            {
                varclsReturnFunc.AddMessage(new clsMessage("E", "9999", "Erro ao carregar as métricass", ex));
            }

            return varclsReturnFunc;
        }

        /// <summary>
        /// Joins the external ids of products whose type is exactly "PAYED" (case-sensitive), in
        /// list order. Example: A as PAYED, B as FREE, C as PAYED gives "A, C". When the software
        /// is not found, the result is an empty string.
        /// </summary>
        private async Task<string> funcGetPayedPlansAsync()
        {
            string varPayedPlans = string.Empty;

            var varSoftExtId = clsFunction.funcGetSoftExtId();
            Software varclsSoftware = await varclsDataSoftware.funcGetItemByExtIdAsync(varSoftExtId);
            if (varclsSoftware == null)
            {
                return varPayedPlans;
            }

            var varProducts = await new clsDataProduct().funcGetListBySoftwareAsync(varclsSoftware.SoftId);
            foreach (var varProduct in varProducts)
            {
                // A product with a null ProdType throws here; the exception reaches
                // funcGetMetricsAsync, which then stores an empty string.
                if (varProduct.ProdType.Equals("PAYED"))
                {
                    if (string.IsNullOrEmpty(varPayedPlans))
                    {
                        varPayedPlans = varProduct.ProdExtId;
                    }
                    else
                    {
                        varPayedPlans += ", " + varProduct.ProdExtId;
                    }
                }
            }

            return varPayedPlans;
        }

        /// <summary>
        /// Builds one item per qualifying feature of this software, then a closing mon_features
        /// item with counts. When the software or its feature list is missing, the list comes back
        /// empty, without that item.
        /// </summary>
        private async Task<List<MetricModelItem>> funcGetFeatMetricListAsync()
        {
            List<MetricModelItem> varFeatMetricList = new List<MetricModelItem>();

            //funcionalidades do software
            var varclsDataSoftware = new clsDataSoftware();
            var varclsSoftware = await varclsDataSoftware.funcGetItemByExtIdAsync(clsFunction.funcGetSoftExtId());
            if (varclsSoftware == null)
            {
                return varFeatMetricList;
            }

            var varclsFeatureList = await new clsDataFeature().funcGetListBySoftwareAsync(varclsSoftware.SoftId);
            if (varclsFeatureList == null)
            {
                return varFeatMetricList;
            }

            //busca dados do delivery
            var varclsDataFilter = new clsDataFilter();
            // Delivery data is loaded once here, ahead of the per-feature lookups in the loop.
            await varclsDataFilter.funcLoadDataAsync();

            int varTotalFeatureClicks = 0;
            int varTotalFeatureQuants = 0;
            int varTotalFeatureValues = 0;

            //carrega listagem de métricas por funcionalidades
            foreach (var varFeature in varclsFeatureList)
            {
                try
                {
                    //pula algumas licenças
                    if (string.IsNullOrEmpty(varFeature.FeatExtId))
                    {
                        continue;
                    }
                    // String.CompareTo compares culture-sensitively here. Ids that sort before
                    // "MON-FUNC-100", such as "MON-FUNC-099", are skipped, while "MON-FUNC-100"
                    // and ids after it are kept.
                    if (varFeature.FeatExtId.CompareTo("MON-FUNC-100") < 0)
                    {
                        continue;
                    }

                    //carrega licenca modelo
                    MetricModelItem varFeatureMetric = new MetricModelItem();
                    varFeatureMetric.FeatExtId = varFeature.FeatExtId;

                    // Clicks come from a parameter named after the feature, such as
                    // "MON-FUNC-120-CLICKS", using the original hyphenated id; an empty value
                    // becomes "0".
                    varFeatureMetric.FeatClicks = await varclsDataParam.funcGetAsync(varFeature.FeatExtId + "-CLICKS", false, false);
                    if (string.IsNullOrEmpty(varFeatureMetric.FeatClicks))
                    {
                        varFeatureMetric.FeatClicks = "0";
                    }

                    //obter dados formatados do delivery
                    var varclsObjData = await varclsDataFilter.funcGetDataAsync(varFeature.FeatExtId, "LOCKED");
                    // Quantity and value are set only as a pair. If either text is empty, both
                    // stay null, so an item never carries one without the other.
                    if (!string.IsNullOrEmpty(varclsObjData.QuantStr) && !string.IsNullOrEmpty(varclsObjData.ValueStr))
                    {
                        varFeatureMetric.FeatQuants = varclsObjData.QuantNum.ToString();
                        varFeatureMetric.FeatValues = varclsObjData.ValueNum.ToString();
                    }
                    else
                    {
                        varFeatureMetric.FeatQuants = null;
                        varFeatureMetric.FeatValues = null;
                    }

                    //soma, apenas para garantir que possui quantidade e valores
                    if (funcHasValue(varFeatureMetric.FeatClicks))
                    {
                        // These totals count features with a nonzero figure, not the figures
                        // themselves: clicks of "5", "0" and "2" on three features give a total of
                        // 2.
                        varTotalFeatureClicks++;
                    }
                    if (funcHasValue(varFeatureMetric.FeatQuants))
                    {
                        varTotalFeatureQuants++;
                    }
                    if (funcHasValue(varFeatureMetric.FeatValues))
                    {
                        varTotalFeatureValues++;
                    }

                    // Renamed only after the lookups above, which need the original id:
                    // "MON-FUNC-120" becomes "mon_func_120".
                    varFeatureMetric.FeatExtId = varFeatureMetric.FeatExtId.Replace("-", "_");
                    varFeatureMetric.FeatExtId = varFeatureMetric.FeatExtId.ToLower();

                    //add lista
                    varFeatMetricList.Add(varFeatureMetric);
                }
                catch
                {
                    //do nothing
                }
            }//fecha laco

            //adiciona auto totalizador
            var varTotalFeature = new MetricModelItem()
            {
                FeatExtId = "mon_features",
                FeatClicks = varTotalFeatureClicks.ToString(),
                FeatQuants = varTotalFeatureQuants.ToString(),
                FeatValues = varTotalFeatureValues.ToString()
            };
            // Appended after the loop, so it is the final item whenever the loop runs, even if
            // every feature was skipped; in that case all three counts are "0".
            varFeatMetricList.Add(varTotalFeature);

            return varFeatMetricList;
        }

        /// <summary>
        /// Null or empty input counts as no value, as does a value that funcGetValue turns into
        /// "0"; e.g. null and "0" give false, "3" gives true.
        /// </summary>
        private bool funcHasValue(string pParValue)
        {
            string varParValue = clsFunction.funcGetValue(pParValue);

            if (string.IsNullOrEmpty(pParValue))
            {
                return false;
            }

            if (varParValue.Equals("0"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks one of three labels. "Ativo pelo Monitor" needs an A1 filial or a receive channel,
        /// together with a config flag other than "S". A flag of "S" gives "Inativo pelo Usuário"
        /// whether or not those exist. With neither and no "S" flag the result is "Inativo pelo
        /// S.O".
        /// </summary>
        private async Task<string> funcGetAutoStartupAsync()
        {
            string varAutoStartup = string.Empty;

            //obtem se possui algum filial com certificado digital ativo
            List<FilialView> varFilialList = await varclsDataFilial.funcGetListByCertifTypeAsync("A1");
            // Null and empty lists are treated alike, as having none.
            bool varHasFilialListWithA1 = true;
            if (varFilialList == null)
            {
                varHasFilialListWithA1 = false;
            }
            else if (varFilialList.Count == 0)
            {
                varHasFilialListWithA1 = false;
            }

            //obtem se o parceiro tem o canal de recebimento ativo
            var varReceivList = await new clsDataChannel().funcGetReceivListAsync();
            bool varHasChannelListReceiv = true;
            if (varReceivList == null)
            {
                varHasChannelListReceiv = false;
            }
            else if (varReceivList.Count == 0)
            {
                varHasChannelListReceiv = false;
            }

            //obtem o parametro de não startup automatico
            var varConfig = await new clsDataConfig().funcGetItemByKeyAsync();
            // Only an exact "S" blocks auto startup; any other value leaves the decision to the
            // filial and channel checks.
            string varNotAutoStartup = clsFunction.funcGetValue(varConfig.NotAutoStartup);

            bool varHasAutoStartup = false;
            if (!varHasFilialListWithA1 && !varHasChannelListReceiv)
            {
                varHasAutoStartup = false;
            }
            else if (varNotAutoStartup.Equals("S"))
            {
                varHasAutoStartup = false;
            }
            else
            {
                varHasAutoStartup = true;
            }

            //formata o atributo para envio de metricas
            if (varHasAutoStartup)
            {
                varAutoStartup = "Ativo pelo Monitor";
            }
            else if (varNotAutoStartup.Equals("S"))
            {
                varAutoStartup = "Inativo pelo Usuário";
            }
            else
            {
                varAutoStartup = "Inativo pelo S.O";
            }

            return varAutoStartup;
        }

        /// <summary>
        /// Parameter keys shared by the once-only setters below and by funcGetMetricsAsync, which
        /// reads them into monitor_onboard_date and monitor_aha_moment.
        /// </summary>
        private const string consParOnboardDone = "ONBOARD_DONE_DATE";
        private const string consParAhaMoment = "AHA_MOMENT";

        /// <summary>
        /// Records once the day the onboarding was completed, which the metrics then carry
        /// (monitor_onboard_date); true when it was recorded by this call.
        /// </summary>
        public async Task<bool> funcTrySetOnboardAsDoneAsync()
        {
            // Stores today's local date as yyyy-MM-dd; a later call returns false and keeps the
            // first date.
            return await funcTrySetOnceAsync(consParOnboardDone, DateTime.Now.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Records once the first moment the program showed its worth (e.g. "SCAN_DOCS": the first
        /// scan that brought documents) as "moment;yyyy-MM-dd", which the metrics then carry
        /// (monitor_aha_moment); a later moment leaves the first one as it was.
        /// </summary>
        public async Task<bool> funcTrySetAhaMomentAsync(string pMoment)
        {
            // An empty moment is refused before storage is read, so it cannot take the once-only
            // slot.
            if (clsFunction.IsEmpty(pMoment))
            {
                return false;
            }
            return await funcTrySetOnceAsync(consParAhaMoment, pMoment + ";" + DateTime.Now.ToString("yyyy-MM-dd"));
        }

        /// <summary>Stores the parameter when it holds nothing yet; a failure only means false.</summary>
        private async Task<bool> funcTrySetOnceAsync(string pCode, string pValue)
        {
            try
            {
                // Any non-empty stored value, whatever it holds, means the parameter is already
                // set and is left as it is.
                if (!clsFunction.IsEmpty(await varclsDataParam.funcGetAsync(pCode, true, false)))
                {
                    return false;
                }
                // Returns what the store reports for the write, so false here comes from the store
                // and not from an earlier value.
                return await varclsDataParam.funcSetAsync(pCode, pValue);
            }
            catch
            {
                // Read and write failures are folded into false, so callers cannot tell an
                // existing value from an error.
                return false;
            }
        }
    }
}
