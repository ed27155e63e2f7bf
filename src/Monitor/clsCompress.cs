/*
 * Turns text into GZip-compressed Base64 and back, and tells from a file name's ending whether it
 * is an archive. funcZipTextToString and funcUnzipText form a round trip, so a string zipped by
 * one comes back unchanged from the other.
 */
using System;
using System.Linq;

namespace Monitor
{
    public class clsCompress
    {
        public static string funcUnzipText(string pText)
        {
            try
            {
                // A null pText throws here. Text that is not Base64 makes FromBase64CharArray
                // throw FormatException, and valid Base64 that is not GZip data fails when it is
                // read.
                char[] arrText = pText.ToCharArray();

                System.IO.MemoryStream zippedStream = new System.IO.MemoryStream(Convert.FromBase64CharArray(arrText, 0, arrText.Length));
                System.IO.Compression.GZipStream s = new System.IO.Compression.GZipStream(zippedStream, System.IO.Compression.CompressionMode.Decompress);
                System.IO.StreamReader reader = new System.IO.StreamReader(s);
                string unzippedString = reader.ReadToEnd();
                reader.Close();
                return unzippedString;
            }
            catch (Exception ex)
            {
                // Rethrows the same exception with its stack unchanged, so callers see the
                // original error.
                throw;
            }
        }

        /// <summary>
        /// Compresses the text's UTF-8 bytes with GZip and returns them as Base64, the form
        /// funcUnzipText reads.
        /// </summary>
        public static string funcZipTextToString(string pText)
        {
            try
            {

                byte[] arrData = System.Text.Encoding.UTF8.GetBytes(pText);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress);
                zip.Write(arrData, 0, arrData.Length);
                // Closing the GZip stream writes its trailer, so reading ms before this gives
                // incomplete data. ToArray still works on the closed MemoryStream.
                zip.Close();
                String compressedString = Convert.ToBase64String(ms.ToArray());
                ms.Close();
                zip.Dispose();
                ms.Dispose();
                return compressedString;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static bool funcIsCompact (string pFileName)
        {
            // Matches only the ending letters, ignoring case: "data.Zip" returns true and
            // "data.gz" returns false.
            if (pFileName.ToUpper().EndsWith("ZIP")) return true;
            if (pFileName.ToUpper().EndsWith("GZIP")) return true;
            if (pFileName.ToUpper().EndsWith("TAR")) return true;
            if (pFileName.ToUpper().EndsWith("RAR")) return true;
            if (pFileName.ToUpper().EndsWith("SEVENZIP")) return true;

            return false;
        }
    }
}
