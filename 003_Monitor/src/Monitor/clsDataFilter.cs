using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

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

        private readonly Dictionary<string, DataResume> _ReportTotalList = new Dictionary<string, DataResume>();
        private bool _IsLoaded;

        /// <summary>
        /// Reads the total of every report feature, one query each; a second call reads them
        /// again.
        /// </summary>
        public async Task funcLoadDataAsync()
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();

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

            varclsObjData.QuantNum = varDataResume.Quant;
            varclsObjData.ValueNum = Math.Round(varDataResume.Value, 2);
            varclsObjData.QuantStr = varclsObjData.QuantNum.ToString("N0", _CultureBR) + (varclsObjData.QuantNum == 1 ? " documento" : " documentos");
            varclsObjData.ValueStr = varclsObjData.ValueNum.ToString("C2", _CultureBR);

            return varclsObjData;
        }
    }
}
