/*
 * Resolves feature keys (the MON-FUNC external ids) against the local feature catalogue into
 * display state: status, icon, bitmap and colour for tree nodes, object-type entries, sales text
 * and banner decisions. funcGet is the core that the node, object-type, feature-type and SQLite
 * banner lookups go through. It reads the Feature through clsDataFeature and caches the last one
 * found in _BufferFeature. It relabels the feature TRIAL when its software's trial is active, then
 * maps FREE, PAYED and TRIAL to open states and any other type to locked. The storage banner
 * instead works from a balance passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Monitor
{
    public class clsFeatureService
    {

        /// <summary>
        /// Catalogue access shared by funcGet and funcGetSalesDataAsync, one instance per service
        /// object.
        /// </summary>
        private clsDataFeature varclsDataFeature = new clsDataFeature();

        /// <summary>
        /// External ids passed as pExtId. funcGet looks each one up by this key, and
        /// funcIsToShowBannerStorageAsync appends an alert suffix to consFeatReleaseDbaStorage.
        /// </summary>
        public const string consSupportPriority = "MON-FUNC-100";
        public const string consFeatSelectiveSearch = "MON-FUNC-105";
        public const string consSearchInteligent = "MON-FUNC-110";
        public const string consEventInBatch = "MON-FUNC-120";
        public const string consFilterDocCanc = "MON-FUNC-130";
        public const string consShowAllDocsKey = "MON-FUNC-140";
        public const string consGroupByFilialKey = "MON-FUNC-150";
        public const string consGroupByModelKey = "MON-FUNC-160";
        public const string consGroupByNatOperKey = "MON-FUNC-170";
        public const string consGroupByCFOP = "MON-FUNC-180";
        public const string consGroupByTpDocKey = "MON-FUNC-190";
        public const string consReportDocCanc = "MON-FUNC-200";
        public const string consReportDocCCe = "MON-FUNC-210";
        public const string consReportDocRetTercr = "MON-FUNC-220";
        public const string consReportDocRetPropr = "MON-FUNC-230";
        public const string consReportDocReject = "MON-FUNC-240";
        public const string consReportDocConf = "MON-FUNC-250";
        public const string consReportDocNFePendCTe = "MON-FUNC-260";
        public const string consReportDocNFePendCLC = "MON-FUNC-270";
        public const string consReportDocNFePendSND = "MON-FUNC-280";
        public const string consReportDocCTeError = "MON-FUNC-290";
        public const string consReportDocNFeRptInCTe = "MON-FUNC-300";
        public const string consReportDocPrtSrv = "MON-FUNC-310";
        public const string consReportDocNFeAverConf = "MON-FUNC-320";
        public const string consReportExpDueControl = "MON-FUNC-330";
        public const string consReportExpLpcoControl = "MON-FUNC-340";


        /*INTEG*/
        public const string consFeatIntegEventFilter = "MON-FUNC-500";
        public const string consFeatXmlJuridicValidation = "MON-FUNC-510";
        public const string consDownAutoSemMan = "MON-FUNC-520";
        public const string consStatusDFeWhSec = "MON-FUNC-530";
        public const string consFeatDynamicExportation = "MON-FUNC-540";
        public const string consFeatFiscalServer = "MON-FUNC-550";
        public const string consFeatReleaseDbaStorage = "MON-FUNC-560";
        public const string consFeatBackupOfData = "MON-FUNC-570";
        public const string consFeatTagManager = "MON-FUNC-580";
        public const string consFeatAutTagDeter = "MON-FUNC-590";
        public const string consFeatExtension = "MON-FUNC-600";
        public const string consFeatFiscalConnect = "MON-FUNC-610";
        public const string consFeatScanDocNFSeIn = "MON-FUNC-620";
        public const string consFeatMultiUserDatabase = "MON-FUNC-630";
        public const string consFeatPortaria = "MON-FUNC-640";
        public const string consFeatFiscalAudit = "MON-FUNC-650";


        /// <summary>
        /// Colour for a report's total: blue for the two confirmation reports tested here, red for
        /// every other key. pExtId must not be null, because Equals is called on it.
        /// </summary>
        public Color funcGetTotalColor(string pExtId)
        {

            if (pExtId.Equals(consReportDocConf))
            {
                return Color.Blue;
            }

            if (pExtId.Equals(consReportDocNFeAverConf))
            {
                return Color.Blue;
            }

            return Color.Red;
        }

        /// <summary>
        /// The last Feature funcGet found, reused when the next call asks for a matching key;
        /// funcGetFeatTypeAsync clears it after a sync. funcGet writes TRIAL into this same
        /// object's FeatType, so that label stays on the cached copy until it is replaced.
        /// </summary>
        private Feature _BufferFeature;
        /// <summary>
        /// Builds a tree node from funcGet. The node takes the technical description as Text, the
        /// key as Name, the raw FeatType string as Tag (read back by funcGetColor), and the status
        /// icon and colour. Returns null when the key is not in the catalogue.
        /// </summary>
        public TreeNode funcGetNode(string pExtId)
        {            
            clsFeatStatus varclsFeatStatus = funcGet(pExtId);

            if (varclsFeatStatus == null)
            {
                return null;
            }
            else
            {
                return new TreeNode()
                {
                    Text = varclsFeatStatus.ftDescTecn,
                    Name = varclsFeatStatus.ftNodeKey,
                    Tag = varclsFeatStatus.ftFeatType,
                    ImageIndex = varclsFeatStatus.ftIcon,
                    SelectedImageIndex = varclsFeatStatus.ftIcon,
                    ForeColor = varclsFeatStatus.ftForeColor
                };
            }
        }

        /// <summary>
        /// Colour for drawing a node: black when there is no node or tag, pColor when the tag text
        /// contains LOCK, otherwise the node's own ForeColor. The Tag must be a string, as
        /// funcGetNode sets it; any other type makes the cast throw.
        /// </summary>
        public Color funcGetColor(TreeNode pTreeNode, Color pColor)
        {
            if (pTreeNode == null) return Color.Black;

            if (pTreeNode.Tag == null) return Color.Black;

            string varTag = (string)pTreeNode.Tag;

            if (varTag == null) return Color.Black;

            if (varTag.Contains("LOCK") == true)
            {
                return pColor;
            }

            return pTreeNode.ForeColor;
        }

        /// <summary>
        /// Entry for a selectable object type, or null when the feature is missing or locked, so
        /// callers can leave locked features out.
        /// </summary>
        public clsObjectType funcGetObjType(string pExtId)
        {
            clsFeatStatus varclsFeatStatus = funcGet(pExtId);

            if (varclsFeatStatus == null)
            {
                return null;
            }

            if (varclsFeatStatus.ftStatus.Equals(enFeatStatus.ftLocked) )
            {
                return null;
            }

            return new clsObjectType()
            {
                Name = varclsFeatStatus.ftDescTecn,
                Value = varclsFeatStatus.ftNodeKey
            };

        } 

        /// <summary>
        /// Looks up the feature and derives its display state, returning null when the key is not
        /// found. Each call that finds a feature replaces _BufferFeature and reads the feature's
        /// Software row to check the trial.
        /// </summary>
        public clsFeatStatus funcGet(string pExtId)
        {
            clsFeatStatus varclsFeatStatus = new clsFeatStatus();

            Feature varFeature = new Feature();

            if (_BufferFeature == null)
            {
                varFeature = varclsDataFeature.funcGetItemByExtId(pExtId);
            }
            else
            {
                // A cache hit requires the cached feature's FeatId to equal the requested key; any
                // mismatch falls through to a catalogue read.
                if (_BufferFeature.FeatId.Equals(pExtId))
                {
                    varFeature = _BufferFeature;
                }
                else
                {
                    varFeature = varclsDataFeature.funcGetItemByExtId(pExtId);
                }
            }

            if (varFeature == null)
            {
                return null;
            }

            _BufferFeature = varFeature;

            Software varSoftware = new clsDataSoftware().funcGetItemByKey(varFeature.SoftId);

            clsSoftwareService varclsSoftwareService = new clsSoftwareService();

            // An active trial overrides the catalogue's type, so any feature of that software,
            // even a locked one, shows as open while the trial is active.
            if(varclsSoftwareService.funcIsTrialActivated(varSoftware))
            {
                varFeature.FeatType = "TRIAL";
            }

            varclsFeatStatus.ftNodeKey = varFeature.FeatExtId;
            varclsFeatStatus.ftDescFunc = varFeature.FeatDescFunc;
            varclsFeatStatus.ftDescTecn = varFeature.FeatDescTecn;
            varclsFeatStatus.ftLongText = varFeature.FeatLongText;
            varclsFeatStatus.ftFeatType = varFeature.FeatType;

            // Only these three exact, case-sensitive strings open a feature; any other value, an
            // empty one included, locks it. A null FeatType throws here.
            if (varFeature.FeatType.Equals("FREE"))
            {
                varclsFeatStatus.ftStatus = enFeatStatus.ftFree;
                varclsFeatStatus.ftIcon = clsFunction.icon_free;
                varclsFeatStatus.ftBitmpag = Resources.image_free;
                varclsFeatStatus.ftForeColor = Color.Black;
            }
            else if (varFeature.FeatType.Equals("PAYED"))
            {
                varclsFeatStatus.ftStatus = enFeatStatus.ftPayed;
                varclsFeatStatus.ftIcon = clsFunction.icon_payed;
                varclsFeatStatus.ftBitmpag = Resources.image_payed;
                varclsFeatStatus.ftForeColor = Color.Black;
            }
            else if (varFeature.FeatType.Equals("TRIAL"))
            {
                // TRIAL shares the paid status, icon and colour. Only ftFeatType keeps "TRIAL",
                // and funcGetFeatTypeAsync returns that value.
                varclsFeatStatus.ftStatus = enFeatStatus.ftPayed;
                varclsFeatStatus.ftIcon = clsFunction.icon_payed;
                varclsFeatStatus.ftBitmpag = Resources.image_payed;
                varclsFeatStatus.ftForeColor = Color.Black;
            }
            else
            {
                // Locked features are drawn grey with the lock icon, and funcGetObjType and
                // funcGetFeatTypeAsync treat this status as unavailable.
                varclsFeatStatus.ftStatus = enFeatStatus.ftLocked;
                varclsFeatStatus.ftIcon = clsFunction.icon_locked;
                varclsFeatStatus.ftBitmpag = Resources.image_locked;
                varclsFeatStatus.ftForeColor = Color.Gray;
            }

            return varclsFeatStatus;
        }

        /// <summary>
        /// The feature's type as funcGet judges it ("FREE", "PAYED", "TRIAL"), or "LOCKED" when it
        /// is locked or not in the catalogue. pAlwaysRequest syncs the catalogue first.
        /// </summary>
        public async System.Threading.Tasks.Task<string> funcGetFeatTypeAsync(string pExtId, bool pAlwaysRequest = false)
        {
            // Runs the optional sync and the catalogue reads on the thread pool, so the calling
            // thread is not held while they run.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                if (pAlwaysRequest)
                {
                    new clsSoftwareService().funcSync();
                    // Dropping the cache makes funcGet reread the feature that the sync may have
                    // changed.
                    _BufferFeature = null;
                }
                clsFeatStatus varclsFeatStatus = funcGet(pExtId);
                if (varclsFeatStatus == null || varclsFeatStatus.ftStatus == enFeatStatus.ftLocked)
                {
                    return "LOCKED";
                }
                return varclsFeatStatus.ftFeatType;
            });
        }

        /// <summary>What a report's offer panel shows for a feature.</summary>
        public struct strSalesData
        {
            /// <summary>As funcGetFeatTypeAsync: "LOCKED" when the plan does not hold it.</summary>
            public string FeatType;
            /// <summary>The plans (products of the catalogue) that hold the feature.</summary>
            public string PlanDirection;
            /// <summary>Some plan holds it, so the plans can be offered.</summary>
            public bool ShowPlanAction;
        }

        public async System.Threading.Tasks.Task<strSalesData> funcGetSalesDataAsync(string pExtId)
        {
            // FeatType comes through funcGetFeatTypeAsync, so it is "LOCKED" both for locked keys
            // and for unknown ones.
            strSalesData varSalesData = new strSalesData { FeatType = await funcGetFeatTypeAsync(pExtId) };
            Feature varFeature = varclsDataFeature.funcGetItemByExtId(pExtId);
            clsDataProduct varclsDataProduct = new clsDataProduct();
            // Maps each feature-product link to its product description. Products that are not
            // found or have empty descriptions are dropped, as are repeated names; an unknown
            // feature gives an empty list.
            List<string> varPlanList = varFeature == null ? new List<string>() : new clsDataFeatureProduct().funcGetListByFeature(varFeature.FeatId)
                .Select(r => varclsDataProduct.funcGetItemByKey(r.ProdId)?.ProdDesc).Where(r => !clsFunction.IsEmpty(r)).Distinct().ToList();
            varSalesData.ShowPlanAction = varPlanList.Count > 0;
            // With plans Basic and Pro the text is "Disponível nos planos: Basic, Pro.". With no
            // plan, the text asks the user to contact a consultant and ShowPlanAction is false.
            varSalesData.PlanDirection = varSalesData.ShowPlanAction ? "Disponível nos planos: " + string.Join(", ", varPlanList) + "." : "Fale com um consultor para ativar este recurso.";
            return varSalesData;
        }

        /// <summary>
        /// True when the storage balance has reached an alert level, with the balance's AlertIdent
        /// set to it: 70% of the plan "-WARN-01", 85% "-WARN-02", 95% "-WARN-03", and no balance
        /// left "-FULL" (after consFeatReleaseDbaStorage). A local database's limit alerts only
        /// when the balance says it must; any other only when there is a plan.
        /// </summary>
        public System.Threading.Tasks.Task<bool> funcIsToShowBannerStorageAsync(srv.fiscal.io.clsBalanceService.BalanceModel pBalance)
        {
            // Returns false early in three cases: there is no balance; the balance is a local
            // database limit that does not ask to alert; or, for any other balance, there is no
            // plan total.
            if (pBalance == null || (pBalance.IsLocalDbaLimit ? !pBalance.MustAlert : pBalance.TotalPlan <= 0))
            {
                return System.Threading.Tasks.Task.FromResult(false);
            }
            // Levels are checked from most to least severe, so an exhausted balance is -FULL
            // whatever its percentage. With TotalBalc 10 and TotalPerc 88, the level is -WARN-02
            // and AlertIdent becomes MON-FUNC-560-WARN-02; with TotalPerc 60, the level is null.
            string varLevel = pBalance.TotalBalc <= 0 ? "-FULL" : pBalance.TotalPerc >= 95 ? "-WARN-03" : pBalance.TotalPerc >= 85 ? "-WARN-02" : pBalance.TotalPerc >= 70 ? "-WARN-01" : null;
            // Below 70%, AlertIdent is left unchanged and the result is false.
            if (varLevel != null)
            {
                pBalance.AlertIdent = consFeatReleaseDbaStorage + varLevel;
            }
            // The result is computed synchronously and returned as an already completed task.
            return System.Threading.Tasks.Task.FromResult(varLevel != null);
        }

        /// <summary>
        /// True when this machine keeps its data in the local SQLite file and the catalogue holds
        /// the multi-user database (consFeatMultiUserDatabase) locked for the plan: the banner
        /// offers the database on a server, which several computers share.
        /// </summary>
        public System.Threading.Tasks.Task<bool> funcIsToShowBannerSqlLiteAsync()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                // Calling Equals on the constant returns false for a null database type instead of
                // throwing, so any other or unknown type hides the banner.
                if (!"SQLLITE".Equals(new clsDbaFactory().funcGetDbaType()))
                {
                    return false;
                }
                // This lookup also replaces _BufferFeature with this feature.
                clsFeatStatus varclsFeatStatus = funcGet(consFeatMultiUserDatabase);
                return varclsFeatStatus != null && varclsFeatStatus.ftStatus == enFeatStatus.ftLocked;
            });
        }
    }

    /// <summary>
    /// Display state that funcGet derives from one Feature: its key, descriptions and raw type,
    /// plus the status, icon, bitmap and colour chosen from that type.
    /// </summary>
    public class clsFeatStatus
    {
        public string ftNodeKey
        {
            get;
            set;
        }
        public int ftIcon
        {
            get;
            set;
        }
        public Bitmap ftBitmpag
        {
            get;
            set;
        }
        public enFeatStatus ftStatus
        {
            get;
            set;
        }
        public string ftFeatType
        {
            get;
            set;
        }
        public string ftDescFunc
        {
            get;
            set;
        }
        public string ftDescTecn
        {
            get;
            set;
        }
        public string ftLongText
        {
            get;
            set;
        }
        public Color ftForeColor
        {
            get;
            set;
        }
        /// <summary>
        /// Release no Modo Trial
        /// </summary>
        public bool ftReleasedForTrial
        {
            get;
            set;
        }

    }
}
