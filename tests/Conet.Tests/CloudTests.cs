/*
 * Tests ConetManager's cloud search and its cloud IPv4 reads and writes against an in-process
 * CloudStandIn server that loads its devices from a JSON file. Each test instance starts that
 * server on a free loopback port, points the API base environment variable at it, and clears the
 * manager's detected devices. Dispose undoes all three, so the singleton manager starts the next
 * test empty. Devices are looked up by key in the dictionary that UpdateDevices returns, and the
 * DeviceId from that entry is used for the register calls.
 */
namespace Conet.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using CloudWebApiStandIn;
    using Conet;
    using Conet.Models;
    using Xunit;

    /// <summary>
    /// Issue 14: cloud search and cloud IPv4 through the in-process cloud stand-in.
    /// </summary>
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// Key of the device whose IPv4 register is read and written successfully.
        /// </summary>
        private const string UnitA = "00530000FFFF00C000020A01";

        /// <summary>
        /// Key of the device whose IPv4 read is refused, which the second test expects to give
        /// UnknownError.
        /// </summary>
        private const string UnitB = "00530000FFFF00C000020A02";

        /// <summary>
        /// Owned by this test instance: started in the constructor and stopped in Dispose.
        /// </summary>
        private readonly CloudStandIn cloud;

        /// <summary>
        /// Starts the stand-in on a free port and points ZENTAVEX_API_BASE at it.
        /// </summary>
        public CloudTests()
        {
            int port = FreePort();
            // Climbs five directories from the build output folder to reach the repository's stubs
            // folder, so it depends on the test output layout.
            string settings = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/CloudStandIn/cloud-devices.json"));
            this.cloud = new CloudStandIn(settings);
            this.cloud.Start(port);
            // The manager takes the service address from this variable when it makes a call, as
            // the second test shows by repointing it between two calls.
            Environment.SetEnvironmentVariable("ZENTAVEX_API_BASE", "http://127.0.0.1:" + port);
            // ConetManager is a singleton, so devices left by other test classes are removed
            // before this test searches.
            ConetManager.Instance.DeleteDetectedDevs();
        }

        /// <summary>
        /// Stops the stand-in.
        /// </summary>
        public void Dispose()
        {
            this.cloud.Stop();
            // Setting the variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("ZENTAVEX_API_BASE", null);
            ConetManager.Instance.DeleteDetectedDevs();
        }

        /// <summary>
        /// Search lists both devices; read, write then read shows the new settings.
        /// </summary>
        [Fact]
        public void SearchReadWriteRead()
        {
            var m = ConetManager.Instance;
            // A cloud search returns its devices from this same call, with no sleep and second
            // call as in the network searches.
            var devs = m.UpdateDevices(ConetManager.UpdateTypes.CloudSearch);
            Assert.Equal("Cloud Unit A", devs[UnitA].Name);
            Assert.Equal("Cloud Unit B", devs[UnitB].Name);
            var id = devs[UnitA].DeviceId;
            Assert.Equal(ConetManager.ComProcResult.Success, m.GetMainIpv4(id));
            // The cached EthernetOptions object is edited in place and then sent back whole by
            // SetMainIpv4.
            var eo = m.GetDevice(id).ConnectionInfo.IPv4[0];
            Assert.Equal("192.0.2.10", eo.IpAddress);
            eo.IpAddress = "192.0.2.99";
            Assert.Equal(ConetManager.ComProcResult.Success, m.SetMainIpv4(id, eo));
            // Blanks the cached address so the next assert can pass only if GetMainIpv4 reads the
            // written value back from the service.
            m.GetDevice(id).ConnectionInfo.IPv4[0].IpAddress = string.Empty;
            Assert.Equal(ConetManager.ComProcResult.Success, m.GetMainIpv4(id));
            Assert.Equal("192.0.2.99", m.GetDevice(id).ConnectionInfo.IPv4[0].IpAddress);
        }

        /// <summary>
        /// The refusing device gives UnknownError; an unreachable service too.
        /// </summary>
        [Fact]
        public void RefusedAndUnreachableGiveUnknownError()
        {
            var m = ConetManager.Instance;
            var devs = m.UpdateDevices(ConetManager.UpdateTypes.CloudSearch);
            Assert.Equal(ConetManager.ComProcResult.UnknownError, m.GetMainIpv4(devs[UnitB].DeviceId));
            // Points the manager at a port where nothing listens, so the next request cannot
            // connect.
            Environment.SetEnvironmentVariable("ZENTAVEX_API_BASE", "http://127.0.0.1:" + FreePort());
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Equal(ConetManager.ComProcResult.UnknownError, m.GetMainIpv4(devs[UnitA].DeviceId));
            // Checks that a failed connection comes back as a result within 5 seconds rather than
            // blocking.
            Assert.True(watch.Elapsed.TotalSeconds < 5);
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free loopback port, which is read
        /// and then released for the server to take.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
