/*
 * Holds thirteen string settings as auto-implemented properties, each with a public getter and
 * setter and no logic of its own.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace srv.fiscal.io
{
    /// <summary>
    /// With no declared constructor, a new instance has every property set to null until a caller
    /// assigns it.
    /// </summary>
    public class MarketCoreFeatures
    {
        public string mktcorefeatureutauditspedfiscal { get; set; }

        public string mtkcorefeatureutdesacordocte { get; set; }

        public string mtkcorefeatureutautoimportemail { get; set; }

        public string mtkcorefeatureutautoexportpasta { get; set; }

        public string mtkcorefeatureutautoesportemail { get; set; }

        public string mktcorefeatureutautoexportapi { get; set; }

        public string mktcorefeatureutautoconnect { get; set; }

        public string mktcorefeatureutreportsexportacao { get; set; }

        public string mktcorefeatureutreportsadv { get; set; }

        public string mktcorefeatureutdownloadnfecommanif { get; set; }

        public string mktcorefeatureutdownloadnfesemmanif { get; set; }

        public string mktcorefeatureutdownloadnfecommanifauto { get; set; }

        /// <summary>
        /// Values are stored exactly as given, with no validation or conversion to other types.
        /// </summary>
        public string mktcorefeatureutdownloadnfesemmanifauto { get; set; }
    }
}
