/*
 * Pairs a Partner with a Filial; the two-part key lets each pairing be stored only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class PartnerFilial
    {
        [Key, Column(Order = 0)]
        public string Partner { get; set; }
        [Key, Column(Order = 1)]
        public string Filial { get; set; }
    }
}
