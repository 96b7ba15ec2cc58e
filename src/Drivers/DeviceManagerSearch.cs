namespace Conet.Drivers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Lists this machine's USB Conet devices from sysfs (/sys/bus/usb/devices, or the folder in
    /// CONET_USB_ROOT): a device whose serial is 24 hex digits has that id, its product as name
    /// and its tty as serial port.
    /// </summary>
    public class DeviceManagerSearch
    {
        /// <summary>
        /// One device a USB Conet device.
        /// </summary>
        public IEnumerable<Device> GetDevices()
        {
            var devs = new List<Device>();
            string root = Environment.GetEnvironmentVariable("CONET_USB_ROOT") ?? "/sys/bus/usb/devices";
            if (!Directory.Exists(root))
            {
                return devs;
            }

            foreach (string folder in Directory.GetDirectories(root))
            {
                string serialFile = Path.Combine(folder, "serial");
                string serial = File.Exists(serialFile) ? File.ReadAllText(serialFile).Trim() : string.Empty;
                if (!Regex.IsMatch(serial, "^[0-9A-Fa-f]{24}$"))
                {
                    continue;
                }

                string productFile = Path.Combine(folder, "product");
                string name = File.Exists(productFile) ? File.ReadAllText(productFile).Trim() : string.Empty;
                var co = new ConnectionInfo { Type = ConetEnums.ConnectionTypes.Usb };
                string tty = Directory.GetDirectories(folder, "tty*", SearchOption.AllDirectories)
                    .Where(x => Path.GetFileName(Path.GetDirectoryName(x)) == "tty").FirstOrDefault();
                if (tty != null)
                {
                    co.SerialOptions = new SerialOptions { PortName = "/dev/" + Path.GetFileName(tty) };
                }

                var id = new DeviceId(Convert.FromHexString(serial)) { Type = ConetEnums.DeviceTypes.Conet };
                devs.Add(new Device(id, name, co, new HardwareInfo(), new DeviceStatus()));
            }

            return devs;
        }
    }
}
