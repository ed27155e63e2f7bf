/*
 * Plain data holder for one installer entry: eight settable string properties and no behaviour, so
 * any of them stays null until assigned.
 */
namespace Monitor
{
    public class InstallerModel
    {
        public string ItrId { get; set; }
        public string ItrDescription { get; set; }
        public string ItrVersionInit { get; set; }
        public string ItrVersionEnd { get; set; }
        public string ItrInstallType { get; set; }
        public string ItrArguments { get; set; }
        public string ItrSetupLink { get; set; }
        public string ItrPageVersion { get; set; }
    }
}
