using System;
using System.Net.Sockets;

namespace Limilabs.Proxy
{
    /// <summary>
    /// A TCP client that opens a connection to a destination through a proxy. The socket it
    /// returns is connected to the destination and belongs to the caller.
    /// </summary>
    public interface IProxyClient : IDisposable
    {
        TimeSpan ReceiveTimeout { get; set; }

        TimeSpan SendTimeout { get; set; }

        Socket Connect(string destinationHost, int destinationPort);

        IAsyncResult BeginConnect(string destinationHost, int destinationPort, AsyncCallback asyncCallback);

        Socket EndConnect(IAsyncResult result);
    }
}
