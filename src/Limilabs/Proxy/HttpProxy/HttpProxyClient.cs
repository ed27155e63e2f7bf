/*
 * Opens a tunnel through an HTTP proxy by sending a CONNECT request on a socket already connected
 * to the proxy. If SetCredentials was called beforehand, the request also carries a Basic
 * Proxy-Authorization header. The reply headers are read line by line up to the blank line and
 * parsed by HttpResponse. Any status other than OK is raised as a ProxyException that includes the
 * proxy's reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Limilabs.Proxy.Exceptions;

namespace Limilabs.Proxy.HttpProxy
{
    internal class HttpProxyClient : ProxyClientBase, IProxyClient, IDisposable
    {
        /// <summary>
        /// The pattern ends with a single CRLF; the WriteLine in SendConnectionCommand appends the
        /// second, producing the blank line that ends the request headers.
        /// </summary>
        private const string _proxyConnectCommand = "CONNECT {0}:{1} HTTP/1.0\r\nHost: {0}:{1}\r\n";
        private const string _proxyAuthenticateHeader = "Proxy-Authorization: Basic {0}\r\n";

        private string _proxyUser;
        private string _proxyPassword;

        public HttpProxyClient(AddressFamily addressFamily, string proxyHost) : this(addressFamily, proxyHost, 8080)
        {
        }

        public HttpProxyClient(AddressFamily addressFamily, string proxyHost, int proxyPort) : base(addressFamily, proxyHost, proxyPort)
        {
        }

        public override void SendConnectionCommand(Socket socket, string destinationHost, int destinationPort)
        {
            // Passing false leaves ownership of the socket with the caller, so the socket stays
            // open for the tunnelled traffic after this method returns.
            var networkStream = new NetworkStream(socket, false);
            var writer = new StreamWriter(networkStream);

            writer.NewLine = "\r\n";

            string connectCommand = CreateConnectionCommand(destinationHost, destinationPort);
            writer.WriteLine(connectCommand);
            writer.Flush();

            var responseLines = new List<string>();

            string line;

            // Stops at the empty line after the headers, or at end of stream where ReadLine
            // returns null; the terminating blank line is not added to the list.
            while (!string.IsNullOrEmpty(line = ReadLine(networkStream)))
            {
                responseLines.Add(line);
            }

            var response = HttpResponse.Parse(responseLines);

            if (response.Code != HttpResponseCode.OK)
            {
                throw new ProxyException(GetErrorMessage(response));
            }
        }

        // Reads one byte at a time so no bytes after the headers are taken from the socket.
        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n') break;
                bytes.Add((byte) b);
            }
            // Null signals end of stream with nothing read; a last line without a newline is still
            // returned.
            if (b == -1 && bytes.Count == 0) return null;
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r') bytes.RemoveAt(bytes.Count - 1);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private string CreateConnectionCommand(string host, int port)
        {
            if (AreCredentialsSet())
            {
                // Basic scheme: "user:password" encoded with the system default code page, then
                // Base64; user "a" and password "b" give "a:b", which becomes "YTpi".
                var credentials = Convert.ToBase64String(Encoding.Default.GetBytes(string.Format("{0}:{1}", _proxyUser, _proxyPassword)));
                // The header pattern is filled first and appended to the CONNECT pattern, and the
                // combined text is then formatted with host and port.
                return string.Format (_proxyConnectCommand + string.Format(_proxyAuthenticateHeader, credentials), host, port);
            }
            return string.Format(_proxyConnectCommand, host, port);            
        }

        private bool AreCredentialsSet()
        {
            return _proxyUser != null && _proxyPassword != null;
        }

        private static string GetErrorMessage(HttpResponse response)
        {
            switch (response.Code)
            {
                case HttpResponseCode.None:
                    return string.Format("Proxy failed to return a recognized HTTP response code.\r\n{0}", response);
                case HttpResponseCode.BadGateway:
                    return string.Format("Proxy responded with a {0} code - {1}. If you are connecting to a Microsoft ISA destination please refer to knowledge based article Q283284 for more information.\r\n{2}", response.Code, response.Text, response);
                default:
                    return string.Format("Proxy responded with a {0} code - {1}.\r\n{2}", (int) response.Code, response.Text, response);
            }
        }

        public void SetCredentials(string proxyUser, string proxyPassword)
        {
            if (proxyUser == null) throw new ArgumentNullException("proxyUser");
            if (proxyPassword == null) throw new ArgumentNullException("proxyPassword");

            _proxyUser = proxyUser;
            _proxyPassword = proxyPassword;
        }
    }
}
