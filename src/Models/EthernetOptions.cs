namespace Conet.Models
{
    using Conet.Types;

    /// <summary>
    /// One Ethernet address with its settings and two ports.
    /// </summary>
    public class EthernetOptions
    {
        public ConetEnums.DhcpMode Dhcp { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public string Subnet { get; set; }

        public string Gateway { get; set; }

        public ConetEnums.DnsMode Dns { get; set; }

        public string PreferredDns { get; set; }

        public string AlternateDns { get; set; }

        /// <summary>
        /// First port.
        /// </summary>
        public PortOptions Port1 { get; set; } = new PortOptions();

        /// <summary>
        /// Second port.
        /// </summary>
        public PortOptions Port2 { get; set; } = new PortOptions();
    }
}
