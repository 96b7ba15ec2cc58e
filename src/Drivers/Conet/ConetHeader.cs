namespace Conet.Drivers.Conet
{
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Header of a Conet frame. Every frame is written big-endian as:
    /// destination id (12 bytes, all zero for a broadcast), source id (12 bytes), command code
    /// (1 byte); then the security area: security option (1), security result (1), auth bytes
    /// (1-byte length + bytes: the digest in a request, the next challenge in a reply), initial
    /// vector (1-byte length + bytes); then the data area (2-byte length + bytes), AES-256-CBC
    /// encrypted when the security option holds OfficialEncryption.
    /// </summary>
    public class ConetHeader
    {
        /// <summary>
        /// Destination of a broadcast.
        /// </summary>
        public static readonly DeviceId Broadcast = new DeviceId(new byte[12]);

        public ConetHeader(DeviceId destination, DeviceId source, ConetEnums.ConetCommandCode commandCode)
        {
            this.Destination = destination;
            this.Source = source;
            this.CommandCode = commandCode;
        }

        public DeviceId Destination { get; }

        public DeviceId Source { get; }

        public ConetEnums.ConetCommandCode CommandCode { get; }

        /// <summary>
        /// Reads a header.
        /// </summary>
        public static ConetHeader Read(ConetDataReader reader)
        {
            var destination = new DeviceId(reader.ReadRaw(12));
            var source = new DeviceId(reader.ReadRaw(12));
            return new ConetHeader(destination, source, (ConetEnums.ConetCommandCode)reader.ReadByte());
        }

        /// <summary>
        /// Writes the header.
        /// </summary>
        public void Write(ConetDataWriter writer)
        {
            writer.WriteRaw(this.Destination.GetBytes());
            writer.WriteRaw(this.Source.GetBytes());
            writer.WriteByte((byte)this.CommandCode);
        }
    }
}
