/*
 * Holds one queued entry keyed by Filial plus NSUNum, with its other fields carried as plain
 * strings; NSUNum is text, so "10" sorts before "9".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class DocQueue
    {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string NSUNum { get; set; }
        public string DcType { get; set; }
        public string DcKey1 { get; set; }
        public string DcKey2 { get; set; }
        public string DcKey3 { get; set; }
        public string DcKey4 { get; set; }
        public string DcModel { get; set; }
        public string DcNSUGov { get; set; }
    }
}
