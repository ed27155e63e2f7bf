namespace Limilabs.Proxy.HttpProxy
{
    /// <summary>
    /// Status of the proxy's reply to CONNECT; any number is cast to it, named or not.
    /// </summary>
    internal enum HttpResponseCode
    {
        None = 0,
        OK = 200,
        BadGateway = 502
    }
}
