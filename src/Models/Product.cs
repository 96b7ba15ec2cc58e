namespace Conet.Models
{
    using Conet.Types;

    /// <summary>
    /// A product of the product table, keyed by product id.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// 24-bit product id.
        /// </summary>
        public int Key { get; set; }

        public string VenderId { get; set; }

        /// <summary>
        /// EtherNet/IP product code in decimal.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Protocol of the product's second port.
        /// </summary>
        public ConetEnums.CommunicationProtocols Protocol { get; set; }
    }
}
