/*
 * Maps a feature record keyed by the string FeatId, carrying a SoftId value that shares its name
 * with the key of Software.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{

    public class Feature
    {
        [Key, Column(Order = 0)]
        public string FeatId { get; set; }
        public string FeatDescFunc { get; set; }
        public string FeatDescTecn { get; set; }
        public string FeatLongText { get; set; }        
        public string FeatExtId { get; set; }        
        public string FeatType { get; set; }        

        /// <summary>
        /// Plain string only; no foreign-key attribute or navigation property is declared.
        /// </summary>
        public string SoftId { get; set; }

    }
}
