// Stand-in for the Limilabs.Client namespace of the Mail.dll e-mail library (the connection part
// shared by Imap, Pop3 and Smtp, and the certificate-check event arguments), which no package
// registry serves. The protocol work is handed to MailKit. Only what the program uses is here.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MailKit;
using MailKit.Security;

namespace Limilabs.Client
{
    /// <summary>Arguments of <see cref="ClientBase.ServerCertificateValidate"/>: set
    /// <see cref="IsValid"/> to accept or reject the server's certificate.</summary>
    public class ServerCertificateValidateEventArgs : EventArgs
    {
        public ServerCertificateValidateEventArgs(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Certificate = certificate;
            Chain = chain;
            SslPolicyErrors = sslPolicyErrors;
            IsValid = sslPolicyErrors == SslPolicyErrors.None;
        }

        public X509Certificate Certificate { get; }

        public X509Chain Chain { get; }

        public SslPolicyErrors SslPolicyErrors { get; }

        /// <summary>Starts out true only when the policy reports no error.</summary>
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// Connection handling common to the three clients.
    /// <para>Order of calls as the program makes them: optionally <c>Attach</c>/<c>AttachSSL</c>
    /// a socket opened through a proxy, then <c>Connect</c> (which reuses an attached socket
    /// instead of opening a new one), optionally <c>StartTLS</c>, then the login.</para>
    /// <para>MailKit can only do STARTTLS while it connects, so a plain connection is opened at
    /// once (TCP errors surface in <c>Connect</c>) but the protocol greeting is read only by the
    /// next call: <c>StartTLS</c> reads it and upgrades, any other call reads it and stays plain.</para>
    /// </summary>
    public abstract class ClientBase : IDisposable
    {
        private Socket _pendingSocket;   // connected TCP socket whose greeting is not read yet
        private string _host;
        private int _port;

        internal ClientBase()
        {
        }

        /// <summary>The MailKit client doing the work.</summary>
        internal abstract MailService Service { get; }

        /// <summary>Raised when a TLS/SSL server certificate is checked. Without a handler only a
        /// certificate with no policy error is accepted.</summary>
        public event EventHandler<ServerCertificateValidateEventArgs> ServerCertificateValidate;

        /// <summary>True from Connect/Attach until Close, or until the server drops the line.</summary>
        public bool Connected => _pendingSocket != null || Service.IsConnected;

        /// <summary>Must be called by the derived constructor once <see cref="Service"/> exists.</summary>
        internal void Init()
        {
            Service.ServerCertificateValidationCallback = ValidateCertificate;
        }

        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            var args = new ServerCertificateValidateEventArgs(certificate, chain, errors);
            ServerCertificateValidate?.Invoke(this, args);
            return args.IsValid;
        }

        /// <summary>
        /// Connects to <paramref name="host"/>:<paramref name="port"/>, with SSL from the first byte
        /// when <paramref name="useSSL"/> is true. After Attach/AttachSSL the attached socket is used
        /// and no new connection is opened (an SSL request then secures a plainly attached socket).
        /// </summary>
        public void Connect(string host, int port, bool useSSL = false)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentException("The host name is empty.", nameof(host));

            if (_pendingSocket != null)
            {
                // Attached through a proxy: take the real host and port, keep the socket.
                _host = host;
                _port = port;
                if (useSSL)
                    Handshake(SecureSocketOptions.SslOnConnect);
                return;
            }

            if (Service.IsConnected)
                return; // attached with SSL: already connected

            if (useSSL)
            {
                Service.Connect(host, port, SecureSocketOptions.SslOnConnect);
                return;
            }

            _pendingSocket = OpenSocket(host, port);
            _host = host;
            _port = port;
        }

        /// <summary>Uses a socket that is already connected (for example through a proxy); the
        /// session stays plain unless Connect(…, true) or StartTLS follows.</summary>
        public void Attach(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException(nameof(socket));
            ThrowIfConnected();

            _pendingSocket = socket;
            _host = (socket.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? "localhost";
            _port = 0; // MailKit's default port for the protocol; used only for logging
        }

        /// <summary>Uses a socket that is already connected and secures it with SSL at once,
        /// checking the certificate against <paramref name="host"/>.</summary>
        public void AttachSSL(Socket socket, string host)
        {
            if (socket == null)
                throw new ArgumentNullException(nameof(socket));
            ThrowIfConnected();

            _pendingSocket = socket;
            _host = host;
            _port = 0;
            Handshake(SecureSocketOptions.SslOnConnect);
        }

        /// <summary>Upgrades the plain connection with STARTTLS (STLS on POP3).</summary>
        public void StartTLS()
        {
            if (_pendingSocket == null)
            {
                if (!Service.IsConnected)
                    throw new InvalidOperationException("StartTLS needs a connection: call Connect first.");
                throw new InvalidOperationException("The connection is already established" +
                    (Service.IsSecure ? " and encrypted (SSL)" : "") + "; STARTTLS can no longer be started.");
            }
            Handshake(SecureSocketOptions.StartTls);
        }

        /// <summary>Ends the session politely (LOGOUT / QUIT), which on POP3 applies deletions.</summary>
        public void Close()
        {
            if (_pendingSocket != null)
            {
                var socket = _pendingSocket;
                _pendingSocket = null;
                socket.Close();
                return;
            }
            if (Service.IsConnected)
                Service.Disconnect(true);
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
                // Closing is best effort when disposing.
            }
            Service.Dispose();
        }

        /// <summary>Reads the greeting of a connection opened by Connect/Attach, if not done yet,
        /// and checks that the client is connected. Every protocol command starts with this.</summary>
        internal void EnsureConnected()
        {
            if (_pendingSocket != null)
                Handshake(SecureSocketOptions.None);
            if (!Service.IsConnected)
                throw new InvalidOperationException("Not connected: call Connect first.");
        }

        private void Handshake(SecureSocketOptions options)
        {
            var socket = _pendingSocket;
            _pendingSocket = null;
            try
            {
                Service.Connect(socket, _host, _port, options);
            }
            catch
            {
                if (!Service.IsConnected)
                    socket.Close();
                throw;
            }
        }

        private void ThrowIfConnected()
        {
            if (Connected)
                throw new InvalidOperationException("The client is already connected.");
        }

        private Socket OpenSocket(string host, int port)
        {
            IPAddress[] addresses;
            if (IPAddress.TryParse(host, out IPAddress literal))
                addresses = new[] { literal };
            else
                addresses = Dns.GetHostAddresses(host);

            Exception last = null;
            foreach (IPAddress address in addresses)
            {
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    IAsyncResult ar = socket.BeginConnect(address, port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(Service.Timeout))
                    {
                        socket.Close();
                        last = new TimeoutException("Connecting to " + host + ":" + port + " timed out.");
                        continue;
                    }
                    socket.EndConnect(ar);
                    return socket;
                }
                catch (SocketException ex)
                {
                    socket.Close();
                    last = ex;
                }
            }
            throw last ?? new SocketException((int)SocketError.HostNotFound);
        }
    }
}
