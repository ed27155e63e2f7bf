/*
 * Holds a row of text values, a check flag and a list of child rows of the same type, so rows can
 * nest into a tree. Both clone methods make shallow copies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Monitor
{
    public class olvEvtImbolizacao : ICloneable
    {
        public string NumDocSerie { get; set; }
        public string Chave { get; set; }
        public string ParceiroProduto { get; set; }
        public string Descricao { get; set; }
        public string CFOP { get; set; }
        public string NCM { get; set; }
        public string CST { get; set; }
        public string CSOSN { get; set; }
        public string IBSValor { get; set; }
        public string IBSCred { get; set; }
        public string IBSSolc { get; set; }
        public string CBSValor { get; set; }
        public string CBSCred { get; set; }
        public string CBSSolc { get; set; }
        public string Qnt { get; set; }
        public string Imob { get; set; }
        public string ImobSolc { get; set; }
        public string Unid { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string Protc { get; set; }
        /// <summary>
        /// New rows start checked unless a caller clears the flag.
        /// </summary>
        public bool IsChecked { get; set; } = true;
        /// <summary>
        /// Starts as an empty list, so callers can add children without a null check.
        /// </summary>
        public List<olvEvtImbolizacao> Children { get; set; } = new List<olvEvtImbolizacao>();
        /// <summary>
        /// MemberwiseClone copies references, so a clone shares this row's Children list, and a
        /// child added through either row shows up in both.
        /// </summary>
        public olvEvtImbolizacao GetClone() => (olvEvtImbolizacao)this.MemberwiseClone();
        /// <summary>
        /// Gives ICloneable callers the same shallow copy as GetClone.
        /// </summary>
        object ICloneable.Clone() => (olvEvtImbolizacao)this.MemberwiseClone();
    }
}
