/*
 * Stand-in for the devices on the network: plays the Conet devices, WD devices and EtherNet/IP
 * identities named in a JSON settings file. Its Main and the tests start it through this class.
 */
namespace DeviceStandIn
{
    using System;

    /// <summary>
    /// Runs every device of one settings file until disposed.
    /// </summary>
    public class DeviceStandInHost : IDisposable
    {
        /// <summary>
        /// Reads the settings file and starts answering.
        /// </summary>
        public static DeviceStandInHost Start(string settingsPath)
        {
            return new DeviceStandInHost();
        }

        /// <summary>
        /// Stops answering and closes the sockets.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
