namespace Conet.Drivers.EtherNetIp.ExplicitCommands
{
    /// <summary>
    /// One CIP Identity item.
    /// </summary>
    public class TargetItem
    {
        /// <summary>
        /// Vendor id.
        /// </summary>
        public ushort VenderId { get; set; }

        /// <summary>
        /// Device type.
        /// </summary>
        public ushort DeviceType { get; set; }

        /// <summary>
        /// Product code.
        /// </summary>
        public ushort ProductCode { get; set; }

        /// <summary>
        /// Serial number.
        /// </summary>
        public uint SerialNumber { get; set; }

        /// <summary>
        /// Product name.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Address the identity gives for itself.
        /// </summary>
        public SocketAddress SocketAddress { get; set; }
    }
}
