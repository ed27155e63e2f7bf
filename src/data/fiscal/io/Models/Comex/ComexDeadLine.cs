using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace data.fiscal.io.Models.Comex
{
    /// <summary>
    /// The deadline, in days from the issue, of a foreign-trade control (DlType, e.g. "IndRem": the
    /// remittances with the purpose of export) in a state (UF, empty for every state), and how
    /// many days before it the control warns.
    /// </summary>
    public class ComexDeadLine
    {
        [Key, Column(Order = 0)]
        public string DlType { get; set; }
        [Key, Column(Order = 1)]
        public string UF { get; set; }
        public string DeadLine { get; set; }
        public string Warning { get; set; }
    }
}
