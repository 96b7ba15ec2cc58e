/*
 * Stand-in for the WD devices: answers WD searches and WD IP-setting commands on the WD port,
 * reading requests and writing replies with the library's WD frame fields. An IP-setting
 * command is taken by the device whose MAC address its entry holds: a wrong user password gives
 * UserPassword, an operation equal to the device's "refusedOperation" gives Mode, and otherwise
 * the device adopts the name field and the entry, shown by its next search reply.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using Conet.Drivers.Conet;
    using Conet.Models;
    using Conet.Types;

    /// <summary>
    /// Plays the WD devices of devices.json.
    /// </summary>
    public class WdResponder : UdpResponder
    {
        private readonly object sync = new object();

        // Settings, unit names and IPv4 entries by upper-case MAC address.
        private readonly Dictionary<string, JsonElement> settings = new Dictionary<string, JsonElement>();

        private readonly Dictionary<string, string> names = new Dictionary<string, string>();

        private readonly Dictionary<string, EthernetOptions> entries = new Dictionary<string, EthernetOptions>();

        /// <summary>
        /// Takes the device array.
        /// </summary>
        public WdResponder(JsonElement devices)
        {
            foreach (var d in devices.EnumerateArray())
            {
                string mac = d.GetProperty("mac").GetString().ToUpperInvariant();
                this.settings[mac] = d;
                this.names[mac] = Text(d, "name");
                this.entries[mac] = new EthernetOptions
                {
                    IpAddress = Text(d, "ip"),
                    MacAddress = mac,
                    Subnet = Text(d, "subnet"),
                    Gateway = Text(d, "gateway"),
                };
            }
        }

        /// <summary>
        /// Starts answering.
        /// </summary>
        public void Start()
        {
            this.Listen(ConetComm.WdPort);
        }

        private static string Text(JsonElement d, string name)
        {
            return d.TryGetProperty(name, out var v) ? v.GetString() : string.Empty;
        }

        private static int Number(JsonElement d, string name, int otherwise)
        {
            return d.TryGetProperty(name, out var v) ? v.GetInt32() : otherwise;
        }

        /// <inheritdoc/>
        protected override IEnumerable<byte[]> Answer(byte[] frame)
        {
            var replies = new List<byte[]>();
            var reader = new ConetDataReader(frame);
            var code = (ConetEnums.WdCommandCode)reader.ReadByte();
            lock (this.sync)
            {
                if (code == ConetEnums.WdCommandCode.DeviceSearchCode)
                {
                    foreach (string mac in this.settings.Keys)
                    {
                        var d = this.settings[mac];
                        var writer = new ConetDataWriter();
                        writer.WriteByte((byte)code);
                        writer.WriteRaw(Convert.FromHexString(Text(d, "id")));
                        writer.WriteString(this.names[mac]);
                        writer.WriteByte((byte)Number(d, "operation", 0));
                        writer.WriteEthernetOptions(this.entries[mac]);
                        writer.WriteHardwareInfo(new HardwareInfo { FirmwareVersionForWd = Text(d, "firmware") });
                        replies.Add(writer.ToArray());
                    }
                }
                else if (code == ConetEnums.WdCommandCode.IPSettingCode)
                {
                    string name = reader.ReadString();
                    string password = reader.ReadString();
                    var eo = reader.ReadEthernetOptions();
                    string mac = (eo.MacAddress ?? string.Empty).ToUpperInvariant();
                    if (this.settings.TryGetValue(mac, out var d))
                    {
                        var error = ConetEnums.WdError.NoError;
                        if (password != Text(d, "password"))
                        {
                            error = ConetEnums.WdError.UserPassword;
                        }
                        else if (Number(d, "operation", 0) == Number(d, "refusedOperation", -1))
                        {
                            error = ConetEnums.WdError.Mode;
                        }
                        else
                        {
                            this.names[mac] = name;
                            this.entries[mac] = eo;
                        }

                        replies.Add(new[] { (byte)code, (byte)error });
                    }
                }
            }

            return replies;
        }
    }
}
