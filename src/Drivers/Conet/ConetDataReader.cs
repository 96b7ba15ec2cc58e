/*
 * Decodes Conet frame fields from a byte array in big-endian order, following ConetDataWriter's
 * layout field for field. One position moves forward through the data with each read. Every typed
 * read ends in ReadRaw, which throws EndOfStreamException when too few bytes remain;
 * ConetCommandBase.Parse and TryParseData turn that into a null command or an unparsed reply.
 * Composite reads such as ReadEthernetOptions must keep the writer's field order, or every later
 * field shifts.
 */
namespace Conet.Drivers.Conet
{
    using System;
    using System.IO;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Reads the fields ConetDataWriter writes. Reading past the end throws EndOfStreamException.
    /// </summary>
    public class ConetDataReader
    {
        private readonly byte[] data;

        /// <summary>
        /// Index of the next unread byte; only ReadRaw advances it.
        /// </summary>
        private int position;

        public ConetDataReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Bytes not read yet.
        /// </summary>
        public int Remaining => this.data.Length - this.position;

        public byte ReadByte()
        {
            return this.ReadRaw(1)[0];
        }

        public ushort ReadUInt16()
        {
            // Operands evaluate left to right, so the first byte is the high one: 0x01 then 0x02
            // gives 258.
            return (ushort)((this.ReadByte() << 8) | this.ReadByte());
        }

        public uint ReadUInt32()
        {
            return ((uint)this.ReadUInt16() << 16) | this.ReadUInt16();
        }

        public byte[] ReadRaw(int length)
        {
            // The check comes before the copy, so a failed read leaves position where it was.
            if (length > this.Remaining)
            {
                throw new EndOfStreamException();
            }

            var result = new byte[length];
            Array.Copy(this.data, this.position, result, 0, length);
            this.position += length;
            return result;
        }

        public byte[] ReadShortBytes()
        {
            // One length byte, then that many bytes, from 0 to 255.
            return this.ReadRaw(this.ReadByte());
        }

        public byte[] ReadBytes()
        {
            return this.ReadRaw(this.ReadUInt16());
        }

        public string ReadString()
        {
            // GetEncoding ignores the code it is given, so every string decodes as Shift_JIS.
            return ConetCommandConverter.GetEncoding(default).GetString(this.ReadShortBytes());
        }

        public DateTime ReadDateTime()
        {
            int year = this.ReadUInt16();
            var b = this.ReadRaw(5);
            // Month, day or time bytes out of range make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year, b[0], b[1], b[2], b[3], b[4]);
        }

        public EthernetOptions ReadEthernetOptions()
        {
            var eo = new EthernetOptions();
            eo.Dhcp = (ConetEnums.DhcpMode)this.ReadByte();
            eo.IpAddress = this.ReadString();
            eo.MacAddress = this.ReadString();
            eo.Subnet = this.ReadString();
            eo.Gateway = this.ReadString();
            eo.Dns = (ConetEnums.DnsMode)this.ReadByte();
            eo.PreferredDns = this.ReadString();
            eo.AlternateDns = this.ReadString();
            // Port1 and Port2 are filled in place, each as a two-byte number then three single
            // bytes, matching WriteEthernetOptions.
            foreach (var port in new[] { eo.Port1, eo.Port2 })
            {
                port.Number = this.ReadUInt16();
                port.CommMethod = (ConetEnums.CommunicationProtocols)this.ReadByte();
                port.OpenMethod = (ConetEnums.OpenMethodTypes)this.ReadByte();
                port.ProtocolType = (ConetEnums.ProtocolTypes)this.ReadByte();
            }

            return eo;
        }

        public HardwareInfo ReadHardwareInfo()
        {
            // Initializers run in order, so the encoding byte, fragment size and firmware string
            // are read in that sequence.
            return new HardwareInfo
            {
                FilePathEncoding = (ConetEnums.CharacterCodes)this.ReadByte(),
                UploadFragmentSize = this.ReadUInt16(),
                FirmwareVersionForWd = this.ReadString(),
            };
        }

        public SerialOptions ReadSerialOptions()
        {
            return new SerialOptions { PortName = this.ReadString(), BaudRate = this.ReadUInt32() };
        }
    }
}
