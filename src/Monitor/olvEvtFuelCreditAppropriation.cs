/*
 * Holds one row of fuel credit appropriation data as text fields, plus a selection flag and a list
 * of child rows that form a tree. Rows can copy themselves, but the copy is shallow.
 */
using System;
using System.Collections.Generic;

namespace Monitor
{
    public class olvEvtFuelCreditAppropriation : ICloneable
    {
        // ------- Item principal -------
        public string NumDocSerie { get; set; }
        public string Chave { get; set; }
        public string ParceiroProduto { get; set; }
        public string Descricao { get; set; }
        public string CFOP { get; set; }
        public string NCM { get; set; }
        public string CST { get; set; }
        public string CSOSN { get; set; }
        /// <summary>
        /// Tax amounts and credits are stored as strings, not numbers, so any arithmetic on them
        /// needs parsing first.
        /// </summary>
        public string IBSValor { get; set; }
        public string IBSCred { get; set; }
        public string IBSSolc { get; set; }
        public string CBSValor { get; set; }
        public string CBSCred { get; set; }
        public string CBSSolc { get; set; }
        public string Qnt { get; set; }
        public string FuelCredit { get; set; }
        public string FuelCreditSolc { get; set; }
        public string Unid { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string Protc { get; set; }

        // ------- Campos para seleção via checkboxes -------
        public bool IsChecked { get; set; } = true;

        // Subitens
        public List<olvEvtFuelCreditAppropriation> Children { get; set; } = new List<olvEvtFuelCreditAppropriation>();

        // ------- Clonagem -------
        public olvEvtFuelCreditAppropriation GetClone()
        {
            // MemberwiseClone copies fields shallowly, so the clone and the original share the
            // same Children list instance. Adding or removing a child through either one affects
            // both.
            return (olvEvtFuelCreditAppropriation)this.MemberwiseClone();
        }

        /// <summary>
        /// This explicit interface implementation is reachable only through an ICloneable
        /// reference. It returns the same shallow copy as GetClone.
        /// </summary>
        object ICloneable.Clone()
        {
            return (olvEvtFuelCreditAppropriation)this.MemberwiseClone();
        }
    }
}
