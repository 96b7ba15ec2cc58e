namespace Conet.Models
{
    using System.Collections.Generic;
    using Conet.Types;

    /// <summary>
    /// How a device is connected.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// Connection flags.
        /// </summary>
        public ConetEnums.ConnectionTypes Type { get; set; }

        /// <summary>
        /// IPv4 entries; a new object holds one empty entry.
        /// </summary>
        public List<EthernetOptions> IPv4 { get; set; } = new List<EthernetOptions> { new EthernetOptions() };

        /// <summary>
        /// IPv6 entries; a new object holds one empty entry.
        /// </summary>
        public List<EthernetOptions> IPv6 { get; set; } = new List<EthernetOptions> { new EthernetOptions() };

        /// <summary>
        /// Serial settings.
        /// </summary>
        public SerialOptions SerialOptions { get; set; }

        /// <summary>
        /// Display position on an expansion unit.
        /// </summary>
        public byte ExpantionDispPos { get; set; }

        /// <summary>
        /// IO-Link port number.
        /// </summary>
        public byte IoLinkPortNumber { get; set; }
    }
}
