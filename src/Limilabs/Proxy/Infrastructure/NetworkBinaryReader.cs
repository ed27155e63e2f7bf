/*
 * Reads fixed-size big-endian values, addresses and text from a stream, in the form proxy replies
 * use. Every read goes through ReadBytes or ReadByte. Both throw when the stream ends early
 * instead of returning partial data.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Limilabs.Proxy.Infrastructure
{
    internal class NetworkBinaryReader
    {
        private readonly Stream _stream;

        public NetworkBinaryReader(Stream stream)
        {
            _stream = stream;
        }

        public ushort ReadUInt16()
        {
            // Reinterprets the sign bit, so 0xFF 0xFF gives 65535 instead of -1.
            return (ushort) ReadInt16();
        }

        public short ReadInt16()
        {
            // Bytes arrive most significant first; NetworkToHostOrder swaps them on little-endian
            // hosts, so 0x1F 0x90 reads as 8080.
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt16(ReadBytes(2), 0));
        }

        public int ReadInt32()
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ReadBytes(4), 0));
        }

        public uint ReadUInt32()
        {
            return (uint) ReadInt32();
        }

        public IPAddress ReadIPv4()
        {
            return new IPAddress(ReadBytes(4));
        }

        public IPAddress ReadIPv6()
        {
            return new IPAddress(ReadBytes(16));
        }

        public string ReadText(int length, Encoding encoding)
        {
            return encoding.GetString(ReadBytes(length));
        }

        public byte[] ReadBytes(int count)
        {
            var data = new byte[count];

            int receivedBytes = 0;

            // Read may return fewer bytes than asked, so the loop keeps filling the buffer; a zero
            // return means end of stream and ends the read with an exception.
            while (receivedBytes < count)
            {
                int currentBytes = _stream.Read(data, receivedBytes, (data.Length - receivedBytes));

                if (currentBytes == 0)
                {
                    throw new Exception(string.Format("Tried to read {0} bytes, only {1} received", count, receivedBytes));
                }

                receivedBytes += currentBytes;
            }

            return data;
        }

        public byte ReadByte()
        {
            int value;
            try
            {
                value = _stream.ReadByte();
            }
            catch (Exception ex)
            {
                // Any stream error is wrapped with the same message used for end of stream,
                // keeping the original as the inner exception.
                throw new Exception("Tried to read 1 byte, 0 received.", ex);
            }

            if (value == -1)
            {
                throw new Exception("Tried to read 1 byte, 0 received.");
            }

            return (byte) value;
        }
    }
}
