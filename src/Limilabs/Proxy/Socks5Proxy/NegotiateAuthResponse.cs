/*
 * Reads the two-byte reply to the greeting: the version is skipped, and the second byte, cast
 * without checking, is the method the proxy selected.
 */
using System.IO;
using Limilabs.Proxy.Socks5Proxy.Constants;

namespace Limilabs.Proxy.Socks5Proxy
{
    internal class NegotiateAuthResponse
    {
        public Socks5AuthMethod AcceptedMethod { get; private set; }

        public static NegotiateAuthResponse Read(Stream stream)
        {
            var response = new NegotiateAuthResponse();

            stream.ReadByte(); // Version
            response.AcceptedMethod = (Socks5AuthMethod) stream.ReadByte ();
            
            return response;
        }
    }
}
