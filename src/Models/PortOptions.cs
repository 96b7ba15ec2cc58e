namespace Conet.Models
{
    using Conet.Types;

    /// <summary>
    /// One port of an Ethernet entry.
    /// </summary>
    public class PortOptions
    {
        public ushort Number { get; set; }

        public ConetEnums.CommunicationProtocols CommMethod { get; set; }

        public ConetEnums.OpenMethodTypes OpenMethod { get; set; }

        public ConetEnums.ProtocolTypes ProtocolType { get; set; }
    }
}
