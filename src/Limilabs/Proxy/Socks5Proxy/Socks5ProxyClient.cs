/*
 * Opens a SOCKS5 tunnel over a socket that is already connected to the proxy. First it writes the
 * method offer and reads which method the proxy chose. Then it runs the username/password exchange
 * if the proxy asked for it, and last it sends CONNECT and checks the reply code. SetCredentials
 * must be called before the handshake whenever the proxy may demand a login, because Authenticate
 * reads the two fields it sets.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Limilabs.Proxy.Exceptions;
using Limilabs.Proxy.Socks5Proxy.Constants;

namespace Limilabs.Proxy.Socks5Proxy
{
    /// <summary>
    /// Performs the SOCKS5 CONNECT handshake: method negotiation, the username/password
    /// sub-negotiation when the proxy asks for it, then the connect command.
    /// </summary>
    internal class Socks5ProxyClient : ProxyClientBase, IProxyClient, IDisposable
    {
        private string _proxyUser;
        private string _proxyPassword;

        /// <summary>
        /// Uses 1080, the standard SOCKS port, when none is given.
        /// </summary>
        public Socks5ProxyClient(AddressFamily addressFamily, string proxyHost) : this(addressFamily, proxyHost, 1080)
        {
        }

        public Socks5ProxyClient(AddressFamily addressFamily, string proxyHost, int proxyPort) : base(addressFamily, proxyHost, proxyPort)
        {
        }

        public override void SendConnectionCommand(Socket socket, string destinationHost, int destinationPort)
        {
            // Passing false means the stream does not own the socket, so the socket stays open for
            // the caller after the handshake.
            var networkStream = new NetworkStream(socket, false);

            new NegotiateAuthRequest().Write(networkStream);
            var negotiation = NegotiateAuthResponse.Read(networkStream);

            // Any choice other than these two methods, including GSSAPI and NO_ACCEPTABLE_METHODS,
            // ends the handshake with an exception.
            switch (negotiation.AcceptedMethod)
            {
                case Socks5AuthMethod.NO_AUTHENTICATION_REQUIRED:
                    break;
                case Socks5AuthMethod.USERNAME_PASSWORD:
                    Authenticate(networkStream);
                    break;
                default:
                    throw new ProxyException("The proxy accepted none of the offered authentication methods.");
            }

            // CONNECT is sent only after authentication has succeeded, because the proxy does not
            // take commands before that.
            new CommandRequest(Socks5Cmd.CONNECT, destinationHost, destinationPort).Write(networkStream);
            var response = CommandResponse.Read(networkStream);

            // On any reply code other than SUCCEEDED, the exception carries the reply's error text
            // and the address the proxy echoed back.
            if (response.ReplyCode != Socks5CmdReply.SUCCEEDED)
            {
                throw new ProxyException("{0}. Proxy reported the host as {1} port {2}.",
                    response.GetErrorMessage(),
                    response.GetAddress(),
                    response.Port);
            }
        }

        /// <summary>
        /// Username/password sub-negotiation: version 1, then the user and the password, each
        /// preceded by its length byte.
        /// </summary>
        private void Authenticate(Stream stream)
        {
            // Both fields stay null until SetCredentials has been called.
            if (_proxyUser == null || _proxyPassword == null)
            {
                throw new ProxyException("The proxy requires a user name and a password.");
            }

            var userBytes = Encoding.Default.GetBytes(_proxyUser);
            var passwordBytes = Encoding.Default.GetBytes(_proxyPassword);
            // The buffer holds the version byte, two length bytes and both values. For example,
            // user "ab" and password "xyz" give 3+2+3 = 8 bytes: 1, 2, 'a', 'b', 3, 'x', 'y', 'z'.
            var request = new byte[3 + userBytes.Length + passwordBytes.Length];

            request[0] = 1; // sub-negotiation version
            // Each length must fit in one byte; a value longer than 255 encoded bytes makes
            // Convert.ToByte throw an OverflowException.
            request[1] = Convert.ToByte(userBytes.Length);
            userBytes.CopyTo(request, 2);
            request[2 + userBytes.Length] = Convert.ToByte(passwordBytes.Length);
            passwordBytes.CopyTo(request, 3 + userBytes.Length);
            stream.Write(request, 0, request.Length);

            // The handshake stops here if the proxy rejects the login.
            if (!BoolResponse.Read(stream).Success)
            {
                throw new ProxyException("The proxy refused the user name and password.");
            }
        }

        /// <summary>
        /// Both values must be non-null, but either may be empty.
        /// </summary>
        public void SetCredentials(string proxyUser, string proxyPassword)
        {
            if (proxyUser == null) throw new ArgumentNullException("proxyUser");
            if (proxyPassword == null) throw new ArgumentNullException("proxyPassword");

            _proxyUser = proxyUser;
            _proxyPassword = proxyPassword;
        }
    }
}
