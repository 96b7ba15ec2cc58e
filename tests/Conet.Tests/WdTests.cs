namespace Conet.Tests
{
    using System.Collections.Generic;
    using System.Threading;
    using Conet.Models;
    using Conet.Types;
    using Xunit;
    using Result = Conet.ConetManager.ComProcResult;

    /// <summary>
    /// WD search and WD IP setting against the stand-in (issue 11).
    /// </summary>
    [Collection("StandIn")]
    public class WdTests
    {
        private const string UnitKey = "0D0E0F000000000000000001";

        private const string BusyKey = "0D0E0F000000000000000002";

        private static ConetManager Manager => ConetManager.Instance;

        private static Dictionary<string, Device> Search()
        {
            Manager.UpdateDevices(ConetManager.UpdateTypes.WdSearch);
            Thread.Sleep(500);
            return Manager.UpdateDevices(ConetManager.UpdateTypes.WdSearch);
        }

        /// <summary>
        /// A WD search finds the device; searches again refresh it, with Port2's protocol from
        /// the product table only when one is set.
        /// </summary>
        [Fact]
        public void SearchFindsAndRefreshesDevice()
        {
            Manager.DeleteDetectedDevs();
            var dev = Search()[UnitKey];
            Assert.True(dev.DeviceId.Type.HasFlag(ConetEnums.DeviceTypes.Wd));
            Assert.Equal("WdUnit", dev.Name);
            Assert.Equal((ConetEnums.OperationTypes)1, dev.Status.Operation);
            Assert.Equal("10.99.0.2", dev.ConnectionInfo.IPv4[0].IpAddress);
            Assert.Equal("00:11:22:33:44:55", dev.ConnectionInfo.IPv4[0].MacAddress);
            Assert.Equal("1.02", dev.HardwareInfo.FirmwareVersionForWd);

            // With ProductInfo null the refresh runs to its end and keeps the reply's protocol.
            var hw = dev.HardwareInfo;
            Assert.Same(dev, Search()[UnitKey]);
            Assert.NotSame(hw, dev.HardwareInfo);
            Assert.Equal((ConetEnums.CommunicationProtocols)0, dev.ConnectionInfo.IPv4[0].Port2.CommMethod);
            try
            {
                var protocol = (ConetEnums.CommunicationProtocols)7;
                Manager.ProductInfo = new Dictionary<int, Product> { [dev.DeviceId.ProductId] = new Product { Protocol = protocol } };
                Search();
                Assert.Equal(protocol, dev.ConnectionInfo.IPv4[0].Port2.CommMethod);
            }
            finally
            {
                Manager.ProductInfo = null;
            }
        }

        /// <summary>
        /// SetUnitName renames the device with its password and gives UnknownError otherwise.
        /// </summary>
        [Fact]
        public void SetUnitNameRenamesDevice()
        {
            var id = Search()[UnitKey].DeviceId;
            try
            {
                Assert.Equal(Result.Success, Manager.SetUnitName(id, "WdRenamed", "wdpass"));
                Assert.Equal("WdRenamed", Search()[UnitKey].Name);
                Assert.Equal(Result.UnknownError, Manager.SetUnitName(id, "Other", "wrong"));
            }
            finally
            {
                Manager.SetUnitName(id, "WdUnit", "wdpass");
            }
        }

        /// <summary>
        /// SetMainIpv4 sets the address; a wrong password, a refusing mode and no reply give
        /// their own results.
        /// </summary>
        [Fact]
        public void SetMainIpv4SetsAddressOrGivesError()
        {
            var devs = Search();
            var id = devs[UnitKey].DeviceId;
            var old = devs[UnitKey].ConnectionInfo.IPv4[0];
            var eo = new EthernetOptions { IpAddress = "10.99.0.50", MacAddress = old.MacAddress, Subnet = old.Subnet };
            try
            {
                Assert.Equal(Result.Success, Manager.SetMainIpv4(id, eo, "WdUnit", "wdpass"));
                Assert.Equal("10.99.0.50", Search()[UnitKey].ConnectionInfo.IPv4[0].IpAddress);
                Assert.Equal(Result.InvalidPassword, Manager.SetMainIpv4(id, eo, "WdUnit", "wrong"));
                // Replies match by code only, so a late reply on the other adapter would answer
                // the next command; the pauses let it arrive before that command clears it.
                Thread.Sleep(200);
                var busy = devs[BusyKey];
                Assert.Equal(Result.OperationLimiting, Manager.SetMainIpv4(busy.DeviceId, busy.ConnectionInfo.IPv4[0], "WdBusy", "wdpass"));
                Thread.Sleep(200);
                eo.MacAddress = "00:00:00:00:00:01";
                Assert.Equal(Result.CommunicationError, Manager.SetMainIpv4(id, eo, "WdUnit", "wdpass"));
            }
            finally
            {
                Manager.SetMainIpv4(id, old, "WdUnit", "wdpass");
            }
        }
    }
}
