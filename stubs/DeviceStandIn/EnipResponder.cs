/*
 * Temporary placeholder; the other helper replaces this file.
 */
namespace DeviceStandIn
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// Placeholder responder.
    /// </summary>
    public class EnipResponder : IDisposable
    {
        /// <summary>
        /// Takes the device array.
        /// </summary>
        public EnipResponder(JsonElement devices)
        {
        }

        /// <summary>
        /// Starts answering.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Stops answering.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
