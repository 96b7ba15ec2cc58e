/*
 * Turns each station the EZSocket wrapper reports into a Device reached over RS-232C, keyed by the
 * station's hex id and using the station's port as its serial port name.
 */
namespace Conet.Drivers.EZSocket
{
    using System;
    using System.Collections.Generic;
    using EZSWrapper.src;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Lists the stations the EZSocket wrapper reaches as serial devices.
    /// </summary>
    public class EZSocketSearch
    {
        /// <summary>
        /// One device a station.
        /// </summary>
        public IEnumerable<Device> GetDevices()
        {
            var devs = new List<Device>();
            foreach (EZSocketStation station in new EZSocketWrapper().GetStations())
            {
                // Convert.FromHexString throws FormatException on an odd-length or non-hex id,
                // which ends the whole listing.
                var id = new DeviceId(Convert.FromHexString(station.Id)) { Type = ConetEnums.DeviceTypes.Conet };
                var co = new ConnectionInfo { Type = ConetEnums.ConnectionTypes.Rs232c };
                co.SerialOptions = new SerialOptions { PortName = station.Port };
                // Hardware and status start at defaults, so UploadFragmentSize is 1024.
                devs.Add(new Device(id, station.Name, co, new HardwareInfo(), new DeviceStatus()));
            }

            return devs;
        }
    }
}
