namespace Conet.Tests
{
    using System;
    using System.IO;
    using DeviceStandIn;
    using Xunit;

    /// <summary>
    /// Shares one stand-in and an open transport among the stand-in tests.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// Starts the device stand-in from devices.json and opens the Conet transport.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// Starts the stand-in and the transport.
        /// </summary>
        public StandInFixture()
        {
            this.Host = DeviceStandInHost.Start(Path.Combine(AppContext.BaseDirectory, "devices.json"));
            ConetManager.Instance.OpenConetComm();
        }

        /// <summary>
        /// The running stand-in.
        /// </summary>
        public DeviceStandInHost Host { get; }

        /// <summary>
        /// Stops the stand-in, then the transport.
        /// </summary>
        public void Dispose()
        {
            this.Host.Dispose();

            // The manager merges the last ListIdentity round's replies on every call, so end on a
            // round nobody answers to keep them out of other tests.
            ConetManager.Instance.UpdateDevices(ConetManager.UpdateTypes.EtherNetIPSearch);
            ConetManager.Instance.StopConetComm();
        }
    }
}
