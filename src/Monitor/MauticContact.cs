/*
 * Holds a contact's fields, the raw JSON object behind them and the search type recorded with it.
 */
using System;
using System.Management;
using FluentFTP;

namespace Monitor
{
    public class MauticContact
    {
        /// <summary>
        /// Members start at 1, so an unset SearchType holds 0, which matches no named member.
        /// </summary>
        public enum enSearchType { ByIpAddress = 1, ByMauticID = 2, ByEmail = 3, BySerialNumber = 4 }

        public string id { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
		public string position { get; set; }
		public string company { get; set; }
		public string contact_business { get; set; }
        public string monitor_first_access { get; set; }
        public string monitor_serial_number { get; set; }
        public string DateModified { get; set; }
        /// <summary>
        /// Typed as Object, so readers must cast it back to the type that was stored.
        /// </summary>
        public Object MauticJson { get; set; }
        public enSearchType SearchType { get; set; }
    }
}
