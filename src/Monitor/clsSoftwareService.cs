/*
 * Fetches this installation's software record from the catalogue endpoint over HTTP and mirrors it
 * into local tables. funcSync reads the installation id from configuration and calls funcGet,
 * which deserializes the JSON into a SoftwareModel. It then passes that model to
 * funcSaveLocalData, which upserts the software, its products, features and feature-product links,
 * and deletes local rows of that software that the payload no longer lists. The trial and plan
 * queries read only the stored data: trial state comes from the software's trial flag and the
 * dates in the configuration row, and paid plans are products whose type is "PAYED". The Async
 * members run the synchronous methods through Task.Run, and the sync, fetch and save methods
 * return caught exceptions as "E"/"9999" messages.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// Client for the software catalogue endpoint; pulls the installation's software record and
    /// mirrors it, with its products, features and links, into the local tables.
    /// </summary>
    public class clsSoftwareService: clsFiscalApi
    {
        /// <summary>
        /// Appended to consApiURL in funcGet, giving consApiURL + "v1/software/installation/" + the
        /// installation id.
        /// </summary>
        const string consApiService = "v1/software";

        //----------------------------------------------------------------------
        public async Task<clsReturn> funcActiveTrial(Software pSoftware)
        {
            // A null software yields an empty clsReturn with no messages, so the trial service is
            // not called and the caller sees no error.
            if (pSoftware == null)
            {
                return new clsReturn();
            }
            // The trial sync runs on a thread-pool thread; pSoftware is used only for the null
            // check above.
            return await Task.Run(() =>
            {
                var varReturn = new clsReturn();

                var varclsTrialService = new clsTrialService();

                // The trial service's result replaces the empty return, so its messages reach the
                // caller unchanged.
                varReturn = varclsTrialService.funcSync(true);

                return varReturn;
            });
        }

        //----------------------------------------------------------------------
        public bool funcIsTrialActivated(Software pSoftware)
        {
            if (pSoftware == null)
            {
                return false;
            }

            // The trial dates come from the local configuration row, not from the software record.
            var varConfig = new clsDataConfig().funcGetItemByKey();

            if (string.IsNullOrEmpty(pSoftware.SoftTrial))
            {
                return false;
            }

            // A trial counts only when the catalogue sent a non-empty flag other than "0".
            if (pSoftware.SoftTrial.Equals("0"))
            {
                return false;
            }

            // Both stored dates must be present for the trial to count as active.
            if (string.IsNullOrEmpty(varConfig.TrialBeginDate))
            {
                return false;
            }
            if (string.IsNullOrEmpty(varConfig.TrialEndDate))
            {
                return false;
            }
            // Dates are compared as "yyyy-MM-dd" strings, which sorts the same as the calendar
            // only if TrialEndDate is stored in that exact format; "2024-05-01" vs "2024-04-30"
            // gives > 0, so the trial has ended.
            if (DateTime.Now.ToString("yyyy-MM-dd").CompareTo(varConfig.TrialEndDate) > 0)
            {
                return false;
            }

            // Reached when the flag is set, both dates are stored and today is not after the end
            // date; the end day itself still counts, because equal strings compare as 0.
            return true;
        }

        //----------------------------------------------------------------------
        public Task<bool> funcIsTrialActivatedAsync(Software pSoftware = null)
        {
            // With no argument, the local software row matching this program's external id is
            // used; if that lookup returns null, funcIsTrialActivated returns false.
            return Task.Run(() => funcIsTrialActivated(pSoftware ?? new clsDataSoftware().funcGetItemByExtId(clsFunction.funcGetSoftExtId())));
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// True when one of the software's products came from the catalogue as "PAYED"; without a
        /// software, this program's own.
        /// </summary>
        public Task<bool> funcHasPayedPlanAsync(Software pSoftware = null)
        {
            return Task.Run(() =>
            {
                Software varSoftware = pSoftware ?? new clsDataSoftware().funcGetItemByExtId(clsFunction.funcGetSoftExtId());
                if (varSoftware == null)
                {
                    return false;
                }
                // Only the stored ProdType is checked, so the answer reflects the last
                // funcSaveLocalData run, not a fresh catalogue call.
                return new clsDataProduct().funcGetListBySoftware(varSoftware.SoftId).Any(r => "PAYED".Equals(r.ProdType));
            });
        }

        //----------------------------------------------------------------------
        public bool funcIsTrialAvaliable(Software pSoftware)
        {
            if (pSoftware == null)
            {
                return false;
            }

            // Uses the same flag and date sources as funcIsTrialActivated, but reads a missing
            // date as a trial that can still be started.
            var varConfig = new clsDataConfig().funcGetItemByKey();

            if (string.IsNullOrEmpty(pSoftware.SoftTrial))
            {
                return false;
            }

            if (pSoftware.SoftTrial.Equals("0"))
            {
                return false;
            }
            // With the flag set, a missing begin or end date reports the trial as available.
            if (string.IsNullOrEmpty(varConfig.TrialBeginDate))
            {
                return true;
            }
            if (string.IsNullOrEmpty(varConfig.TrialEndDate))
            {
                return true;
            }
            // Once both dates are stored, the result is false whether or not the end date has
            // passed.
            if (DateTime.Now.ToString("yyyy-MM-dd").CompareTo(varConfig.TrialEndDate) > 0)
            {
                return false;
            }

            return false;
        }

        //----------------------------------------------------------------------
        public Task<clsReturn> funcSyncAsync() => Task.Run(() => funcSync());
        /// <summary>
        /// Returns an empty clsReturn when there is no install id, when the fetch reports an error,
        /// or when no record came back, so none of these cases shows up as an error to the caller.
        /// </summary>
        public clsReturn funcSync()
        {
            var varReturn = new clsReturn();

            try
            {

                // A configuration passed to the constructor takes precedence; otherwise the local
                // configuration row is read on every call.
                var varConfig = _clsConfig ?? new clsDataConfig().funcGetItemByKey();

                if (string.IsNullOrEmpty(varConfig.InstallId))
                {
                    return varReturn;
                }

                var varReturnGet = funcGet(varConfig.InstallId);

                // Fetch errors are not copied into varReturn, so a failed request also yields an
                // empty result.
                if (varReturnGet.HasError)
                {
                    return varReturn;
                }

                object varObject = varReturnGet.GetObject("Object");
                // Null when funcGet got a 404 or had no client, because those paths add no
                // "Object" value.
                if (varObject == null)
                {
                    return varReturn;
                }

                // The save result is assigned but not passed on, so the caller only sees
                // exceptions raised before this point.
                varReturnGet = funcSaveLocalData((SoftwareModel)varObject);
                clsFunction.funcSetToUpdateScreen("BALANCE"); // the main form shows the plan again

                return varReturn;
            }
            catch (Exception ex)
            {
                // Only exceptions from the steps above, such as a failed cast or a configuration
                // read, reach the caller as messages.
                varReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }
            return varReturn;
        }

        //----------------------------------------------------------------------
        public clsReturn funcGet(string pInsId)
        {
            var varReturn = new clsReturn();

            try
            {
                // With no client, the method returns an empty result with no "Object" value, and
                // funcSync treats it as nothing to sync.
                var varHttpClient = funcGetHttpClient();

                if (varHttpClient == null)
                {
                    return varReturn;
                }

                // For pInsId "abc" the URL is consApiURL followed by
                // "v1/software/installation/abc"; the id is appended without URL escaping.
                string varUrl = consApiURL + consApiService + "/installation/" + pInsId;
                var varResponseMessage = varHttpClient.GetAsync(varUrl).Result;

                // The HttpStatusCode enum name, such as "NotFound" or "OK", becomes the message
                // code, and the description is the standard reason phrase for the numeric status.
                string varCode = varResponseMessage.StatusCode.ToString();
                string varDescription = System.Web.HttpWorkerRequest.GetStatusDescription(Convert.ToInt32(varResponseMessage.StatusCode));

                // A 404 is recorded as a success-type message with no "Object" value, so callers
                // treat an unknown installation as nothing to sync rather than as an error.
                if (varCode.ToUpper().Equals("NOTFOUND"))
                {
                    varReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                    return varReturn;
                }

                // Any other non-success status gives two error messages: the status itself and the
                // URL that failed.
                if (!varResponseMessage.IsSuccessStatusCode)
                {
                    varReturn.AddMessage(new clsMessage("E", varCode, varDescription));
                    varReturn.AddMessage(new clsMessage("E", "9999", "Metodo GetAsync -> " + varUrl));
                    return varReturn;
                }
                varReturn.AddMessage(new clsMessage("S", varCode, varDescription));
                // Result blocks the calling thread until the body is read; this method must not be
                // awaited on a thread that the continuation needs.
                var varObject = JsonConvert.DeserializeObject<SoftwareModel>(varResponseMessage.Content.ReadAsStringAsync().Result);
                // The model is stored under the key "Object", which funcSync reads back.
                varReturn.AddValue(new clsValue("Object", varObject));

                return varReturn;
            }
            catch (Exception ex)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }
            return varReturn;
        }

        /// <summary>
        /// Salva no banco de dados local
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public clsReturn funcSaveLocalData(SoftwareModel pObject)
        {
            // Works in a fixed order (software, products, features, links); each group is upserted
            // by key and then pruned of local rows that the payload no longer lists.
            var varReturn = new clsReturn();

            bool varNew = false;

            try
            {
                // A row with the same SoftId is updated in place; otherwise a new row is inserted.
                var varclsSoftware = new clsDataSoftware().funcGetItemByKey(pObject.SoftId);
                if (varclsSoftware == null)
                {
                    varclsSoftware = new Software();
                    varNew = true;
                }

                varclsSoftware.SoftId = pObject.SoftId;
                varclsSoftware.SoftDesc = pObject.SoftDesc;
                varclsSoftware.SoftExtId = pObject.SoftExtId;
                varclsSoftware.SoftTrial = pObject.SoftTrial;
                varclsSoftware.DataSync = pObject.DataSync;

                if (varNew)
                {
                    new clsDataSoftware().funcInsert(varclsSoftware);
                }
                else
                {
                    new clsDataSoftware().funcUpdate(varclsSoftware);
                }

                // A null Products list throws here and comes back as an "E" message, and the
                // software row saved above stays saved.
                foreach (ProductModel varModel in pObject.Products)
                {
                    // Reset per item because the flag is shared with the software upsert above.
                    varNew = false;

                    var varProduct = new clsDataProduct().funcGetItemByKey(varModel.ProdId);

                    if (varProduct == null)
                    {
                        varProduct = new Product();
                        varNew = true;
                    }

                    // Products are matched by ProdId alone, so an existing row is re-pointed to
                    // this software.
                    varProduct.SoftId = varclsSoftware.SoftId;
                    varProduct.ProdId = varModel.ProdId;
                    varProduct.ProdDesc = varModel.ProdDesc;
                    varProduct.ProdExtId = varModel.ProdExtId;
                    varProduct.ProdHtmlHeader = varModel.ProdHtmlHeader;
                    varProduct.ProdType = varModel.ProdType;

                    if (varNew)
                    {
                        new clsDataProduct().funcInsert(varProduct);
                    }
                    else
                    {
                        new clsDataProduct().funcUpdate(varProduct);
                    }
                }
                // Runs after the upserts so rows just inserted are in the list and are kept.
                foreach (Product varProduct in new clsDataProduct().funcGetListBySoftware(varclsSoftware.SoftId))
                {
                    // Local products P1, P2 and P3 with payload P1 and P3 leave P2 deleted; string
                    // Equals is case-sensitive.
                    if (!pObject.Products.Any(r => r.ProdId.Equals(varProduct.ProdId)))
                    {
                        new clsDataProduct().funcDelete(varProduct);
                    }
                }

                // Features follow the same upsert-then-prune pattern as products, keyed by FeatId.
                foreach (FeatureModel varModel in pObject.Features)
                {
                    varNew = false;

                    var varFeature = new clsDataFeature().funcGetItemByKey(varModel.FeatId);

                    if (varFeature == null)
                    {
                        varFeature = new Feature();
                        varNew = true;
                    }
                    varFeature.SoftId = varclsSoftware.SoftId;
                    varFeature.FeatId = varModel.FeatId;
                    varFeature.FeatDescFunc = varModel.FeatDescFunc;
                    varFeature.FeatDescTecn = varModel.FeatDescTecn;
                    varFeature.FeatLongText = varModel.FeatLongText;
                    varFeature.FeatExtId = varModel.FeatExtId;
                    varFeature.FeatType = varModel.FeatType;

                    if (varNew)
                    {
                        new clsDataFeature().funcInsert(varFeature);
                    }
                    else
                    {
                        new clsDataFeature().funcUpdate(varFeature);
                    }
                }
                foreach (Feature varFeature in new clsDataFeature().funcGetListBySoftware(varclsSoftware.SoftId))
                {
                    if (!pObject.Features.Any(r => r.FeatId.Equals(varFeature.FeatId)))
                    {
                        new clsDataFeature().funcDelete(varFeature);
                    }
                }

                foreach (FeatureProductModel varModel in pObject.FeatureProduct)
                {
                    varNew = false;

                    // Link rows are keyed by the feature and product pair, so the same pair in the
                    // incoming list updates one row instead of adding two.
                    var varFeatProd = new clsDataFeatureProduct().funcGetItemByKey(varModel.FeatId, varModel.ProdId);

                    if (varFeatProd == null)
                    {
                        varFeatProd = new FeatureProduct();
                        varNew = true;
                    }
                    // Links have no data of their own, so an update only rewrites the software id
                    // and the pair.
                    varFeatProd.SoftId = varclsSoftware.SoftId;
                    varFeatProd.FeatId = varModel.FeatId;
                    varFeatProd.ProdId = varModel.ProdId;

                    if (varNew)
                        new clsDataFeatureProduct().funcInsert(varFeatProd);
                    else
                        new clsDataFeatureProduct().funcUpdate(varFeatProd);
                }
                foreach (FeatureProduct varFeatProd in new clsDataFeatureProduct().funcGetListBySoftware(varclsSoftware.SoftId))
                {
                    // A link survives only when the payload has the same FeatId and ProdId pair.
                    if (!pObject.FeatureProduct.Any(r => r.FeatId.Equals(varFeatProd.FeatId) && r.ProdId.Equals(varFeatProd.ProdId)))
                    {
                        new clsDataFeatureProduct().funcDelete(varFeatProd);
                    }
                }
                // A successful save returns no messages.
                return varReturn;
            }
            catch (Exception ex)
            {
                varReturn.AddMessage(new clsMessage("E", "9999", ex.Message, ex));
            }

            return varReturn;
        }

        /// <summary>The configuration whose installation funcSync asks the catalogue for; without it, this machine's row.</summary>
        private readonly Configuration _clsConfig;

        /// <summary>
        /// Leaves _clsConfig null, so funcSync reads the local configuration itself.
        /// </summary>
        public clsSoftwareService()
        {
        }

        public clsSoftwareService(Configuration pclsConfig)
        {
            _clsConfig = pclsConfig;
        }

        /// <summary>
        /// The line the main form shows for a paid plan: "Plano assinado : " and the names of the
        /// software's products the catalogue sent as "PAYED", e.g. "Plano assinado : Ouro".
        /// </summary>
        public Task<string> funcGetPayedMessageAsync(Software pSoftware)
        {
            return Task.Run(() =>
            {
                Software varSoftware = pSoftware ?? new clsDataSoftware().funcGetItemByExtId(clsFunction.funcGetSoftExtId());
                if (varSoftware == null)
                {
                    return string.Empty;
                }
                // Each paid product contributes what clsFunction.funcGetValue returns for its
                // description and external id; empty results are dropped.
                var varPlanList = new clsDataProduct().funcGetListBySoftware(varSoftware.SoftId)
                    .Where(r => "PAYED".Equals(r.ProdType)).Select(r => clsFunction.funcGetValue(r.ProdDesc, r.ProdExtId)).Where(r => !clsFunction.IsEmpty(r)).ToList();
                // With no paid names the result is an empty string; two names give, for example,
                // "Plano assinado : Ouro, Prata".
                return varPlanList.Count == 0 ? string.Empty : "Plano assinado : " + string.Join(", ", varPlanList);
            });
        }
    }

    /// <summary>
    /// Shape of the catalogue JSON read by funcGet; funcSaveLocalData iterates Products, Features
    /// and FeatureProduct without null checks.
    /// </summary>
    public class SoftwareModel
    {
        public string SoftId { get; set; }
        public string SoftDesc { get; set; }
        public string SoftExtId { get; set; }
        public string SoftTrial { get; set; }
        public string DataSync { get; set; }
        public System.Collections.Generic.List<ProductModel> Products { get; set; }
        public System.Collections.Generic.List<FeatureModel> Features { get; set; }
        public System.Collections.Generic.List<FeatureProductModel> FeatureProduct { get; set; }

    }

    /// <summary>
    /// One catalogue product; ProdType "PAYED" marks a paid plan for the queries above.
    /// </summary>
    public class ProductModel
    {
        public string ProdId { get; set; }
        public string ProdDesc { get; set; }
        public string ProdExtId { get; set; }
        public string ProdHtmlHeader { get; set; }
        public string ProdType { get; set; }

    }
    /// <summary>
    /// One catalogue feature, matched to local rows by FeatId.
    /// </summary>
    public class FeatureModel
    {
        public string FeatId { get; set; }
        public string FeatDescFunc { get; set; }
        public string FeatDescTecn { get; set; }
        public string FeatLongText { get; set; }
        public string FeatExtId { get; set; }
        public string FeatType { get; set; }

    }
    /// <summary>
    /// A feature-to-product link, identified by the pair of ids.
    /// </summary>
    public class FeatureProductModel
    {
        public string FeatId { get; set; }
        public string ProdId { get; set; }

    }
}
