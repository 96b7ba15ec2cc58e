// Stand-in for the cloud Web API service: the devices the stand-in cloud starts with.
namespace CloudWebApiStandIn
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;

    /// <summary>
    /// Settings of the stand-in cloud.
    /// </summary>
    public class CloudSettings
    {
        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        public List<CloudDevice> Devices { get; set; } = new List<CloudDevice>();

        /// <summary>
        /// Loads settings from a JSON file.
        /// </summary>
        /// <param name="path">The settings file.</param>
        /// <returns>The settings.</returns>
        public static CloudSettings Load(string path)
        {
            var options = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<CloudSettings>(File.ReadAllText(path), options);
        }
    }
}
