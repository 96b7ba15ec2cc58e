namespace Conet.Models
{
    using System;

    /// <summary>
    /// One push event of a device. Events are equal when Id, Code and Time are, so a reread
    /// event is recognised.
    /// </summary>
    public class DeviceEvent
    {
        public ushort Id { get; set; }

        /// <summary>
        /// Event code.
        /// </summary>
        public ushort Code { get; set; }

        /// <summary>
        /// When the event occurred, by the device's clock.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The device keeps this event across restarts.
        /// </summary>
        public bool IsSavePush { get; set; }

        public bool IsLastBoot { get; set; }

        /// <summary>
        /// When the device started, as seen when the event was read.
        /// </summary>
        public DateTime DeviceStartupTime { get; set; }

        /// <summary>
        /// Compares Id, Code and Time.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DeviceEvent other && (this.Id == other.Id) && (this.Code == other.Code) && (this.Time == other.Time);
        }

        /// <summary>
        /// Hash of Id, Code and Time.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(this.Id, this.Code, this.Time);
        }
    }
}
