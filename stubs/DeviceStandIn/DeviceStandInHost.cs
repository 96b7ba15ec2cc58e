/*
 * Stand-in for the devices on the network: plays the Conet devices, WD devices and EtherNet/IP
 * identities named in a JSON settings file. Its Main and the tests start it through this class.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading;
    using Conet.Drivers.Conet;

    /// <summary>
    /// Runs every device of one settings file until disposed.
    /// </summary>
    public class DeviceStandInHost : IDisposable
    {
        private readonly List<ConetDevice> devices = new List<ConetDevice>();

        private readonly List<IDisposable> responders = new List<IDisposable>();

        private UdpClient socket;

        private Thread thread;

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

            host.socket = new UdpClient(new IPEndPoint(IPAddress.Any, ConetComm.ConetPort));
            host.thread = new Thread(host.Run) { IsBackground = true };
            host.thread.Start();
            return host;
        }

        /// <summary>
        /// Stops answering and closes the sockets.
        /// </summary>
        public void Dispose()
        {
            this.socket?.Close();
            this.thread?.Join(1000);
            this.responders.ForEach(x => x.Dispose());
            this.responders.Clear();
        }

        private void Run()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] frame;
                try
                {
                    frame = this.socket.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }

                foreach (var device in this.devices)
                {
                    try
                    {
                        byte[] reply = device.Answer(frame);
                        if (reply != null)
                        {
                            this.socket.Send(reply, reply.Length, from);
                        }
                    }
                    catch (Exception)
                    {
                        // A malformed frame gets no answer.
                    }
                }
            }
        }
    }
}
