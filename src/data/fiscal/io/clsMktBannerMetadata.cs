using System;
using System.Text.RegularExpressions;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>
    /// What a marketing banner's fields mean to the screens: which actions can be clicked, which
    /// buttons a pop-up and a tray notice show, when a banner is locked, and the parameter keys
    /// under which its show dates and the "não mostrar novamente" flag are kept.
    /// </summary>
    public static class clsMktBannerMetadata
    {
        public const string consActionLink = "LINK-ACTION";
        public const string consActionWin = "WIN-ACTION";
        public const string consActionPopup = "POPUP-ACTION";
        public const string consActionInfo = "INFO-ACTION";
        /// <summary>An action type "MONITOR:OPEN_TABINVOICE" runs the monitor's command OPEN_TABINVOICE.</summary>
        public const string consActionMonitorPrefix = "MONITOR:";
        public const string consStatusLocked = "LOCKED";

        public static bool funcIsMonitorActionType(string pActionType)
        {
            return !clsFunction.IsEmpty(pActionType)
                && pActionType.Trim().StartsWith(consActionMonitorPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The monitor's command of a "MONITOR:" action, as the main form's commands are written
        /// (case kept); empty when the type is no monitor action or names no command.
        /// </summary>
        public static string funcNormalizeMonitorCommand(string pActionType)
        {
            if (!funcIsMonitorActionType(pActionType))
            {
                return String.Empty;
            }

            return pActionType.Trim().Substring(consActionMonitorPrefix.Length).Trim();
        }

        /// <summary>
        /// Link, sale, pop-up and monitor actions do something when clicked; "INFO-ACTION" and an
        /// empty type only inform.
        /// </summary>
        public static bool funcIsClickableAction(string pActionType)
        {
            return consActionLink.Equals(pActionType)
                || consActionWin.Equals(pActionType)
                || consActionPopup.Equals(pActionType)
                || funcIsMonitorActionType(pActionType);
        }

        public static bool funcShouldShowNotifyButton(string pActionType)
        {
            return funcIsClickableAction(pActionType);
        }

        /// <summary>The button text as sent, trimmed; empty when none was sent.</summary>
        public static string funcGetButtonText(string pButtonText)
        {
            return clsFunction.IsEmpty(pButtonText) ? String.Empty : pButtonText.Trim();
        }

        /// <summary>The action button's text: the banner's own, or one that says what the action does.</summary>
        public static string funcGetActionButtonText(MktBanner pBanner)
        {
            string varText = funcGetButtonText(pBanner?.mbButtonText);
            if (!clsFunction.IsEmpty(varText) || null == pBanner)
            {
                return varText;
            }

            if (consActionWin.Equals(pBanner.mbActionType))
            {
                return "Quero contratar";
            }

            if (funcIsMonitorActionType(pBanner.mbActionType))
            {
                return "Abrir";
            }

            return "Saiba mais";
        }

        /// <summary>
        /// The action button is shown for a clickable action; a link action also needs its link.
        /// </summary>
        public static bool funcShouldShowActionButton(MktBanner pBanner)
        {
            if (null == pBanner || !funcIsClickableAction(pBanner.mbActionType))
            {
                return false;
            }

            return !consActionLink.Equals(pBanner.mbActionType) || !clsFunction.IsEmpty(pBanner.mbRedirectLink);
        }

        /// <summary>A pop-up offers "Fechar" and "não mostrar novamente" unless its banner says "N".</summary>
        public static bool funcShouldShowPopupDismiss(MktBanner pBanner)
        {
            return null != pBanner && !"N".Equals(clsFunction.funcGetValue(pBanner.mbShowDismiss).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A banner may not be shown when the vendor locked it or today lies outside its first and
        /// last day. Example: mbEndDate "2024-01-31" locks it from 2024-02-01 on.
        /// </summary>
        public static bool funcIsMktLocked(MktBanner pBanner)
        {
            if (null == pBanner)
            {
                return true;
            }

            if (consStatusLocked.Equals(clsFunction.funcGetValue(pBanner.mbStatus).Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            DateTime varToday = DateTime.Today;
            DateTime varBegin = clsFunction.funcGetDateTime(pBanner.mbBeginDate);
            if (varBegin != DateTime.MinValue && varBegin.Date > varToday)
            {
                return true;
            }

            DateTime varEnd = clsFunction.funcGetDateTime(pBanner.mbEndDate);
            return varEnd != DateTime.MinValue && varEnd.Date < varToday;
        }

        /// <summary>
        /// The message of a tray notice on plain lines: Windows line breaks become "\n", blanks
        /// around it go and runs of empty lines shrink to one.
        /// </summary>
        public static string funcLimitNotifyMessageBody(string pMessage)
        {
            if (clsFunction.IsEmpty(pMessage))
            {
                return String.Empty;
            }

            string varBody = pMessage.Replace("\r\n", "\n").Replace('\r', '\n').Trim();
            return Regex.Replace(varBody, "\n[ \t]*(\n[ \t]*)+", "\n\n");
        }

        public static string funcGetNotShowAgainParamKey(string pBannerId)
        {
            return "BANNER-NOT-SHOW-AGAIN-" + clsFunction.funcGetValue(pBannerId).Trim();
        }

        /// <summary>
        /// Parameter keys of the banners that keep their show dates as parameters rather than in
        /// the MktBanner table (the invoice panels): e.g. "BANNER-LAST-SHOW-DATE-INVOICEALERTISSUED-0-10".
        /// </summary>
        public static string funcGetLegacyLastShowParamKey(string pBannerId)
        {
            return "BANNER-LAST-SHOW-DATE-" + clsFunction.funcGetValue(pBannerId).Trim();
        }

        public static string funcGetLegacyNextShowParamKey(string pBannerId)
        {
            return "BANNER-NEXT-SHOW-DATE-" + clsFunction.funcGetValue(pBannerId).Trim();
        }
    }
}
