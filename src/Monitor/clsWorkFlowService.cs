using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>
    /// What the document workflow does to documents: their tag, given or determined by a
    /// decision flow of PROC-SETTING-TAG.
    /// </summary>
    public class clsWorkFlowService
    {
        public const string consProcSettingTag = "PROC-SETTING-TAG";

        /// <summary>The operators a rule compares with.</summary>
        public static readonly string[] consOperatorList = { "=", "<>", "contém", "começa com", ">", "<" };

        /// <summary>The flows and their rules, kept for every instance until funcResetBufferAsync.</summary>
        private static List<WorkFlow> _Buffer;
        private static Dictionary<string, List<WorkFlowRule>> _BufferRule;

        /// <summary>
        /// Writes the tag (empty removes it) on each document of the list, as stored (or, without
        /// pSyncFromDbaFirst, as given). When pTagCode is the ID of a decision flow, each document
        /// gets the tag of the flow's first rule it meets, and one that meets none keeps its tag.
        /// </summary>
        public async Task funcSetTagAsync(List<Document> pDocList, string pTagCode, bool pSyncFromDbaFirst = true)
        {
            clsDataDoc varclsDataDoc = new clsDataDoc();
            WorkFlow varWorkFlow = await funcGetWorkFlowAsync(pTagCode);
            List<WorkFlowRule> varRuleList = varWorkFlow == null ? null : await funcGetRuleListAsync(varWorkFlow.ID);
            foreach (Document varDoc in pSyncFromDbaFirst ? await varclsDataDoc.funcGetSyncListByListAsync(pDocList) : pDocList)
            {
                string varTagCode = varWorkFlow == null ? pTagCode : varRuleList.FirstOrDefault(r => funcIsMatch(r, varDoc))?.TagCode;
                if (varTagCode == null)
                {
                    continue;
                }
                varDoc.Tag = varTagCode;
                varclsDataDoc.funcUpdate(varDoc);
            }
        }

        /// <summary>Null when no flow has this ID.</summary>
        private async Task<WorkFlow> funcGetWorkFlowAsync(string pID)
        {
            if (clsFunction.IsEmpty(pID))
            {
                return null;
            }
            if (_Buffer == null)
            {
                _Buffer = await new clsDataWorkFlow().funcGetListAsync("");
            }
            return _Buffer.FirstOrDefault(r => r.ID == pID);
        }

        private async Task<List<WorkFlowRule>> funcGetRuleListAsync(string pWorkFlowID)
        {
            if (_BufferRule == null)
            {
                _BufferRule = new Dictionary<string, List<WorkFlowRule>>();
            }
            if (!_BufferRule.TryGetValue(pWorkFlowID, out List<WorkFlowRule> varRuleList))
            {
                varRuleList = await new clsDataWorkFlowRule().funcGetListByWorkFlowAsync(pWorkFlowID);
                _BufferRule[pWorkFlowID] = varRuleList;
            }
            return varRuleList;
        }

        public async Task funcResetBufferAsync()
        {
            _Buffer = null;
            _BufferRule = null;
        }

        /// <summary>The document's fields a rule can look at.</summary>
        public static List<string> funcGetFieldList()
        {
            return typeof(Document).GetProperties().Where(r => r.PropertyType == typeof(string) && r.CanRead).Select(r => r.Name).OrderBy(r => r).ToList();
        }

        /// <summary>
        /// Whether the document's field compares to the rule's value (case ignored); "&gt;" and
        /// "&lt;" compare numbers when both sides are numbers (comma or dot), else the text.
        /// </summary>
        public static bool funcIsMatch(WorkFlowRule pRule, Document pDoc)
        {
            var varProperty = typeof(Document).GetProperty(pRule.Field ?? string.Empty);
            if (varProperty == null || varProperty.PropertyType != typeof(string))
            {
                return false;
            }
            string varDocValue = ((string)varProperty.GetValue(pDoc) ?? string.Empty).Trim();
            string varRuleValue = (pRule.Value ?? string.Empty).Trim();
            switch (pRule.Operator)
            {
                case "=":
                    return string.Equals(varDocValue, varRuleValue, StringComparison.OrdinalIgnoreCase);
                case "<>":
                    return !string.Equals(varDocValue, varRuleValue, StringComparison.OrdinalIgnoreCase);
                case "contém":
                    return varDocValue.IndexOf(varRuleValue, StringComparison.OrdinalIgnoreCase) >= 0;
                case "começa com":
                    return varDocValue.StartsWith(varRuleValue, StringComparison.OrdinalIgnoreCase);
                case ">":
                    return funcCompare(varDocValue, varRuleValue) > 0;
                case "<":
                    return funcCompare(varDocValue, varRuleValue) < 0;
                default:
                    return false;
            }
        }

        private static int funcCompare(string pLeft, string pRight)
        {
            if (decimal.TryParse(pLeft.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varLeft)
                && decimal.TryParse(pRight.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varRight))
            {
                return varLeft.CompareTo(varRight);
            }
            return string.Compare(pLeft, pRight, StringComparison.OrdinalIgnoreCase);
        }
    }
}
