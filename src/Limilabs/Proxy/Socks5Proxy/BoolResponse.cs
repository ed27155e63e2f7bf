/*
 * Reads a two-byte reply and reports success only when the second byte is zero; the first byte is
 * skipped.
 */
using System.IO;

namespace Limilabs.Proxy.Socks5Proxy
{
    internal class BoolResponse
    {
        public bool Success { get; private set; }

        public static BoolResponse Read(Stream stream)
        {
            var response = new BoolResponse();

            stream.ReadByte(); //version
            response.Success = stream.ReadByte () == 0;

            return response;
        }
    }
}
