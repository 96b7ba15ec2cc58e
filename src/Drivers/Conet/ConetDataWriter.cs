namespace Conet.Drivers.Conet
{
    using System;
    using System.IO;
    using System.Text;
    using global::Conet.Models;

    /// <summary>
    /// Writes frame fields big-endian. Strings and short byte fields carry a one-byte length,
    /// long byte fields a two-byte length; a null string or array is written empty.
    /// </summary>
    public class ConetDataWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public void WriteByte(byte value)
        {
            this.stream.WriteByte(value);
        }

        public void WriteUInt16(ushort value)
        {
            this.WriteByte((byte)(value >> 8));
            this.WriteByte((byte)value);
        }

        public void WriteUInt32(uint value)
        {
            this.WriteUInt16((ushort)(value >> 16));
            this.WriteUInt16((ushort)value);
        }

        /// <summary>
        /// Bytes as they are, without a length.
        /// </summary>
        public void WriteRaw(byte[] bytes)
        {
            this.stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Up to 255 bytes after a one-byte length.
        /// </summary>
        public void WriteShortBytes(byte[] bytes)
        {
            bytes = bytes ?? new byte[0];
            this.WriteByte((byte)bytes.Length);
            this.WriteRaw(bytes);
        }

        /// <summary>
        /// Bytes after a two-byte length.
        /// </summary>
        public void WriteBytes(byte[] bytes)
        {
            bytes = bytes ?? new byte[0];
            this.WriteUInt16((ushort)bytes.Length);
            this.WriteRaw(bytes);
        }

        /// <summary>
        /// A name or address in the manager's Shift_JIS.
        /// </summary>
        public void WriteString(string value)
        {
            this.WriteShortBytes(ConetCommandConverter.GetEncoding(default).GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// Year as two bytes, then month, day, hour, minute and second.
        /// </summary>
        public void WriteDateTime(DateTime value)
        {
            this.WriteUInt16((ushort)value.Year);
            this.WriteRaw(new[] { (byte)value.Month, (byte)value.Day, (byte)value.Hour, (byte)value.Minute, (byte)value.Second });
        }

        /// <summary>
        /// An Ethernet entry with both ports.
        /// </summary>
        public void WriteEthernetOptions(EthernetOptions eo)
        {
            eo = eo ?? new EthernetOptions();
            this.WriteByte((byte)eo.Dhcp);
            this.WriteString(eo.IpAddress);
            this.WriteString(eo.MacAddress);
            this.WriteString(eo.Subnet);
            this.WriteString(eo.Gateway);
            this.WriteByte((byte)eo.Dns);
            this.WriteString(eo.PreferredDns);
            this.WriteString(eo.AlternateDns);
            foreach (var port in new[] { eo.Port1, eo.Port2 })
            {
                this.WriteUInt16(port.Number);
                this.WriteRaw(new[] { (byte)port.CommMethod, (byte)port.OpenMethod, (byte)port.ProtocolType });
            }
        }

        public void WriteHardwareInfo(HardwareInfo hw)
        {
            hw = hw ?? new HardwareInfo();
            this.WriteByte((byte)hw.FilePathEncoding);
            this.WriteUInt16(hw.UploadFragmentSize);
            this.WriteString(hw.FirmwareVersionForWd);
        }

        public void WriteSerialOptions(SerialOptions so)
        {
            this.WriteString(so?.PortName);
            this.WriteUInt32(so?.BaudRate ?? 0);
        }

        /// <summary>
        /// Everything written so far.
        /// </summary>
        public byte[] ToArray()
        {
            return this.stream.ToArray();
        }
    }
}
