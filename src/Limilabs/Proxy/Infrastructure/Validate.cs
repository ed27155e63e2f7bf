using System;

namespace Limilabs.Proxy.Infrastructure
{
    internal static class Validate
    {
        /// <summary>
        /// Throws when the host is empty or the port lies outside 1 to 65535.
        /// </summary>
        public static void HostAndPort(string host, int port)
        {
            if (string.IsNullOrEmpty(host)) throw new ArgumentNullException("host");
            if (port <= 0 || port > 65535) throw new ArgumentOutOfRangeException("port", port, "The port must lie between 1 and 65535.");
        }
    }
}
