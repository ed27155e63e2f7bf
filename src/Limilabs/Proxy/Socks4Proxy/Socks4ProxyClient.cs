/*
 * SOCKS4 client. On the socket already connected to the proxy, it writes a CONNECT request
 * carrying the destination and the user id, then reads the reply. It throws a ProxyException
 * unless access is granted. SendCommand is virtual, so the SOCKS4a subclass can swap the request
 * format while reusing the reply handling.
 */
using System;
using System.Net.Sockets;
using Limilabs.Proxy.Exceptions;
using Limilabs.Proxy.Socks4Proxy.Constants;

namespace Limilabs.Proxy.Socks4Proxy
{
    internal class Socks4ProxyClient : ProxyClientBase, IProxyClient, IDisposable
    {
        /// <summary>
        /// Empty by default, so the request carries only the zero terminator for the id;
        /// SetCredentials replaces it.
        /// </summary>
        private string _proxyUserId = "";

        public Socks4ProxyClient(AddressFamily addressFamily, string proxyHost) : this(addressFamily, proxyHost, 1080)
        {
        }

        public Socks4ProxyClient(AddressFamily addressFamily, string proxyHost, int proxyPort) : base(addressFamily, proxyHost, proxyPort)
        {
        }

        public override void SendConnectionCommand(Socket socket, string destinationHost, int destinationPort)
        {
            // Passing false leaves the socket owned by the caller, so it stays open for the
            // tunnelled connection.
            var networkStream = new NetworkStream(socket, false);
            ConnectToDestination(networkStream, destinationHost, destinationPort);
        }

        private void ConnectToDestination(NetworkStream stream, string destinationHost, int destinationPort)
        {
            SendCommand(stream, Socks4Cmd.CONNECT, destinationHost, destinationPort, _proxyUserId);

            CommandResponse response = CommandResponse.Read(stream);

            if (response.ReplyCode != Socks4CmdReply.GRANTED)
            {
                HandleProxyCommandError(response);
            }
        }

        internal virtual void SendCommand(NetworkStream stream, Socks4Cmd command, string destinationHost, int destinationPort, string userId)
        {
            var request = new CommandRequest(command, destinationHost, destinationPort, userId);
            request.Write(stream);
        }

        private static void HandleProxyCommandError(CommandResponse response)
        {
            // The address and port are appended exactly as the proxy's reply reported them.
            throw new ProxyException("{0}. Proxy reported the host as {1} port {2}.",
                response.GetErrorMessage(),
                response.Address,
                response.Port);
        }

        public void SetCredentials(string proxyUserId)
        {
            if (proxyUserId == null) throw new ArgumentNullException("proxyUserId");

            _proxyUserId = proxyUserId;
        }
    }
}
