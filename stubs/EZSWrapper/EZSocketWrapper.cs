// Stand-in for the EZSocket wrapper library: stations come from the text file named by
// the environment variable EZSWRAPPER_STATIONS ("id,name,port" per line).
namespace EZSWrapper.src
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Lists the EZSocket stations.
    /// </summary>
    public class EZSocketWrapper
    {
        /// <summary>
        /// Reads the stations file named by EZSWRAPPER_STATIONS at each call. Blank lines and
        /// lines starting with '#' are skipped; no variable or no file gives an empty list.
        /// </summary>
        /// <returns>The stations found.</returns>
        public List<EZSocketStation> GetStations()
        {
            List<EZSocketStation> stations = new List<EZSocketStation>();
            string path = Environment.GetEnvironmentVariable("EZSWRAPPER_STATIONS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return stations;
            }

            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                string[] fields = line.Split(',');
                stations.Add(new EZSocketStation
                {
                    Id = fields[0].Trim(),
                    Name = fields.Length > 1 ? fields[1].Trim() : string.Empty,
                    Port = fields.Length > 2 ? fields[2].Trim() : string.Empty,
                });
            }

            return stations;
        }
    }
}
