/*
 * Maps a software record keyed by the string SoftId; every other field, SoftTrial and DataSync
 * included, is also stored as a string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Software
    {
        [Key, Column(Order = 0)]
        public string SoftId { get; set; }
        public string SoftDesc { get; set; }
        public string SoftExtId { get; set; }
        public string SoftTrial { get; set; }
        public string DataSync { get; set; }
    }
}
