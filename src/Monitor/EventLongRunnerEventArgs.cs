using System;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Progress of a long-running service (printing, exporting, sending): a full result, or else a
    /// plain message; with neither, the caller clears its status.
    /// </summary>
    public delegate void EventLongRunnerHandler(object sender, EventLongRunnerEventArgs e);

    public class EventLongRunnerEventArgs : EventArgs
    {
        public clsReturn ReturnFunc { get; set; }
        public string RetMessage { get; set; }
    }
}
