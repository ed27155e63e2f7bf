/*
 * Maps a product record keyed by the string ProdId, carrying a SoftId value that shares its name
 * with the key of Software.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Product
    {
        [Key, Column(Order = 0)]
        public string ProdId { get; set; }
        public string ProdDesc { get; set; }
        public string ProdExtId { get; set; }        
        public string ProdHtmlHeader { get; set; }
        public string ProdType { get; set; }
        public string SoftId { get; set; }        
    }
}
