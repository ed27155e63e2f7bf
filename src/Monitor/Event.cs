/*
 * Holds one event row keyed by Chave, tpEvento and nSeqEvento together, with its remaining fields
 * all kept as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Event
    {
        /// <summary>
        /// With no Filial in the key, each Chave, tpEvento and nSeqEvento triple is one row.
        /// Because nSeqEvento is text, "2" and "02" are different keys.
        /// </summary>
        [Key, Column(Order = 0)]
        public string Chave { get; set; }
        [Key, Column(Order = 1)]
        public string tpEvento { get; set; }
        [Key, Column(Order = 2)]
        public string nSeqEvento { get; set; }
        public string DtEmi { get; set; }
        public string HrEmi { get; set; }
        public string xEvento { get; set; }
        public string DtAut { get; set; }
        public string HrAut { get; set; }
        public string Protc { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string Cnpj { get; set; }
        public string cOrgao { get; set; }
        public string xJust { get; set; }
        public string xObs { get; set; }
        public string NSUGov { get; set; }

    }
}
