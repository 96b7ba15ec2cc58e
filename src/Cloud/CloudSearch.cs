namespace Conet.Cloud
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ConetCommon.Logs;
    using global::Conet.Models;
    using global::Conet.Types;
    using ZentaVexIoTUnit;

    /// <summary>
    /// Lists the devices the cloud knows, one comma-separated record a device: field 1 the name,
    /// field 9 the firmware version, field 10 the id as hex.
    /// </summary>
    public class CloudSearch
    {
        private const string DeviceListUri = "https://cloud-api.example/device/list";

        /// <summary>
        /// Downloads the device list; no devices when the download fails.
        /// </summary>
        public IEnumerable<Device> GetDevices()
        {
            var devs = new List<Device>();
            string folder = Path.GetTempPath();
            string fileName = "cloud_device_list";
            var api = new WebAPIAccsess(DeviceListUri, null, "xxxx", "xxxx", "YOUR_API_KEY");
            if (!api.CloudFileDownload(folder, fileName))
            {
                ConetLog.Print(LogLevels.Warning, LogTypes.Others, "Cloud device list download failed.");
                return devs;
            }

            foreach (string line in File.ReadAllLines(folder + fileName))
            {
                var fields = line.Split(',');
                if (fields.Length < 11)
                {
                    continue;
                }

                var di = new DeviceId(Convert.FromHexString(fields[10]));
                di.Type = ConetEnums.DeviceTypes.Conet;
                var con = new ConnectionInfo();
                con.IPv4[0].Port1.Number = 0x8001;
                con.Type = ConetEnums.ConnectionTypes.Cloud;
                var hard = new HardwareInfo();
                hard.FirmwareVersionForWd = fields[9];
                devs.Add(new Device(di, fields[1], con, hard, new DeviceStatus()));
            }

            File.Delete(folder + fileName);
            return devs;
        }
    }
}
