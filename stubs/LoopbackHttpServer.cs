// Shared part of the stand-in servers in stubs/ (the SEFAZ and the vendor's services): an
// HttpListener on 127.0.0.1 that hands each request to the server on a pool thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Start, a no-op once started, takes the given port or a free one, runs OnStarting and starts
    /// a background thread that queues each request's Handle on the thread pool; Dispose stops the
    /// listener, ending that loop, and waits up to two seconds.
    /// </summary>
    public abstract class LoopbackHttpServer : IDisposable
    {
        private readonly int _Port;
        private HttpListener _Listener;
        private Thread _Thread;

        /// <param name="port">0 takes a free port.</param>
        protected LoopbackHttpServer(int port)
        {
            _Port = port;
        }

        /// <summary>http://127.0.0.1:PORT/, set by Start().</summary>
        public string BaseUrl { get; private set; }

        /// <summary>What the server does before it listens.</summary>
        protected virtual void OnStarting() { }

        protected abstract void Handle(HttpListenerContext pContext);

        public void Start()
        {
            if (_Listener != null)
                return;
            int varPort = _Port != 0 ? _Port : FreePort();
            BaseUrl = "http://127.0.0.1:" + varPort + "/";
            OnStarting();
            _Listener = new HttpListener();
            _Listener.Prefixes.Add(BaseUrl);
            _Listener.Start();
            _Thread = new Thread(Loop) { IsBackground = true, Name = GetType().Name };
            _Thread.Start();
        }

        public void Dispose()
        {
            HttpListener varListener = _Listener;
            _Listener = null;
            if (varListener == null)
                return;
            try
            {
                varListener.Stop();
                varListener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _Thread?.Join(2000);
        }

        private static int FreePort()
        {
            var varProbe = new TcpListener(IPAddress.Loopback, 0);
            varProbe.Start();
            int varPort = ((IPEndPoint)varProbe.LocalEndpoint).Port;
            varProbe.Stop();
            return varPort;
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext varContext;
                try
                {
                    HttpListener varListener = _Listener;
                    if (varListener == null)
                        return;
                    varContext = varListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(varContext));
            }
        }
    }
}
