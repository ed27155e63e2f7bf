// Stand-in for the vendor's web API (see VendorApiServer.cs): the records the stand-in holds. The
// catalogue, installer, partner and alert lists are what a test fills; the installation, contact
// and device records are what the program sent. JSON property names are the wire names the
// program's models use (SoftwareModel, InstallationModel, ContactModel, DeviceModel, ...).
using System.Collections.Generic;

namespace Stubs.VendorApi
{
    /// <summary>One program of the catalogue, with its products (plans), features and the links between them.</summary>
    public sealed class CatalogueSoftware
    {
        public string SoftId { get; set; }
        public string SoftDesc { get; set; }
        /// <summary>The id the installation record names (the program's is "MON-DFE").</summary>
        public string SoftExtId { get; set; }
        /// <summary>The trial period the program offers, in days ("0" or none: no trial). The trial itself is always refused.</summary>
        public string SoftTrial { get; set; }
        public List<CatalogueProduct> Products { get; set; } = new List<CatalogueProduct>();
        public List<CatalogueFeature> Features { get; set; } = new List<CatalogueFeature>();
        public List<CatalogueLink> FeatureProduct { get; set; } = new List<CatalogueLink>();
    }

    /// <summary>A product (plan). ProdType "FREE" is free for everyone; any other type ("PAYED") needs a paid plan.</summary>
    public sealed class CatalogueProduct
    {
        public string ProdId { get; set; }
        public string ProdDesc { get; set; }
        public string ProdExtId { get; set; }
        public string ProdHtmlHeader { get; set; }
        public string ProdType { get; set; }
    }

    /// <summary>A feature. FeatType "FREE" is free; "PAYED" and "TRIAL" need a paid product linked to the feature.</summary>
    public sealed class CatalogueFeature
    {
        public string FeatId { get; set; }
        public string FeatDescFunc { get; set; }
        public string FeatDescTecn { get; set; }
        public string FeatLongText { get; set; }
        public string FeatExtId { get; set; }
        public string FeatType { get; set; }
    }

    /// <summary>A feature that a product (plan) contains.</summary>
    public sealed class CatalogueLink
    {
        public string FeatId { get; set; }
        public string ProdId { get; set; }
    }

    /// <summary>An installer package offered to the installations of one program between two versions.</summary>
    public sealed class CatalogueInstaller
    {
        public string SoftExtId { get; set; }
        public string ItrId { get; set; }
        public string ItrDescription { get; set; }
        /// <summary>Lowest program version the package is offered to (inclusive).</summary>
        public string ItrVersionInit { get; set; }
        /// <summary>Highest program version the package is offered to (inclusive).</summary>
        public string ItrVersionEnd { get; set; }
        public string ItrInstallType { get; set; }
        public string ItrArguments { get; set; }
        public string ItrSetupLink { get; set; }
        public string ItrPageVersion { get; set; }
        /// <summary>When not empty, only these user e-mails are offered the package.</summary>
        public List<string> Emails { get; set; } = new List<string>();
    }

    /// <summary>A reseller, found by its public key (PartnerModel on the wire).</summary>
    public sealed class PartnerRecord
    {
        public string ParId { get; set; }
        public string ParIdent { get; set; }
        public string ParName { get; set; }
        public string ParEmail { get; set; }
        public string ParPhone { get; set; }
        public string ParSite { get; set; }
        public string ParPubKey { get; set; }
        public string ParSecKey { get; set; }
    }

    /// <summary>An alert delivered to one contact of one program (AlertModel on the wire, plus its addressee).</summary>
    public sealed class AlertDelivery
    {
        public string SoftExtId { get; set; }
        public string CntId { get; set; }
        public string CndId { get; set; }
        public string AltPageUrl { get; set; }
        public int AltHeight { get; set; }
        /// <summary>How many times the alert is to be shown.</summary>
        public int AltTimes { get; set; }
        /// <summary>How many times the program reported it shown (updated by PUT v1/alert/list).</summary>
        public int CndDisplays { get; set; }
        /// <summary>yyyy-MM-dd; empty for no bound.</summary>
        public string AltBeginDate { get; set; }
        /// <summary>yyyy-MM-dd; empty for no bound.</summary>
        public string AltEndDate { get; set; }
    }

    /// <summary>An installation as registered by the program (InstallationModel on the wire).</summary>
    public sealed class InstallationRecord
    {
        public string InsId { get; set; }
        public string DevSerial { get; set; }
        public string SoftExtId { get; set; }
        public string CntEmail { get; set; }
        public string InsSoftVer { get; set; }
        public string InsLastAccess { get; set; }
        public string InsUninstallDate { get; set; }
        public string ParPubKey { get; set; }
    }

    /// <summary>A contact as sent by the program (ContactModel on the wire).</summary>
    public sealed class ContactRecord
    {
        public string CntId { get; set; }
        public string CntEmail { get; set; }
        public string CntName { get; set; }
        public string CntPosition { get; set; }
        public string CntCompany { get; set; }
        public string CntBusiness { get; set; }
        public string CntMautic { get; set; }
    }

    /// <summary>A computer as sent by the program (DeviceModel on the wire).</summary>
    public sealed class DeviceRecord
    {
        public string DevId { get; set; }
        public string DevSerial { get; set; }
        public string DevDesc { get; set; }
        public string DevOsVer { get; set; }
        public string DevIntIp { get; set; }
        public string DevExtIp { get; set; }
        public string DevDomain { get; set; }
        public string DevUserId { get; set; }
    }

    /// <summary>A message posted to the mail API (v1/Email): the MailApiModel part and the attached files.</summary>
    public sealed class MailRecord
    {
        public string maiMailFrom { get; set; }
        public string maiNameFrom { get; set; }
        public string maiMailTo { get; set; }
        public string maiMailCc { get; set; }
        public string maiReplyTo { get; set; }
        public string maiSubject { get; set; }
        public string maiTextBody { get; set; }
        public string maiHtmlBody { get; set; }
        public string maiResult { get; set; }
        /// <summary>File name to content.</summary>
        public List<KeyValuePair<string, byte[]>> Attachments { get; } = new List<KeyValuePair<string, byte[]>>();
    }
}
