/*
 * Converts the body of a register read or write into typed values and back, with the layout chosen
 * by the register id. Read builds a fresh object and fills only the member that belongs to that
 * id. Write serializes that same member in the same field order, so Read and Write for one id
 * mirror each other. Paged lists (errors, warnings, push log, file security definitions) carry a
 * 2-byte device total ahead of a 1-byte count of entries in the page. ReadErrors and WriteErrors
 * hold the layout that the error and warning lists share. An id the switch does not name reads and
 * writes nothing.
 */
namespace Conet.Drivers.Conet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Text;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Contents of one register; only the member of the register in question is used. Layouts
    /// (big-endian, as ConetDataWriter writes them): Name string; HardwareInfo; ResponceFilter
    /// short bytes; OperationStatus 1; TimeInfo date-time + run time 4; Sntp server string +
    /// interval 2; FileTransferInfo character code 1 + fragment size 2; security definitions 1-byte
    /// count of (register 2, 1-byte count of (code 1, options 1)); AuthSetting status 1 + password
    /// short bytes (ASCII); AesSessionKey bytes; IPv4 and IPv6 Ethernet entries; Serial options;
    /// error and warning lists total 2 + 1-byte count of codes 2; push log total 2, startup id 2,
    /// run time 4, 1-byte count of (id 2, code 2, date-time, save flag 1); file security
    /// definitions total 2 + 1-byte count of (path short bytes, 1-byte count of (code 1, options
    /// 1, 0xFF for none)).
    /// </summary>
    public class ConetRegisterDataObject
    {
        /// <summary>
        /// Marks a file command that has no security option, taking the place of a null
        /// SecurityOptions on the wire. Because of this, a SecurityOptions value of 0xFF written
        /// here reads back as null.
        /// </summary>
        private const byte NoOption = 0xFF;

        public string Name { get; set; }

        public HardwareInfo HardwareInfo { get; set; }

        public byte[] ResponceFilter { get; set; }

        public ConetEnums.OperationTypes OperationStatus { get; set; }

        public TRegTimeInfo TimeInfo { get; set; }

        public Sntp Sntp { get; set; }

        public TRegFileTransferInfo FileTransferInfo { get; set; }

        public TRegSecurityDefinition RegisterSecurityDefinition { get; set; }

        public TRegAuthSetting AuthSetting { get; set; }

        /// <summary>
        /// AES session key, encrypted with the public key sent.
        /// </summary>
        public byte[] AesSessionKey { get; set; }

        public EthernetOptions IPv4Main { get; set; }

        public EthernetOptions IPv6Main { get; set; }

        public SerialOptions Serial { get; set; }

        public TRegErrorInfo ErrorInfo { get; set; }

        public TRegWarningInfo WarningInfo { get; set; }

        public TRegPushLogInfo PushLogInfo { get; set; }

        public TRegFileSecurityDefinitions FileSecurityDefinitions { get; set; }

        /// <summary>
        /// Reads the contents of a register.
        /// </summary>
        public static ConetRegisterDataObject Read(ConetEnums.RegisterId id, ConetDataReader reader)
        {
            // Every member starts unset and only the one matching id is filled, so callers must
            // read the member that belongs to the id they passed.
            var d = new ConetRegisterDataObject();
            switch (id)
            {
                case ConetEnums.RegisterId.Name: d.Name = reader.ReadString(); break;
                case ConetEnums.RegisterId.HardwareInfo: d.HardwareInfo = reader.ReadHardwareInfo(); break;
                case ConetEnums.RegisterId.ResponceFilter: d.ResponceFilter = reader.ReadShortBytes(); break;
                case ConetEnums.RegisterId.OperationStatus: d.OperationStatus = (ConetEnums.OperationTypes)reader.ReadByte(); break;
                case ConetEnums.RegisterId.TimeInfo:
                    d.TimeInfo = new TRegTimeInfo { ClockTime = reader.ReadDateTime(), RunTime = reader.ReadUInt32() };
                    break;
                case ConetEnums.RegisterId.Sntp: d.Sntp = new Sntp { ServerAddress = reader.ReadString(), Interval = reader.ReadUInt16() }; break;
                case ConetEnums.RegisterId.FileTransferInfo:
                    d.FileTransferInfo = new TRegFileTransferInfo { CharacterCode = (ConetEnums.CharacterCodes)reader.ReadByte(), UploadFragmentSize = reader.ReadUInt16() };
                    break;
                case ConetEnums.RegisterId.RegisterSecurityDefinitions:
                    var defs = new Dictionary<ConetEnums.RegisterId, Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions>>();
                    // The register count is read once as the loop start, and zero gives an empty
                    // dictionary. Assigning through the indexer means a repeated register id
                    // replaces its earlier entry instead of throwing. The same holds for a
                    // repeated command code in the inner loop.
                    for (int i = reader.ReadByte(); i > 0; i--)
                    {
                        var codes = defs[(ConetEnums.RegisterId)reader.ReadUInt16()] = new Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions>();
                        for (int j = reader.ReadByte(); j > 0; j--)
                        {
                            codes[(ConetEnums.ConetCommandCode)reader.ReadByte()] = (ConetEnums.SecurityOptions)reader.ReadByte();
                        }
                    }

                    d.RegisterSecurityDefinition = new TRegSecurityDefinition { Definitions = defs };
                    break;
                case ConetEnums.RegisterId.AuthSetting:
                    // The status byte comes before the password on the wire, so it has to be
                    // consumed first.
                    var status = reader.ReadByte();
                    var password = new SecureString();
                    // The ASCII-decoded characters are appended to the SecureString one at a time,
                    // and PassLen records the resulting length; for example, a 6-byte password
                    // gives PassLen 6.
                    foreach (char c in Encoding.ASCII.GetString(reader.ReadShortBytes()))
                    {
                        password.AppendChar(c);
                    }

                    d.AuthSetting = new TRegAuthSetting { AuthenticationStatus = status, Password = password, PassLen = (byte)password.Length };
                    break;
                case ConetEnums.RegisterId.AesSessionKey: d.AesSessionKey = reader.ReadBytes(); break;
                case ConetEnums.RegisterId.IPv4_Main: d.IPv4Main = reader.ReadEthernetOptions(); break;
                case ConetEnums.RegisterId.IPv6_Main: d.IPv6Main = reader.ReadEthernetOptions(); break;
                case ConetEnums.RegisterId.Serial: d.Serial = reader.ReadSerialOptions(); break;
                case ConetEnums.RegisterId.ErrorInfo:
                    // The 2-byte total is read before ReadErrors consumes the page's 1-byte count
                    // and codes. Reading them in the other order would misparse both.
                    ushort errorCount = reader.ReadUInt16();
                    d.ErrorInfo = new TRegErrorInfo { Count = errorCount, Errors = ReadErrors(reader) };
                    break;
                case ConetEnums.RegisterId.WarningInfo:
                    ushort warningCount = reader.ReadUInt16();
                    d.WarningInfo = new TRegWarningInfo { Count = warningCount, Warnings = ReadErrors(reader) };
                    break;
                case ConetEnums.RegisterId.PushInfo:
                // Push and event-log registers share one layout, and both fill PushLogInfo.
                case ConetEnums.RegisterId.EventLog:
                    var log = new TRegPushLogInfo { Count = reader.ReadUInt16(), StartupId = reader.ReadUInt16(), RunTime = reader.ReadUInt32(), Events = new List<DeviceEvent>() };
                    // Start-up time is the local clock at parse time minus the run time, computed
                    // once per page, so every event in the page gets the same DeviceStartupTime.
                    // For example, RunTime 3600 parsed at 12:00 gives 11:00. Write never sends
                    // this value, so it is derived again on each read.
                    var startup = DateTime.Now - TimeSpan.FromSeconds(log.RunTime);
                    for (int i = reader.ReadByte(); i > 0; i--)
                    {
                        // Any nonzero save byte counts as true.
                        log.Events.Add(new DeviceEvent { Id = reader.ReadUInt16(), Code = reader.ReadUInt16(), Time = reader.ReadDateTime(), IsSavePush = reader.ReadByte() != 0, DeviceStartupTime = startup });
                    }

                    d.PushLogInfo = log;
                    break;
                case ConetEnums.RegisterId.FileSecurityDefinitions:
                    var files = new TRegFileSecurityDefinitions { TotalCount = reader.ReadUInt16(), Definitions = new List<Tuple<byte[], List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>>() };
                    for (int i = reader.ReadByte(); i > 0; i--)
                    {
                        var path = reader.ReadShortBytes();
                        var options = new List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>();
                        for (int j = reader.ReadByte(); j > 0; j--)
                        {
                            var code = (ConetEnums.ConetCommandCode)reader.ReadByte();
                            var option = reader.ReadByte();
                            // A byte of 0xFF becomes null, and any other byte is cast to
                            // SecurityOptions. A path whose count is 0 gets an empty option list.
                            options.Add(Tuple.Create(code, option == NoOption ? (ConetEnums.SecurityOptions?)null : (ConetEnums.SecurityOptions)option));
                        }

                        // Paths stay as raw bytes in the device encoding and in body order, and
                        // duplicates are kept.
                        files.Definitions.Add(Tuple.Create(path, options));
                    }

                    d.FileSecurityDefinitions = files;
                    break;
            }

            return d;
        }

        /// <summary>
        /// Writes the contents of a register.
        /// </summary>
        public void Write(ConetEnums.RegisterId id, ConetDataWriter writer)
        {
            // Every case except Sntp dereferences the member for id without a null check, so that
            // member has to be set before calling. An id with no case writes nothing.
            switch (id)
            {
                case ConetEnums.RegisterId.Name: writer.WriteString(this.Name); break;
                case ConetEnums.RegisterId.HardwareInfo: writer.WriteHardwareInfo(this.HardwareInfo); break;
                case ConetEnums.RegisterId.ResponceFilter: writer.WriteShortBytes(this.ResponceFilter); break;
                case ConetEnums.RegisterId.OperationStatus: writer.WriteByte((byte)this.OperationStatus); break;
                case ConetEnums.RegisterId.TimeInfo:
                    writer.WriteDateTime(this.TimeInfo.ClockTime);
                    writer.WriteUInt32(this.TimeInfo.RunTime);
                    break;
                case ConetEnums.RegisterId.Sntp:
                    // When Sntp is null, the null-conditional passes null to WriteString and the
                    // interval falls back to 0.
                    writer.WriteString(this.Sntp?.ServerAddress);
                    writer.WriteUInt16(this.Sntp?.Interval ?? 0);
                    break;
                case ConetEnums.RegisterId.FileTransferInfo:
                    writer.WriteByte((byte)this.FileTransferInfo.CharacterCode);
                    writer.WriteUInt16(this.FileTransferInfo.UploadFragmentSize);
                    break;
                case ConetEnums.RegisterId.RegisterSecurityDefinitions:
                    var defs = this.RegisterSecurityDefinition.Definitions;
                    // Both the register count and the per-register command count are one byte,
                    // matching what Read expects. Entries follow the dictionary's enumeration
                    // order.
                    writer.WriteByte((byte)defs.Count);
                    foreach (var def in defs)
                    {
                        writer.WriteUInt16((ushort)def.Key);
                        writer.WriteByte((byte)def.Value.Count);
                        foreach (var option in def.Value)
                        {
                            // Each command is written as two raw bytes, code then option, which is
                            // the inverse of the inner loop in Read.
                            writer.WriteRaw(new[] { (byte)option.Key, (byte)option.Value });
                        }
                    }

                    break;
                case ConetEnums.RegisterId.AuthSetting:
                    writer.WriteByte(this.AuthSetting.AuthenticationStatus);
                    // A null password is sent as empty. The ASCII bytes are cut to PassLen, so
                    // "abcdef" with PassLen 4 sends the 4 bytes "abcd". A PassLen above the length
                    // sends the whole password.
                    var password = this.AuthSetting.Password == null ? string.Empty : ConvertHelper.ToString(this.AuthSetting.Password);
                    writer.WriteShortBytes(Encoding.ASCII.GetBytes(password).Take(this.AuthSetting.PassLen).ToArray());
                    break;
                case ConetEnums.RegisterId.AesSessionKey: writer.WriteBytes(this.AesSessionKey); break;
                case ConetEnums.RegisterId.IPv4_Main: writer.WriteEthernetOptions(this.IPv4Main); break;
                case ConetEnums.RegisterId.IPv6_Main: writer.WriteEthernetOptions(this.IPv6Main); break;
                case ConetEnums.RegisterId.Serial: writer.WriteSerialOptions(this.Serial); break;
                case ConetEnums.RegisterId.ErrorInfo:
                    // The total goes first and the page follows through WriteErrors, matching the
                    // order Read uses.
                    writer.WriteUInt16(this.ErrorInfo.Count);
                    WriteErrors(writer, this.ErrorInfo.Errors);
                    break;
                case ConetEnums.RegisterId.WarningInfo:
                    writer.WriteUInt16(this.WarningInfo.Count);
                    WriteErrors(writer, this.WarningInfo.Warnings);
                    break;
                case ConetEnums.RegisterId.PushInfo:
                case ConetEnums.RegisterId.EventLog:
                    writer.WriteUInt16(this.PushLogInfo.Count);
                    writer.WriteUInt16(this.PushLogInfo.StartupId);
                    writer.WriteUInt32(this.PushLogInfo.RunTime);
                    // The event count is one byte while Count is two. The DeviceStartupTime of
                    // each event is not written.
                    writer.WriteByte((byte)this.PushLogInfo.Events.Count);
                    foreach (var ev in this.PushLogInfo.Events)
                    {
                        writer.WriteUInt16(ev.Id);
                        writer.WriteUInt16(ev.Code);
                        writer.WriteDateTime(ev.Time);
                        writer.WriteByte((byte)(ev.IsSavePush ? 1 : 0));
                    }

                    break;
                case ConetEnums.RegisterId.FileSecurityDefinitions:
                    writer.WriteUInt16(this.FileSecurityDefinitions.TotalCount);
                    writer.WriteByte((byte)this.FileSecurityDefinitions.Definitions.Count);
                    foreach (var def in this.FileSecurityDefinitions.Definitions)
                    {
                        writer.WriteShortBytes(def.Item1);
                        writer.WriteByte((byte)def.Item2.Count);
                        foreach (var option in def.Item2)
                        {
                            // A null option is written as NoOption, so Read turns it back into
                            // null.
                            writer.WriteRaw(new[] { (byte)option.Item1, option.Item2.HasValue ? (byte)option.Item2.Value : NoOption });
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads a 1-byte entry count, then that many 2-byte codes. Only Code is filled on each
        /// DeviceError, and a count of 0 gives an empty list.
        /// </summary>
        private static List<DeviceError> ReadErrors(ConetDataReader reader)
        {
            var list = new List<DeviceError>();
            for (int i = reader.ReadByte(); i > 0; i--)
            {
                list.Add(new DeviceError { Code = reader.ReadUInt16() });
            }

            return list;
        }

        /// <summary>
        /// The inverse of ReadErrors: it writes the list count as one byte, then each code as two
        /// bytes. Both the error page and the warning page use it.
        /// </summary>
        private static void WriteErrors(ConetDataWriter writer, List<DeviceError> errors)
        {
            writer.WriteByte((byte)errors.Count);
            errors.ForEach(x => writer.WriteUInt16(x.Code));
        }

        /// <summary>
        /// Clock and run time.
        /// </summary>
        public class TRegTimeInfo
        {
            public DateTime ClockTime { get; set; }

            /// <summary>
            /// Seconds since power-on.
            /// </summary>
            public uint RunTime { get; set; }
        }

        /// <summary>
        /// File transfer specification.
        /// </summary>
        public class TRegFileTransferInfo
        {
            public ConetEnums.CharacterCodes CharacterCode { get; set; }

            public ushort UploadFragmentSize { get; set; }
        }

        /// <summary>
        /// Security options per register and command.
        /// </summary>
        public class TRegSecurityDefinition
        {
            /// <summary>
            /// Keyed by register and then by command, so each command holds one option per
            /// register.
            /// </summary>
            public Dictionary<ConetEnums.RegisterId, Dictionary<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions>> Definitions { get; set; }
        }

        /// <summary>
        /// Authentication setting.
        /// </summary>
        public class TRegAuthSetting
        {
            public byte AuthenticationStatus { get; set; }

            public SecureString Password { get; set; }

            /// <summary>
            /// Set to the decoded password length on read; on write it caps how many password bytes
            /// are sent.
            /// </summary>
            public byte PassLen { get; set; }
        }

        /// <summary>
        /// One page of the error list.
        /// </summary>
        public class TRegErrorInfo
        {
            public List<DeviceError> Errors { get; set; }

            /// <summary>
            /// Errors on the device in all.
            /// </summary>
            public ushort Count { get; set; }
        }

        /// <summary>
        /// One page of the warning list.
        /// </summary>
        public class TRegWarningInfo
        {
            public List<DeviceError> Warnings { get; set; }

            /// <summary>
            /// Sent ahead of the page, as with TRegErrorInfo.Count.
            /// </summary>
            public ushort Count { get; set; }
        }

        /// <summary>
        /// One page of the push log.
        /// </summary>
        public class TRegPushLogInfo
        {
            /// <summary>
            /// Holds the entries of this page only; because the count on the wire is one byte, one
            /// page holds at most 255.
            /// </summary>
            public List<DeviceEvent> Events { get; set; }

            /// <summary>
            /// Events on the device in all.
            /// </summary>
            public ushort Count { get; set; }

            /// <summary>
            /// Id of the event at the last start-up; 0xffff for none.
            /// </summary>
            public ushort StartupId { get; set; }

            /// <summary>
            /// Device run time when the page was read; gives the events' DeviceStartupTime.
            /// </summary>
            public uint RunTime { get; set; }
        }

        /// <summary>
        /// One page of the file security definitions.
        /// </summary>
        public class TRegFileSecurityDefinitions
        {
            /// <summary>
            /// Raw path and the options per file command.
            /// </summary>
            public List<Tuple<byte[], List<Tuple<ConetEnums.ConetCommandCode, ConetEnums.SecurityOptions?>>>> Definitions { get; set; }

            /// <summary>
            /// Distinct paths on the device.
            /// </summary>
            public ushort TotalCount { get; set; }
        }
    }
}
