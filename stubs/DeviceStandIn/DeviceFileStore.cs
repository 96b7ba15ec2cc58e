/*
 * Stand-in for one Conet device's file system (placeholder until the file commands are played).
 */
namespace DeviceStandIn
{
    using System.Text.Json;
    using Conet.Types;

    /// <summary>
    /// One device's files and its answers to the file commands.
    /// </summary>
    public class DeviceFileStore
    {
        /// <summary>
        /// Reads the device's entry of devices.json.
        /// </summary>
        public DeviceFileStore(JsonElement settings)
        {
        }

        /// <summary>
        /// Gives the plain reply data area for a plain request data area, or null when not answered.
        /// </summary>
        public byte[] Answer(ConetEnums.ConetCommandCode code, byte[] data)
        {
            return null;
        }
    }
}
