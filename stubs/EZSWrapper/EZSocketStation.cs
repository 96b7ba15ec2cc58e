// Stand-in for the EZSocket wrapper library: one station as listed by EZSocketWrapper.
namespace EZSWrapper.src
{
    /// <summary>
    /// A station found by <see cref="EZSocketWrapper.GetStations"/>.
    /// </summary>
    public class EZSocketStation
    {
        /// <summary>
        /// Gets or sets the station id (24 hex digits).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the station name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the port the station is attached to (e.g. COM3).
        /// </summary>
        public string Port { get; set; }
    }
}
