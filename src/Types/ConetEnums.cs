/*
 * The enumerations shared by the manager, the models and the wire commands. Values that go on the
 * wire are byte-sized, so the cloud files and the frames carry them as two hex digits or one byte.
 */
namespace Conet.Types
{
    using System;

    /// <summary>
    /// Enumerations used by the Conet library.
    /// </summary>
    public static class ConetEnums
    {
        /// <summary>
        /// Character codes for names and file paths.
        /// </summary>
        public enum CharacterCodes : byte
        {
            Shift_JIS = 0,
        }

        /// <summary>
        /// Conet command codes. A reply carries the request code plus 1.
        /// </summary>
        public enum ConetCommandCode : byte
        {
            DeviceSearch = 0x10,
            DeviceSimpleSearch = 0x12,
            Link = 0x14,
            SimpleLink = 0x16,
            RegRead = 0x20,
            RegWrite = 0x22,
            FileUpload = 0x30,
            FileGetList = 0x32,
            FileDownload = 0x34,
            FileDelete = 0x36,
        }

        /// <summary>
        /// WD command codes. A WD reply carries its request's own code.
        /// </summary>
        public enum WdCommandCode : byte
        {
            DeviceSearchCode = 0x01,
            IPSettingCode = 0x02,
        }

        /// <summary>
        /// Kinds of device; a device can be several at once.
        /// </summary>
        [Flags]
        public enum DeviceTypes : byte
        {
            None = 0,
            Conet = 1 << 0,
            Wd = 1 << 1,
            Mock = 1 << 2,
        }

        /// <summary>
        /// Ways a device is connected; a device can have several.
        /// </summary>
        [Flags]
        public enum ConnectionTypes : ushort
        {
            None = 0,
            IPv4 = 1 << 0,
            IPv6 = 1 << 1,
            Cloud = 1 << 2,
            Rs232c = 1 << 3,
            Usb = 1 << 4,
            Expantion = 1 << 5,
            IoLink = 1 << 6,
            EtherNetIp = 1 << 7,
        }

        /// <summary>
        /// Link modes of a device.
        /// </summary>
        public enum LinkModes : byte
        {
            Non = 0,
            NormalLink = 1,
            SelectedLink = 2,
            UnSupported = 3,
        }

        /// <summary>
        /// Operation status of a device; other values are the device's own codes.
        /// </summary>
        public enum OperationTypes : byte
        {
            Unsupported = 0xFF,
        }

        /// <summary>
        /// Register numbers.
        /// </summary>
        public enum RegisterId : ushort
        {
            None = 0x0000,
            Name = 0x0001,
            HardwareInfo = 0x0002,
            ResponceFilter = 0x0003,
            OperationStatus = 0x0004,
            ErrorInfo = 0x0010,
            WarningInfo = 0x0011,
            PushInfo = 0x0012,
            EventLog = 0x0013,
            TimeInfo = 0x0020,
            Sntp = 0x0021,
            FileTransferInfo = 0x0030,
            RegisterSecurityDefinitions = 0x0031,
            FileSecurityDefinitions = 0x0032,
            AuthSetting = 0x0040,
            AesSessionKey = 0x0041,
            IPv4_Main = 0x0050,
            IPv6_Main = 0x0051,
            Serial = 0x0060,
            Specific0000 = 0x1000,
        }

        /// <summary>
        /// Result of a register read or write.
        /// </summary>
        public enum RegisterResult : byte
        {
            Success = 0,
            Unknown = 1,
            RegisterId = 2,
        }

        /// <summary>
        /// Security asked for by a command. NoSecurity is 0, what an unsecured command sends.
        /// </summary>
        [Flags]
        public enum SecurityOptions : byte
        {
            NoSecurity = 0,
            Null = 1 << 0,
            Authentication = 1 << 1,
            OfficialEncryption = 1 << 2,
        }

        /// <summary>
        /// Security result of a reply.
        /// </summary>
        public enum SecurityResults : byte
        {
            Success = 0,
            MismatchPassword = 1,
            RejectedByLockout = 2,
            DetectedFalsification = 3,
        }

        /// <summary>
        /// Error code of a WD IP-setting reply.
        /// </summary>
        public enum WdError : byte
        {
            NoError = 0,
            Mode = 1,
            UserPassword = 2,
        }

        /// <summary>
        /// DHCP mode; the values are the device's own codes.
        /// </summary>
        public enum DhcpMode : byte
        {
        }

        /// <summary>
        /// DNS mode; the values are the device's own codes.
        /// </summary>
        public enum DnsMode : byte
        {
        }

        /// <summary>
        /// Communication protocol of a port; the values are the device's own codes.
        /// </summary>
        public enum CommunicationProtocols : byte
        {
        }

        /// <summary>
        /// Open method of a port; the values are the device's own codes.
        /// </summary>
        public enum OpenMethodTypes : byte
        {
        }

        /// <summary>
        /// Protocol type of a port; the values are the device's own codes.
        /// </summary>
        public enum ProtocolTypes : byte
        {
        }

        /// <summary>
        /// Attribute of a device file.
        /// </summary>
        public enum ConetFileAttribute : byte
        {
            Normal = 0,
            Directory = 1,
        }

        /// <summary>
        /// Result of a file command.
        /// </summary>
        public enum ConetFileErrorCode : byte
        {
            Success = 0,
            Abort = 1,
            FilePath = 2,
            CheckSum = 3,
        }

        /// <summary>
        /// What an upload writes to.
        /// </summary>
        public enum FileUploadTypes : byte
        {
            FileSystem = 0,
            Firmware = 1,
        }
    }
}
