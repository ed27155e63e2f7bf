using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace data.fiscal.io
{
    /// <summary>
    /// An external (fiscal bookkeeping) system that the documents are checked against. ConnType
    /// names the connection clsConnectFactory makes ("API": its web API at ApiUrl, signed in with
    /// ApiUser/ApiPassword). ForAllCompanies set: it serves every company; otherwise the companies
    /// of its ExtSystFilial rows.
    /// </summary>
    public class ExtSyst
    {
        [Key]
        public string ID { get; set; }
        public string Name { get; set; }
        public string ConnType { get; set; }
        public string ApiUrl { get; set; }
        public string ApiUser { get; set; }
        public string ApiPassword { get; set; }
        public string ForAllCompanies { get; set; }
    }

    /// <summary>A company (CNPJ) an external system serves.</summary>
    public class ExtSystFilial
    {
        [Key, Column(Order = 0)]
        public string ExtSystId { get; set; }
        [Key, Column(Order = 1)]
        public string FilialId { get; set; }
    }
}
