namespace Conet.Models
{
    /// <summary>
    /// SNTP settings of a device.
    /// </summary>
    public class Sntp
    {
        public string ServerAddress { get; set; }

        /// <summary>
        /// Minutes between synchronisations.
        /// </summary>
        public ushort Interval { get; set; }
    }
}
