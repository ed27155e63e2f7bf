/*
 * Checks small helper classes without a database or forms: document check digits, gzip and base64
 * unpacking, zipping a list of files, and the descriptions of registration codes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Monitor.Tests
{
    public class BaseClassTests
    {
        [Theory]
        [InlineData("52998224725", true)]
        [InlineData("52998224726", false)]
        [InlineData("11222333000181", true)]
        [InlineData("11.222.333/0001-81", true)]
        [InlineData("11222333000182", false)]
        [InlineData("1122233300018", false)]
        public void ValidatesCpfAndCnpjCheckDigits(string document, bool valid)
        {
            // Punctuation in a document is accepted, while a changed last digit or a missing digit
            // is not.
            Assert.Equal(valid, new clsDocValidation().funcValidate(document));
        }

        [Fact]
        public void UnpacksGzipBase64DocZipAndRefusesACorruptOne()
        {
            const string xml = "<resNFe><xNome>Comércio São João</xNome></resNFe>";
            var packed = new MemoryStream();
            // The gzip stream is disposed before ToArray so its trailer is written;
            // MemoryStream.ToArray still works after the stream is closed.
            using (var gzip = new GZipStream(packed, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(xml);
                gzip.Write(bytes, 0, bytes.Length);
            }
            var docZip = Convert.ToBase64String(packed.ToArray());

            Assert.Equal(xml, clsCompress.funcUnzipText(docZip));
            // Valid base64 that is not gzip throws, and so does text that is not base64 at all.
            Assert.ThrowsAny<Exception>(() => clsCompress.funcUnzipText(Convert.ToBase64String(Encoding.ASCII.GetBytes("not gzip at all"))));
            Assert.ThrowsAny<Exception>(() => clsCompress.funcUnzipText("%%%"));
        }

        [Fact]
        public void ZipsTheExistingFilesOfTheList()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var first = Path.Combine(folder, "35200112345678000190550010000000011000000010-nfe.xml");
            var second = Path.Combine(folder, "evento.xml");
            File.WriteAllText(first, "<nfeProc/>");
            File.WriteAllText(second, "<procEventoNFe/>");

            // The missing third file is skipped instead of failing the zip.
            var zipPath = new clsZipService().funcZipContent(new[] { first, second, Path.Combine(folder, "missing.xml") }.ToList());

            // The returned path ends in the fixed archive name.
            Assert.EndsWith("doc-fiscal-io.zip", zipPath);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // Entries keep the list's order and carry only the file names, without the folder.
                Assert.Equal(new[] { Path.GetFileName(first), "evento.xml" }, zip.Entries.Select(e => e.FullName).ToArray());
                using (var reader = new StreamReader(zip.GetEntry("evento.xml").Open()))
                {
                    Assert.Equal("<procEventoNFe/>", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void DescribesRegistrationCodes()
        {
            var codes = new clsCadCodes();
            Assert.Equal("Regime Normal", codes.funcGetRegApur("3"));
            Assert.Equal("Habilitado", codes.funcGetSituacao("1"));
            Assert.Equal("Credenciado com obrigatoriedade parcial", codes.funcGetIndCredNFe("3"));
            Assert.Equal("Não credenciado para emissão da CTe-e", codes.funcGetIndCredCTe("0"));
            // An unknown code such as "01", or null, gives an empty string.
            Assert.Equal(string.Empty, codes.funcGetRegApur("01"));
            Assert.Equal(string.Empty, codes.funcGetSituacao(null));
        }
    }
}
