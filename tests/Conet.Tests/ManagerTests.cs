namespace Conet.Tests
{
    using System.Linq;
    using System.Net.NetworkInformation;
    using Conet;
    using Xunit;

    /// <summary>
    /// Issue 7 jobs: the singleton and the local machine.
    /// </summary>
    public class ManagerTests
    {
        /// <summary>
        /// The local machine has the FF 02 id with the first MAC, one entry the veth0 address and port 9090.
        /// </summary>
        [Fact]
        public void GetLocalMachineDescribesAdapters()
        {
            var dev = ConetManager.Instance.GetLocalMachine();
            var ips = dev.ConnectionInfo.IPv4.Select(x => x.IpAddress).ToList();
            Assert.Contains("10.99.0.1", ips);
            Assert.DoesNotContain("127.0.0.1", ips);
            Assert.All(dev.ConnectionInfo.IPv4, x => Assert.Equal(9090, (int)x.Port1.Number));
            Assert.StartsWith("FF0200000000" + dev.ConnectionInfo.IPv4[0].MacAddress, dev.DeviceId.Key);
            Assert.True(ConetManager.Instance.DefaultUpdateTypes.HasFlag(ConetManager.UpdateTypes.MockSearch));
        }

        /// <summary>
        /// Unchanged adapters keep the same local machine object.
        /// </summary>
        [Fact]
        public void UpdateLocalMachineInfoKeepsWhenMacsSame()
        {
            var before = ConetManager.Instance.GetLocalMachine();
            ConetManager.Instance.UpdateLocalMachineInfo();
            Assert.Same(before, ConetManager.Instance.GetLocalMachine());
        }
    }
}
