using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    /// <summary>A processing batch and how many items it still holds.</summary>
    public class BatchHead
    {
        [Key, Column(Order = 0)]
        public string BthId { get; set; }
        public string BthItems { get; set; }
    }
}
