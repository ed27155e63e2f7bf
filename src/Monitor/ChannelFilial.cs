/*
 * Pairs a ChannelId with a FilialId; the two-part key lets each pairing be stored only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class ChannelFilial
    {
        [Key, Column(Order = 0)]
        public string ChannelId { get; set; }
        [Key, Column(Order = 1)]
        public string FilialId { get; set; }
    }
}
