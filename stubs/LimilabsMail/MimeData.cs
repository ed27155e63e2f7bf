// Stand-in for the Limilabs.Mail.MIME namespace of the Mail.dll e-mail library (MimeData, an
// attachment), which no package registry serves. Only what the program uses is here.
using System.IO;

namespace Limilabs.Mail.MIME
{
    /// <summary>A file carried by a message: its name and its decoded bytes.</summary>
    public class MimeData
    {
        internal MimeData(string fileName, byte[] data, string contentType)
        {
            FileName = fileName;
            Data = data ?? new byte[0];
            ContentType = contentType;
        }

        /// <summary>The attachment's file name (null when the part names none).</summary>
        public string FileName { get; set; }

        internal byte[] Data { get; }

        internal string ContentType { get; }

        /// <summary>A new stream over the decoded bytes, positioned at the start.</summary>
        public MemoryStream GetMemoryStream()
        {
            return new MemoryStream(Data, 0, Data.Length, false, true);
        }
    }
}
