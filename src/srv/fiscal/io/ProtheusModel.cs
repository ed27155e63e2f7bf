/*
 * Plain data holders with no validation. MarketModel carries scalar fields, nested objects and a
 * free-form list of named counters. AddItem fills that list from long, double or string input by
 * turning each value into a long and appending a MarketModelItem. MarketUserUsage holds one
 * per-day usage entry.
 */
namespace srv.fiscal.io
{
    /// <summary>
    /// Counts are int or long and dates are held as strings, so their format is whatever the caller
    /// assigns.
    /// </summary>
    public class MarketModel
    {
        public string mktemail { get; set; }
        public string mktinsid { get; set; }
        public string mktusername { get; set; }
        public string mktuserposition { get; set; }
        public string mktusercompany { get; set; }
        public string mktuserbusiness { get; set; }
        public string mktuserphone { get; set; }
        public string mktlastaccess { get; set; }
        public string mktfirstaccess { get; set; }
        public int mktcnpjrecorded { get; set; }
        public string mktuninstallerdate { get; set; }
        public int mktcompanyrecorded { get; set; }
        public int mkttotalcerta1 { get; set; }
        public int mkttotalcerta3 { get; set; }
        public int mktcnpjsaopaulo { get; set; }
        public long mktnfetotaldocs { get; set; }
        public long mktctetotaldocs { get; set; }
        public long mktmdfetotaldocs { get; set; }
        public long mktnfcetotaldocs { get; set; }
        public long mktcfetotaldocs { get; set; }
        public long mktnfsetotaldocs { get; set; }
        public long mktgeraltotaldocs { get; set; }
        public long mktnfeevents { get; set; }
        public long mktcteevents { get; set; }
        public long mktmdfeevents { get; set; }
        public long mktevent747474 { get; set; }
        public long mktevent757575 { get; set; }
        public long mktevent858585 { get; set; }
        public long mktqtdsuframavistoria { get; set; }
        public long mktqtdsuframainternalizacao { get; set; }
        public string mktsoftversion { get; set; }
        public int mkttotalreferral { get; set; }
        public int mktemaildocs { get; set; }
        public int mktemailevents { get; set; }
        public string mktautostartup { get; set; }
        public int mktchannelsout { get; set; }
        public int mktchannelsinb { get; set; }
        public string mkttrialbegindate { get; set; }
        public string mkttrialenddate { get; set; }
        public string mktpricingdate { get; set; }
        public string mktpayedplans { get; set; }
        public long mktdbasizemega { get; set; }
        public string mktdbatype { get; set; }
        public string mktbackupactive { get; set; }
        public string mktfirstintent { get; set; }
        public string mktrequesttrain { get; set; }
        public string mktlastutilization { get; set; }
        public string mktprogramlist { get; set; }
        public string mktfiscalserver { get; set; }
        public long mktdatabasesize { get; set; }
        public string mktHasMercLivreDocs { get; set; }
        public string mktHasBlingDocs { get; set; }
        public string mktonboardingdate { get; set; }
        public string mktahamoment { get; set; }
        /// <summary>
        /// This and mktuserusage may be null because nothing here initializes them.
        /// </summary>
        public MarketCoreFeatures mktcorefeats { get; set; }
        public System.Collections.Generic.List<MarketUserUsage> mktuserusage { get; set; }
        public string mktrecordedstates { get; set; }

        /// <summary>
        /// The list is created at construction, but as a public field it can be replaced or set to
        /// null, which the long overload of AddItem guards against.
        /// </summary>
        public System.Collections.Generic.List<MarketModelItem> items = new System.Collections.Generic.List<MarketModelItem>();

        public void AddItem(string pItem, double pValue)
        {
            // Convert.ToInt64 rounds to the nearest integer with ties to even, so 2.5 becomes 2
            // and 3.5 becomes 4. NaN or values beyond the long range throw OverflowException.
            var value = System.Convert.ToInt64(pValue);
            AddItem(pItem, value);
        }

        public void AddItem(string pItem, string pValue)
        {
            // Parsing is left to clsFunction.funcConvStrToLong, and its result is stored as it
            // comes back.
            var value = Monitor.clsFunction.funcConvStrToLong(pValue);
            AddItem(pItem, value);
        }

        /// <summary>
        /// Every overload ends here, so this is the one place where items are appended.
        /// </summary>
        public void AddItem(string pItem, long pValue)
        {
            if (this.items == null)
                this.items = new System.Collections.Generic.List<MarketModelItem>();

            MarketModelItem item = new MarketModelItem();
            item.featitem = pItem;
            item.featvalue = pValue;

            // Names are not checked for duplicates, so adding the same name twice yields two
            // entries.
            this.items.Add(item);
        }

    }

    /// <summary>
    /// One named counter entry produced by AddItem.
    /// </summary>
    public class MarketModelItem
    {
        public string featitem { get; set; }
        public long featvalue { get; set; }
    }

    /// <summary>
    /// One element of mktuserusage. mktdateday is a string, so parsing the date is left to
    /// consumers.
    /// </summary>
    public class MarketUserUsage
    {
        public string mktdateday { get; set; }
        public double mktminutes { get; set; }
        public int mktscopens { get; set; }
    }
}
