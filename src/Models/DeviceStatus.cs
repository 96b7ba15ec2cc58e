namespace Conet.Models
{
    using System;
    using System.Collections.Generic;
    using Conet.Types;

    /// <summary>
    /// Status and counters of a device.
    /// </summary>
    public class DeviceStatus
    {
        public StatusCounter ErrorCounter { get; } = new StatusCounter();

        public StatusCounter WarningCounter { get; } = new StatusCounter();

        public StatusCounter PushCounter { get; } = new StatusCounter();

        public StatusCounter SimpleSearchCounter { get; } = new StatusCounter();

        public ushort ErrorNum { get; set; }

        public ushort WarningNum { get; set; }

        public byte ToolControl { get; set; }

        public ConetEnums.OperationTypes Operation { get; set; }

        public ConetEnums.LinkModes LinkMode { get; set; }

        /// <summary>
        /// Seconds since the device was powered on.
        /// </summary>
        public uint RunTime { get; set; }

        public DateTime ClockTime { get; set; }

        public List<DeviceError> Errors { get; set; }

        public List<DeviceError> Warnings { get; set; }

        /// <summary>
        /// Push events read so far.
        /// </summary>
        public List<DeviceEvent> Pushes { get; set; } = new List<DeviceEvent>();
    }
}
