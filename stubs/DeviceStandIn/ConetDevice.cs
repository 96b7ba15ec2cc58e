/*
 * Stand-in for one Conet device: answers searches, simple searches, links, register reads and
 * writes and file commands from its state, with authentication and AES encryption, using the
 * library's own frame code.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using ConetCommon.Utilities.Helpers;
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

        private readonly Dictionary<ConetEnums.RegisterId, ConetRegisterDataObject> registers = new Dictionary<ConetEnums.RegisterId, ConetRegisterDataObject>();

        private readonly Dictionary<ConetEnums.RegisterId, ConetEnums.SecurityOptions> registerSecurity = new Dictionary<ConetEnums.RegisterId, ConetEnums.SecurityOptions>();

        private readonly List<Tuple<byte[], List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>> fileSecurity = new List<Tuple<byte[], List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>>();

        private readonly int lockoutCount;

        private string password;

        private int mismatches;

        private byte[] challenge = RandomNumberGenerator.GetBytes(16);

        private byte[] aesKey = RandomNumberGenerator.GetBytes(32);

        private byte[] lastFrame = new byte[0];

        private byte[] lastReply;

        /// <summary>
        /// Reads one device entry of devices.json.
        /// </summary>
        public ConetDevice(JsonElement settings)
        {
            this.Id = new DeviceId(Convert.FromHexString(settings.GetProperty("id").GetString()));
            this.IpAddress = settings.TryGetProperty("ip", out var ip) ? ip.GetString() : "10.99.0.2";
            this.Answering = true;
            this.Files = new DeviceFileStore(settings);
            this.password = settings.TryGetProperty("password", out var pw) ? pw.GetString() : null;
            this.lockoutCount = settings.TryGetProperty("lockoutCount", out var lc) ? lc.GetInt32() : int.MaxValue;
            this.Set(ConetEnums.RegisterId.Name, new ConetRegisterDataObject { Name = settings.TryGetProperty("name", out var n) ? n.GetString() : string.Empty });
            this.Set(ConetEnums.RegisterId.HardwareInfo, new ConetRegisterDataObject { HardwareInfo = new HardwareInfo { UploadFragmentSize = 1024 } });
            this.Set(ConetEnums.RegisterId.ResponceFilter, new ConetRegisterDataObject { ResponceFilter = new byte[0] });
            this.Set(ConetEnums.RegisterId.OperationStatus, new ConetRegisterDataObject());
            this.Set(ConetEnums.RegisterId.TimeInfo, new ConetRegisterDataObject { TimeInfo = new ConetRegisterDataObject.TRegTimeInfo { ClockTime = DateTime.Now } });
            this.Set(ConetEnums.RegisterId.Sntp, new ConetRegisterDataObject { Sntp = new Sntp() });
            this.Set(ConetEnums.RegisterId.FileTransferInfo, new ConetRegisterDataObject { FileTransferInfo = new ConetRegisterDataObject.TRegFileTransferInfo { UploadFragmentSize = 1024 } });
            this.Set(ConetEnums.RegisterId.IPv4_Main, new ConetRegisterDataObject { IPv4Main = new EthernetOptions { IpAddress = this.IpAddress } });
            this.Set(ConetEnums.RegisterId.IPv6_Main, new ConetRegisterDataObject { IPv6Main = new EthernetOptions() });
            this.Set(ConetEnums.RegisterId.Serial, new ConetRegisterDataObject { Serial = new SerialOptions() });

            // Errors, warnings and pushes: ten of each, so the manager's pages of 8 take two reads.
            var errors = Enumerable.Range(1, 10).Select(x => new DeviceError { Code = (ushort)x }).ToList();
            this.Set(ConetEnums.RegisterId.ErrorInfo, new ConetRegisterDataObject { ErrorInfo = new ConetRegisterDataObject.TRegErrorInfo { Errors = errors } });
            this.Set(ConetEnums.RegisterId.WarningInfo, new ConetRegisterDataObject { WarningInfo = new ConetRegisterDataObject.TRegWarningInfo { Warnings = errors } });
            var events = Enumerable.Range(1, 10).Select(x => new DeviceEvent { Id = (ushort)x, Code = (ushort)(100 + x), Time = new DateTime(2026, 1, 1).AddMinutes(x) }).ToList();
            this.Set(ConetEnums.RegisterId.PushInfo, new ConetRegisterDataObject { PushLogInfo = new ConetRegisterDataObject.TRegPushLogInfo { Events = events } });
            if (settings.TryGetProperty("unsupported", out var un))
            {
                foreach (var entry in un.EnumerateArray())
                {
                    this.registers.Remove(Enum.Parse<ConetEnums.RegisterId>(entry.GetString()));
                }
            }

            if (settings.TryGetProperty("registerSecurity", out var rs))
            {
                foreach (var entry in rs.EnumerateObject())
                {
                    this.registerSecurity[Enum.Parse<ConetEnums.RegisterId>(entry.Name)] = Enum.Parse<ConetEnums.SecurityOptions>(entry.Value.GetString());
                }
            }

            // Every file command is allowed on the root; listed paths refuse what they turn off.
            var codes = new[] { ConetEnums.ConetCommandCode.FileUpload, ConetEnums.ConetCommandCode.FileGetList, ConetEnums.ConetCommandCode.FileDownload, ConetEnums.ConetCommandCode.FileDelete };
            this.fileSecurity.Add(Tuple.Create(Encoding.ASCII.GetBytes("/"), codes.Select(c => Tuple.Create(c, (ConetEnums.SecurityOptions?)ConetEnums.SecurityOptions.NoSecurity)).ToList()));
            if (settings.TryGetProperty("fileSecurity", out var fs))
            {
                foreach (var entry in fs.EnumerateArray())
                {
                    bool upload = !entry.TryGetProperty("upload", out var u) || u.GetBoolean();
                    var options = codes.Select(c => Tuple.Create(c, (c != ConetEnums.ConetCommandCode.FileUpload || upload) ? (ConetEnums.SecurityOptions?)ConetEnums.SecurityOptions.NoSecurity : null)).ToList();
                    this.fileSecurity.Add(Tuple.Create(Encoding.ASCII.GetBytes(entry.GetProperty("path").GetString()), options));
                }
            }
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
        /// The device's unit name, as its Name register holds it.
        /// </summary>
        public string Name => this.registers[ConetEnums.RegisterId.Name].Name;

        /// <summary>
        /// The IPv4 address it reports.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// False makes the device ignore every frame.
        /// </summary>
        public bool Answering { get; set; }

        /// <summary>
        /// While above zero, each frame is answered with two junk bytes instead, one fewer each time.
        /// </summary>
        public int JunkReplies { get; set; }

        /// <summary>
        /// Gives the reply frame for a request frame, or null when it does not answer.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            if (!this.Answering)
            {
                return null;
            }

            if (this.JunkReplies > 0)
            {
                this.JunkReplies--;
                return new byte[] { 0xDE, 0xAD };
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
                case ConetEnums.ConetCommandCode.RegRead:
                case ConetEnums.ConetCommandCode.RegWrite:
                case ConetEnums.ConetCommandCode.FileUpload:
                case ConetEnums.ConetCommandCode.FileGetList:
                case ConetEnums.ConetCommandCode.FileDownload:
                case ConetEnums.ConetCommandCode.FileDelete:
                    lock (this.sync)
                    {
                        // The manager sends each command from every local address; a copy of the
                        // last frame gets the same reply instead of counting as a new attempt.
                        if (!frame.SequenceEqual(this.lastFrame))
                        {
                            this.lastReply = this.AnswerSecured(header, security, data);
                            this.lastFrame = frame;
                        }

                        return this.lastReply;
                    }
                default:
                    return null;
            }
        }

        private void Set(ConetEnums.RegisterId id, ConetRegisterDataObject data)
        {
            this.registers[id] = data;
        }

        private byte[] AnswerSecured(ConetHeader header, ConetSecurityArea.TRecvParameters security, byte[] data)
        {
            var option = security.SecurityOption;
            lock (this.sync)
            {
                if (option.HasFlag(ConetEnums.SecurityOptions.Authentication))
                {
                    if (this.mismatches >= this.lockoutCount)
                    {
                        return this.SecuredReply(header, option, ConetEnums.SecurityResults.RejectedByLockout, null, null, data);
                    }

                    byte[] expected = SHA256.HashData(Encoding.ASCII.GetBytes(this.password ?? string.Empty).Concat(this.challenge).ToArray());
                    if (!expected.SequenceEqual(security.AuthChallengeCode ?? new byte[0]))
                    {
                        this.mismatches++;
                        this.challenge = RandomNumberGenerator.GetBytes(16);
                        return this.SecuredReply(header, option, ConetEnums.SecurityResults.MismatchPassword, null, null, data);
                    }

                    this.mismatches = 0;
                    this.challenge = RandomNumberGenerator.GetBytes(16);
                }

                var aes = new AESParameters(AESParameters.KeySizeTypes.AES_256, CipherMode.CBC, PaddingMode.PKCS7) { Key = this.aesKey, IV = security.InitialVector };
                if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
                {
                    data = AesEncryptHelper.Decrypt(data, aes);
                }

                byte[] body = (header.CommandCode == ConetEnums.ConetCommandCode.RegRead || header.CommandCode == ConetEnums.ConetCommandCode.RegWrite)
                    ? this.AnswerRegister(header.CommandCode, data)
                    : this.Files.Answer(header.CommandCode, data);
                if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
                {
                    aes.IV = AesEncryptHelper.CreateIV(aes);
                    body = AesEncryptHelper.Encrypt(body, aes);
                }

                return this.SecuredReply(header, option, ConetEnums.SecurityResults.Success, aes.IV, body);
            }
        }

        private byte[] SecuredReply(ConetHeader request, ConetEnums.SecurityOptions option, ConetEnums.SecurityResults result, byte[] iv, byte[] body, byte[] requestData = null)
        {
            if (body == null)
            {
                // A refused command still answers a whole reply: result Unknown and the register id.
                var refused = new ConetDataWriter();
                refused.WriteByte((byte)ConetEnums.RegisterResult.Unknown);
                refused.WriteRaw(requestData.Take(2).ToArray());
                body = refused.ToArray();
            }

            // A challenge fetch (Null) and every authenticated reply carry the next challenge.
            var header = new ConetHeader(request.Source, this.Id, (ConetEnums.ConetCommandCode)(byte)((byte)request.CommandCode + 1));
            bool giveChallenge = option.HasFlag(ConetEnums.SecurityOptions.Null) || option.HasFlag(ConetEnums.SecurityOptions.Authentication);
            bool encrypted = option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption) && (result == ConetEnums.SecurityResults.Success);
            return ConetCommandBase.WriteFrame(header, option, result, giveChallenge ? this.challenge : null, encrypted ? iv : null, body);
        }

        private byte[] AnswerRegister(ConetEnums.ConetCommandCode code, byte[] data)
        {
            var reader = new ConetDataReader(data);
            var writer = new ConetDataWriter();
            if (code == ConetEnums.ConetCommandCode.RegWrite)
            {
                var request = ConetRegisterWriteCommand.TSendParameters.Read(reader);
                var known = this.registers.ContainsKey(request.RegisterId) || request.RegisterId == ConetEnums.RegisterId.AuthSetting;
                if (request.RegisterId == ConetEnums.RegisterId.AuthSetting)
                {
                    this.password = request.RegisterData.AuthSetting.AuthenticationStatus == 0 ? null : ConvertHelper.ToString(request.RegisterData.AuthSetting.Password);
                }
                else if (known)
                {
                    this.registers[request.RegisterId] = request.RegisterData;
                }

                new ConetRegisterWriteCommand.TRecvParameters { ResultStatus = known ? ConetEnums.RegisterResult.Success : ConetEnums.RegisterResult.RegisterId, RegisterId = request.RegisterId }.Write(writer);
                return writer.ToArray();
            }

            var read = ConetRegisterReadCommand.TSendParameters.Read(reader);
            var reply = new ConetRegisterReadCommand.TRecvParameters { ResultStatus = ConetEnums.RegisterResult.Success, RegisterId = read.RegisterId, RegisterData = this.ReadRegister(read) };
            if (reply.RegisterData == null)
            {
                reply.ResultStatus = ConetEnums.RegisterResult.RegisterId;
            }

            reply.Write(writer);
            return writer.ToArray();
        }

        private ConetRegisterDataObject ReadRegister(ConetRegisterReadCommand.TSendParameters read)
        {
            switch (read.RegisterId)
            {
                case ConetEnums.RegisterId.None:
                    return new ConetRegisterDataObject();
                case ConetEnums.RegisterId.ErrorInfo:
                    var errors = this.registers[read.RegisterId].ErrorInfo.Errors;
                    return new ConetRegisterDataObject { ErrorInfo = new ConetRegisterDataObject.TRegErrorInfo { Count = (ushort)errors.Count, Errors = errors.Skip(read.Index).Take(read.CountToRead).ToList() } };
                case ConetEnums.RegisterId.WarningInfo:
                    var warnings = this.registers[read.RegisterId].WarningInfo.Warnings;
                    return new ConetRegisterDataObject { WarningInfo = new ConetRegisterDataObject.TRegWarningInfo { Count = (ushort)warnings.Count, Warnings = warnings.Skip(read.Index).Take(read.CountToRead).ToList() } };
                case ConetEnums.RegisterId.PushInfo:
                    var events = this.registers[read.RegisterId].PushLogInfo.Events;
                    // 0xFFFF asks from the first event, any other id for the events after it.
                    var page = events.Where(x => read.Id == 0xFFFF || x.Id > read.Id).Take(read.CountToRead).ToList();
                    return new ConetRegisterDataObject { PushLogInfo = new ConetRegisterDataObject.TRegPushLogInfo { Count = (ushort)events.Count, StartupId = 0xFFFF, Events = page } };
                case ConetEnums.RegisterId.RegisterSecurityDefinitions:
                    var defs = this.registerSecurity.ToDictionary(x => x.Key, x => new Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions> { [ConetEnums.ConetCommandCode.RegRead] = x.Value, [ConetEnums.ConetCommandCode.RegWrite] = x.Value });
                    return new ConetRegisterDataObject { RegisterSecurityDefinition = new ConetRegisterDataObject.TRegSecurityDefinition { Definitions = defs } };
                case ConetEnums.RegisterId.FileSecurityDefinitions:
                    var files = new ConetRegisterDataObject.TRegFileSecurityDefinitions { TotalCount = (ushort)this.fileSecurity.Count, Definitions = this.fileSecurity.Skip(read.Index).Take(read.CountToRead).ToList() };
                    return new ConetRegisterDataObject { FileSecurityDefinitions = files };
                case ConetEnums.RegisterId.AuthSetting:
                    var status = (byte)(this.password == null ? 0 : 1);
                    return new ConetRegisterDataObject { AuthSetting = new ConetRegisterDataObject.TRegAuthSetting { AuthenticationStatus = status } };
                case ConetEnums.RegisterId.AesSessionKey:
                    using (var rsa = RSA.Create())
                    {
                        rsa.ImportRSAPublicKey(read.PublicKey, out _);
                        return new ConetRegisterDataObject { AesSessionKey = rsa.Encrypt(this.aesKey, RSAEncryptionPadding.Pkcs1) };
                    }

                default:
                    return this.registers.TryGetValue(read.RegisterId, out var data) ? data : null;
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
            writer.WriteByte((byte)(this.password == null ? 0 : 1));
        }

        private byte[] FullSearchBody()
        {
            var writer = new ConetDataWriter();
            writer.WriteString(this.Name);
            this.WriteStatus(writer);
            writer.WriteUInt16((ushort)ConetEnums.ConnectionTypes.IPv4);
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
