/*
 * Carries the destination host and port through the asynchronous connect as its state object, so
 * EndConnect can send the proxy command.
 */
namespace Limilabs.Proxy.HttpProxy
{
    internal class ProxyConnectionState
    {
        public string DestinationHost { get; set; }

        public int DestinationPort { get; set; }

        public ProxyConnectionState(string host, int port)
        {
            DestinationHost = host;
            DestinationPort = port;
        }
    }
}
