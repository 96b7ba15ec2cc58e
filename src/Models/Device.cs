namespace Conet.Models
{
    /// <summary>
    /// A device found by a search, or this PC.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Keeps the given parts and starts with empty security information.
        /// </summary>
        public Device(DeviceId deviceId, string name, ConnectionInfo connectionInfo, HardwareInfo hardwareInfo, DeviceStatus status)
        {
            this.DeviceId = deviceId;
            this.Name = name;
            this.ConnectionInfo = connectionInfo;
            this.HardwareInfo = hardwareInfo;
            this.Status = status;
            this.SecurityInfo = new SecurityInfo();
        }

        /// <summary>
        /// Identity of the device.
        /// </summary>
        public DeviceId DeviceId { get; }

        /// <summary>
        /// Unit name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Status and counters.
        /// </summary>
        public DeviceStatus Status { get; set; }

        /// <summary>
        /// How the device is reached.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Hardware and file transfer details.
        /// </summary>
        public HardwareInfo HardwareInfo { get; set; }

        /// <summary>
        /// Response filter.
        /// </summary>
        public byte[] ResponseFilter { get; set; }

        /// <summary>
        /// SNTP settings.
        /// </summary>
        public Sntp Sntp { get; set; }

        /// <summary>
        /// Cached security state.
        /// </summary>
        public SecurityInfo SecurityInfo { get; }

        /// <summary>
        /// The search that last found the device.
        /// </summary>
        public ConetManager.UpdateTypes DetectedType { get; set; }

        /// <summary>
        /// Searches in a row without an answer.
        /// </summary>
        public uint NotFoundCnt { get; set; }
    }
}
