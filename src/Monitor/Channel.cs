/*
 * Defines the stored record for one exchange channel as a single flat row keyed by ID. Transport
 * settings, tracing, per-document-type switches and document input/output options all sit side by
 * side in it, and none of the properties holds logic or defaults.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Monitor
{
    /// <summary>
    /// Exchange channel settings, all held as strings, including numeric ports and flag values, so
    /// callers parse them themselves.
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// ID is the only property marked as key, so a channel is identified by this string alone.
        /// </summary>
        [Key]
        public string ID { get; set; }
        public string Description { get; set; }
        public string Proposal { get; set; }
        public string Frequency { get; set; }
        /// <summary>
        /// TypeInt is a string like every other property here, so any comparison against its value
        /// happens in the reading code.
        /// </summary>
        public string TypeInt { get; set; }
        /// <summary>
        /// Folder_, Ftp_, Socket_ and Email_ prefixes group the settings for each transport type;
        /// only the group matching the channel's transport is expected to be filled.
        /// </summary>
        public string Folder_FolderOut { get; set; }
        public string Folder_FolderIn { get; set; }
        public string Folder_ActionIn { get; set; }
        public string Ftp_Protocol { get; set; }
        public string Ftp_Server { get; set; }
        /// <summary>
        /// A port arrives as text, so an empty or non-numeric value must be handled by whoever
        /// parses it.
        /// </summary>
        public string Ftp_Port { get; set; }
        /// <summary>
        /// Ftp_Ssl and Ftp_Tls are separate string properties, and this class enforces no format or
        /// combination between them.
        /// </summary>
        public string Ftp_Ssl { get; set; }
        public string Ftp_Tls { get; set; }
        public string Ftp_UserId { get; set; }
        /// <summary>
        /// Password is kept as a plain string property and persists with the rest of the row.
        /// </summary>
        public string Ftp_Password { get; set; }
        public string Ftp_FolderOut { get; set; }
        public string Ftp_FolderIn { get; set; }
        public string Ftp_ActionIn { get; set; }
        public string Socket_IPAddress { get; set; }
        public string Socket_Port { get; set; }
        public string Email_Type { get; set; }
        public string Email_Protocol { get; set; }
        public string Email_ServerIn { get; set; }
        public string Email_ServerOut { get; set; }
        /// <summary>
        /// Each of the incoming and outgoing sides has its own server, port, SSL and TLS entry, so
        /// the two sides can be set up differently.
        /// </summary>
        public string Email_PortIn { get; set; }
        public string Email_PortOut { get; set; }
        public string Email_SslIn { get; set; }
        public string Email_SslOut { get; set; }
        public string Email_TlsIn { get; set; }
        public string Email_TlsOut { get; set; }
        public string Email_UserId { get; set; }
        /// <summary>
        /// Email_Password is kept the same way as Ftp_Password, and so is Folder_Password further
        /// down.
        /// </summary>
        public string Email_Password { get; set; }
        public string Email_MailBox { get; set; }
        public string Email_ActionIn { get; set; }
        public string Trace_Active { get; set; }
        /// <summary>
        /// Per-document-type switches follow; the meaning of each stored value is set by the code
        /// that reads it.
        /// </summary>
        public string NFeDoc { get; set; }
        public string NFeDist { get; set; }
        public string NFeEvt { get; set; }
        public string CTeDoc { get; set; }
        public string CTeDocTom { get; set; }
        public string CTeDocTer { get; set; }
        public string CTeEvt { get; set; }
        public string NFCeDoc { get; set; }
        public string NFCeEvt { get; set; }
        public string MDFeDoc { get; set; }
        public string MDFeEvt { get; set; }
        public string DocIn { get; set; }
        public string DocOut { get; set; }
        public string ForAllCompanies { get; set; }
        public string EventFilter { get; set; }
        /// <summary>
        /// Folder_SubDirIn and the Folder_ properties after it belong with the folder group, even
        /// though they are declared after the document switches; the order of declaration does not
        /// group the properties.
        /// </summary>
        public string Folder_SubDirIn { get; set; }
        public string Folder_RCopyFull { get; set; }
        public string Folder_UserId { get; set; }
        public string Folder_Password { get; set; }
        /// <summary>
        /// Each server-in setting pairs an address with a port, whereas the HTTP out side has only
        /// a single address property.
        /// </summary>
        public string HttpSrvIn_IPAddress { get; set; }
        public string HttpSrvIn_Port { get; set; }
        public string HttpSrvOut_Address { get; set; }
        public string SockSrvIn_IPAddress { get; set; }
        public string SockSrvIn_Port { get; set; }
        public string SockSrvOut_IPAddress { get; set; }
        public string SockSrvOut_Port { get; set; }
        public string RunOnServer { get; set; }
        public string NFeDocTom { get; set; }
        public string NFeDocTer { get; set; }
        public string CFeSatDoc { get; set; }
        public string CFeSatEvt { get; set; }
        public string EventIfDocHasXML { get; set; }
        public string DocOutOnlyValid { get; set; }
        /// <summary>
        /// DocOutQuarHours holds a count of hours as text, so the reader must convert it before
        /// using it in any time arithmetic.
        /// </summary>
        public string DocOutQuarHours { get; set; }
        public string DocInXmlJurVal { get; set; }
        public string DocInNoValDown { get; set; }
        public string DocInValdQuery { get; set; }
        public string DocInTagValue { get; set; }
        public string DocInTagReplc { get; set; }
        /// <summary>
        /// The Xml and Pdf outputs have only a File property, whereas Conemb and NotFis each pair a
        /// File property with a Name property.
        /// </summary>
        public string DocOutFisXmlFile { get; set; }
        public string DocOutFisPdfFile { get; set; }
        public string DocOutConembFile { get; set; }
        public string DocOutConembName { get; set; }
        public string DocOutNotFisFile { get; set; }
        public string DocOutNotFisName { get; set; }
    }
}
