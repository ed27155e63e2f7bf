/*
 * Reply and command codes for the SOCKS4 CONNECT and BIND requests, sent as single protocol bytes.
 */
namespace Limilabs.Proxy.Socks4Proxy.Constants
{
    internal enum Socks4Cmd : byte
    {
        CONNECT = 0x01,
        BIND = 0x02
    }

    internal enum Socks4CmdReply : byte
    {
        GRANTED = 0x5a,
        REJECTED_OR_FAILED = 0x5b,
        REJECTED_CANNOT_CONNECT_TO_IDENTD = 0x5c,
        REJECTED_DIFFERENT_IDENTD = 0x5d
    }
}
