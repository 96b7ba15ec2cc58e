/*
 * The 12-byte identity of a device. Key and DeviceCodeString are its 24 upper-case hex digits, so
 * every search path files one device under the same key whatever its Type.
 */
namespace Conet.Models
{
    using System;
    using System.Linq;
    using Conet.Types;

    /// <summary>
    /// Identity of a device.
    /// </summary>
    public class DeviceId
    {
        private readonly byte[] id;

        /// <summary>
        /// Keeps a copy of the id bytes; Type starts at None.
        /// </summary>
        public DeviceId(byte[] id)
        {
            this.id = (byte[])id.Clone();
        }

        /// <summary>
        /// Registry key: the id as upper-case hex digits.
        /// </summary>
        public string Key => Convert.ToHexString(this.id);

        /// <summary>
        /// The id as upper-case hex digits, as the cloud names devices.
        /// </summary>
        public string DeviceCodeString => this.Key;

        /// <summary>
        /// Bytes 0 to 2, high byte first.
        /// </summary>
        public int ProductId => (this.id[0] << 16) | (this.id[1] << 8) | this.id[2];

        /// <summary>
        /// Kinds of device this id was found as.
        /// </summary>
        public ConetEnums.DeviceTypes Type { get; set; }

        public static bool operator ==(DeviceId a, DeviceId b)
        {
            return ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        }

        public static bool operator !=(DeviceId a, DeviceId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// A copy of the id bytes, as they go on the wire.
        /// </summary>
        public byte[] GetBytes()
        {
            return (byte[])this.id.Clone();
        }

        /// <summary>
        /// Ids are equal when their bytes are.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DeviceId other && this.id.SequenceEqual(other.id);
        }

        /// <summary>
        /// Hash of the key.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }
    }
}
