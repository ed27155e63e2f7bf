/*
 * Builds a SOCKS5 request: version 5, command, a reserved zero, address type, address and
 * big-endian port. The constructor classifies the destination first, because the address bytes
 * depend on it. A literal IPv4 or IPv6 address is sent as raw bytes; anything else is sent as a
 * length-prefixed name for the proxy to resolve.
 */
using System;
using Limilabs.Proxy.Socks5Proxy.Constants;
using System.IO;
using System.Net;
using System.Text;

namespace Limilabs.Proxy.Socks5Proxy
{
    internal class CommandRequest
    {
        private readonly Socks5Cmd _command;
        private readonly Socks5AddrType _addressType;
        private readonly byte[] _destHostBytes;
        private readonly byte[] _destPortBytes;
        
        public CommandRequest(Socks5Cmd command, string destinationHost, int destinationPort)
        {
            _command = command;
            _addressType = GetDestinationAddressType(destinationHost);
            _destHostBytes = GetDestinationAddressBytes(destinationHost);
            _destPortBytes = GetDestinationPortBytes(destinationPort);
        }

        public void Write(Stream stream)
        {
            // Four header bytes, the address and two port bytes: 10 in total for IPv4, 22 for
            // IPv6, and 4 + 10 + 2 = 16 for a name like "mail.test".
            var cmdBytes = new byte[4 + _destHostBytes.Length + 2];

            cmdBytes[0] = 5; //version
            cmdBytes[1] = (byte)_command;
            cmdBytes[2] = 0; //reserved
            cmdBytes[3] = (byte)_addressType;
            _destHostBytes.CopyTo(cmdBytes, 4);
            _destPortBytes.CopyTo(cmdBytes, 4 + _destHostBytes.Length);

            stream.Write(cmdBytes, 0, cmdBytes.Length);
        }

        private static Socks5AddrType GetDestinationAddressType(string host)
        {
            IPAddress ipAddr;
            var isValidIpAddress = IPAddress.TryParse(host, out ipAddr);

            if (!isValidIpAddress)
            {
                // Any string that does not parse as an address is sent as a domain name.
                return Socks5AddrType.ADDRTYPE_DOMAIN_NAME;
            }

            switch (ipAddr.AddressFamily)
            {
                case System.Net.Sockets.AddressFamily.InterNetwork:
                    return Socks5AddrType.ADDRTYPE_IPV4;
                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                    return Socks5AddrType.ADDRTYPE_IPV6;
                default:
                    // Other address families are rejected here, before anything is written.
                    throw new Exceptions.ProxyException("The host address {0} of type '{1}' is not a supported address type. The supported types are InterNetwork and InterNetworkV6.", host, ipAddr.AddressFamily);
            }
        }

        private byte[] GetDestinationAddressBytes(string host)
        {
            switch (_addressType)
            {
                case Socks5AddrType.ADDRTYPE_IPV4:
                case Socks5AddrType.ADDRTYPE_IPV6:
                    return IPAddress.Parse(host).GetAddressBytes();
                case Socks5AddrType.ADDRTYPE_DOMAIN_NAME:
                    // A length byte, then the characters; a name longer than 255 characters makes
                    // Convert.ToByte throw OverflowException.
                    var hostBytes = new byte[host.Length+1];
                    hostBytes[0] = Convert.ToByte(host.Length);
                    Encoding.Default.GetBytes(host).CopyTo(hostBytes, 1);
                    return hostBytes;
                default:
                    return null;
            }
        }

        private static byte[] GetDestinationPortBytes(int value)
        {
            var ret = new byte[2];
            // Port 443 gives 1 and 187.
            ret[0] = Convert.ToByte(value/256);
            ret[1] = Convert.ToByte(value%256);
            return ret;
        }
    }
}
