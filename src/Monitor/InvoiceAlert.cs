using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    /// <summary>
    /// An invoice that an invoice banner (e.g. "INVOICEALERTISSUED-0-10") already told the user
    /// about, with the time it was recorded; both ids form the key.
    /// </summary>
    public class InvoiceAlert
    {
        [Key, Column(Order = 0)]
        public string IvaBannerId { get; set; }
        [Key, Column(Order = 1)]
        public string IvaInvId { get; set; }
        public string IvaDate { get; set; }
    }
}
