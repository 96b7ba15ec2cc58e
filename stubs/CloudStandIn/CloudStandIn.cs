// Stand-in for the cloud Web API service: takes command files for devices and answers them from device state.
namespace CloudWebApiStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// An in-process HTTP stand-in of the cloud Web API.
    /// </summary>
    public class CloudStandIn
    {
        private readonly object lockObj = new object();

        private readonly List<CloudDevice> devices;

        private readonly Dictionary<string, string> responses = new Dictionary<string, string>();

        private HttpListener listener;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStandIn"/> class from a settings file.
        /// </summary>
        /// <param name="settingsPath">The settings JSON file.</param>
        public CloudStandIn(string settingsPath)
            : this(CloudSettings.Load(settingsPath))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStandIn"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public CloudStandIn(CloudSettings settings)
        {
            this.devices = settings.Devices;
        }

        /// <summary>
        /// Starts listening on http://127.0.0.1:{port}/ on a background thread.
        /// </summary>
        /// <param name="port">The TCP port.</param>
        public void Start(int port)
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            var thread = new Thread(this.Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            this.listener?.Close();
        }

        private void Run()
        {
            var l = this.listener;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    this.Handle(ctx);
                }
                catch (Exception)
                {
                    Reply(ctx, 500, "text/plain", string.Empty);
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            var method = ctx.Request.HttpMethod;
            lock (this.lockObj)
            {
                if (method == "POST" && parts.Length == 3 && parts[0] == "command" && parts[1] == "request")
                {
                    var dev = this.Find(parts[2]);
                    if (dev == null)
                    {
                        Reply(ctx, 404, "text/plain", "unknown device");
                        return;
                    }

                    string text;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }

                    var body = this.Answer(dev, text.Replace("\r", string.Empty).Split('\n'));
                    if (body == null)
                    {
                        Reply(ctx, 400, "text/plain", "bad request file");
                        return;
                    }

                    var id = Guid.NewGuid().ToString("N");
                    this.responses[id + "/" + dev.Code] = body;
                    Reply(ctx, 200, "application/json", "{\"command_id\":\"" + id + "\"}");
                }
                else if (method == "GET" && parts.Length == 4 && parts[0] == "command" && parts[1] == "response"
                    && this.responses.TryGetValue(parts[2] + "/" + parts[3].ToUpperInvariant(), out var found))
                {
                    Reply(ctx, 200, "text/plain", found);
                }
                else if (method == "GET" && parts.Length == 2 && parts[0] == "device" && parts[1] == "list")
                {
                    var lines = this.devices.Select(d => "00," + d.Name + ",FP7,00,0000,00,0004," + d.IpAddress + ",00," + d.Firmware + "," + d.Code);
                    Reply(ctx, 200, "text/plain", string.Join("\r\n", lines) + "\r\n");
                }
                else
                {
                    Reply(ctx, 404, "text/plain", "not found");
                }
            }
        }

        private string Answer(CloudDevice dev, string[] lines)
        {
            if (lines.Length < 4)
            {
                return null;
            }

            var code = lines[1].Split(',')[0];
            var row = lines[3].Split(',');
            string answerCode;
            string description;
            if (code == "3006" && row.Length >= 2)
            {
                answerCode = "3007";
                description = "Read IP Setting";
            }
            else if (code == "3008" && row.Length >= 19)
            {
                answerCode = "3009";
                description = "Write IP Setting";
                if (dev.Result == 0)
                {
                    dev.Dhcp = row[3];
                    dev.IpAddress = row[4];
                    dev.Subnet = row[5];
                    dev.Gateway = row[6];
                    dev.Dns = row[7];
                    dev.PreferredDns = row[8];
                    dev.AlternateDns = row[9];
                    dev.Port1Number = int.Parse(row[11]);
                    dev.Port1CommMethod = row[12];
                    dev.Port1OpenMethod = row[13];
                    dev.Port1ProtocolType = row[14];
                    dev.Port2Number = int.Parse(row[15]);
                    dev.Port2CommMethod = row[16];
                    dev.Port2OpenMethod = row[17];
                    dev.Port2ProtocolType = row[18];
                }
            }
            else
            {
                return null;
            }

            var data = string.Join(",", dev.Code, row[1], dev.Result, dev.Dhcp, dev.IpAddress, dev.Subnet, dev.Gateway, dev.Dns, dev.PreferredDns, dev.AlternateDns, dev.Mac, dev.Port1Number, dev.Port1CommMethod, dev.Port1OpenMethod, dev.Port1ProtocolType, dev.Port2Number, dev.Port2CommMethod, dev.Port2OpenMethod, dev.Port2ProtocolType);
            var stamp = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
            return string.Join("\r\n", stamp, answerCode + "," + dev.Code, description, data, "FF") + "\r\n";
        }

        private CloudDevice Find(string code)
        {
            return this.devices.FirstOrDefault(d => string.Equals(d.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        private static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to do.
            }
        }
    }
}
