/*
 * Holds one row of text fields together with a check flag and a list of child rows of the same
 * type, so rows can form a tree. Copies come from a shallow member-wise clone, so a copy's text
 * and flag can change on their own but its child list is shared with the original's.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class olvEvtSolicApropCredPresumido : ICloneable
    {
        /// <summary>
        /// Each of these values is stored as text exactly as set; this class neither parses nor
        /// checks any of them.
        /// </summary>
        public string NumDocSerie                { get; set; }
        public string Chave                      { get; set; }
        public string ParceiroProduto            { get; set; }
        public string Descricao                  { get; set; }
        public string CFOP                       { get; set; }
        public string NCM                        { get; set; }
        public string CST                        { get; set; }
        public string CSOSN                      { get; set; }
        public string vBCCredPres                { get; set; }
        public string cCredPres                  { get; set; }
        public string IBSpCredPres               { get; set; }
        public string IBSpCredPresAprop          { get; set; }
        public string IBSpCredPresSolic          { get; set; }
        public string IBSvCredPres               { get; set; }
        public string IBSvCredPresAprop          { get; set; }
        public string IBSvCredPresSolic          { get; set; }
        public string CBSpCredPres               { get; set; }
        public string CBSpCredPresAprop          { get; set; }
        public string CBSpCredPresSolic          { get; set; }
        public string CBSvCredPres               { get; set; }
        public string CBSvCredPresAprop          { get; set; }
        public string CBSvCredPresSolic          { get; set; }
        public string cStat                      { get; set; }
        public string xMotivo                    { get; set; }
        public string Protc                      { get; set; }

        /// <summary>
        /// Strings are immutable, so sharing them is harmless, but the copy's Children points to
        /// the same list, so adding a child through either row changes both.
        /// </summary>
        public olvEvtSolicApropCredPresumido GetClone()
        {
            return (olvEvtSolicApropCredPresumido)this.MemberwiseClone();
        }

        /// <summary>
        /// Callers holding an ICloneable get the same shallow copy as GetClone.
        /// </summary>
        object ICloneable.Clone()
        {
            return (olvEvtSolicApropCredPresumido)this.MemberwiseClone();
        }

        /// <summary>
        /// A new row starts checked until this is set to false.
        /// </summary>
        public bool IsChecked { get; set; } = true;
        /// <summary>
        /// Starts as an empty list, so children can be added without a null check unless the setter
        /// replaces it.
        /// </summary>
        public List<olvEvtSolicApropCredPresumido> Children { get; set; } = new List<olvEvtSolicApropCredPresumido>();
    }


}
