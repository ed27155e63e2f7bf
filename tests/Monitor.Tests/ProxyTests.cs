/*
 * Drives the library's proxy client through a loopback proxy to a loopback echo server and checks
 * what comes back. Each test starts an EchoServer and a LoopbackProxy on ports the system picks,
 * builds a client with ProxyFactory for the proxy's port, connects through it to the echo server's
 * port and round-trips a line with EchoLine. LoopbackProxy answers one handshake per accepted
 * connection according to its ProxyType and its public fields (credentials, refusal, greeting),
 * then relays bytes both ways. Failed handshakes surface as ProxyException, whose message the
 * tests match.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Limilabs.Proxy;
using Limilabs.Proxy.Exceptions;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>
    /// Connects through a minimal HTTP CONNECT / SOCKS4 / SOCKS4a / SOCKS5 proxy on loopback to an
    /// echo server, the way the e-mail clients and the installer service use the library.
    /// </summary>
    public class ProxyTests
    {
        /// <summary>
        /// Socks4a is given a name so the host travels in the request for the proxy to resolve;
        /// Socks5 is run with both an address and a name, which the proxy reads as address types 1
        /// and 3.
        /// </summary>
        [Theory]
        [InlineData(ProxyType.Http, "127.0.0.1")]
        [InlineData(ProxyType.Socks4, "127.0.0.1")]
        [InlineData(ProxyType.Socks4a, "localhost")]
        [InlineData(ProxyType.Socks5, "127.0.0.1")]
        [InlineData(ProxyType.Socks5, "localhost")]
        public void ConnectsThroughEachProxyType(ProxyType type, string destination)
        {
            // The using blocks dispose in reverse order, so the tunnelled socket closes before the
            // client, the proxy and the echo server.
            using (var echo = new EchoServer())
            using (var proxy = new LoopbackProxy(type))
            using (var client = new ProxyFactory().CreateProxy(type, "127.0.0.1", proxy.Port))
            using (var socket = client.Connect(destination, echo.Port))
            {
                // A matching echo proves bytes pass the relay in both directions, not just that
                // the handshake succeeded.
                Assert.Equal("hello", EchoLine(socket, "hello"));
            }
        }

        [Fact]
        public void Socks5AuthenticatesWithUserAndPassword()
        {
            using (var echo = new EchoServer())
            using (var proxy = new LoopbackProxy(ProxyType.Socks5) { User = "ana", Password = "s3nha" })
            {
                // Matching credentials: the proxy offers method 2, checks the pair and answers
                // status 0.
                using (var client = new ProxyFactory().CreateProxy(ProxyType.Socks5, "127.0.0.1", proxy.Port, "ana", "s3nha"))
                using (var socket = client.Connect("127.0.0.1", echo.Port))
                {
                    Assert.Equal("ok", EchoLine(socket, "ok"));
                }
                // Same user, wrong password: the proxy's subnegotiation reply carries status 1,
                // which the client turns into a ProxyException.
                using (var client = new ProxyFactory().CreateProxy(ProxyType.Socks5, "127.0.0.1", proxy.Port, "ana", "wrong"))
                {
                    var error = Assert.Throws<ProxyException>(() => client.Connect("127.0.0.1", echo.Port));
                    Assert.Contains("refused the user name and password", error.Message);
                }
            }
        }

        [Fact]
        public void HttpProxyWithCredentialsSendsBasicAuthorization()
        {
            using (var echo = new EchoServer())
            using (var proxy = new LoopbackProxy(ProxyType.Http) { User = "ana", Password = "s3nha" })
            {
                // The proxy only accepts a request containing the exact Basic header built from
                // these two values.
                using (var client = new ProxyFactory().CreateProxy(ProxyType.Http, "127.0.0.1", proxy.Port, "ana", "s3nha"))
                using (var socket = client.Connect("127.0.0.1", echo.Port))
                {
                    Assert.Equal("ok", EchoLine(socket, "ok"));
                }
                // Without credentials no Proxy-Authorization line is sent, so the proxy answers
                // 407; the client's exception message carries both the code and the reason text.
                using (var client = new ProxyFactory().CreateProxy(ProxyType.Http, "127.0.0.1", proxy.Port))
                {
                    var error = Assert.Throws<ProxyException>(() => client.Connect("127.0.0.1", echo.Port));
                    Assert.Contains("407", error.Message);
                    Assert.Contains("Proxy Authentication Required", error.Message);
                }
            }
        }

        /// <summary>
        /// The greeting is written in the same call as the 200 header, so it can arrive in one
        /// read; the client must leave every byte after the blank line for the caller.
        /// </summary>
        [Fact]
        public void HttpProxyHandsOnTheBytesThatCameWithItsReply()
        {
            // A mail server greets first; here the greeting reaches the client in the same packet
            // as the proxy's 200
            using (var echo = new EchoServer())
            using (var proxy = new LoopbackProxy(ProxyType.Http) { Greeting = "220 pronto\r\n" })
            using (var client = new ProxyFactory().CreateProxy(ProxyType.Http, "127.0.0.1", proxy.Port))
            using (var socket = client.Connect("127.0.0.1", echo.Port))
            {
                // Five seconds bound the read, so a greeting swallowed by the client fails the
                // test instead of blocking it.
                socket.ReceiveTimeout = 5000;
                Assert.Equal("220 pronto", new StreamReader(new NetworkStream(socket)).ReadLine());
            }
        }

        [Theory]
        [InlineData(ProxyType.Socks4, "rejected or failed")]
        [InlineData(ProxyType.Socks5, "not allowed by proxy destination rule set")]
        public void RefusedConnectionEndsInProxyExceptionWithReason(ProxyType type, string reason)
        {
            // With Refuse set, the proxy answers 0x5b for SOCKS4 and reply code 2 for SOCKS5 and
            // returns before opening any destination, so nothing needs to listen on port 9.
            using (var proxy = new LoopbackProxy(type) { Refuse = true })
            using (var client = new ProxyFactory().CreateProxy(type, "127.0.0.1", proxy.Port))
            {
                var error = Assert.Throws<ProxyException>(() => client.Connect("127.0.0.1", 9));
                Assert.Contains(reason, error.Message);
            }
        }

        [Fact]
        public void Socks4RefusesADestinationWithoutAnIPv4Address()
        {
            // The request's address field holds 4 bytes; an IPv6 address does not fit in it
            using (var proxy = new LoopbackProxy(ProxyType.Socks4))
            using (var client = new ProxyFactory().CreateProxy(ProxyType.Socks4, "127.0.0.1", proxy.Port))
                Assert.Contains("IPv4", Assert.Throws<ProxyException>(() => client.Connect("::1", 9)).Message);
        }

        [Fact]
        public void BeginConnectHandsTheSocketOverInEndConnect()
        {
            using (var echo = new EchoServer())
            using (var proxy = new LoopbackProxy(ProxyType.Socks5))
            using (var client = new ProxyFactory().CreateProxy(ProxyType.Socks5, "127.0.0.1", proxy.Port))
            {
                // No callback is passed; EndConnect blocks until the handshake ends and returns
                // the tunnelled socket.
                var result = client.BeginConnect("127.0.0.1", echo.Port, null);
                using (var socket = client.EndConnect(result))
                {
                    Assert.Equal("async", EchoLine(socket, "async"));
                }
                // Once EndConnect has handed the socket over, reading ReceiveTimeout on the client
                // is expected to throw ObjectDisposedException.
                Assert.Throws<ObjectDisposedException>(() => client.ReceiveTimeout);
            }
        }

        /// <summary>
        /// Sends text plus a newline as ASCII and returns the first line read back. A NetworkStream
        /// built on a Socket does not own it by default, so the socket stays open and the caller's
        /// using closes it.
        /// </summary>
        private static string EchoLine(Socket socket, string text)
        {
            var stream = new NetworkStream(socket);
            var bytes = Encoding.ASCII.GetBytes(text + "\n");
            stream.Write(bytes, 0, bytes.Length);
            return new StreamReader(stream).ReadLine();
        }

        /// <summary>
        /// Echoes every byte it receives on each accepted connection until the peer closes.
        /// </summary>
        private sealed class EchoServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port; Port reads the real one from the bound
            /// endpoint after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public EchoServer()
            {
                _listener.Start();
                // Background threads do not keep the test process alive; Stop makes
                // AcceptTcpClient throw, which ends the accept loop through the catch.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() =>
                            {
                                try
                                {
                                    var stream = client.GetStream();
                                    var buffer = new byte[1024];
                                    int read;
                                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) stream.Write(buffer, 0, read);
                                }
                                catch (Exception) { }
                            }) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Stop();
        }

        /// <summary>
        /// Speaks the server side of one proxy protocol, then relays bytes to the destination.
        /// </summary>
        internal sealed class LoopbackProxy : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly ProxyType _type;
            /// <summary>
            /// User left null means no authentication is demanded by either HTTP or SOCKS5;
            /// Greeting defaults to empty so the HTTP reply is the bare header.
            /// </summary>
            public string User, Password, Greeting = "";
            public bool Refuse;
            /// <summary>
            /// Incremented with Interlocked because the accept thread writes it while the test
            /// thread may read it.
            /// </summary>
            public int Connections;
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public LoopbackProxy(ProxyType type)
            {
                _type = type;
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            Interlocked.Increment(ref Connections);
                            new Thread(() => Serve(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Stop();

            /// <summary>
            /// Reads one handshake for this proxy's type into host and port, replies, and on
            /// success relays until either side closes; any exception just drops the connection,
            /// and finally always closes the client.
            /// </summary>
            private void Serve(TcpClient client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new BinaryReader(stream);
                    string host; int port;
                    if (_type == ProxyType.Http)
                    {
                        var lines = ReadHttpHead(stream);
                        var target = lines[0].Split(' ')[1].Split(':');
                        host = target[0]; port = int.Parse(target[1]);
                        // Compared against whole header lines, so the name, the scheme and the
                        // Base64 of "user:password" in ASCII must match exactly.
                        var expected = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(User + ":" + Password));
                        if (User != null && !lines.Contains(expected))
                        {
                            Send(stream, Encoding.ASCII.GetBytes("HTTP/1.0 407 Proxy Authentication Required\r\n\r\n"));
                            return;
                        }
                        Send(stream, Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\n\r\n" + Greeting));
                    }
                    else if (_type == ProxyType.Socks4 || _type == ProxyType.Socks4a)
                    {
                        // Version and command bytes are skipped; the port is big-endian, so bytes
                        // 0x13 0x88 give 19*256+136 = 5000.
                        reader.ReadByte(); reader.ReadByte();
                        port = reader.ReadByte() * 256 + reader.ReadByte();
                        var ip = reader.ReadBytes(4);
                        // The user id field is read and discarded.
                        ReadZeroTerminated(reader);
                        // An address of 0.0.0.x with x nonzero is the SOCKS4a marker: the host
                        // name follows the user id as another zero-terminated string.
                        host = ip[0] == 0 && ip[1] == 0 && ip[2] == 0 && ip[3] != 0 ? ReadZeroTerminated(reader) : new IPAddress(ip).ToString();
                        // Eight-byte reply: a zero byte, status 0x5a (granted) or 0x5b (rejected),
                        // then port and address left as zeros.
                        Send(stream, new byte[] { 0, (byte)(Refuse ? 0x5b : 0x5a), 0, 0, 0, 0, 0, 0 });
                        if (Refuse) return;
                    }
                    else
                    {
                        reader.ReadByte();
                        // After the version byte comes a count n and n method bytes offered by the
                        // client.
                        var methods = reader.ReadBytes(reader.ReadByte());
                        var wanted = (byte)(User != null ? 2 : 0);
                        // Method 2 (user name and password) when User is set, otherwise 0 (none);
                        // 0xff tells the client none of its offered methods is acceptable.
                        Send(stream, new byte[] { 5, methods.Contains(wanted) ? wanted : (byte)0xff });
                        if (User != null)
                        {
                            // Subnegotiation version byte skipped; user and password each follow
                            // as a length byte and that many ASCII bytes.
                            reader.ReadByte();
                            var user = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
                            var password = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
                            var accepted = user == User && password == Password;
                            Send(stream, new byte[] { 1, (byte)(accepted ? 0 : 1) });
                            if (!accepted) return;
                        }
                        // Version, command and reserved bytes are skipped before the address type.
                        reader.ReadBytes(3);
                        var addressType = reader.ReadByte();
                        // Type 3 is a length-prefixed name, type 1 four address bytes; any other
                        // type is read as a 16-byte IPv6 address.
                        host = addressType == 3 ? Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()))
                             : new IPAddress(reader.ReadBytes(addressType == 1 ? 4 : 16)).ToString();
                        port = reader.ReadByte() * 256 + reader.ReadByte();
                        Send(stream, new byte[] { 5, (byte)(Refuse ? 2 : 0), 0, 1, 127, 0, 0, 1, (byte)(port / 256), (byte)(port % 256) });
                        if (Refuse) return;
                    }
                    var destination = new TcpClient(host == "localhost" ? "127.0.0.1" : host, port);
                    var destinationStream = destination.GetStream();
                    // One thread copies destination to client while this thread copies client to
                    // destination; when the client closes, CopyTo returns and finally closes the
                    // connection.
                    new Thread(() => { try { destinationStream.CopyTo(stream); } catch (Exception) { } }) { IsBackground = true }.Start();
                    stream.CopyTo(destinationStream);
                }
                catch (Exception) { }
                finally { client.Close(); }
            }

            /// <summary>
            /// Reads one byte at a time so nothing past the blank line is consumed; those bytes
            /// stay in the stream for the relay. RemoveEmptyEntries drops the empty pieces left by
            /// the final CRLF pair.
            /// </summary>
            private static string[] ReadHttpHead(Stream stream)
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            }

            /// <summary>
            /// Collects bytes as characters up to a zero byte, which is consumed but not returned.
            /// </summary>
            private static string ReadZeroTerminated(BinaryReader reader)
            {
                var text = new StringBuilder();
                char c;
                while ((c = (char)reader.ReadByte()) != 0) text.Append(c);
                return text.ToString();
            }

            private static void Send(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);
        }
    }
}
