/*
 * Exception type for proxy handshake failures; the internal constructors let only this assembly
 * raise it, one formats the message from a pattern and arguments, and the protected constructor
 * supports the serialization the class is marked for.
 */
using System;
using System.Runtime.Serialization;

namespace Limilabs.Proxy.Exceptions
{
    [Serializable]
    public class ProxyException : Exception
    {
        internal ProxyException(string message)
            : base(message)
        {
        }

        internal ProxyException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        internal ProxyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ProxyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
