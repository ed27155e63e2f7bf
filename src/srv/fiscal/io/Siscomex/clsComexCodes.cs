using System.Collections.Generic;
using Monitor;

namespace srv.fiscal.io.Siscomex
{
    /// <summary>
    /// The descriptions of the codes a DU-E carries: the kind of its fiscal documents, the nature
    /// of the operation, the kind of transport document and the way of transport. A code the
    /// tables don't hold is shown as it is.
    /// </summary>
    public static class clsComexCodes
    {
        private static readonly Dictionary<string, string> _TipoDoc = new Dictionary<string, string>
        {
            ["NFE"] = "Nota fiscal eletrônica", ["NF"] = "Nota fiscal formulário", ["SEM_NF"] = "Sem nota fiscal"
        };
        private static readonly Dictionary<string, string> _NatOper = new Dictionary<string, string>
        {
            ["1"] = "Exportação direta", ["2"] = "Exportação indireta (remessa com fim específico)", ["3"] = "Exportação temporária", ["4"] = "Reexportação"
        };
        private static readonly Dictionary<string, string> _TipoDocTrans = new Dictionary<string, string>
        {
            ["AWB"] = "Conhecimento aéreo", ["BL"] = "Conhecimento marítimo", ["CRT"] = "Conhecimento rodoviário", ["TIF"] = "Conhecimento ferroviário"
        };
        private static readonly Dictionary<string, string> _ViaTrans = new Dictionary<string, string>
        {
            ["01"] = "Marítima", ["02"] = "Fluvial", ["03"] = "Lacustre", ["04"] = "Aérea", ["05"] = "Postal",
            ["06"] = "Ferroviária", ["07"] = "Rodoviária", ["08"] = "Conduto / rede de transmissão", ["09"] = "Meios próprios", ["10"] = "Entrada / saída ficta"
        };

        public static string funcGetTipoDocDesc(string pCode) => funcGetDesc(_TipoDoc, pCode);
        public static string funcGetNatOperDesc(string pCode) => funcGetDesc(_NatOper, pCode);
        public static string funcGetTipoDocTransDesc(string pCode) => funcGetDesc(_TipoDocTrans, pCode);
        public static string funcGetViaTransDesc(string pCode) => funcGetDesc(_ViaTrans, pCode);

        private static string funcGetDesc(Dictionary<string, string> pTable, string pCode)
        {
            string varCode = clsFunction.funcGetValue(pCode).Trim().ToUpperInvariant();
            return pTable.TryGetValue(varCode, out string varDesc) ? varCode + " - " + varDesc : pCode;
        }
    }
}
