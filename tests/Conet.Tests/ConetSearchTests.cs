namespace Conet.Tests
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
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

        private static void Fresh()
        {
            // Replies still queued from earlier tests are merged first, then the registry is cleared.
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.None);
            Thread.Sleep(300);
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.None);
            ConetManager.Instance.DeleteDetectedDevs();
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
            Fresh();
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
            Fresh();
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

        /// <summary>
        /// A simple search adds unknown devices without their full search data, which the next full
        /// search fills in.
        /// </summary>
        [Fact]
        public void SimpleSearchAddsUnknownDevices()
        {
            Fresh();
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.ConetSimpleSearch);
            Thread.Sleep(500);
            var devs = ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.None).Values;
            Assert.Contains(devs, d => d.DeviceId.Key == "0A0B0C000000000000000001" && d.Name == string.Empty && d.DetectedType == ConetManager.UpdateTypes.ConetSimpleSearch);
            var dev = devs.First(d => d.DeviceId.Key == "0A0B0C000000000000000001");
            Search(ConetManager.UpdateTypes.ConetSearch, "OpenUnit");
            Assert.Equal(ConetEnums.ConnectionTypes.IPv4, dev.ConnectionInfo.Type);
            Assert.Equal("10.99.0.2", dev.ConnectionInfo.IPv4[0].IpAddress);
        }

        /// <summary>
        /// A device that stops answering has NotFoundCnt raised on each search; junk replies are
        /// dropped and reception goes on.
        /// </summary>
        [Fact]
        public void SilentDeviceCountsAndJunkIsIgnored()
        {
            var standIn = this.fixture.Host.Devices[0];
            var dev = Search(ConetManager.UpdateTypes.ConetSearch, standIn.Name);
            try
            {
                standIn.Answering = false;
                Search(ConetManager.UpdateTypes.ConetSearch, standIn.Name);
                ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.ConetSearch);
                Assert.True(dev.NotFoundCnt >= 2);
                standIn.Answering = true;
                standIn.JunkReplies = 100;
                Fresh();
                Assert.Null(Search(ConetManager.UpdateTypes.ConetSearch, standIn.Name));
                standIn.JunkReplies = 0;
                Assert.NotNull(Search(ConetManager.UpdateTypes.ConetSearch, standIn.Name));
            }
            finally
            {
                standIn.Answering = true;
                standIn.JunkReplies = 0;
            }
        }

        /// <summary>
        /// SetLinkMode is true once a link round confirms the mode, false when none runs.
        /// </summary>
        [Fact]
        public void SetLinkModeConfirmsOrTimesOut()
        {
            var m = ConetManager.Instance;
            m.LinkTimeoutTime = 3000;
            var dev = Search(ConetManager.UpdateTypes.ConetSearch, "OpenUnit");
            using (var stop = new CancellationTokenSource())
            {
                var rounds = Task.Run(() =>
                {
                    while (!stop.IsCancellationRequested)
                    {
                        m.UpdateDevices(ConetManager.UpdateTypes.SimpleLink | ConetManager.UpdateTypes.Link);
                        Thread.Sleep(100);
                    }
                });
                Assert.True(m.SetLinkMode(dev.DeviceId, ConetEnums.LinkModes.SelectedLink));
                stop.Cancel();
                rounds.Wait();
            }

            m.LinkTimeoutTime = 500;
            Assert.False(m.SetLinkMode(dev.DeviceId, ConetEnums.LinkModes.NormalLink));
        }
    }
}
