namespace Monitor
{
    /// <summary>
    /// A gap in the numbering of a company's own documents of one model and series: the numbers
    /// from NumFrom to NumTo, Quant of them, are not stored.
    /// </summary>
    public class DocJump
    {
        public string Filial { get; set; }
        public string Model { get; set; }
        public string Serie { get; set; }
        public long NumFrom { get; set; }
        public long NumTo { get; set; }
        public long Quant { get; set; }
    }
}
