using System.Net.Sockets;
using Limilabs.Proxy.Exceptions;
using Limilabs.Proxy.HttpProxy;
using Limilabs.Proxy.Socks4Proxy;
using Limilabs.Proxy.Socks5Proxy;

namespace Limilabs.Proxy
{
    /// <summary>
    /// Produces <see cref="ProxyClientBase"/> as <see cref="IProxyClient"/>.
    /// Will not dispose of clients,
    /// </summary>
    public class ProxyFactory
    {
        /// <summary>
        /// Address family of every socket opened to the proxy. It must match what the proxy host
        /// resolves to. The default is InterNetwork (IPv4).
        /// </summary>
        private readonly AddressFamily _addressFamily;

        public ProxyFactory() : this (AddressFamily.InterNetwork)
        {
        }

        public ProxyFactory(AddressFamily addressFamily)
        {
            _addressFamily = addressFamily;
        }

        /// <summary>
        /// Create a <see cref="IProxyClient"/> of type <paramref name="type"/>. Will not be configured to use authentication.
        /// </summary>
        /// <param name="proxyHost">The proxy host.</param>
        /// <param name="type">Type of the proxy, HTTP or SOCKSx.</param>
        /// <returns>
        /// A TCP proxy client.
        /// </returns>
        public IProxyClient CreateProxy(ProxyType type, string proxyHost)
        {
            // Each call builds a new client with its own socket, which the caller owns and
            // disposes.
            switch (type)
            {
                case ProxyType.Http:
                    // HTTP clients default to port 8080.
                    return new HttpProxyClient(_addressFamily, proxyHost);
                case ProxyType.Socks4:
                    // SOCKS4 and SOCKS4a clients default to port 1080.
                    return new Socks4ProxyClient(_addressFamily, proxyHost);
                case ProxyType.Socks4a:
                    return new Socks4aProxyClient(_addressFamily, proxyHost);
                case ProxyType.Socks5:
                    return new Socks5ProxyClient(_addressFamily, proxyHost);
                default:
                    // Values outside the enum, such as a cast integer, end up here.
                    throw new ProxyException("Unknown proxy type {0}.", type);
            }
        }

        /// <summary>
        /// Create a <see cref="IProxyClient"/> of type <paramref name="type"/>. Will not be configured to use authentication.
        /// </summary>
        /// <param name="proxyHost">The proxy host.</param>
        /// <param name="proxyPort">The proxy port.</param>
        /// <param name="type">Type of the proxy, HTTP or SOCKSx.</param>
        /// <returns>
        /// A TCP proxy client.
        /// </returns>
        public IProxyClient CreateProxy(ProxyType type, string proxyHost, int proxyPort)
        {
            switch (type)
            {
                case ProxyType.Http:
                    return new HttpProxyClient(_addressFamily, proxyHost, proxyPort);
                case ProxyType.Socks4:
                    return new Socks4ProxyClient(_addressFamily, proxyHost, proxyPort);
                case ProxyType.Socks4a:
                    return new Socks4aProxyClient(_addressFamily, proxyHost, proxyPort);
                case ProxyType.Socks5:
                    return new Socks5ProxyClient(_addressFamily, proxyHost, proxyPort);
                default:
                    throw new ProxyException("Unknown proxy type {0}.", type);
            }
        }

        /// <summary>
        /// Create a <see cref="IProxyClient"/> of type <paramref name="type"/>. Will be configured with the given credentials.
        /// </summary>
        /// <param name="proxyHost">The proxy host.</param>
        /// <param name="proxyPort">The proxy port.</param>
        /// <param name="proxyUser">The proxy user, may or may not be required.</param>
        /// <param name="proxyPassword">The proxy password, may or may not be required.</param>
        /// <param name="type">Type of the proxy, HTTP or SOCKSx.</param>
        /// <returns>
        /// A TCP proxy client.
        /// </returns>
        public IProxyClient CreateProxy(ProxyType type, string proxyHost, int proxyPort, string proxyUser, string proxyPassword)
        {
            switch (type)
            {
                case ProxyType.Http:
                    var httpClient = new HttpProxyClient(_addressFamily, proxyHost, proxyPort);
                    // A null user or password throws ArgumentNullException. Both are sent as Basic
                    // credentials.
                    httpClient.SetCredentials(proxyUser, proxyPassword);
                    return httpClient;

                case ProxyType.Socks4:
                    var socks4Client = new Socks4ProxyClient(_addressFamily, proxyHost, proxyPort);
                    // SOCKS4 and SOCKS4a carry only a user id, so proxyPassword is not used. A
                    // null user id throws ArgumentNullException.
                    socks4Client.SetCredentials(proxyUser);
                    return socks4Client;

                case ProxyType.Socks4a:
                    var socks4aClient = new Socks4aProxyClient(_addressFamily, proxyHost, proxyPort);
                    socks4aClient.SetCredentials(proxyUser);
                    return socks4aClient;

                case ProxyType.Socks5:
                    var socks5Client = new Socks5ProxyClient(_addressFamily, proxyHost, proxyPort);
                    socks5Client.SetCredentials(proxyUser, proxyPassword);
                    return socks5Client;

                default:
                    throw new ProxyException("Unknown proxy type {0}.", type);
            }
        }
    }
}
