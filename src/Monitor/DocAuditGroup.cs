namespace Monitor
{
    /// <summary>The documents that carry one analyser status: the status and how many.</summary>
    public class DocAuditGroup
    {
        public string Status { get; set; }
        public long Quant { get; set; }
    }
}
