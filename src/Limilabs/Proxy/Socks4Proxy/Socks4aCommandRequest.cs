/*
 * Builds a SOCKS4a request, which sends the destination name to the proxy for resolution instead
 * of an address looked up locally.
 */
using System;
using System.IO;
using System.Text;
using Limilabs.Proxy.Socks4Proxy.Constants;

namespace Limilabs.Proxy.Socks4Proxy
{
    internal class Socks4aCommandRequest
    {
        private readonly Socks4Cmd _command;
        private readonly byte[] _destIp;
        private readonly byte[] _destPort;
        private readonly byte[] _userIdBytes;
        private readonly byte[] _hostBytes;

        public Socks4aCommandRequest(Socks4Cmd command, string destinationHost, int destinationPort, string userId)
        {
            _command = command;

            _destIp = new byte[4];
            _destIp[3] = 1;
            _destPort = GetDestinationPortBytes(destinationPort);
            // Both strings use the system default code page.
            _userIdBytes = Encoding.Default.GetBytes(userId);
            _hostBytes = Encoding.Default.GetBytes(destinationHost);
        }

        public void Write(Stream stream)
        {
            // Ten fixed bytes: the nine of SOCKS4 plus the host's terminator. For example, user
            // "u" and host "h.test" give 10 + 1 + 6 = 17 bytes.
            var cmdBytes = new byte[10 + _userIdBytes.Length + _hostBytes.Length];

            cmdBytes[0] = 4; //version
            cmdBytes[1] = (byte) _command;
            _destPort.CopyTo(cmdBytes, 2);
            _destIp.CopyTo(cmdBytes, 4);
            _userIdBytes.CopyTo(cmdBytes, 8);
            cmdBytes[8 + _userIdBytes.Length] = 0; // null-terminate userid
            _hostBytes.CopyTo(cmdBytes, 9 + _userIdBytes.Length);
            cmdBytes[9 + _userIdBytes.Length + _hostBytes.Length] = 0; // null-terminate host

            stream.Write(cmdBytes, 0, cmdBytes.Length);
        }

        private static byte[] GetDestinationPortBytes(int value)
        {
            var ret = new byte[2];
            ret[0] = Convert.ToByte(value/256);
            ret[1] = Convert.ToByte(value%256);
            return ret;
        }
    }
}
