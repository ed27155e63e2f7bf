/*
 * Plain data classes for application settings, tags, web-service endpoints, region-to-service
 * mappings and companies, with key columns marked through DataAnnotations. Every property is a
 * string, including flags, counters, ports and dates, so callers convert values themselves.
 * IsParallel and funcIsOpen are the only members here that interpret stored text. clsWebProxy
 * reads Configuration to build proxies for the .NET web stack, FluentFTP and Limilabs, and loads a
 * fresh row through clsDataConfig on each call.
 */
#define Debug

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    /// <summary>
    /// Single settings record keyed by ID alone, so each distinct ID is one row; ports, switches
    /// and dates stay text until a caller parses them.
    /// </summary>
    public class Configuration
    {
        [Key]
        public string ID { get; set; }
        public string Environment { get; set; }
        /// <summary>
        /// An empty ProxyAddress makes funcGetWebProxy fall back to the system proxy and makes
        /// funcGetLimiProxy return null.
        /// </summary>
        public string ProxyAddress { get; set; }
        /// <summary>
        /// clsWebProxy parses this with Convert.ToInt32; text that is not a whole number, such as
        /// "80a" or an empty string, becomes port 0.
        /// </summary>
        public string ProxyPort { get; set; }
        /// <summary>
        /// When non-empty, funcGetWebProxy sends UserID with Senha and Dominio as network
        /// credentials; when empty it uses the default credentials instead.
        /// </summary>
        public string UserID { get; set; }
        public string Senha { get; set; }
        public string Dominio { get; set; }
        /// <summary>
        /// Any non-empty text, even "false", makes funcGetWebProxy send local addresses through the
        /// proxy too; only null or empty keeps the local bypass.
        /// </summary>
        public string NotforLocal { get; set; }
        public string NotMsgInbound { get; set; }
        public string NotMsgOutbound { get; set; }
        public string NotMsgPartner { get; set; }
        public string InfoAddXmlNFe { get; set; }
        public string ActFilial { get; set; }
        public string ActDocType { get; set; }
        public string FolderPath { get; set; }
        public string DataIni { get; set; }
        public string DataFim { get; set; }
        public string Destinat { get; set; }
        public string GroupBy { get; set; }
        public string UserEmail { get; set; }
        public string UserName { get; set; }
        public string UserPosition { get; set; }
        public string UserCompany { get; set; }
        public string UserBusiness { get; set; }
        public string IncorrectEmail { get; set; }
        public string IncorrectName { get; set; }
        public string IncorrectPosition { get; set; }
        public string IncorrectCompany { get; set; }
        public string IncorrectIndustry { get; set; }
        public string NotAutoStartup { get; set; }
        public string NotShowFirstAct { get; set; }
        public string PartnerCode { get; set; }
        public string PartnerName { get; set; }
        public string PartnerEmail { get; set; }
        public string PartnerSite { get; set; }
        public string PartnerPhone { get; set; }
        public string PartnerSecKey { get; set; }
        public string MauticId { get; set; }
        public string MauticBlocked { get; set; }
        public string DateModified { get; set; }
        public string TagFilter { get; set; }
        public string NotShowDocScan { get; set; }
        public string NotShowExitConfirm { get; set; }
        public string DocScanType { get; set; }
        public string LastDocScan { get; set; }
        public string EmailMySelfSetted { get; set; }
        public string IsFirstScan { get; set; }
        public string SendZipped { get; set; }
        public string EmailForDocs { get; set; }
        public string EmailForEvents { get; set; }
        public string EmailTitle { get; set; }
        public string EmailAddress { get; set; }
        public string InstallId { get; set; }
        public string ContactId { get; set; }
        public string DeviceId { get; set; }
        public string TrialBeginDate { get; set; }
        public string TrialEndDate { get; set; }
        public string FirstAccessDate { get; set; }
        /// <summary>
        /// Read together with ParallelThreads by IsParallel; both are text and are converted
        /// through clsFunction.
        /// </summary>
        public string ParallelProcess { get; set; }
        public string ScanInPast { get; set; }
        public string NotShowRepTot { get; set; }
        public string ActPDFViewer { get; set; }
        public string DbaType { get; set; }
        public string DbaServer { get; set; }
        public string DbaPort { get; set; }
        public string DbaUserId { get; set; }
        public string DbaPassword { get; set; }
        public string DbaName { get; set; }
        public string DbaConStr { get; set; }
        public string DbaCreate { get; set; }
        public string DbaFileStore { get; set; }
        public string DbaFileFolder { get; set; }
        public string MauticUpdater { get; set; }
        public string BackupActive { get; set; }
        public string ParallelThreads { get; set; }
        public string DbaService { get; set; }

        /// <summary>Whether work may run in parallel: ParallelProcess set and a number of threads.</summary>
        public bool IsParallel()
        {
            // Both conditions must hold: a ParallelThreads of "0" or a negative count gives false
            // whatever ParallelProcess says, and && skips the thread count when the flag already
            // converts to false.
            return clsFunction.funcConvStrToBool(ParallelProcess) && clsFunction.funcConvStrToInt(ParallelThreads) > 0;
        }
    }

    /// <summary>
    /// Keyed by Code alone, so two tags with the same Code are the same row.
    /// </summary>
    public class Tag
    {
        [Key]
        public string Code { get; set; }
        public string Nome { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// Endpoint row identified by three key columns together, ordered WBSIDN, WBSENV, WBSAUT; a key
    /// lookup needs all three, and one WBSIDN may appear once for each WBSENV and WBSAUT pair.
    /// </summary>
    public class WebService
    {
        [Key, Column(Order = 0)]
        public string WBSIDN { get; set; }
        [Key, Column(Order = 1)]
        public string WBSENV { get; set; }
        [Key, Column(Order = 2)]
        public string WBSAUT { get; set; }
        public string WBSADR { get; set; }
        public string WBSVRS { get; set; }
        public string WBSACT { get; set; }
        public string WBSOAP { get; set; }
        public string WBSTAG { get; set; }
        public string PROTOC { get; set; }
        public string BYWAPI { get; set; }
    }

    /// <summary>
    /// REGION and WBSIDN together form the key, so a region can map to several service IDs; WBSAUT
    /// is an ordinary column and plays no part in identity.
    /// </summary>
    public class RegionDest
    {
        [Key, Column(Order = 0)]
        public string REGION { get; set; }
        [Key, Column(Order = 1)]
        public string WBSIDN { get; set; }
        public string WBSAUT { get; set; }
    }

    /// <summary>
    /// Company record keyed by CNPJ alone; the scan counters and dates below are text, so ordering
    /// or arithmetic on them needs conversion by the caller.
    /// </summary>
    public class Filial
    {
        [Key]
        public string CNPJ { get; set; }
        public string Nome { get; set; }
        public string Estado { get; set; }
        public string Certificado { get; set; }
        /// <summary>
        /// Like every NSU and LastScan column here this is text, so comparing two values compares
        /// strings unless they are converted first.
        /// </summary>
        public string NSUNFe { get; set; }
        public string LastScanNFe { get; set; }
        public string NSUCTe { get; set; }
        public string LastScanCTe { get; set; }
        public string TreeOpen { get; set; }
        public string Environment { get; set; }
        public string NSUMDFe { get; set; }
        public string LastScanMDFe { get; set; }
        public string NFeDownAuto { get; set; }
        public string NFeDownTag { get; set; }
        public string CertifType { get; set; }
        public string OtherEmailSetted { get; set; }
        public string OtherEmailValue { get; set; }
        public string TipoDoc { get; set; }
        public string StoreName { get; set; }
        public string StoreLocation { get; set; }
        public string GetNFeAndEvent { get; set; }
        public string GetCTeAndEvent { get; set; }
        public string GetMDFeAndEvent { get; set; }
        public string DisableAutoScan { get; set; }
        public string NSUNFSe { get; set; }
        public string LastScanNFSe { get; set; }
        public string LastScanNFeOut { get; set; }
        public string LastScanNFCeOut { get; set; }
        public string LastScanCTeOut { get; set; }
        public string LastScanCFeOut { get; set; }
        public string NFeInFirstScan { get; set; }
        public string NFeInLastScan { get; set; }
        public string CTeInFirstScan { get; set; }
        public string CTeInLastScan { get; set; }
        public string MDFeInFirstScan { get; set; }
        public string MDFeInLastScan { get; set; }
        public string NFSeInFirstScan { get; set; }
        public string NFSeInLastScan { get; set; }
        public string NFeOutFirstScan { get; set; }
        public string NFeOutLastScan { get; set; }
        public string NFCeOutFirstScan { get; set; }
        public string NFCeOutLastScan { get; set; }
        public string CTeOutFirstScan { get; set; }
        public string CTeOutLastScan { get; set; }
        public string CFeOutFirstScan { get; set; }
        public string CFeOutLastScan { get; set; }
        public string ScanNFeFault { get; set; }
        public string ScanMDFeFault { get; set; }
        public string ScanNFSeFault { get; set; }

        /// <summary>Open: within the plan's number of companies (TreeOpen, kept by clsFilialManager).</summary>
        public bool funcIsOpen()
        {
            // Only emptiness is tested: null or "" gives false, while "0", "N" or "false" all give
            // true, because the content is never parsed.
            return !string.IsNullOrEmpty(TreeOpen);
        }
    }
}
