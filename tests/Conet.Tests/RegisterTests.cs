namespace Conet.Tests
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Threading;
    using Conet.Models;
    using Conet.Types;
    using Xunit;
    using ComProcResult = Conet.ConetManager.ComProcResult;

    /// <summary>
    /// Register reads and writes with security against the stand-in (issue 9).
    /// </summary>
    [Collection("StandIn")]
    public class RegisterTests
    {
        private readonly StandInFixture fixture;

        /// <summary>
        /// Takes the shared stand-in.
        /// </summary>
        public RegisterTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ConetManager M => ConetManager.Instance;

        private static Device Find(string name)
        {
            // A fresh search gives a device with no cached challenge, password or key.
            M.DeleteDetectedDevs();
            M.UpdateDevices(ConetManager.UpdateTypes.ConetSearch);
            Thread.Sleep(500);
            return M.UpdateDevices(ConetManager.UpdateTypes.ConetSearch).Values.First(d => d.Name == name);
        }

        private static SecureString Secure(string text)
        {
            return new NetworkCredential(string.Empty, text).SecurePassword;
        }

        /// <summary>
        /// Each plain register family: a write, then a read shows it.
        /// </summary>
        [Fact]
        public void WritesThenReadsShowValues()
        {
            var dev = Find("OpenUnit");
            var id = dev.DeviceId;
            Assert.Equal(ComProcResult.Success, M.SetResponseFilter(id, new byte[] { 1, 2 }));
            Assert.Equal(ComProcResult.Success, M.SetOperationStatus(id, ConetEnums.OperationTypes.Unsupported));
            Assert.Equal(ComProcResult.Success, M.SetTimeInfo(id, new DateTime(2030, 5, 6, 7, 8, 9)));
            Assert.Equal(ComProcResult.Success, M.SetMainIpv4(id, new EthernetOptions { IpAddress = "10.99.0.2", Subnet = "255.255.255.0" }));
            Assert.Equal(ComProcResult.Success, M.SetMainIpv6(id, new EthernetOptions { IpAddress = "fd00::9" }));
            Assert.Equal(ComProcResult.Success, M.SetSerialCom(id, new SerialOptions { PortName = "COM3", BaudRate = 19200 }));
            dev.ResponseFilter = null;
            Assert.Equal(ComProcResult.Success, M.GetResponseFilter(id));
            Assert.Equal(ComProcResult.Success, M.GetOperationStatus(id));
            Assert.Equal(ComProcResult.Success, M.GetTimeInfo(id));
            Assert.Equal(ComProcResult.Success, M.GetMainIpv4(id));
            Assert.Equal(ComProcResult.Success, M.GetMainIpv6(id));
            Assert.Equal(ComProcResult.Success, M.GetSerialCom(id));
            Assert.Equal(ComProcResult.Success, M.GetHardwareInfo(id));
            Assert.Equal(ComProcResult.Success, M.GetFileTransferInfo(id));
            Assert.Equal(new byte[] { 1, 2 }, dev.ResponseFilter);
            Assert.Equal(ConetEnums.OperationTypes.Unsupported, dev.Status.Operation);
            Assert.Equal(new DateTime(2030, 5, 6, 7, 8, 9), dev.Status.ClockTime);
            Assert.Equal("255.255.255.0", dev.ConnectionInfo.IPv4[0].Subnet);
            Assert.Equal("fd00::9", dev.ConnectionInfo.IPv6[0].IpAddress);
            Assert.Equal("COM3", dev.ConnectionInfo.SerialOptions.PortName);
            Assert.Equal(1024, dev.HardwareInfo.UploadFragmentSize);
        }

        /// <summary>
        /// Errors, warnings and pushes come in pages of 8 until the device's total; the event
        /// log keeps its refusal.
        /// </summary>
        [Fact]
        public void PagedListsReadWhole()
        {
            var dev = Find("OpenUnit");
            Assert.Equal(ComProcResult.Success, M.GetErrorInfo(dev.DeviceId));
            Assert.Equal(ComProcResult.Success, M.GetWarningInfo(dev.DeviceId));
            Assert.Equal(ComProcResult.Success, M.GetPushInfo(dev.DeviceId));
            Assert.Equal(10, dev.Status.Errors.Count);
            Assert.Equal(10, dev.Status.Warnings.Count);
            Assert.Equal(Enumerable.Range(1, 10), dev.Status.Pushes.Select(x => (int)x.Id));
            Assert.Equal(ComProcResult.OthersError, M.GetEventLog(dev.DeviceId));
        }

        /// <summary>
        /// Authentication: null password cancels, a wrong one gives InvalidPassword after the
        /// retry, the right one renames, and a lockout gives DeviceLockout.
        /// </summary>
        [Fact]
        public void AuthenticationPaths()
        {
            var saved = M.ConetPasswordInputFunction;
            try
            {
                var dev = Find("SecureUnit");
                Assert.Equal(ComProcResult.Success, M.GetRegisterSecurityDefinitions(dev.DeviceId));
                Assert.Equal(ComProcResult.Success, M.GetAuthSetting(dev.DeviceId));
                Assert.True(dev.SecurityInfo.IsAuthRequired);
                M.ConetPasswordInputFunction = _ => null;
                Assert.Equal(ComProcResult.Cancel, M.GetUnitName(dev.DeviceId));
                M.ConetPasswordInputFunction = _ => Secure("wrong");
                Assert.Equal(ComProcResult.InvalidPassword, M.GetUnitName(dev.DeviceId));
                M.ConetPasswordInputFunction = _ => Secure("secret");
                Assert.Equal(ComProcResult.Success, M.SetUnitName(dev.DeviceId, "Renamed"));
                Assert.Equal(ComProcResult.Success, M.GetUnitName(dev.DeviceId));
                Assert.Equal("Renamed", dev.Name);
                Assert.Equal(ComProcResult.Success, M.SetUnitName(dev.DeviceId, "SecureUnit"));

                // Three mismatches in a row lock the device (lockoutCount in devices.json).
                dev = Find("SecureUnit");
                M.ConetPasswordInputFunction = _ => Secure("wrong");
                Assert.Equal(ComProcResult.InvalidPassword, M.GetUnitName(dev.DeviceId));
                Assert.Equal(ComProcResult.DeviceLockout, M.GetUnitName(dev.DeviceId));
            }
            finally
            {
                M.ConetPasswordInputFunction = saved;
            }
        }

        /// <summary>
        /// SNTP asks for OfficialEncryption: the session key comes RSA-encrypted and the payload
        /// goes AES-encrypted both ways. A register the device lacks gives NotSupported.
        /// </summary>
        [Fact]
        public void EncryptedRoundTrip()
        {
            var dev = Find("SecureUnit");
            Assert.Equal(ComProcResult.Success, M.GetAesSessionKey(dev.DeviceId));
            Assert.Equal(32, dev.SecurityInfo.TempStorageForAesKey.Length);
            Assert.Equal(ComProcResult.Success, M.SetSntpInfo(dev.DeviceId, new Sntp { ServerAddress = "10.99.0.1", Interval = 30 }));
            dev.Sntp = null;
            Assert.Equal(ComProcResult.Success, M.GetSntpInfo(dev.DeviceId));
            Assert.Equal("10.99.0.1", dev.Sntp.ServerAddress);
            Assert.Equal(30, dev.Sntp.Interval);
            Assert.Equal(ComProcResult.NotSupported, M.GetSerialCom(dev.DeviceId));
        }

        /// <summary>
        /// Setting a password turns authentication on in the search replies; an empty one turns
        /// it off again.
        /// </summary>
        [Fact]
        public void AuthSettingSetsAndClears()
        {
            var dev = Find("OpenUnit");
            Assert.Equal(ComProcResult.Success, M.SetAuthSetting(dev.DeviceId, Secure("pw")));
            Assert.True(Find("OpenUnit").SecurityInfo.IsAuthRequired);
            Assert.Equal(ComProcResult.Success, M.SetAuthSetting(Find("OpenUnit").DeviceId, new SecureString()));
            Assert.False(Find("OpenUnit").SecurityInfo.IsAuthRequired);
        }
    }
}
