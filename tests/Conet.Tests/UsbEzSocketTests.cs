namespace Conet.Tests
{
    using System;
    using System.IO;
    using Conet;
    using Xunit;

    /// <summary>
    /// Issue 15: USB search over a temporary sysfs folder and EZSocket search over a stations file.
    /// </summary>
    public class UsbEzSocketTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Starts from an empty registry.
        /// </summary>
        public UsbEzSocketTests()
        {
            Directory.CreateDirectory(this.folder);
            ConetManager.Instance.DeleteDetectedDevs();
        }

        /// <summary>
        /// Clears the variables and the folder.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CONET_USB_ROOT", null);
            Environment.SetEnvironmentVariable("EZSWRAPPER_STATIONS", null);
            ConetManager.Instance.DeleteDetectedDevs();
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// The 24-hex serial is found with name and tty; a second search refreshes.
        /// </summary>
        [Fact]
        public void UsbSearchFindsConetSerialOnly()
        {
            string dev = Path.Combine(this.folder, "1-1");
            Directory.CreateDirectory(Path.Combine(dev, "1-1:1.0", "tty", "ttyACM3"));
            File.WriteAllText(Path.Combine(dev, "serial"), "031000000000000000000009\n");
            File.WriteAllText(Path.Combine(dev, "product"), "USB Unit\n");
            Directory.CreateDirectory(Path.Combine(this.folder, "1-2"));
            File.WriteAllText(Path.Combine(this.folder, "1-2", "serial"), "ABC123\n");
            Environment.SetEnvironmentVariable("CONET_USB_ROOT", this.folder);
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.UsbSearch);
            var devs = ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.UsbSearch);
            Assert.Single(devs);
            var found = devs["031000000000000000000009"];
            Assert.Equal("USB Unit", found.Name);
            Assert.Equal("/dev/ttyACM3", found.ConnectionInfo.SerialOptions.PortName);
            Assert.Equal(ConetManager.UpdateTypes.UsbSearch, found.DetectedType);
        }

        /// <summary>
        /// Both stations of the file appear; no file gives none.
        /// </summary>
        [Fact]
        public void EzSocketSearchListsStations()
        {
            Assert.Empty(ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.EZSocketSearch));
            string file = Path.Combine(this.folder, "stations.txt");
            File.WriteAllText(file, "0A1000000000000000000001,St A,COM3\n0A1000000000000000000002,St B,COM4\n");
            Environment.SetEnvironmentVariable("EZSWRAPPER_STATIONS", file);
            var devs = ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.EZSocketSearch);
            Assert.Equal(2, devs.Count);
            Assert.Equal("COM4", devs["0A1000000000000000000002"].ConnectionInfo.SerialOptions.PortName);
        }
    }
}
