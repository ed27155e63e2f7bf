/*
 * Defines plain data classes that carry table rows and API payloads as properties, nearly all of
 * them strings. The Key and Column(Order) attributes from the data-annotations namespaces mark
 * each table's key. Where several properties carry Key, they also mark the position of each one in
 * a composite key. DocumentView and DocEvent790700 derive from Document and add event fields to
 * it, MetricModel nests a list of MetricModelItem, and Parameter adds constructors; the other
 * classes hold no logic.
 */
using Dapper;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor {
    /// <summary>
    /// Single-column key Chave; the two other properties are free text carried alongside it.
    /// </summary>
    public class DocHeadText {
        [Key, Column(Order = 0)]
        public string Chave { get; set; }
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }

    /// <summary>
    /// Keyed by ItrId alone; every other value, including the counters and the version bounds, is
    /// held as a string, so any numeric use needs parsing by whoever reads it.
    /// </summary>
    public class Installer {
        [Key, Column(Order = 0)]
        public string ItrId { get; set; }
        public string ItrDescription { get; set; }
        public string ItrVersionInit { get; set; }
        public string ItrVersionEnd { get; set; }
        public string ItrInstallType { get; set; }
        public string ItrArguments { get; set; }
        public string ItrSetupLink { get; set; }
        public string ItrPageVersion { get; set; }
        public string DownloadAction { get; set; }
        public string DownloadCounter { get; set; }
        public string InstallAction { get; set; }
        public string InstallCounter { get; set; }
        public string InstallRemType { get; set; }
        public string InstallRemLast { get; set; }
        public string InstallLogger { get; set; }
        public string ShowLogAction { get; set; }
        public string ShowLogCounter { get; set; }
        public string LocalInstaller { get; set; }
    }

    /// <summary>
    /// Keyed by CndId; the dates, height and count are strings too, with no format enforced by this
    /// class.
    /// </summary>
    public class Alert {
        [Key, Column(Order = 0)]
        public string CndId { get; set; }
        public string AltPageUrl { get; set; }
        public string AltHeight { get; set; }
        public string AltTimes { get; set; }
        public string CndDisplays { get; set; }
        public string AltBeginDate { get; set; }
        public string AltEndDate { get; set; }
    }

    /// <summary>
    /// Composite key in the order Filial, Chave, Status, so the same Chave can appear once per
    /// Filial and Status pair, with Reason left outside the key.
    /// </summary>
    public class DocStatus {
        [Key, Column(Order = 0)]
        public string Filial { get; set; }
        [Key, Column(Order = 1)]
        public string Chave { get; set; }
        [Key, Column(Order = 2)]
        public string Status { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>A stored file (DocBinary): its lower-cased file name and its content.</summary>
    public class DocBinary {
        /// <summary>
        /// Key without a Column order, since the type has one key column.
        /// </summary>
        [Key]
        public string DocName { get; set; }
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Two-part key, DocKey then RefKey: each row pairs one key with another, and a given pair can
    /// appear only once.
    /// </summary>
    public class DocLink {
        [Key, Column(Order = 0)]
        public string DocKey { get; set; }
        [Key, Column(Order = 1)]
        public string RefKey { get; set; }
    }

    /// <summary>
    /// Pairs a 64-bit count with a double value; neither property carries a key attribute.
    /// </summary>
    public class DataResume {
        public long Quant { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Inherits every Document property and adds event columns as strings, so one object carries a
    /// document and event data side by side.
    /// </summary>
    public class DocumentView : Document {
        public string TpEvento { get; set; }
        public string nSeqEvento { get; set; }
        public string EvtDtAut { get; set; }
        public string EvtHrAut { get; set; }
        public string EvtxJust { get; set; }
        public string EvtxMotivo { get; set; }
        public string EvtxObs { get; set; }
    }

    /// <summary>
    /// Repeats Event790700's fields other than Chave on top of Document, so a document and one such
    /// event travel in one object.
    /// </summary>
    public class DocEvent790700 : Document {
        public string TpEvento { get; set; }
        public string nSeqEvento { get; set; }
        public string nDue { get; set; }
        public string nItem { get; set; }
        public string nItemDue { get; set; }
        public string qItem { get; set; }
        public string dtEmbarque { get; set; }
        public string hrEmbarque { get; set; }
        public string dtAverbacao { get; set; }
        public string hrAverbacao { get; set; }
        public string motAlteracao { get; set; }
    }

    /// <summary>
    /// Five-part key in the order Chave, tpEvento, nSeqEvento, nDue, nItem; two rows of the same
    /// event and sequence differ only by nDue or nItem.
    /// </summary>
    public class Event790700 {
        [Key, Column(Order = 0)]
        public string Chave { get; set; }
        [Key, Column(Order = 1)]
        public string tpEvento { get; set; }
        [Key, Column(Order = 2)]
        public string nSeqEvento { get; set; }
        [Key, Column(Order = 3)]
        public string nDue { get; set; }
        [Key, Column(Order = 4)]
        public string nItem { get; set; }
        public string nItemDue { get; set; }
        public string qItem { get; set; }
        public string dtEmbarque { get; set; }
        public string hrEmbarque { get; set; }
        public string dtAverbacao { get; set; }
        public string hrAverbacao { get; set; }
        public string motAlteracao { get; set; }
    }

    /// <summary>
    /// Composite key FeatId then ProdId; SoftId sits outside the key, so one pair holds a single
    /// SoftId.
    /// </summary>
    public class FeatureProduct {
        [Key, Column(Order = 0)]
        public string FeatId { get; set; }
        [Key, Column(Order = 1)]
        public string ProdId { get; set; }
        public string SoftId { get; set; }
    }

    /// <summary>
    /// Every metric, including totals and dates, is a string, so values reach their consumer
    /// unconverted.
    /// </summary>
    public class MetricModel {
        public string monitor_first_access { get; set; }
        public string monitor_last_access { get; set; }
        public string monitor_uninstaller_date { get; set; }
        public string monitor_company_recorded { get; set; }
        public string monitor_cnpj_recorded { get; set; }
        public string monitor_total_cert_a1 { get; set; }
        public string monitor_total_cert_a3 { get; set; }
        public string monitor_nfe_events { get; set; }
        public string monitor_cte_events { get; set; }
        public string monitor_mdfe_events { get; set; }
        public string monitor_nfe_total_docs { get; set; }
        public string monitor_cte_total_docs { get; set; }
        public string monitor_mdfe_total_docs { get; set; }
        public string monitor_nfce_total_docs { get; set; }
        public string monitor_geral_total_docs { get; set; }
        public string monitor_software_version { get; set; }
        public string monitor_total_referral { get; set; }
        public string monitor_email_docs { get; set; }
        public string monitor_email_events { get; set; }
        public string monitor_auto_startup { get; set; }
        public string monitor_channels_out { get; set; }
        public string monitor_channels_inb { get; set; }
        public string monitor_trial_begindate { get; set; }
        public string monitor_trial_enddate { get; set; }
        public string monitor_pricing_date { get; set; }
        public string monitor_payed_plans { get; set; }
        public string monitor_dbasize_mega { get; set; }
        public string monitor_dba_type { get; set; }
        public string monitor_backup_active { get; set; }
        public string monitor_event_757575 { get; set; }
        public string monitor_event_858585 { get; set; }
        public string monitor_first_intent { get; set; }
        public string monitor_onboard_date { get; set; }
        public string monitor_aha_moment { get; set; }

        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<MetricModelItem> FeatureList { get; set; }
    }

    public class MetricModelItem {
        public string FeatExtId { get; set; }
        public string FeatClicks { get; set; }
        public string FeatQuants { get; set; }
        public string FeatValues { get; set; }
    }

    /// <summary>
    /// Keyed by ObjId, with one string value ObjVal.
    /// </summary>
    public class ObjNum {
        [Key, Column(Order = 0)]
        public string ObjId { get; set; }
        public string ObjVal { get; set; }
    }

    public class Parameter {
        [Key, Column(Order = 0)]
        public string Code { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// C# drops the implicit parameterless constructor once another one is declared, so this
        /// one keeps Parameter creatable without arguments, as object initialisers and mappers
        /// need.
        /// </summary>
        public Parameter() { }

        /// <summary>
        /// Sets both properties in one call, e.g. new Parameter(code, value); neither argument is
        /// checked.
        /// </summary>
        public Parameter(string pCode, string pValue)
        {
            Code = pCode;
            Value = pValue;
        }
    }

    /// <summary>
    /// Four string keys and no key attributes, so the type only carries values and defines no table
    /// key.
    /// </summary>
    public class ObjDocView {
        public string FiliaKey { get; set; }
        public string DocmtKey { get; set; }
        public string EventKey { get; set; }
        public string SequcKey { get; set; }
    }

}
