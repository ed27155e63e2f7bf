using System;

namespace Monitor
{
    /// <summary>
    /// Progress data raised while scanning a filial; the NSU fields report first, last loaded and
    /// highest available sequence numbers.
    /// </summary>
    public class EventStatusProcessEventArgs : EventArgs
    {
        public Filial ScanFilial { get; set; }
        public String ScanType { get; set; }
        public clsReturn ScanReturn { get; set; }
        public Int32 NSU_FirstOne { get; set; }
        public Int32 NSU_LastLoad { get; set; }
        public Int32 NSU_MaxInGov { get; set; }
        public bool Starting { get; set; }
    }
}
