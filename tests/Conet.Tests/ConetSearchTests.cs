namespace Conet.Tests
{
    using System.Linq;
    using System.Threading;
    using Conet.Models;
    using Conet.Types;
    using Xunit;

    /// <summary>
    /// Searches and links against the stand-in (issue 8).
    /// </summary>
    [Collection("StandIn")]
    public class ConetSearchTests
    {
        private readonly StandInFixture fixture;

        /// <summary>
        /// Takes the shared stand-in.
        /// </summary>
        public ConetSearchTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        private static Device Search(ConetManager.UpdateTypes type, string name)
        {
            ConetManager.Instance.UpdateDevices(type);
            Thread.Sleep(500);
            return ConetManager.Instance.UpdateDevices(type).Values.FirstOrDefault(d => d.Name == name);
        }

        /// <summary>
        /// A full search finds both devices with their names and addresses.
        /// </summary>
        [Fact]
        public void FullSearchFindsBothDevices()
        {
            ConetManager.Instance.DeleteDetectedDevs();
            var open = Search(ConetManager.UpdateTypes.ConetSearch, "OpenUnit");
            Assert.NotNull(open);
            Assert.NotNull(Search(ConetManager.UpdateTypes.ConetSearch, "SecureUnit"));
            Assert.Equal("10.99.0.2", open.ConnectionInfo.IPv4[0].IpAddress);
            Assert.Same(open, ConetManager.Instance.GetDevice(open.DeviceId));
        }

        /// <summary>
        /// A link puts the devices in NormalLink, reported in their search replies.
        /// </summary>
        [Fact]
        public void LinkSetsNormalLink()
        {
            ConetManager.Instance.LinkTimeoutTime = 5000;
            var dev = Search(ConetManager.UpdateTypes.Link, "OpenUnit");
            Assert.NotNull(dev);
            Assert.Equal(ConetEnums.LinkModes.NormalLink, dev.Status.LinkMode);
        }

        /// <summary>
        /// An unknown id gives null and SetLinkMode false.
        /// </summary>
        [Fact]
        public void UnknownDeviceGivesNullAndFalse()
        {
            var id = new DeviceId(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 });
            Assert.Null(ConetManager.Instance.GetDevice(id));
            Assert.False(ConetManager.Instance.SetLinkMode(id, ConetEnums.LinkModes.SelectedLink));
        }
    }
}
