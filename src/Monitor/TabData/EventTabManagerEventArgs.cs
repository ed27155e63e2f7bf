using System;

namespace Monitor
{
    public delegate void EventTabManagerHandler(object sender, EventTabManagerEventArgs e);

    /// <summary>
    /// What a tab tells the main form: an action to open (UserAction, e.g. "CONFIG_CHANNEL" or a
    /// tab name), a progress text, or the totals of the documents it shows. Empty means the
    /// status panel is closed.
    /// </summary>
    public class EventTabManagerEventArgs : EventArgs
    {
        public string UserAction { get; set; }
        public string TaskProgress { get; set; }
        public decimal? TotalValue { get; set; }
        public int? TotalQuant { get; set; }
    }
}
