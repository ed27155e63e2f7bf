using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace data.fiscal.io
{
    /// <summary>
    /// A SAT equipment (CF-e) of a company, kept in the SatSerial table by company and serial
    /// number, with its last scan and last reconciliation.
    /// </summary>
    public class SatSerial
    {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Serial { get; set; }
        public string LastScan { get; set; }
        public string LastConc { get; set; }
    }
}
