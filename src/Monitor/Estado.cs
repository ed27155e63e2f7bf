/*
 * Entity-mapped state record whose key is the string column Code, placed first in column order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Estado
    {
        [Key]
        [Column(Order = 0)]
        public string Code { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
    }
}
