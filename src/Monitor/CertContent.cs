using System.ComponentModel.DataAnnotations;
using System.IO;

namespace Monitor
{
    /// <summary>
    /// A certificate file (PFX) kept in the database, by its serial number, with its password
    /// encrypted by clsSecurity and its holder. Content, the file itself, is kept in the binary
    /// store (DocBinary) by clsDataCertContent, not in a column (a field, not a property).
    /// </summary>
    public class CertContent
    {
        [Key]
        public string Serial { get; set; }
        public string Password { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string Titular { get; set; }

        public MemoryStream Content;
    }
}
