using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// What each report feature delivers. A report lists the documents that the analyser marked
    /// with its statuses (DocStatus rows), so its total is the number and summed value of those
    /// documents. funcLoadDataAsync reads every report's total once; funcGetDataAsync answers from
    /// what was read.
    /// </summary>
    public class clsDataFilter
    {
        /// <summary>
        /// The analyser statuses behind each report feature.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _ReportStatusList = new Dictionary<string, List<string>>
        {
            { clsFeatureService.consReportDocCanc, new List<string> { clsAbsAnalizer.consEVENT_DOCUMENT_CANCL } },
            { clsFeatureService.consReportDocCCe, new List<string> { clsAbsAnalizer.consEVENT_CORRECT_LETTER } },
            { clsFeatureService.consReportDocRetTercr, new List<string> { clsAbsAnalizer.consNFE_RETURN_NFE_TERCR } },
            { clsFeatureService.consReportDocRetPropr, new List<string> { clsAbsAnalizer.consNFE_RETURN_NFE_PROPR } },
            { clsFeatureService.consReportDocReject, new List<string> { clsAbsAnalizer.consEVENT_DOCUMENT_REJEC } },
            { clsFeatureService.consReportDocConf, new List<string> { clsAbsAnalizer.consEVENT_CONFIRM_RECEIV } },
            { clsFeatureService.consReportDocNFePendCTe, new List<string> { clsAbsAnalizer.consNFE_TRANSPORT_PENDEN } },
            { clsFeatureService.consReportDocNFePendCLC, new List<string> { clsAbsAnalizer.consNFE_COLLECT_PENDENCY } },
            { clsFeatureService.consReportDocNFePendSND, new List<string> { clsAbsAnalizer.consNFE_SENDERT_PENDENCY } },
            { clsFeatureService.consReportDocCTeError, new List<string> { clsAbsAnalizer.consCTE_NFE_MODFRETE_ERR, clsAbsAnalizer.consCTE_WITHOUT_NFE_TOMA, clsAbsAnalizer.consCTE_WITH_NFE_MODELA1 } },
            { clsFeatureService.consReportDocNFeRptInCTe, new List<string> { clsAbsAnalizer.consNFE_REPEATED_IN_CTES } },
            { clsFeatureService.consReportDocPrtSrv, new List<string> { clsAbsAnalizer.consEVENT_DISAGREE_SERVC } },
            { clsFeatureService.consReportDocNFeAverConf, new List<string> { clsAbsAnalizer.consEVENT_AVERBA_CONFIRM } },
        };

        private static readonly CultureInfo _CultureBR = new CultureInfo("pt-BR");

        /// <summary>The companies whose documents the tabs show; none shows every company's.</summary>
        public List<FilialView> FilialList { get; } = new List<FilialView>();

        /// <summary>Access keys the documents are limited to (the key search); none limits nothing.</summary>
        public List<string> DocKeyList { get; } = new List<string>();

        /// <summary>The scope of the toolbar, read by funcLoadDataAsync: dates as the user types them
        /// (dd/MM/yyyy), the date compared ("DtEmi" or "DtAut") and the most documents a tab lists.</summary>
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string DateType { get; set; }
        public string PageSize { get; set; }

        /// <summary>The models (e.g. "55") checked under the document filter of the feature tree; none limits nothing.</summary>
        public List<string> ModelList { get; } = new List<string>();

        /// <summary>The analyser statuses checked under the audit filter of the feature tree; none limits nothing.</summary>
        public List<string> AuditStatusList { get; } = new List<string>();

        /// <summary>
        /// How the documents are grouped: the node chosen under "RootGroupBy" of the feature tree
        /// (a group-by feature, or one of the free groupings), kept as a parameter of its name.
        /// With none chosen, GroupByDisable.
        /// </summary>
        public bool GroupByFilial { get; set; }
        public bool GroupByModel { get; set; }
        public bool GroupByNatOper { get; set; }
        public bool GroupByCFOP { get; set; }
        public bool GroupByTpDoc { get; set; }
        public bool GroupByPartner { get; set; }
        public bool GroupByDate { get; set; }
        public bool GroupByYearMonth { get; set; }
        public bool GroupByState { get; set; }
        public bool GroupByDisable => !(GroupByFilial || GroupByModel || GroupByNatOper || GroupByCFOP || GroupByTpDoc || GroupByPartner || GroupByDate || GroupByYearMonth || GroupByState);

        /// <summary>The free groupings of the tree: node name and text.</summary>
        private static readonly Dictionary<string, string> _GroupByFreeList = new Dictionary<string, string>
        {
            { "GroupByPartner", "Emitente" }, { "GroupByDate", "Data" }, { "GroupByYearMonth", "Ano e mês" }, { "GroupByState", "Estado" }
        };

        /// <summary>The document filter's nodes: "FilterByDocFisc-" + the model, and the text shown.</summary>
        private static readonly Dictionary<string, string> _ModelFilterList = new Dictionary<string, string>
        {
            { "55", "NF-e" }, { "65", "NFC-e" }, { "57", "CT-e" }, { "58", "MDF-e" }
        };

        /// <summary>The analyser statuses a report feature lists; null for a feature that lists every document.</summary>
        public static List<string> funcGetStatusList(string pFeatExtId)
        {
            List<string> varStatusList;
            return _ReportStatusList.TryGetValue(clsFunction.funcGetValue(pFeatExtId, ""), out varStatusList) ? varStatusList : null;
        }

        private readonly Dictionary<string, DataResume> _ReportTotalList = new Dictionary<string, DataResume>();
        private bool _IsLoaded;

        /// <summary>
        /// Reads the scope the toolbar saved (the parameters BeginDate, EndDate, DateType and
        /// PageSize) and the total of every report feature, one query each; a second call reads
        /// them again.
        /// </summary>
        public async Task funcLoadDataAsync()
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();
            clsDataParameter varclsDataParam = new clsDataParameter();
            clsDbaUserQueryService.strScope varScope = await new clsDbaUserQueryService().funcGetAsync();
            BeginDate = varScope.BeginDate;
            EndDate = varScope.EndDate;
            PageSize = varScope.PageSize.ToString();
            DateType = clsFunction.funcGetValue(await varclsDataParam.funcGetAsync("DateType"), "");
            if (DateType != "DtEmi") { DateType = "DtAut"; }
            GroupByFilial = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(clsFeatureService.consGroupByFilialKey));
            GroupByModel = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(clsFeatureService.consGroupByModelKey));
            GroupByNatOper = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(clsFeatureService.consGroupByNatOperKey));
            GroupByCFOP = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(clsFeatureService.consGroupByCFOP));
            GroupByTpDoc = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(clsFeatureService.consGroupByTpDocKey));
            GroupByPartner = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync("GroupByPartner"));
            GroupByDate = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync("GroupByDate"));
            GroupByYearMonth = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync("GroupByYearMonth"));
            GroupByState = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync("GroupByState"));
            AuditStatusList.Clear();
            AuditStatusList.AddRange(await Task.Run(() => varclsDataParam.funcGetList().Where(r => r.Code.StartsWith("FilterByAudit-") && clsFunction.funcConvStrToBool(r.Value)).Select(r => r.Code.Substring(14)).ToList()));
            ModelList.Clear();
            foreach (string varModel in _ModelFilterList.Keys)
            {
                if (clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync("FilterByDocFisc-" + varModel))) { ModelList.Add(varModel); }
            }

            _ReportTotalList.Clear();
            foreach (KeyValuePair<string, List<string>> varReport in _ReportStatusList)
            {
                _ReportTotalList[varReport.Key] = await varclsDataDoc.funcGetQuantValueByStatusAsync(varReport.Value);
            }
            _IsLoaded = true;
        }

        /// <summary>
        /// The delivery of one feature, e.g. "3 documentos" and "R$ 1.234,56". A feature that is
        /// not a report has empty texts and zero numbers; so has a LOCKED report with no
        /// document, since there is nothing to offer. Loads the totals first when
        /// funcLoadDataAsync has not run.
        /// </summary>
        public async Task<clsObjData> funcGetDataAsync(string pFeatExtId, string pFeatType)
        {
            clsObjData varclsObjData = new clsObjData();

            if (string.IsNullOrEmpty(pFeatExtId))
            {
                return varclsObjData;
            }

            if (!_IsLoaded)
            {
                await funcLoadDataAsync();
            }

            DataResume varDataResume;
            if (!_ReportTotalList.TryGetValue(pFeatExtId, out varDataResume))
            {
                return varclsObjData;
            }

            bool varIsLocked = string.Equals(clsFunction.funcGetValue(pFeatType, "LOCKED"), "LOCKED", StringComparison.OrdinalIgnoreCase);
            if (varIsLocked && varDataResume.Quant == 0)
            {
                return varclsObjData;
            }

            varclsObjData.ObjectId = pFeatExtId;
            varclsObjData.QuantNum = varDataResume.Quant;
            varclsObjData.ValueNum = Math.Round(varDataResume.Value, 2);
            varclsObjData.QuantStr = varclsObjData.QuantNum.ToString("N0", _CultureBR) + (varclsObjData.QuantNum == 1 ? " documento" : " documentos");
            varclsObjData.ValueStr = varclsObjData.ValueNum.ToString("C2", _CultureBR);

            return varclsObjData;
        }

        /// <summary>
        /// Builds the feature tree: "RootReports" with the document list (every stored document),
        /// each report feature and the export remittance report of the catalogue (its node named
        /// by the FeatExtId, as clsFeatureService makes it), "RootGroupBy" with the
        /// group-by features of the catalogue and the free groupings, the chosen one marked, and
        /// "RootFilterBy" with the
        /// document filter, a node per model checked as the parameters keep it, and the audit
        /// filter "RootFilterByAudit", which funcAddFilterByAuditAsync fills.
        /// </summary>
        public async Task<T> funcCreateAsync<T>(T pTreeView) where T : TreeView
        {
            clsFeatureService varclsFeatService = new clsFeatureService();
            IEnumerable<string> varReportFeatList = new[] { clsFeatureService.consShowAllDocsKey }.Concat(_ReportStatusList.Keys).Concat(new[] { clsFeatureService.consReportExpDueControl });
            List<TreeNode> varReportList = await Task.Run(() => varReportFeatList.Select(varclsFeatService.funcGetNode).Where(r => r != null).ToList());
            string[] varGroupByFeatList = { clsFeatureService.consGroupByFilialKey, clsFeatureService.consGroupByModelKey, clsFeatureService.consGroupByNatOperKey, clsFeatureService.consGroupByCFOP, clsFeatureService.consGroupByTpDocKey };
            List<TreeNode> varGroupByList = await Task.Run(() => varGroupByFeatList.Select(varclsFeatService.funcGetNode).Where(r => r != null).ToList());
            varGroupByList.AddRange(_GroupByFreeList.Select(r => new TreeNode(r.Value) { Name = r.Key, Tag = "FREE" }));
            clsDataParameter varclsDataParam = new clsDataParameter();
            TreeNode varRootReports = new TreeNode("Relatórios") { Name = "RootReports" };
            varRootReports.Nodes.AddRange(varReportList.ToArray());
            TreeNode varDocFisc = new TreeNode("Documentos fiscais") { Name = "FilterByDocFisc", Tag = "FilterByDocFisc" };
            foreach (KeyValuePair<string, string> varModel in _ModelFilterList)
            {
                string varName = "FilterByDocFisc-" + varModel.Key;
                varDocFisc.Nodes.Add(new TreeNode(varModel.Value) { Name = varName, Tag = varName, Checked = clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(varName)) });
            }
            varDocFisc.Checked = varDocFisc.Nodes.Cast<TreeNode>().All(r => r.Checked);
            TreeNode varRootGroupBy = new TreeNode("Agrupar por") { Name = "RootGroupBy" };
            foreach (TreeNode varNode in varGroupByList)
            {
                if (clsFunction.funcConvStrToBool(await varclsDataParam.funcGetAsync(varNode.Name)))
                {
                    varNode.ImageIndex = varNode.SelectedImageIndex = clsFunction.icon_selected;
                    varNode.NodeFont = new System.Drawing.Font(pTreeView.Font, System.Drawing.FontStyle.Bold);
                }
                varRootGroupBy.Nodes.Add(varNode);
            }
            TreeNode varRootFilterBy = new TreeNode("Filtros") { Name = "RootFilterBy" };
            varRootFilterBy.Nodes.Add(varDocFisc);

            pTreeView.BeginUpdate();
            pTreeView.Nodes.Clear();
            pTreeView.Nodes.Add(varRootReports);
            pTreeView.Nodes.Add(varRootGroupBy);
            pTreeView.Nodes.Add(varRootFilterBy);
            pTreeView.Nodes.Add(await funcAddFilterByAuditAsync(new TreeNode("Auditoria fiscal") { Name = "RootFilterByAudit" }));
            pTreeView.ExpandAll();
            pTreeView.EndUpdate();
            return pTreeView;
        }

        /// <summary>Clears what the tree's nodes keep (their checks), so every filter is off.</summary>
        public async Task funcResetFilterAsync(TreeView pTreeView)
        {
            clsDataParameter varclsDataParam = new clsDataParameter();
            foreach (TreeNode varRoot in pTreeView.Nodes)
            {
                foreach (TreeNode varNode in varRoot.Nodes)
                {
                    await varclsDataParam.funcSetAsync(varNode.Name, string.Empty);
                    foreach (TreeNode varChild in varNode.Nodes)
                    {
                        await varclsDataParam.funcSetAsync(varChild.Name, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The audit filter made again for this filter: a node per analyser status its documents
        /// carry, with how many they are, checked as the parameters keep it ("FilterByAudit-" +
        /// the status).
        /// </summary>
        public async Task<TreeNode> funcAddFilterByAuditAsync(TreeNode pRootNode)
        {
            TreeNode varRoot = new TreeNode(pRootNode.Text) { Name = pRootNode.Name, Tag = pRootNode.Tag };
            foreach (clsObjData varStatus in await new clsDataDoc().funcGetStatusTotalByFilterAsync(this))
            {
                string varName = "FilterByAudit-" + varStatus.ObjectId;
                varRoot.Nodes.Add(new TreeNode(string.Format("{0} ({1})", varStatus.ObjectId, varStatus.QuantNum)) { Name = varName, Tag = varName, Checked = AuditStatusList.Contains(varStatus.ObjectId) });
            }
            if (pRootNode.IsExpanded) { varRoot.Expand(); }
            return varRoot;
        }
    }
}
