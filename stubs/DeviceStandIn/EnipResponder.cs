/*
 * Stand-in for the EtherNet/IP identities: answers a ListIdentity request (encapsulation command
 * 0x63) on UDP 44818 with one reply per identity, each holding one CIP Identity item in the
 * layout ListIdentityCommand parses. An identity with "truncate" sends only that many bytes.
 */
namespace DeviceStandIn
{
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json;
    using Conet.Drivers.EtherNetIp;
    using Conet.Drivers.EtherNetIp.ExplicitCommands;

    /// <summary>
    /// Plays the EtherNet/IP identities of devices.json.
    /// </summary>
    public class EnipResponder : UdpResponder
    {
        private readonly JsonElement identities;

        /// <summary>
        /// Takes the identity array.
        /// </summary>
        public EnipResponder(JsonElement devices)
        {
            this.identities = devices;
        }

        /// <summary>
        /// Starts answering.
        /// </summary>
        public void Start()
        {
            this.Listen(EtherNetIpSearch.EtherNetIpPort);
        }

        private static int Number(JsonElement d, string name)
        {
            return d.TryGetProperty(name, out var v) ? v.GetInt32() : 0;
        }

        private static byte[] Reply(byte[] request, JsonElement d)
        {
            var item = new MemoryStream();
            var w = new BinaryWriter(item);
            w.Write((ushort)1); // protocol version
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)AddressFamily.InterNetwork));
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)EtherNetIpSearch.EtherNetIpPort));
            w.Write(IPAddress.Parse(d.GetProperty("ip").GetString()).GetAddressBytes());
            w.Write(new byte[8]);
            w.Write((ushort)Number(d, "vendor"));
            w.Write((ushort)Number(d, "deviceType"));
            w.Write((ushort)Number(d, "productCode"));
            w.Write(new byte[] { 1, 0 }); // revision
            w.Write((ushort)0); // status
            w.Write((uint)d.GetProperty("serial").GetInt64());
            byte[] name = Encoding.ASCII.GetBytes(d.GetProperty("name").GetString());
            w.Write((byte)name.Length);
            w.Write(name);
            w.Write((byte)3); // state: operational
            w.Flush();
            byte[] body = item.ToArray();

            // Header: command, data length, session, status, the request's sender context, options.
            var frame = new byte[24 + 2 + 4 + body.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(frame, ListIdentityCommand.ListIdentityCode);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), (ushort)(frame.Length - 24));
            Array.Copy(request, 12, frame, 12, 8);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(24), 1);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(26), ListIdentityCommand.IdentityItemType);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(28), (ushort)body.Length);
            body.CopyTo(frame, 30);
            int truncate = Number(d, "truncate");
            return truncate > 0 ? frame[..truncate] : frame;
        }

        /// <inheritdoc/>
        protected override IEnumerable<byte[]> Answer(byte[] request)
        {
            var replies = new List<byte[]>();
            if (request.Length >= 24 && BinaryPrimitives.ReadUInt16LittleEndian(request) == ListIdentityCommand.ListIdentityCode)
            {
                foreach (var d in this.identities.EnumerateArray())
                {
                    replies.Add(Reply(request, d));
                }
            }

            return replies;
        }
    }
}
