namespace Conet.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using Conet;
    using Conet.Models;
    using Xunit;

    /// <summary>
    /// Issue 16: remote sessions through stubs/bridge/java.exe.
    /// </summary>
    public class RemoteSessionTests : IDisposable
    {
        private readonly string oldPath = Environment.GetEnvironmentVariable("PATH");

        /// <summary>
        /// Puts stubs/bridge first on PATH.
        /// </summary>
        public RemoteSessionTests()
        {
            string bridge = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/bridge"));
            Environment.SetEnvironmentVariable("PATH", bridge + ":" + this.oldPath);
        }

        /// <summary>
        /// Ends every session and restores PATH.
        /// </summary>
        public void Dispose()
        {
            ConetManager.Instance.ClearRemoteSession();
            Environment.SetEnvironmentVariable("PATH", this.oldPath);
        }

        /// <summary>
        /// Connect binds, reconnect reuses, a second device fails, disconnect frees the port.
        /// </summary>
        [Fact]
        public void ConnectHoldsPortUntilDisconnect()
        {
            var m = ConetManager.Instance;
            var a = NewDevice(1);
            var b = NewDevice(2);
            Assert.True(m.ConnectRemoteSession(a));
            Assert.True(PortBound());
            Assert.True(m.ConnectRemoteSession(a));
            Assert.False(m.ConnectRemoteSession(b));
            m.DisconnectRemoteSession(a);
            Assert.False(PortBound());
        }

        /// <summary>
        /// ClearRemoteSession ends the process, and connecting the same device again starts a new one.
        /// </summary>
        [Fact]
        public void ClearEndsProcesses()
        {
            Assert.True(ConetManager.Instance.ConnectRemoteSession(NewDevice(3)));
            ConetManager.Instance.ClearRemoteSession();
            Assert.False(PortBound());
            Assert.True(ConetManager.Instance.ConnectRemoteSession(NewDevice(3)));
            Assert.True(PortBound());
        }

        private static Device NewDevice(byte n)
        {
            return new Device(new DeviceId(new byte[] { 3, 0x10, 0, 0, 0, 0, 0, 0, 0, 0, 0, n }), "R" + n, new ConnectionInfo(), new HardwareInfo(), new DeviceStatus());
        }

        private static bool PortBound()
        {
            // 19001 is the listen port the code gives the bridge.
            System.Threading.Thread.Sleep(200);
            foreach (IPEndPoint ep in System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (ep.Port == 19001)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
