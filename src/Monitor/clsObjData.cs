namespace Monitor
{
    /// <summary>
    /// What a report feature delivers: the number of documents and their summed value, as numbers
    /// and as the texts shown to the user. Empty texts mean the feature has nothing to show.
    /// </summary>
    public class clsObjData
    {
        /// <summary>The feature (FeatExtId) the totals are of; empty when it has nothing to show.</summary>
        public string ObjectId { get; set; } = string.Empty;
        public string QuantStr { get; set; } = string.Empty;
        public string ValueStr { get; set; } = string.Empty;
        public long QuantNum { get; set; }
        public double ValueNum { get; set; }
    }
}
