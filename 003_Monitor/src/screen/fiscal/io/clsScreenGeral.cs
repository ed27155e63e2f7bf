using System.Threading.Tasks;
using System.Windows.Forms;

namespace screen.fiscal.io
{
    /// <summary>
    /// What the screens share. The main form registers here how a permanent marketing pop-up is
    /// shown and how a banner's monitor command is run, so that screens which don't know the main
    /// form can ask for either.
    /// </summary>
    public static class clsScreenGeral
    {
        public delegate Task MktBannerPopupShowHandler(Form pOwner, string pBannerId);
        public delegate Task MktBannerMonitorCommandHandler(Form pOwner, string pCommand);

        private static MktBannerPopupShowHandler _MktBannerPopupShowHandler;
        private static MktBannerMonitorCommandHandler _MktBannerMonitorCommandHandler;

        public static void funcSetMktBannerPopupShowHandler(MktBannerPopupShowHandler pHandler)
        {
            _MktBannerPopupShowHandler = pHandler;
        }

        public static void funcSetMktBannerMonitorCommandHandler(MktBannerMonitorCommandHandler pHandler)
        {
            _MktBannerMonitorCommandHandler = pHandler;
        }

        /// <summary>Shows the banner's pop-up through the registered handler; nothing happens before one is registered.</summary>
        public static async Task funcShowMktBannerPopupAsync(Form pOwner, string pBannerId)
        {
            MktBannerPopupShowHandler varHandler = _MktBannerPopupShowHandler;
            if (varHandler != null)
            {
                await varHandler(pOwner, pBannerId);
            }
        }

        /// <summary>Runs a banner's monitor command (e.g. "OPEN_TABINVOICE") through the registered handler.</summary>
        public static async Task funcRunMktBannerMonitorCommandAsync(Form pOwner, string pCommand)
        {
            MktBannerMonitorCommandHandler varHandler = _MktBannerMonitorCommandHandler;
            if (varHandler != null)
            {
                await varHandler(pOwner, pCommand);
            }
        }
    }
}
