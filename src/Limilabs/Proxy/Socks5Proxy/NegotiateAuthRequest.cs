/*
 * Writes the SOCKS5 greeting: version 5, the number of offered methods, then one byte per method.
 * Two methods are offered, no authentication first and username/password second, so the message is
 * four bytes.
 */
using System.IO;
using Limilabs.Proxy.Socks5Proxy.Constants;
using System.Collections.Generic;

namespace Limilabs.Proxy.Socks5Proxy
{
    internal class NegotiateAuthRequest
    {
        private readonly List<Socks5AuthMethod> _methods = new List<Socks5AuthMethod>();

        public NegotiateAuthRequest()
        {
            _methods.Add(Socks5AuthMethod.NO_AUTHENTICATION_REQUIRED);
            _methods.Add(Socks5AuthMethod.USERNAME_PASSWORD);
        }

        public void Write(Stream stream)
        {
            stream.WriteByte(0x05);
            stream.WriteByte((byte) _methods.Count);

            foreach (var method in _methods)
            {
                stream.WriteByte((byte) method);
            }
        }
    }
}
