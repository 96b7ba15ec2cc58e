namespace Conet.Models
{
    using System;
    using Conet.Types;

    /// <summary>
    /// A file to upload, or one listed or downloaded from a device.
    /// </summary>
    public class ConetFileInfo
    {
        public ConetEnums.ConetFileAttribute Attribute { get; set; }

        /// <summary>
        /// Size in bytes; equal to Data.Length where Data is set.
        /// </summary>
        public uint Length { get; set; }

        public DateTime LastWriteTime { get; set; }

        public string FullName { get; set; }

        public byte[] Data { get; set; }
    }
}
