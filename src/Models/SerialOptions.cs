namespace Conet.Models
{
    /// <summary>
    /// Serial port settings of a device.
    /// </summary>
    public class SerialOptions
    {
        public string PortName { get; set; }

        public uint BaudRate { get; set; }
    }
}
