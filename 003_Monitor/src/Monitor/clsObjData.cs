namespace Monitor
{
    /// <summary>
    /// What a report feature delivers: the number of documents and their summed value, as numbers
    /// and as the texts shown to the user. Empty texts mean the feature has nothing to show.
    /// </summary>
    public class clsObjData
    {
        public string QuantStr { get; set; } = string.Empty;
        public string ValueStr { get; set; } = string.Empty;
        public long QuantNum { get; set; }
        public double ValueNum { get; set; }
    }
}
