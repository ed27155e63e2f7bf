using System.ComponentModel.DataAnnotations;

namespace Monitor
{
    /// <summary>
    /// A decision flow of a process (PROC-SETTING-TAG: the automatic tag of documents). Its ID
    /// starts with "WF", so it never meets a tag code (tags take plain numbers).
    /// </summary>
    public class WorkFlow
    {
        [Key]
        public string ID { get; set; }
        public string Process { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One rule of a decision flow, tried in Seq order: when the document's Field compares to
    /// Value by Operator, the document gets the tag TagCode.
    /// </summary>
    public class WorkFlowRule
    {
        [Key]
        public string RuleID { get; set; }
        public string WorkFlowID { get; set; }
        public int Seq { get; set; }
        public string Field { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
        public string TagCode { get; set; }
    }
}
