/*
 * Reads the proxy's eight-byte SOCKS4 reply (version, status, port, IPv4 address) and maps the
 * status to a message for errors.
 */
using System.IO;
using System.Net;
using Limilabs.Proxy.Infrastructure;
using Limilabs.Proxy.Socks4Proxy.Constants;

namespace Limilabs.Proxy.Socks4Proxy
{
    internal class CommandResponse
    {
        public Socks4CmdReply ReplyCode { get; set; }
        public IPAddress Address { get; set; }
        public int Port { get; set; }

        public static CommandResponse Read(Stream stream)
        {
            var reader = new NetworkBinaryReader(stream);
            var response = new CommandResponse();

            // The raw stream reads return -1 at end of stream rather than throwing, while the port
            // and address reads go through NetworkBinaryReader and do throw.
            stream.ReadByte(); //version
            response.ReplyCode = (Socks4CmdReply) stream.ReadByte();
            // The port is big-endian and read as unsigned, so values above 32767 stay positive.
            response.Port = reader.ReadUInt16();
            response.Address = reader.ReadIPv4();

            return response;
        }

        public string GetErrorMessage()
        {
            switch (ReplyCode)
            {
                case Socks4CmdReply.REJECTED_OR_FAILED:
                    return "The connection request was rejected or failed";
                case Socks4CmdReply.REJECTED_CANNOT_CONNECT_TO_IDENTD:
                    return "The connection request was rejected because SOCKS destination cannot connect to identd on the client";
                case Socks4CmdReply.REJECTED_DIFFERENT_IDENTD:
                    return "The  connection request rejected because the client program and identd report different user-ids";
                default:
                    // Unknown codes are formatted through the enum, so a number with no named
                    // member shows as its digits.
                    return string.Format("The proxy client received an unknown reply with the code value '{0}' from the proxy destination", ReplyCode);
            }
        }
    }
}
