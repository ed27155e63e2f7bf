using System.ComponentModel.DataAnnotations;

namespace data.fiscal.io
{
    /// <summary>
    /// A marketing piece of the vendor (a banner over the tabs, a pop-up or a tray notice), as the
    /// vendor's marketing service sends it and as it is kept in the MktBanner table. Every column
    /// is a string; the last three hold what this installation did with the piece.
    /// </summary>
    public class MktBanner
    {
        [Key]
        public string mbBannerId { get; set; }
        /// <summary>Where it is shown: "BANNER", "POPUP" or "NOTIFY".</summary>
        public string mbLocal { get; set; }
        /// <summary>Title and message; {PLAN}, {REAL} and {PERC} take the figures of mbMeasureExtId's balance.</summary>
        public string mbTitle { get; set; }
        public string mbMessage { get; set; }
        public string mbMeasureExtId { get; set; }
        /// <summary>Address of the picture; the picture itself is kept in DocBinary when synchronised.</summary>
        public string mbImage { get; set; }
        public string mbBackColor { get; set; }
        /// <summary>"LINK-ACTION", "WIN-ACTION", "POPUP-ACTION", "INFO-ACTION" or "MONITOR:" + a command of the monitor.</summary>
        public string mbActionType { get; set; }
        public string mbRedirectLink { get; set; }
        /// <summary>The pop-up a "POPUP-ACTION" opens.</summary>
        public string mbPopupBannerId { get; set; }
        /// <summary>The feature (FeatExtId) a "WIN-ACTION" offers.</summary>
        public string mbFeatureAction { get; set; }
        public string mbButtonText { get; set; }
        public string mbButtonColor { get; set; }
        /// <summary>Address of the button's icon, kept in DocBinary like the picture.</summary>
        public string mbButtonIcon { get; set; }
        /// <summary>Days until the piece comes back after a close or an action (1 when empty).</summary>
        public string mbNextAppear { get; set; }
        /// <summary>Days until it comes back after "não mostrar novamente" (60 when empty).</summary>
        public string mbHideAppear { get; set; }
        /// <summary>"N" hides the pop-up's close button and "não mostrar novamente" link.</summary>
        public string mbShowDismiss { get; set; }
        /// <summary>"LOCKED" keeps the piece from being shown.</summary>
        public string mbStatus { get; set; }
        /// <summary>First and last day it may be shown (yyyy-MM-dd), open when empty.</summary>
        public string mbBeginDate { get; set; }
        public string mbEndDate { get; set; }
        /// <summary>Lower numbers are offered first.</summary>
        public string mbPriority { get; set; }
        public string mbLastShow { get; set; }
        public string mbNextShow { get; set; }
        public string mbDataSync { get; set; }
    }
}
