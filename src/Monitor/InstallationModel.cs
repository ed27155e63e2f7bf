/*
 * Holds eight string properties for one installation record and has no logic, so any parsing or
 * validation of these values is left to callers.
 */
namespace Monitor
{
    public class InstallationModel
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
}
