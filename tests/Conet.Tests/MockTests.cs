/*
 * Tests ConetManager's MockSearch, which builds devices from files in the folder named by MockPath
 * and saves setter changes back to those files. Each test instance copies the repository's mocks
 * files into a fresh temporary folder, so setters can rewrite them without touching the originals.
 * It then clears the singleton's detected devices and points MockPath at the copy. Dispose clears
 * the devices again, resets MockPath to empty and deletes the copy. Devices are looked up by key
 * in the dictionary that UpdateDevices returns.
 */
namespace Conet.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Conet;
    using Conet.Types;
    using Xunit;

    /// <summary>
    /// Issue 13: mock search and mock setters over a temporary copy of mocks/.
    /// </summary>
    public class MockTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, and the GUID gives every instance its own
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mocks-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Copies mocks/ and points MockPath at the copy.
        /// </summary>
        public MockTests()
        {
            // Climbs five directories from the build output folder to reach the repository's mocks
            // folder.
            string src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../mocks"));
            Directory.CreateDirectory(this.folder);
            // Directory.GetFiles lists only top-level files, so subfolders of mocks are not
            // copied.
            foreach (string f in Directory.GetFiles(src))
            {
                File.Copy(f, Path.Combine(this.folder, Path.GetFileName(f)));
            }

            // Devices are cleared before MockPath changes, so no device found elsewhere is still
            // present when the mocks are searched.
            ConetManager.Instance.DeleteDetectedDevs();
            ConetManager.Instance.MockPath = this.folder;
        }

        /// <summary>
        /// Forgets the mocks.
        /// </summary>
        public void Dispose()
        {
            ConetManager.Instance.DeleteDetectedDevs();
            // MockPath is reset before the folder is deleted, so the manager is no longer pointed
            // at a path that is about to disappear.
            ConetManager.Instance.MockPath = string.Empty;
            // The recursive flag removes the folder together with the files the setters rewrote.
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Both mocks are found with their names.
        /// </summary>
        [Fact]
        public void MockSearchFindsBoth()
        {
            var devs = ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.MockSearch);
            Assert.Equal("Mock Unit 31000", devs["031000000000000000000001"].Name);
            Assert.Equal("Mock Unit 52000", devs["052000000000000000000002"].Name);
            var id = devs["031000000000000000000001"].DeviceId;
            // The id produced by a mock search carries the Mock type flag, and the register reads
            // below succeed for it.
            Assert.True(id.Type.HasFlag(ConetEnums.DeviceTypes.Mock));
            Assert.Equal(ConetManager.ComProcResult.Success, ConetManager.Instance.GetUnitName(id));
            Assert.Equal(ConetManager.ComProcResult.Success, ConetManager.Instance.GetTimeInfo(id));
        }

        /// <summary>
        /// Setters save the file and the next search shows the change.
        /// </summary>
        [Fact]
        public void SettersPersistAcrossSearch()
        {
            var m = ConetManager.Instance;
            // The device is taken by key straight from the MockSearch result.
            var dev = m.UpdateDevices(ConetManager.UpdateTypes.MockSearch)["031000000000000000000001"];
            var eo = new Conet.Models.EthernetOptions { IpAddress = "10.1.2.3" };
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetUnitName(dev.DeviceId, "Renamed"));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetMainIpv4(dev.DeviceId, eo));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetSerialCom(dev.DeviceId, new Conet.Models.SerialOptions { PortName = "COM9", BaudRate = 9600 }));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetResponseFilter(dev.DeviceId, new byte[] { 7 }));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetTimeInfo(dev.DeviceId, new DateTime(2030, 1, 2)));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetSntpInfo(dev.DeviceId, new Conet.Models.Sntp { ServerAddress = "10.9.9.9", Interval = 60 }));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetMainIpv6(dev.DeviceId, new Conet.Models.EthernetOptions { IpAddress = "fd00::5" }));
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetOperationStatus(dev.DeviceId, ConetEnums.OperationTypes.Unsupported));
            // Clearing the registry makes the next search rebuild the device from the saved file,
            // not return the cached object the setters already changed.
            m.DeleteDetectedDevs();
            var again = m.UpdateDevices(ConetManager.UpdateTypes.MockSearch)["031000000000000000000001"];
            Assert.Equal("Renamed", again.Name);
            Assert.Equal("10.1.2.3", again.ConnectionInfo.IPv4[0].IpAddress);
            Assert.Equal("COM9", again.ConnectionInfo.SerialOptions.PortName);
            Assert.Equal(new byte[] { 7 }, again.ResponseFilter);
            Assert.Equal(new DateTime(2030, 1, 2), again.Status.ClockTime);
            Assert.Equal("10.9.9.9", again.Sntp.ServerAddress);
            Assert.Equal("fd00::5", again.ConnectionInfo.IPv6[0].IpAddress);
            Assert.Equal(ConetEnums.OperationTypes.Unsupported, again.Status.Operation);
        }

        /// <summary>
        /// With a link flag 0x31000 gets NormalLink, the other UnSupported.
        /// </summary>
        [Fact]
        public void LinkFlagSetsLinkModes()
        {
            var m = ConetManager.Instance;
            // A plain search registers both mocks before the call that adds the Link flag.
            m.UpdateDevices(ConetManager.UpdateTypes.MockSearch);
            // Combining MockSearch with Link applies the link modes in the same update.
            var devs = m.UpdateDevices(ConetManager.UpdateTypes.MockSearch | ConetManager.UpdateTypes.Link);
            Assert.Equal(ConetEnums.LinkModes.NormalLink, devs["031000000000000000000001"].Status.LinkMode);
            // The 0x52000 mock gets UnSupported.
            Assert.Equal(ConetEnums.LinkModes.UnSupported, devs["052000000000000000000002"].Status.LinkMode);
        }

        /// <summary>
        /// A missing MockPath gives no mocks.
        /// </summary>
        [Fact]
        public void MissingMockPathGivesNone()
        {
            // Points MockPath at a subfolder that does not exist; the search then returns an empty
            // dictionary rather than throwing.
            ConetManager.Instance.MockPath = Path.Combine(this.folder, "none");
            Assert.Empty(ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.MockSearch));
        }
    }
}
