namespace Conet.Models
{
    /// <summary>
    /// One error or warning entry of a device.
    /// </summary>
    public class DeviceError
    {
        /// <summary>
        /// Error or warning code.
        /// </summary>
        public ushort Code { get; set; }
    }
}
