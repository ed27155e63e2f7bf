using System.Collections.Generic;

namespace Monitor.DRASATOR.Register
{
    /// <summary>
    /// What a registration at the gatehouse continues from: the company (Planta), the process
    /// and step names, the documents' keys, the truck's plate and the driver's CPF.
    /// </summary>
    public class RegisterPortaria
    {
        public string Planta { get; set; }
        public string Processo { get; set; }
        public string Etapa { get; set; }
        public List<string> chaves { get; set; } = new List<string>();
        public string Caminhao { get; set; }
        public string Motorista { get; set; }
    }
}
