namespace Conet.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Conet.Models;
    using Conet.Types;
    using Xunit;

    /// <summary>
    /// EtherNet/IP search by ListIdentity against the stand-in (issue 12).
    /// </summary>
    [Collection("StandIn")]
    public class EtherNetIpTests
    {
        private static Dictionary<string, Device> Search()
        {
            ConetManager.Instance.DeleteDetectedDevs();
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.EtherNetIPSearch);
            Thread.Sleep(500);
            return ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.EtherNetIPSearch);
        }

        /// <summary>
        /// Without a product table both identities appear (the truncated reply sent before them
        /// is skipped); with one only the matching identity stays, under the product's key.
        /// </summary>
        [Fact]
        public void ListIdentityFindsIdentities()
        {
            // Both cases in one test: the manager keeps the matching products it finds once.
            try
            {
                var devs = Search();
                var a = devs["FD002B0000D8010201020304"];
                var b = devs["FD000C000001000100000005"];
                Assert.Equal("EnipUnitA", a.Name);
                Assert.Equal("EnipUnitB", b.Name);
                Assert.Equal("10.99.0.2", a.ConnectionInfo.IPv4[0].IpAddress);
                Assert.Equal(ConetEnums.ConnectionTypes.EtherNetIp, a.ConnectionInfo.Type);
                Assert.DoesNotContain(devs.Values, d => d.Name == "EnipCut");
                ConetManager.Instance.ProductInfo = new Dictionary<int, Product>
                {
                    [0xFC0102] = new Product { Key = 0xFC0102, VenderId = "216", DeviceId = "258" },
                };
                devs = Search();
                Assert.Equal(new[] { "FC01020000D8010201020304" }, devs.Keys.ToArray());
                Assert.Equal("EnipUnitA", devs.Values.Single().Name);
            }
            finally
            {
                ConetManager.Instance.ProductInfo = null;
            }
        }
    }
}
