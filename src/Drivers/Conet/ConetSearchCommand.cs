/*
 * Builds the full device search request as a broadcast with no AES parameters and unpacks one
 * device's reply into read-only properties. GetDataBytes writes the stored response filter as the
 * whole body, and ParseData reads the reply fields strictly in wire order, collecting the
 * connection fields into a ConnectionInfo before it reads the hardware info.
 */
namespace Conet.Drivers.Conet
{
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Full search broadcast. The request body is the response filter (1-byte length + bytes).
    /// A reply body holds: name; error, warning and push counters (2 bytes each); error and
    /// warning numbers (2 each); operation, tool control, link mode and auth status (1 each);
    /// connection type (2), IPv4 entry, IPv6 entry, serial options, expansion position (1),
    /// IO-Link port (1); hardware info.
    /// </summary>
    public class ConetSearchCommand : ConetCommandBase
    {
        private readonly byte[] responseFilter;

        public ConetSearchCommand(DeviceId source, byte[] responseFilter, ConetSecurityArea.TSendParameters sec)
            : base(ConetHeader.Broadcast, source, ConetEnums.ConetCommandCode.DeviceSearch, sec, null)
        {
            this.responseFilter = responseFilter;
        }

        /// <summary>
        /// Leaves the filter null and every reply property at its default until ParseData fills
        /// them.
        /// </summary>
        internal ConetSearchCommand()
        {
        }

        public string Name { get; private set; }

        public ushort ErrorCounter { get; private set; }

        public ushort WarningCounter { get; private set; }

        public ushort PushCounter { get; private set; }

        public ushort ErrorNum { get; private set; }

        public ushort WarningNum { get; private set; }

        public ConetEnums.OperationTypes Operation { get; private set; }

        public byte ToolControl { get; private set; }

        public ConetEnums.LinkModes LinkMode { get; private set; }

        public byte AuthenticationStatus { get; private set; }

        public ConnectionInfo ConnectionInfo { get; private set; }

        public HardwareInfo HardwareInfo { get; private set; }

        protected override byte[] GetDataBytes()
        {
            var writer = new ConetDataWriter();
            // The filter is the only body content, so the body is a length byte plus the filter; a
            // 3-byte filter gives a 4-byte body.
            writer.WriteShortBytes(this.responseFilter);
            return writer.ToArray();
        }

        protected override void ParseData(ConetDataReader reader)
        {
            // Each read advances the reader, so this order must match the reply layout exactly;
            // moving one line shifts every field after it.
            this.Name = reader.ReadString();
            this.ErrorCounter = reader.ReadUInt16();
            this.WarningCounter = reader.ReadUInt16();
            this.PushCounter = reader.ReadUInt16();
            this.ErrorNum = reader.ReadUInt16();
            this.WarningNum = reader.ReadUInt16();
            this.Operation = (ConetEnums.OperationTypes)reader.ReadByte();
            this.ToolControl = reader.ReadByte();
            this.LinkMode = (ConetEnums.LinkModes)reader.ReadByte();
            this.AuthenticationStatus = reader.ReadByte();
            // The connection fields go into a local object that is published only at the end, so
            // if a read throws partway ConnectionInfo stays unset.
            var co = new ConnectionInfo();
            co.Type = (ConetEnums.ConnectionTypes)reader.ReadUInt16();
            // Only the first IPv4 and IPv6 slots are filled, which needs those collections to have
            // a first slot already.
            co.IPv4[0] = reader.ReadEthernetOptions();
            co.IPv6[0] = reader.ReadEthernetOptions();
            co.SerialOptions = reader.ReadSerialOptions();
            co.ExpantionDispPos = reader.ReadByte();
            co.IoLinkPortNumber = reader.ReadByte();
            this.ConnectionInfo = co;
            this.HardwareInfo = reader.ReadHardwareInfo();
        }
    }
}
