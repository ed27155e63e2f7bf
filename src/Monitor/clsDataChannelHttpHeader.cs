using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;

namespace Monitor
{
    /// <summary>An HTTP header a channel sends (HdrName: HdrValue), one row per channel and name.</summary>
    public class ChannelHttpHeader
    {
        [Key, Column(Order = 0)]
        public string ChannelId { get; set; }
        [Key, Column(Order = 1)]
        public string HdrName { get; set; }
        public string HdrValue { get; set; }
    }

    /// <summary>
    /// The channels' HTTP headers, read once into a buffer that every instance shares until
    /// funcResetBufferAsync (the license sync resets it before reading the data again).
    /// </summary>
    public class clsDataChannelHttpHeader : clsAbsDataAccess
    {
        private static List<ChannelHttpHeader> _Buffer;

        public async Task<List<ChannelHttpHeader>> funcGetListByChannelAsync(string pChannelId)
        {
            if (_Buffer == null)
            {
                _Buffer = await funcGetByFilter<ChannelHttpHeader>("", "ChannelId, HdrName");
            }
            return _Buffer.Where(r => clsFunction.IsEqual(r.ChannelId, pChannelId)).ToList();
        }

        public Task funcResetBufferAsync()
        {
            _Buffer = null;
            return Task.CompletedTask;
        }
    }
}
