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
        /// <summary>The scan's own words on its progress, shown when it has no count to show.</summary>
        public String Message { get; set; }
        /// <summary>
        /// Progress by date instead of by NSU: the first date of the span, the last date loaded
        /// and the newest date the government holds.
        /// </summary>
        public bool DatePercent { get; set; }
        public DateTime DFe_FirstOne { get; set; }
        public DateTime DFe_LastLoad { get; set; }
        public DateTime DFe_MaxInGov { get; set; }
        /// <summary>The SAT equipment's serial number a CF-e scan is reading.</summary>
        public String CFe_SatSerial { get; set; }
    }
}
