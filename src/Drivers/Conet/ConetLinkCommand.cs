namespace Conet.Drivers.Conet
{
    using System.Collections.Generic;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Link broadcast. The request body is the response filter, the link timeout in ms (4 bytes)
    /// and the selected devices (2-byte count + 12-byte ids). Devices answer with a full search
    /// reply, which ConetComm files as one.
    /// </summary>
    public class ConetLinkCommand : ConetCommandBase
    {
        private readonly byte[] body;

        public ConetLinkCommand(DeviceId source, byte[] responseFilter, int linkTimeout, List<DeviceId> selected, ConetSecurityArea.TSendParameters sec)
            : this(ConetEnums.ConetCommandCode.Link, source, responseFilter, linkTimeout, selected, sec)
        {
        }

        protected ConetLinkCommand(ConetEnums.ConetCommandCode code, DeviceId source, byte[] responseFilter, int linkTimeout, List<DeviceId> selected, ConetSecurityArea.TSendParameters sec)
            : base(ConetHeader.Broadcast, source, code, sec, null)
        {
            var writer = new ConetDataWriter();
            writer.WriteShortBytes(responseFilter);
            writer.WriteUInt32((uint)linkTimeout);
            writer.WriteUInt16((ushort)selected.Count);
            selected.ForEach(x => writer.WriteRaw(x.GetBytes()));
            this.body = writer.ToArray();
        }

        protected override byte[] GetDataBytes()
        {
            return this.body;
        }

        protected override void ParseData(ConetDataReader reader)
        {
        }
    }
}
