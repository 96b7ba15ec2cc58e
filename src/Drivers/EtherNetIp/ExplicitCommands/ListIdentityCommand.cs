namespace Conet.Drivers.EtherNetIp.ExplicitCommands
{
    using System;
    using System.Buffers.Binary;
    using System.Text;

    /// <summary>
    /// One ListIdentity reply. The encapsulation header (24 bytes, little-endian) carries command
    /// 0x63; its data holds an item count and CIP Identity items (type 0x0C): item type, length,
    /// protocol version, socket address (family, port, address; big-endian), vendor, device type,
    /// product code, revision (2 bytes), status, serial, product name (length byte + text), state.
    /// </summary>
    public class ListIdentityCommand
    {
        /// <summary>
        /// Encapsulation command code of ListIdentity.
        /// </summary>
        public const ushort ListIdentityCode = 0x63;

        /// <summary>
        /// Item type of a CIP Identity item.
        /// </summary>
        public const ushort IdentityItemType = 0x0C;

        private const int HeaderLength = 24;

        private readonly byte[] data;

        /// <summary>
        /// Keeps the reply bytes.
        /// </summary>
        public ListIdentityCommand(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// The request: an encapsulation header with command 0x63 and no data.
        /// </summary>
        public static byte[] CreateRequest()
        {
            byte[] request = new byte[HeaderLength];
            BinaryPrimitives.WriteUInt16LittleEndian(request, ListIdentityCode);
            return request;
        }

        /// <summary>
        /// The identity items of the reply; null when it is not a whole ListIdentity reply.
        /// </summary>
        public ListIdentityData RequestSpecificData()
        {
            ReadOnlySpan<byte> span = this.data;
            if (span.Length < HeaderLength + 2 || BinaryPrimitives.ReadUInt16LittleEndian(span) != ListIdentityCode)
            {
                return null;
            }

            var result = new ListIdentityData { ItemCount = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(HeaderLength)) };
            int pos = HeaderLength + 2;
            for (int i = 0; i < result.ItemCount; i++)
            {
                // Fixed part up to the name length byte: 4 + 2 + 16 + 14 + 1.
                if (span.Length < pos + 37 || BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(pos)) != IdentityItemType)
                {
                    return null;
                }

                int itemLength = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(pos + 2));
                ReadOnlySpan<byte> item = span.Slice(pos + 4);
                int nameLength = item[32];
                if (span.Length < pos + 4 + itemLength || itemLength < 33 + nameLength)
                {
                    return null;
                }

                result.TargetItems.Add(new TargetItem
                {
                    SocketAddress = new SocketAddress { SinAddr = new System.Net.IPAddress(item.Slice(6, 4)).ToString() },
                    VenderId = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(18)),
                    DeviceType = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(20)),
                    ProductCode = BinaryPrimitives.ReadUInt16LittleEndian(item.Slice(22)),
                    SerialNumber = BinaryPrimitives.ReadUInt32LittleEndian(item.Slice(28)),
                    ProductName = Encoding.ASCII.GetString(item.Slice(33, nameLength)),
                });
                pos += 4 + itemLength;
            }

            return result;
        }
    }
}
