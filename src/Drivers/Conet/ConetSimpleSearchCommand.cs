/*
 * Builds the simple search request as a broadcast with no AES parameters and reads a compact reply
 * into read-only counters and status fields. The reply matches the full search reply without the
 * name, connection and hardware parts, and ends with a simple search counter.
 */
namespace Conet.Drivers.Conet
{
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Simple search broadcast. The request body is the response filter. A reply body holds the
    /// error, warning and push counters, error and warning numbers (2 bytes each), operation, tool
    /// control, link mode and auth status (1 each) and the simple search counter (2).
    /// </summary>
    public class ConetSimpleSearchCommand : ConetCommandBase
    {
        private readonly byte[] responseFilter;

        public ConetSimpleSearchCommand(DeviceId source, byte[] responseFilter, ConetSecurityArea.TSendParameters sec)
            : base(ConetHeader.Broadcast, source, ConetEnums.ConetCommandCode.DeviceSimpleSearch, sec, null)
        {
            this.responseFilter = responseFilter;
        }

        /// <summary>
        /// Leaves the filter null and the reply properties at their defaults until ParseData sets
        /// them.
        /// </summary>
        internal ConetSimpleSearchCommand()
        {
        }

        public ushort ErrorCounter { get; private set; }

        public ushort WarningCounter { get; private set; }

        public ushort PushCounter { get; private set; }

        public ushort ErrorNum { get; private set; }

        public ushort WarningNum { get; private set; }

        public ConetEnums.OperationTypes Operation { get; private set; }

        public byte ToolControl { get; private set; }

        public ConetEnums.LinkModes LinkMode { get; private set; }

        public byte AuthenticationStatus { get; private set; }

        public ushort SimpleSearchCounter { get; private set; }

        protected override byte[] GetDataBytes()
        {
            var writer = new ConetDataWriter();
            // The body is only the length-prefixed filter, the same encoding the full search uses.
            writer.WriteShortBytes(this.responseFilter);
            return writer.ToArray();
        }

        protected override void ParseData(ConetDataReader reader)
        {
            // Reading starts at the error counter with no leading name, and the fields follow the
            // layout in order, so reordering them misreads every later value.
            this.ErrorCounter = reader.ReadUInt16();
            this.WarningCounter = reader.ReadUInt16();
            this.PushCounter = reader.ReadUInt16();
            this.ErrorNum = reader.ReadUInt16();
            this.WarningNum = reader.ReadUInt16();
            this.Operation = (ConetEnums.OperationTypes)reader.ReadByte();
            this.ToolControl = reader.ReadByte();
            this.LinkMode = (ConetEnums.LinkModes)reader.ReadByte();
            this.AuthenticationStatus = reader.ReadByte();
            // The reply body is 16 bytes in all: five 2-byte values and four 1-byte values, then
            // this counter at offset 14.
            this.SimpleSearchCounter = reader.ReadUInt16();
        }
    }
}
