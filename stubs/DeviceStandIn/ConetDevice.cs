/*
 * Stand-in for one Conet device: answers searches, simple searches and links from its state,
 * using the library's own frame code. Registers, security and files are not played yet.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text.Json;
    using Conet.Drivers.Conet;
    using Conet.Models;
    using Conet.Types;

    /// <summary>
    /// One Conet device's state and its answers.
    /// </summary>
    public class ConetDevice
    {
        private readonly object sync = new object();

        private ConetEnums.LinkModes linkMode = ConetEnums.LinkModes.Non;

        private DateTime linkUntil = DateTime.MinValue;

        private ushort simpleSearchCounter;

        /// <summary>
        /// Reads one device entry of devices.json.
        /// </summary>
        public ConetDevice(JsonElement settings)
        {
            this.Id = new DeviceId(Convert.FromHexString(settings.GetProperty("id").GetString()));
            this.Name = settings.TryGetProperty("name", out var n) ? n.GetString() : string.Empty;
            this.IpAddress = settings.TryGetProperty("ip", out var ip) ? ip.GetString() : "10.99.0.2";
            this.Answering = true;
            this.Files = new DeviceFileStore(settings);
        }

        /// <summary>
        /// The device's files and its answers to file commands.
        /// </summary>
        public DeviceFileStore Files { get; }

        /// <summary>
        /// The device's id.
        /// </summary>
        public DeviceId Id { get; }

        /// <summary>
        /// The device's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The IPv4 address it reports.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// False makes the device ignore every frame.
        /// </summary>
        public bool Answering { get; set; }

        /// <summary>
        /// Gives the reply frame for a request frame, or null when it does not answer.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            if (!this.Answering)
            {
                return null;
            }

            ConetCommandBase.ReadFrame(frame, out var header, out var security, out var data);
            bool forMe = header.Destination.Equals(this.Id) || header.Destination.Equals(ConetHeader.Broadcast);
            if (!forMe)
            {
                return null;
            }

            switch (header.CommandCode)
            {
                case ConetEnums.ConetCommandCode.DeviceSearch:
                    return this.Reply(header, ConetEnums.ConetCommandCode.DeviceSearch, this.FullSearchBody());
                case ConetEnums.ConetCommandCode.DeviceSimpleSearch:
                    return this.Reply(header, ConetEnums.ConetCommandCode.DeviceSimpleSearch, this.SimpleSearchBody());
                case ConetEnums.ConetCommandCode.Link:
                    this.TakeLink(data);
                    return this.Reply(header, ConetEnums.ConetCommandCode.DeviceSearch, this.FullSearchBody());
                case ConetEnums.ConetCommandCode.SimpleLink:
                    this.TakeLink(data);
                    return this.Reply(header, ConetEnums.ConetCommandCode.DeviceSimpleSearch, this.SimpleSearchBody());
                case ConetEnums.ConetCommandCode.FileUpload:
                case ConetEnums.ConetCommandCode.FileGetList:
                case ConetEnums.ConetCommandCode.FileDownload:
                case ConetEnums.ConetCommandCode.FileDelete:
                    byte[] body = this.Files.Answer(header.CommandCode, data);
                    return body == null ? null : this.Reply(header, header.CommandCode, body);
                default:
                    return null;
            }
        }

        private byte[] Reply(ConetHeader request, ConetEnums.ConetCommandCode requestCode, byte[] body)
        {
            var header = new ConetHeader(request.Source, this.Id, (ConetEnums.ConetCommandCode)(byte)((byte)requestCode + 1));
            return ConetCommandBase.WriteFrame(header, (ConetEnums.SecurityOptions)0, ConetEnums.SecurityResults.Success, null, null, body);
        }

        private void TakeLink(byte[] data)
        {
            var reader = new ConetDataReader(data);
            reader.ReadShortBytes();
            uint timeout = reader.ReadUInt32();
            int count = reader.ReadUInt16();
            var selected = new List<DeviceId>();
            for (int i = 0; i < count; i++)
            {
                selected.Add(new DeviceId(reader.ReadRaw(12)));
            }

            lock (this.sync)
            {
                this.linkMode = selected.Contains(this.Id) ? ConetEnums.LinkModes.SelectedLink : ConetEnums.LinkModes.NormalLink;
                this.linkUntil = DateTime.UtcNow.AddMilliseconds(timeout);
            }
        }

        private ConetEnums.LinkModes CurrentLinkMode()
        {
            lock (this.sync)
            {
                return DateTime.UtcNow < this.linkUntil ? this.linkMode : ConetEnums.LinkModes.Non;
            }
        }

        private void WriteStatus(ConetDataWriter writer)
        {
            writer.WriteUInt16(0);
            writer.WriteUInt16(0);
            writer.WriteUInt16(0);
            writer.WriteUInt16(0);
            writer.WriteUInt16(0);
            writer.WriteByte(0);
            writer.WriteByte(0);
            writer.WriteByte((byte)this.CurrentLinkMode());
            writer.WriteByte(0);
        }

        private byte[] FullSearchBody()
        {
            var writer = new ConetDataWriter();
            writer.WriteString(this.Name);
            this.WriteStatus(writer);
            writer.WriteUInt16(0);
            writer.WriteEthernetOptions(new EthernetOptions { IpAddress = this.IpAddress });
            writer.WriteEthernetOptions(null);
            writer.WriteSerialOptions(null);
            writer.WriteByte(0);
            writer.WriteByte(0);
            writer.WriteHardwareInfo(new HardwareInfo { UploadFragmentSize = 1024 });
            return writer.ToArray();
        }

        private byte[] SimpleSearchBody()
        {
            var writer = new ConetDataWriter();
            this.WriteStatus(writer);
            writer.WriteUInt16(++this.simpleSearchCounter);
            return writer.ToArray();
        }
    }
}
