namespace Limilabs.Proxy
{
    /// <summary>
    /// The proxy protocols <see cref="ProxyFactory"/> can create a client for.
    /// </summary>
    public enum ProxyType
    {
        Http,
        Socks4,
        Socks4a,
        Socks5
    }
}
