using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace data.fiscal.io
{
    /// <summary>A process of the gatehouse: its steps are ProcStep, its companies ProcFilial.</summary>
    public class Processes
    {
        [Key]
        public string ProcID { get; set; }
        public string ProcName { get; set; }
        /// <summary>"IN" for goods coming in, "OUT" for goods going out.</summary>
        public string ProcInOut { get; set; }
    }

    /// <summary>A company the process runs for.</summary>
    public class ProcFilial
    {
        [Key, Column(Order = 0)]
        public string ProcID { get; set; }
        [Key, Column(Order = 1)]
        public string pFilial { get; set; }
    }

    /// <summary>
    /// A step of a process and what its registration asks for; the flags are kept as "true" or
    /// "false", stepTag is the tag the step's documents take.
    /// </summary>
    public class ProcStep
    {
        [Key]
        public string stepID { get; set; }
        public string ProcID { get; set; }
        public string stepName { get; set; }
        public string stepActive { get; set; }
        public string stepStatusQuery { get; set; }
        public string stepReqDriver { get; set; }
        public string stepDriverOpt { get; set; }
        public string stepReqTruck { get; set; }
        public string stepTruckOpt { get; set; }
        public string stepTag { get; set; }

        public ProcStep GetClone()
        {
            return (ProcStep)MemberwiseClone();
        }
    }

    /// <summary>The passage of a sub-process through one step: when it started and ended.</summary>
    public class SubProcStep
    {
        [Key]
        public string SubProcStepID { get; set; }
        public string SubProcID { get; set; }
        public string stepID { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
        public string stepStartDtTime { get; set; }
        public string stepEndDtTime { get; set; }
        /// <summary>The user (e-mail of the installation) who registered it.</summary>
        public string stepUserEmail { get; set; }
    }

    /// <summary>A document (access key) registered at a step's passage, with its partner's name.</summary>
    public class SubProcDfe
    {
        [Key, Column(Order = 0)]
        public string SubProcStepId { get; set; }
        [Key, Column(Order = 1)]
        public string Chave { get; set; }
        public string Parceiro { get; set; }
    }

    /// <summary>A driver; Anexo lists the names of the files kept for him in DocBinary, each followed by ";".</summary>
    public class Driver
    {
        [Key]
        public string CPF { get; set; }
        public string Nome { get; set; }
        /// <summary>The expiry of the driving licence, "dd/MM/yyyy".</summary>
        public string DtCnhExpire { get; set; }
        /// <summary>"S" or "N".</summary>
        public string IsAuthorized { get; set; }
        public string Anexo { get; set; }
        public string UserEmail { get; set; }
    }

    /// <summary>
    /// An access profile: the users (Windows logins, one a line) that hold the rights of
    /// ProfileObjects ("OBJECT" or "OBJECT:ACTION", split by ";"). With no profile at all, nobody
    /// is refused; once one exists, a user holds only the rights of his profiles.
    /// </summary>
    public class AuthProfile
    {
        [Key]
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string ProfileUsers { get; set; }
        public string ProfileObjects { get; set; }
    }
}

namespace data.fiscal
{
    /// <summary>A truck, by its plate.</summary>
    public class Truck
    {
        [Key]
        public string Placa { get; set; }
        public string Modelo { get; set; }
        public string Transportadora { get; set; }
        public string UserEmail { get; set; }
    }
}
