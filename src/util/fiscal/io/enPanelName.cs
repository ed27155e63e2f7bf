namespace util.fiscal.io
{
    /// <summary>
    /// The panels the main form shows above its tabs through a clsTaskStatus (FormName).
    /// </summary>
    public enum enPanelName
    {
        None = 0,
        StatusRep,
        Storage,
        TabMktBanner,
        MKT_BANNER_IN_CHANNEL,
        TabSqlLiteBanner,
        TabCertBannerA5D5,
        TabStorageBannerALERT,
        TabStorageBannerFULL,
        TabInvoiceIssued,
        TabInvoiceOverdue,
        frmTaskStatusMsg03,
        frmTaskStatusMsg05,
        frmTaskStatusMsg06,
        frmTaskStatusMsg07
    }
}
