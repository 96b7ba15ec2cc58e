/*
 * Describes the WD search. The request is only the command code because WriteRequest writes
 * nothing. ParseReply unpacks a reply after WdCommandBase.Parse has read the code byte and created
 * this command.
 */
namespace Conet.Drivers.Conet
{
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// WD search. The request has no body; a reply carries the device id (12 bytes), unit name,
    /// operation (1 byte), its IPv4 entry and hardware info.
    /// </summary>
    public class WdSearchCommand : WdCommandBase
    {
        public DeviceId DeviceId { get; private set; }

        public string UnitName { get; private set; }

        public DeviceStatus DeviceStatus { get; private set; }

        public ConnectionInfo ConnectionInfo { get; private set; }

        public HardwareInfo HardwareInfo { get; private set; }

        public override ConetEnums.WdCommandCode GetCommandCode()
        {
            return ConetEnums.WdCommandCode.DeviceSearchCode;
        }

        protected override void WriteRequest(ConetDataWriter writer)
        {
        }

        protected override void ParseReply(ConetDataReader reader)
        {
            // The 12 raw bytes carry no device type, so Wd is set here.
            this.DeviceId = new DeviceId(reader.ReadRaw(12)) { Type = ConetEnums.DeviceTypes.Wd };
            this.UnitName = reader.ReadString();
            this.DeviceStatus = new DeviceStatus { Operation = (ConetEnums.OperationTypes)reader.ReadByte() };
            // The reply holds only an IPv4 entry, so the type is fixed to IPv4 and that entry goes
            // in the first slot.
            this.ConnectionInfo = new ConnectionInfo { Type = ConetEnums.ConnectionTypes.IPv4 };
            this.ConnectionInfo.IPv4[0] = reader.ReadEthernetOptions();
            this.HardwareInfo = reader.ReadHardwareInfo();
        }
    }
}
