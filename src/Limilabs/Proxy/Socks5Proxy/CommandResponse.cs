/*
 * Reads a SOCKS5 reply and maps its status to a message. The form of the reply's address field is
 * chosen by its type byte: a length-prefixed name, four IPv4 bytes or sixteen IPv6 bytes, each
 * followed by a big-endian port. All reads go through NetworkBinaryReader, so a reply cut short
 * raises an exception instead of returning partial fields.
 */
using System.IO;
using System.Net;
using System.Text;
using Limilabs.Proxy.Infrastructure;
using Limilabs.Proxy.Socks5Proxy.Constants;

namespace Limilabs.Proxy.Socks5Proxy
{
    internal class CommandResponse
    {
        public Socks5CmdReply ReplyCode { get; private set; }
        public IPAddress Address { get; private set; }
        public string DomainName { get; private set; }
        public int Port { get; private set; }

        public static CommandResponse Read(Stream stream)
        {
            var reader = new NetworkBinaryReader(stream);
            var response = new CommandResponse();

            reader.ReadByte(); // version
            response.ReplyCode = (Socks5CmdReply) reader.ReadByte();
            reader.ReadByte(); // Reserved
            // Determines how many more bytes belong to the reply.
            var addrType = (Socks5AddrType) reader.ReadByte();

            int len;

            // For an unknown type nothing more is read: Address, DomainName and Port keep their
            // defaults, and any remaining bytes stay on the stream.
            switch (addrType)
            {
                case Socks5AddrType.ADDRTYPE_DOMAIN_NAME:
                    // A single length byte, so names are 0 to 255 bytes; "mail.test" arrives as 9
                    // followed by nine bytes.
                    len = reader.ReadByte();
                    response.DomainName = reader.ReadText(len, Encoding.Default);
                    response.Port = reader.ReadUInt16();
                    break;
                case Socks5AddrType.ADDRTYPE_IPV4:
                    response.Address = reader.ReadIPv4();
                    response.Port = reader.ReadUInt16();
                    break;
                case Socks5AddrType.ADDRTYPE_IPV6:
                    response.Address = reader.ReadIPv6();
                    response.Port = reader.ReadUInt16();
                    break;
            }

            return response;
        }

        public string GetErrorMessage()
        {
            switch (ReplyCode)
            {
                case Socks5CmdReply.GENERAL_SOCKS_SERVER_FAILURE:
                    return "General socks destination failure occurred";
                case Socks5CmdReply.CONNECTION_NOT_ALLOWED_BY_RULESET:
                    return "The connection is not allowed by proxy destination rule set";
                case Socks5CmdReply.NETWORK_UNREACHABLE:
                    return "The network was unreachable";
                case Socks5CmdReply.HOST_UNREACHABLE:
                    return "The host was unreachable";
                case Socks5CmdReply.CONNECTION_REFUSED:
                    return "The connection was refused by the remote network";
                case Socks5CmdReply.TTL_EXPIRED:
                    return "The time to live (TTL) has expired";
                case Socks5CmdReply.COMMAND_NOT_SUPPORTED:
                    return "The command issued by the proxy client is not supported by the proxy destination";
                case Socks5CmdReply.ADDRESS_TYPE_NOT_SUPPORTED:
                    return "The address type specified is not supported";
                default:
                    // Undefined codes print as their number through the enum's formatting.
                    return string.Format("Unknown reply with the code value '{0}' was received",  ReplyCode);
            }
        }

        public string GetAddress()
        {
            // For a known type exactly one of Address and DomainName is set; for an unknown type
            // both are null, and so is the result.
            return Address != null ? Address.ToString() : DomainName;
        }
    }
}
