namespace Conet.Models
{
    using Conet.Types;

    /// <summary>
    /// Hardware and file transfer details of a device.
    /// </summary>
    public class HardwareInfo
    {
        /// <summary>
        /// Encoding of file paths on the device.
        /// </summary>
        public ConetEnums.CharacterCodes FilePathEncoding { get; set; }

        /// <summary>
        /// Bytes per upload fragment; never 0, since uploads advance by it.
        /// </summary>
        public ushort UploadFragmentSize { get; set; } = 1024;

        /// <summary>
        /// Firmware version as WD and cloud devices report it.
        /// </summary>
        public string FirmwareVersionForWd { get; set; }
    }
}
