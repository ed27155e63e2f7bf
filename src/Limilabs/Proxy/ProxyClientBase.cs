/*
 * Shared lifecycle for the proxy clients. The constructor creates a TCP socket with 20-second send
 * and receive timeouts. Connect, or BeginConnect followed by EndConnect, connects that socket to
 * the proxy, and the subclass's SendConnectionCommand then runs the protocol handshake on it. The
 * connected socket is then handed to the caller. After that hand-off the client holds no socket,
 * so its timeout properties throw ObjectDisposedException and Dispose does nothing.
 */
using System;
using System.Net.Sockets;
using Limilabs.Proxy.HttpProxy;
using Limilabs.Proxy.Infrastructure;

namespace Limilabs.Proxy
{
    internal abstract class ProxyClientBase : IDisposable
    {
        private Socket _socket;
        private readonly string _proxyHost;
        private readonly int _proxyPort;

        public TimeSpan ReceiveTimeout
        {
            get
            {
                CheckIfDisposed();
                return TimeSpan.FromMilliseconds(_socket.ReceiveTimeout);
            }

            set
            {
                CheckIfDisposed();
                // Timeouts are stored in whole milliseconds; the cast truncates any fraction.
                _socket.ReceiveTimeout = (int) value.TotalMilliseconds;
            }
        }

        public TimeSpan SendTimeout
        {
            get
            {
                CheckIfDisposed();
                return TimeSpan.FromMilliseconds(_socket.SendTimeout);
            }

            set
            {
                CheckIfDisposed();
                _socket.SendTimeout = (int) value.TotalMilliseconds;
            }
        }

        protected ProxyClientBase(AddressFamily addressFamily, string proxyHost, int proxyPort)
        {
            Validate.HostAndPort(proxyHost, proxyPort);

            _proxyHost = proxyHost;
            _proxyPort = proxyPort;

            _socket = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);

            SendTimeout = TimeSpan.FromSeconds(20);
            ReceiveTimeout = TimeSpan.FromSeconds(20);
        }

        public Socket Connect(string destinationHost, int destinationPort)
        {
            Validate.HostAndPort(destinationHost, destinationPort);

            // The command is sent only after the TCP connection to the proxy succeeds; if either
            // step throws, the socket stays with this client and Dispose closes it.
            _socket.Connect(_proxyHost, _proxyPort);

            SendConnectionCommand(_socket, destinationHost, destinationPort);

            return DetachSocket();
        }

        public IAsyncResult BeginConnect(string destinationHost, int destinationPort, AsyncCallback asyncCallback)
        {
            Validate.HostAndPort(destinationHost, destinationPort);

            return _socket.BeginConnect(_proxyHost, _proxyPort, asyncCallback, new ProxyConnectionState(destinationHost, destinationPort));
        }

        public Socket EndConnect(IAsyncResult result)
        {
            // Needs the result of BeginConnect on this client, because its AsyncState is cast to
            // ProxyConnectionState.
            _socket.EndConnect(result);

            var state = (ProxyConnectionState) result.AsyncState;

            SendConnectionCommand(_socket, state.DestinationHost, state.DestinationPort);

            return DetachSocket();
        }

        /// <summary>
        /// Clearing the field transfers ownership, so Dispose will no longer close the socket
        /// returned here.
        /// </summary>
        private Socket DetachSocket()
        {
            Socket socket = _socket;
            _socket = null;
            return socket;
        }

        private void CheckIfDisposed()
        {
            if  (_socket == null)
            {
                throw new ObjectDisposedException("ProxyClientBase");
            }
        }

        public abstract void SendConnectionCommand(Socket socket, string destinationHost, int destinationPort);

        public void Dispose()
        {
            if (_socket != null)
            {
                _socket.Close();
            }

            _socket = null;
        }
    }
}
