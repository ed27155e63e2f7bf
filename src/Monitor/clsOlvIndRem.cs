using System;
using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// A row of the export remittance report (frmTabExpIndRem), by RegType: a remittance NF-e
    /// (REM-DOC-HEAD), its item (REM-DOC-ITEM), the export NF-e of a DU-E that exports it
    /// (EXP-DOC-HEAD) and its item (EXP-DOC-ITEM), and an endorsement (AVERB-ITEM). The
    /// quantities are values in R$ when the report shows values; a remittance's own totals are
    /// left empty when it shows quantities (units of its items may differ).
    /// </summary>
    public class clsOlvIndRem
    {
        private DateTime? _DtEmit, _DtEndOf, _DataDue, _DataAverb, _DtEmbar, _ConEmbData;

        public string RegType { get; set; }
        public string Status { get; set; }
        public string Filial { get; set; }
        public string Chave { get; set; }
        public string DocNum { get; set; }
        public string Descript { get; set; }
        public string Identity { get; set; }
        public string Valor { get; set; }
        public string Tag { get; set; }
        public string Canceled { get; set; }
        public string HasCancelEvent { get; set; }
        public string DocNote { get; set; }
        /// <summary>Dates that are not known (DateTime.MinValue) stay empty.</summary>
        public DateTime? DtEmit { get => _DtEmit; set => _DtEmit = funcKnown(value); }
        public DateTime? DtEndOf { get => _DtEndOf; set => _DtEndOf = funcKnown(value); }
        /// <summary>Days left until the deadline (DtEndOf), negative once it passed.</summary>
        public long DtTotDays { get; set; }
        public string ProdCode { get; set; }
        public string ProdNcm { get; set; }
        public string ProdCfop { get; set; }
        public string Unit { get; set; }
        public decimal? QtRem { get; set; }
        public decimal? QtExport { get; set; }
        public decimal? QtAverb { get; set; }
        /// <summary>Remitted less exported.</summary>
        public decimal? QtDif01 { get; set; }
        /// <summary>Remitted less endorsed.</summary>
        public decimal? QtDif02 { get; set; }
        /// <summary>Exported less endorsed.</summary>
        public decimal? QtDif03 { get; set; }
        public string DueItem { get; set; }
        public string DueNum { get; set; }
        public string DueChave { get; set; }
        public string DueStatus { get; set; }
        public string DueCanal { get; set; }
        public string LpcoStatus { get; set; }
        public string HasDossie { get; set; }
        public string PaisDestName { get; set; }
        public string TipoDoc { get; set; }
        public string NatOper { get; set; }
        public string ConEmbNum { get; set; }
        public string ConEmbTipo { get; set; }
        public DateTime? ConEmbData { get => _ConEmbData; set => _ConEmbData = funcKnown(value); }
        public DateTime? DataDue { get => _DataDue; set => _DataDue = funcKnown(value); }
        public DateTime? DataAverb { get => _DataAverb; set => _DataAverb = funcKnown(value); }
        public DateTime? DtEmbar { get => _DtEmbar; set => _DtEmbar = funcKnown(value); }
        public string TpDocTrans { get; set; }
        public string ViaTrans { get; set; }
        public List<clsOlvIndRem> Children { get; set; } = new List<clsOlvIndRem>();

        private static DateTime? funcKnown(DateTime? pDate) => pDate == DateTime.MinValue ? null : pDate;
    }
}
