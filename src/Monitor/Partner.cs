/*
 * Holds one partner record keyed by ID alone, with 34 further fields. Every field is a string, and
 * none is checked or converted here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Partner
    {
        /// <summary>
        /// As the only key, ID allows one row per value. A second Partner with the same ID text is
        /// a duplicate, while " x" and "x" differ because nothing here trims.
        /// </summary>
        [Key, Column(Order = 0)]
        public string ID { get ;set; }
        public string Name { get; set; }
        public string NmFant { get; set; }
        public string Lograd { get; set; }
        public string Numero { get; set; }
        public string Complt { get; set; }
        public string Bairro { get; set; }
        public string CodMun { get; set; }
        public string DesMun { get; set; }
        public string CodCep { get; set; }
        public string CodUf { get; set; }
        public string FoneNum { get; set; }
        public string InscEst { get; set; }
        public string CodCnae { get; set; }
        public string RegApur { get; set; }
        public string CodISuf { get; set; }
        public string CodIMun { get; set; }
        public string dIniAtiv { get; set; }
        public string dUltSit { get; set; }
        public string dBaixa { get; set; }
        public string IEUnica { get; set; }
        public string IEAtual { get; set; }
        public string indCredNFe { get; set; }
        public string indCredCTe { get; set; }
        public string CodSit { get; set; }
        /// <summary>
        /// DatCons and HorCons, like DatUpdt and HorUpdt, are kept as separate strings, so the
        /// reader has to put each pair together.
        /// </summary>
        public string DatCons { get; set; }
        public string HorCons { get; set; }
        public string DatUpdt { get; set; }
        public string HorUpdt { get; set; }
        public string SrcCert { get; set; }
        public string SrcDFe { get; set; }
        public string SrcCons { get; set; }
        public string Email { get; set; }
        public string EmailCert { get; set; }
        public string EmailSetted { get; set; }
    }
}
