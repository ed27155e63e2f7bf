using System.Collections.Generic;
using Monitor;

namespace data.fiscal.io.Models
{
    /// <summary>A remittance NF-e of the export report with its deadline and items.</summary>
    public class clsModelDoc
    {
        public Document DocRem { get; set; }
        public Comex.ComexDeadLine ComexDeadLine { get; set; }
        public List<clsModelDocItem> DocItemRemList { get; set; } = new List<clsModelDocItem>();
        public int DocItemRemCount { get; set; }
    }

    /// <summary>
    /// An item of a remittance NF-e: the DU-E items that export it (view by exporter) or the
    /// endorsement events of its export (view by producer).
    /// </summary>
    public class clsModelDocItem
    {
        public DocItem DocItemRem { get; set; }
        public List<clsModelDueItemRem> DueItemRemList { get; set; } = new List<clsModelDueItemRem>();
        public int DueItemRemCount { get; set; }
        public List<Event790700> AverbRemList { get; set; } = new List<Event790700>();
        public int AverbRemListCount { get; set; }
    }

    /// <summary>
    /// A DU-E item that exports part of a remittance item: the DU-E, its item, the export NF-e and
    /// its item, and the endorsement events of the remittance for that DU-E item.
    /// </summary>
    public class clsModelDueItemRem
    {
        public DueItemRem DueItemRem { get; set; }
        public DueItem DueItemExp { get; set; }
        public DueHeader DueHeader { get; set; }
        public Document DocExp { get; set; }
        public DocItem DocItemExp { get; set; }
        public List<Event790700> AverbRemList { get; set; } = new List<Event790700>();
        public int AverbRemListCount { get; set; }
    }
}
