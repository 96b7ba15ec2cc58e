/*
 * Stand-in for the devices on the network: plays the Conet devices, WD devices and EtherNet/IP
 * identities named in a JSON settings file. Its Main and the tests start it through this class.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using Conet.Drivers.Conet;

    /// <summary>
    /// Runs every device of one settings file until disposed.
    /// </summary>
    public class DeviceStandInHost : UdpResponder
    {
        private readonly List<ConetDevice> devices = new List<ConetDevice>();

        private readonly List<IDisposable> responders = new List<IDisposable>();

        /// <summary>
        /// The Conet devices played.
        /// </summary>
        public IReadOnlyList<ConetDevice> Devices => this.devices;

        /// <summary>
        /// Reads the settings file and starts answering.
        /// </summary>
        public static DeviceStandInHost Start(string settingsPath)
        {
            var host = new DeviceStandInHost();
            using (var doc = JsonDocument.Parse(File.ReadAllText(settingsPath)))
            {
                var root = doc.RootElement;
                if (root.TryGetProperty("conet", out var conet))
                {
                    foreach (var d in conet.EnumerateArray())
                    {
                        host.devices.Add(new ConetDevice(d.Clone()));
                    }
                }

                if (root.TryGetProperty("wd", out var wd))
                {
                    var r = new WdResponder(wd.Clone());
                    host.responders.Add(r);
                    r.Start();
                }

                if (root.TryGetProperty("enip", out var enip))
                {
                    var r = new EnipResponder(enip.Clone());
                    host.responders.Add(r);
                    r.Start();
                }
            }

            host.Listen(ConetComm.ConetPort);
            return host;
        }

        /// <summary>
        /// Stops answering and closes the sockets.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.responders.ForEach(x => x.Dispose());
            this.responders.Clear();
        }

        /// <inheritdoc/>
        protected override IEnumerable<byte[]> Answer(byte[] frame)
        {
            var replies = new List<byte[]>();
            foreach (var device in this.devices)
            {
                try
                {
                    byte[] reply = device.Answer(frame);
                    if (reply != null)
                    {
                        replies.Add(reply);
                    }
                }
                catch (Exception)
                {
                    // A malformed frame gets no answer.
                }
            }

            return replies;
        }
    }
}
