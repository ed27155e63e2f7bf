/*
 * Builds the SOCKS4 request: version 4, command byte, big-endian port, four address bytes, the
 * user id and a zero terminator. The constructor converts the destination to an IPv4 address,
 * resolving names through local DNS. A host with no IPv4 address therefore fails before anything
 * is written.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Limilabs.Proxy.Exceptions;
using Limilabs.Proxy.Socks4Proxy.Constants;

namespace Limilabs.Proxy.Socks4Proxy
{
    internal class CommandRequest
    {
        private readonly Socks4Cmd _command;
        private readonly byte[] _destIp;
        private readonly byte[] _destPort;
        private readonly byte[] _userIdBytes;

        public CommandRequest(Socks4Cmd command, string destinationHost, int destinationPort, string userId)
        {
            _command = command;

            _destIp = GetIPAddressBytes(destinationHost);
            _destPort = GetDestinationPortBytes(destinationPort);
            // Encoded with the system default code page.
            _userIdBytes = Encoding.Default.GetBytes(userId);
        }

        public void Write(Stream stream)
        {
            // Nine fixed bytes (version, command, two port bytes, four address bytes, terminator)
            // plus the user id; an empty id gives 9 bytes.
            var cmdBytes = new byte[9 + _userIdBytes.Length];

            cmdBytes[0] = 4; //version
            cmdBytes[1] = (byte) _command;
            _destPort.CopyTo(cmdBytes, 2);
            _destIp.CopyTo(cmdBytes, 4);
            _userIdBytes.CopyTo(cmdBytes, 8);
            cmdBytes[8 + _userIdBytes.Length] = 0; // null-terminate userid

            stream.Write(cmdBytes, 0, cmdBytes.Length);
        }

        private static byte[] GetIPAddressBytes(string destinationHost)
        {
            IPAddress ipAddr;

            if (!IPAddress.TryParse(destinationHost, out ipAddr))
            {
                // Names are resolved locally, and the first IPv4 address returned is used.
                ipAddr = Array.Find(Dns.GetHostEntry(destinationHost).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
            }

            // The request has room for an IPv4 address only.
            if (ipAddr == null || ipAddr.AddressFamily != AddressFamily.InterNetwork)
                throw new ProxyException("SOCKS4 carries IPv4 addresses only; " + destinationHost + " has none.");

            return ipAddr.GetAddressBytes();
        }

        private static byte[] GetDestinationPortBytes(int value)
        {
            var ret = new byte[2];
            // Port 8080 gives 31 and 144; a value above 65535 makes the high byte exceed 255, and
            // Convert.ToByte throws OverflowException.
            ret[0] = Convert.ToByte(value/256);
            ret[1] = Convert.ToByte(value%256);
            return ret;
        }
    }
}
