/*
 * Holds one row of text values, with nested child rows of the same type and a checked flag, and
 * can copy itself shallowly through a typed method or the ICloneable interface.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class olvEvtCreditAppropriationActivity: ICloneable
    {
        /// <summary>
        /// MemberwiseClone copies fields only, so the copy shares the same Children list object as
        /// its source, and adding a child to one shows in both.
        /// </summary>
        public olvEvtCreditAppropriationActivity GetClone()
        {
            return (olvEvtCreditAppropriationActivity)this.MemberwiseClone();
        }
        /// <summary>
        /// Returns the same shallow copy as GetClone, typed as object for ICloneable callers.
        /// </summary>
        object ICloneable.Clone()
        {
            return (olvEvtCreditAppropriationActivity)this.MemberwiseClone();
        }
        public string NumDocSerie { get; set; }
        public string Chave { get; set; }
        public string ParceiroProduto { get; set; }
        public string Descricao { get; set; }
        public string CFOP { get; set; }
        public string NCM { get; set; }
        public string CST { get; set; }
        public string CSOSN { get; set; }
        public string IBSValor {  get; set; }
        public string IBSCred {  get; set; }
        public string IBSSolc {  get; set; }
        public string CBSValor {  get; set; }
        public string CBSCred {  get; set; }
        public string CBSSolc {  get; set; }
        public string Qnt { get; set; }
        public string Unid { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string Protc { get; set; }
        /// <summary>
        /// Starts as an empty list for each new instance, so child access needs no null check
        /// unless a caller assigns null.
        /// </summary>
        public List<olvEvtCreditAppropriationActivity> Children { get; set; }= new List<olvEvtCreditAppropriationActivity>();
        /// <summary>
        /// New rows start checked, and clones keep their source's value.
        /// </summary>
        public bool IsChecked { get; set; } = true;
    }
}
