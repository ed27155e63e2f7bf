using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    /// <summary>A document of a processing batch whose XML is to be downloaded, with the last answer for it.</summary>
    public class BatchItem
    {
        [Key, Column(Order = 0)]
        public string BthId { get; set; }
        [Key, Column(Order = 1)]
        public string Filial { get; set; }
        [Key, Column(Order = 2)]
        public string Chave { get; set; }
        public string BitMessage { get; set; }
    }
}
