namespace Conet
{
    using System;
    using System.Collections.Generic;
    using Conet.Models;
    using Conet.Types;

    /// <summary>
    /// What one mock device file holds: the id and what the mock setters change.
    /// </summary>
    public class MockDeviceRecord
    {
        /// <summary>
        /// The device id as 24 hex digits.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public ConetEnums.ConnectionTypes ConnectionType { get; set; }

        public byte[] ResponseFilter { get; set; }

        public ConetEnums.OperationTypes Operation { get; set; }

        public DateTime ClockTime { get; set; }

        public Sntp Sntp { get; set; }

        public EthernetOptions IPv4 { get; set; }

        public EthernetOptions IPv6 { get; set; }

        public SerialOptions SerialOptions { get; set; }

        public HardwareInfo HardwareInfo { get; set; }
    }
}
