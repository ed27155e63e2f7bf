/*
 * Holds one document row: a two-part key of Filial and Chave, then many further fields, every one
 * a string. Nothing here converts or checks a value, so any number or date kept in these fields is
 * text, and parsing falls to whoever reads them. Comparisons and sorts on them are textual, so
 * "10" comes before "9".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class Document
    {
        /// <summary>
        /// Column(Order) makes Filial the first part of the key and Chave the second. The same
        /// Chave under two Filial values therefore gives two distinct rows, while repeating both
        /// parts is a duplicate key.
        /// </summary>
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Chave { get; set; }
        public string EmitID { get; set; }
        public string EmitNome { get; set; }
        public string TomaID { get; set; }
        public string TomaNome { get; set; }
        public string DtEmi { get; set; }
        public string HrEmi { get; set; }
        public string TpDoc { get; set; }
        public string Num { get; set; }
        public string Serie { get; set; }
        public string cUF { get; set; }
        public string Ano { get; set; }
        public string Mes { get; set; }
        public string Model { get; set; }
        public string DVenc { get; set; }
        public string Valor { get; set; }
        public string DtAut { get; set; }
        public string HrAut { get; set; }
        public string Protc { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string Canceled { get; set; }
        /// <summary>
        /// HasEvent, HasXml and HasCancelEvent are strings rather than bool, so they hold whatever
        /// text the writer stores.
        /// </summary>
        public string HasEvent { get; set; }
        public string HasXml { get; set; }
        public string HasCancelEvent { get; set; }
        public string Tag { get; set; }
        public string BaseICMS { get; set; }
        public string ValorICMS { get; set; }
        public string NatOper { get; set; }
        public string Emitida { get; set; }
        public string IdToken { get; set; }
        public string HashQRCode { get; set; }
        public string FinNFe { get; set; }
        public string tpServ { get; set; }
        public string cMunIni { get; set; }
        public string xMunIni { get; set; }
        public string UFIni { get; set; }
        public string cMunFim { get; set; }
        public string xMunFim { get; set; }
        public string UFFim { get; set; }
        public string HasDocA1 { get; set; }
        public string ModFrete { get; set; }
        public string TranspNome { get; set; }
        public string DestinID { get; set; }
        /// <summary>
        /// The recipient's name (an NF-e's dest/xNome).
        /// </summary>
        public string DestinNome { get; set; }
        public string RetiraID { get; set; }
        public string EntregID { get; set; }
        public string TranspID { get; set; }
        public string RemeteID { get; set; }
        public string ExpediID { get; set; }
        public string RecebeID { get; set; }
        /// <summary>
        /// CFOPList and NCMList each keep their whole list in a single string.
        /// </summary>
        public string CFOPList { get; set; }
        public string NCMList { get; set; }
        /// <summary>
        /// Event carries a property of the same name, and DocQueue has one named DcNSUGov.
        /// </summary>
        public string NSUGov { get; set; }
        /// <summary>
        /// The user's note on the document (frmDocNote).
        /// </summary>
        public string DocNote { get; set; }
        /// <summary>
        /// The last manifestation event (tpEvento) stored for the document.
        /// </summary>
        public string ManifCode { get; set; }

        /// <summary>Where the document came from: "SEFAZ" for the SEFAZ distribution.</summary>
        public string DFeSource { get; set; }
    }
}
