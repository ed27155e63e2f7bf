using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace data.fiscal.io
{
    /// <summary>
    /// A DU-E (export declaration of the Portal Único) of a company, as the portal last answered it:
    /// its key, situation, customs channel, destination, dates and the transport document.
    /// </summary>
    public class DueHeader
    {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Num { get; set; }
        public string Chave { get; set; }
        public string Status { get; set; }
        public string Canal { get; set; }
        public string PaisDestName { get; set; }
        public string TipoDoc { get; set; }
        public string DataDue { get; set; }
        public string DataAverb { get; set; }
        public string NatOper { get; set; }
        public string ConEmbNum { get; set; }
        public string ConEmbTipo { get; set; }
        public string ConEmbData { get; set; }
        public string LpcoStat { get; set; }
        public string HasDossie { get; set; }
        public string TipoDocTrans { get; set; }
        public string ViaTransCode { get; set; }
    }

    /// <summary>An item of a DU-E and the item of the export NF-e it declares.</summary>
    public class DueItem
    {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Num { get; set; }
        [Key, Column(Order = 2)]
        public string Item { get; set; }
        public string ExpNFe { get; set; }
        public string ExpNFeItem { get; set; }
    }

    /// <summary>
    /// The quantity of an item of a remittance NF-e (sent with the purpose of export) that an item
    /// of a DU-E exports.
    /// </summary>
    public class DueItemRem
    {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Num { get; set; }
        [Key, Column(Order = 2)]
        public string Item { get; set; }
        [Key, Column(Order = 3)]
        public string RemNFe { get; set; }
        [Key, Column(Order = 4)]
        public string RemNFeItem { get; set; }
        public string RemNFeItemQuant { get; set; }
    }

    /// <summary>An item (det/prod) of an NF-e: product, NCM, CFOP, commercial and taxable units.</summary>
    public class DocItem
    {
        [Key, Column(Order = 0)]
        public string Chave { get; set; }
        [Key, Column(Order = 1)]
        public string nItem { get; set; }
        public string cProd { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public string CFOP { get; set; }
        public string uCom { get; set; }
        public string qCom { get; set; }
        public string vUnCom { get; set; }
        public string uTrib { get; set; }
        public string qTrib { get; set; }
        public string vUnTrib { get; set; }
    }
}
