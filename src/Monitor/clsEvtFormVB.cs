/*
 * Holds one grid row of document, tax and status text fields with a checked flag and child rows,
 * and picks the Windows Forms dialog for an event type code. The factory passes the caller's event
 * data to the chosen form's constructor and returns the form unshown.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// Rows form a tree through Children, and every new row starts checked because IsChecked
    /// defaults to true.
    /// </summary>
    public class olvEvtPerecimentoTranspAdquirente : ICloneable
    {
        public string NumDocSerie { get; set; } public string Chave    { get; set; }
        public string ParceiroProduto { get; set; } public string Descricao  { get; set; }
        public string CFOP   { get; set; } public string NCM      { get; set; }
        public string CST    { get; set; } public string CSOSN    { get; set; }
        public string IBSValor { get; set; } public string IBSCred  { get; set; }
        public string IBSSolc  { get; set; }
        public string CBSValor { get; set; } public string CBSCred  { get; set; }
        public string CBSSolc  { get; set; }
        public string Qnt          { get; set; }
        public string Perecimento  { get; set; }
        public string PerecimentoSolc { get; set; }
        public string Unid    { get; set; }
        public string cStat   { get; set; }
        public string xMotivo { get; set; }
        public string Protc   { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the original's Children list and adding a
        /// child through either row changes both.
        /// </summary>
        public olvEvtPerecimentoTranspAdquirente GetClone() { return (olvEvtPerecimentoTranspAdquirente)this.MemberwiseClone(); }
        /// <summary>
        /// Gives the same shallow copy as GetClone through the interface.
        /// </summary>
        object ICloneable.Clone() { return (olvEvtPerecimentoTranspAdquirente)this.MemberwiseClone(); }
        public bool IsChecked { get; set; } = true;
        public List<olvEvtPerecimentoTranspAdquirente> Children { get; set; } = new List<olvEvtPerecimentoTranspAdquirente>();
    }
}

namespace Monitor
{
    public static class clsEvtFormFactory
    {
        /// <summary>
        /// Codes must match exactly as strings, and three different codes open the same accept
        /// form.
        /// </summary>
        public static Form Create(string pEvtType, clsEventData pclsEvtData)
        {
            switch (pEvtType)
            {
                case "212110": return new frmEventNFeAccept(pclsEvtData);
                case "212120": return new frmEventNFeAccept(pclsEvtData);
                case "211128": return new frmEventNFeAccept(pclsEvtData);
                case "110001": return new frmEventNFe110001(pclsEvtData);
                case "211130": return new frmEventNFeImobilization(pclsEvtData);
                case "211140": return new frmEventNFeFuelCreditAppropriation(pclsEvtData);
                case "211150": return new frmEventNFeCreditAppropriationActivity(pclsEvtData);
                case "211110": return new frmEventNFeSolicApropCredPresumido(pclsEvtData);
                case "211124": return new frmEventNFePerecimentoTranspAdquirente(pclsEvtData);
                // Any unlisted code, null included, falls through here, so Create never returns
                // null.
                default: return new frmEventConfirm(pclsEvtData);
            }
        }
    }
}
