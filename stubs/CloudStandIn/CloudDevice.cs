// Stand-in for the cloud Web API service: one device known to the cloud and its IPv4 settings.
namespace CloudWebApiStandIn
{
    /// <summary>
    /// A device the stand-in cloud answers for.
    /// </summary>
    public class CloudDevice
    {
        /// <summary>Gets or sets the device code (24 upper-case hex digits).</summary>
        public string Code { get; set; }

        /// <summary>Gets or sets the device name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the firmware version.</summary>
        public string Firmware { get; set; }

        /// <summary>Gets or sets the result code the device answers with (0 = OK).</summary>
        public int Result { get; set; }

        /// <summary>Gets or sets the DHCP mode (hex).</summary>
        public string Dhcp { get; set; }

        /// <summary>Gets or sets the IP address.</summary>
        public string IpAddress { get; set; }

        /// <summary>Gets or sets the subnet mask.</summary>
        public string Subnet { get; set; }

        /// <summary>Gets or sets the gateway.</summary>
        public string Gateway { get; set; }

        /// <summary>Gets or sets the DNS mode (hex).</summary>
        public string Dns { get; set; }

        /// <summary>Gets or sets the preferred DNS server.</summary>
        public string PreferredDns { get; set; }

        /// <summary>Gets or sets the alternate DNS server.</summary>
        public string AlternateDns { get; set; }

        /// <summary>Gets or sets the MAC address (12 hex digits).</summary>
        public string Mac { get; set; }

        /// <summary>Gets or sets the port 1 number.</summary>
        public int Port1Number { get; set; }

        /// <summary>Gets or sets the port 1 communication method (hex).</summary>
        public string Port1CommMethod { get; set; }

        /// <summary>Gets or sets the port 1 open method (hex).</summary>
        public string Port1OpenMethod { get; set; }

        /// <summary>Gets or sets the port 1 protocol type (hex).</summary>
        public string Port1ProtocolType { get; set; }

        /// <summary>Gets or sets the port 2 number.</summary>
        public int Port2Number { get; set; }

        /// <summary>Gets or sets the port 2 communication method (hex).</summary>
        public string Port2CommMethod { get; set; }

        /// <summary>Gets or sets the port 2 open method (hex).</summary>
        public string Port2OpenMethod { get; set; }

        /// <summary>Gets or sets the port 2 protocol type (hex).</summary>
        public string Port2ProtocolType { get; set; }
    }
}
