namespace Conet.Drivers.EtherNetIp.ExplicitCommands
{
    /// <summary>
    /// Socket address of an identity item.
    /// </summary>
    public class SocketAddress
    {
        /// <summary>
        /// IPv4 address as a dotted quad.
        /// </summary>
        public string SinAddr { get; set; }
    }
}
