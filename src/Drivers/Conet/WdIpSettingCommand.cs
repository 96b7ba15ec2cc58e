namespace Conet.Drivers.Conet
{
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// WD IP setting. The request carries the name, the user password and the IPv4 entry; the
    /// device whose MAC address the entry holds takes it. The reply carries the error code.
    /// </summary>
    public class WdIpSettingCommand : WdCommandBase
    {
        private readonly string name;

        private readonly string password;

        private readonly EthernetOptions options;

        public WdIpSettingCommand(string name, string password, EthernetOptions eo)
        {
            this.name = name;
            this.password = password;
            this.options = eo;
        }

        internal WdIpSettingCommand()
        {
        }

        public ConetEnums.WdError WdErrorCode { get; private set; }

        public override ConetEnums.WdCommandCode GetCommandCode()
        {
            return ConetEnums.WdCommandCode.IPSettingCode;
        }

        protected override void WriteRequest(ConetDataWriter writer)
        {
            writer.WriteString(this.name);
            writer.WriteString(this.password);
            writer.WriteEthernetOptions(this.options);
        }

        protected override void ParseReply(ConetDataReader reader)
        {
            this.WdErrorCode = (ConetEnums.WdError)reader.ReadByte();
        }
    }
}
