using System.ComponentModel.DataAnnotations;

namespace data.fiscal.io
{
    /// <summary>
    /// A sub-process of the process control (one dispatch of a company's documents), with the
    /// driver and truck of its step.
    /// </summary>
    public class SubProc
    {
        [Key]
        public string SubProcID { get; set; }
        public string procID { get; set; }
        public string Filial { get; set; }
        public string stepDriver { get; set; }
        public string stepTruck { get; set; }
        /// <summary>"X" once its last step is done.</summary>
        public string subProcFinished { get; set; }
    }
}
