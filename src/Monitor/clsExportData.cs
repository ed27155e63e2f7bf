namespace Monitor
{
    /// <summary>
    /// Which screen asks frmDynFolder for a folder: a channel's output folder or FTP folder, or an
    /// export of the main form.
    /// </summary>
    public enum enExportScreen
    {
        FolderOut,
        FtpOut,
        ALL,
        NOTIFS,
        CONEMB
    }

    /// <summary>
    /// What frmDynFolder gives back: the folder, with its dynamic levels (#CNPJ#, #ANO#, ...).
    /// </summary>
    public class clsExportData
    {
        public string DFeFolder { get; set; }
        /// <summary>The screen that asked: for the main form's export, what clsExportService writes.</summary>
        public enExportScreen Screen { get; set; }
    }
}
