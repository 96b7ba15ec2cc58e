namespace Conet.Drivers.Conet
{
    using System;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// A Conet command: built as a request with send parameters, or parsed from a reply.
    /// </summary>
    public abstract class ConetCommandBase
    {
        /// <summary>
        /// Result status of a reply whose data area is not parsed yet, so it never reads as
        /// success.
        /// </summary>
        internal const byte NotAnalyzedResult = 0xFF;

        private readonly AESParameters aes;

        private byte[] dataBytes;

        protected ConetCommandBase()
        {
        }

        protected ConetCommandBase(DeviceId destination, DeviceId source, ConetEnums.ConetCommandCode code, ConetSecurityArea.TSendParameters sec, AESParameters aes)
        {
            this.Header = new ConetHeader(destination, source, code);
            this.SecurityArea = new ConetSecurityArea(sec);
            this.aes = aes;
        }

        public ConetHeader Header { get; private set; }

        public ConetSecurityArea SecurityArea { get; private set; }

        /// <summary>
        /// The reply's header parsed but its data area did not.
        /// </summary>
        public bool IsAnalysisAbnormalTermination { get; private set; }

        /// <summary>
        /// The header's command code.
        /// </summary>
        public ConetEnums.ConetCommandCode GetCommandCode()
        {
            return this.Header.CommandCode;
        }

        /// <summary>
        /// Writes a whole frame.
        /// </summary>
        public static byte[] WriteFrame(ConetHeader header, ConetEnums.SecurityOptions option, ConetEnums.SecurityResults result, byte[] authBytes, byte[] iv, byte[] data)
        {
            var writer = new ConetDataWriter();
            header.Write(writer);
            ConetSecurityArea.Write(writer, option, result, authBytes, iv);
            writer.WriteBytes(data);
            return writer.ToArray();
        }

        /// <summary>
        /// Splits a frame into header, security area and data area; throws when it is short.
        /// </summary>
        public static void ReadFrame(byte[] frame, out ConetHeader header, out ConetSecurityArea.TRecvParameters security, out byte[] data)
        {
            var reader = new ConetDataReader(frame);
            header = ConetHeader.Read(reader);
            security = ConetSecurityArea.Read(reader);
            data = reader.ReadBytes();
        }

        /// <summary>
        /// Parses a reply into the class of its request; null for an unknown code or a frame
        /// whose header and security area do not parse. An encrypted data area is kept until
        /// DecryptDataBytes.
        /// </summary>
        public static ConetCommandBase Parse(byte[] frame)
        {
            ConetHeader header;
            ConetSecurityArea.TRecvParameters security;
            byte[] data;
            try
            {
                ReadFrame(frame, out header, out security, out data);
            }
            catch (Exception)
            {
                return null;
            }

            ConetCommandBase command = CreateReply((ConetEnums.ConetCommandCode)(byte)((byte)header.CommandCode - 1));
            if (command == null)
            {
                return null;
            }

            command.Header = header;
            command.SecurityArea = new ConetSecurityArea(security);
            command.dataBytes = data;
            if (!security.SecurityOption.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                command.IsAnalysisAbnormalTermination = !command.TryParseData(data);
            }

            return command;
        }

        /// <summary>
        /// Frame bytes of the request, the data area encrypted when OfficialEncryption is asked.
        /// </summary>
        public byte[] ToBytes()
        {
            var sec = this.SecurityArea.SendParameters;
            byte[] data = this.GetDataBytes();
            byte[] iv = null;
            if (sec.SecurityOption.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption) && (this.aes != null))
            {
                data = AesEncryptHelper.Encrypt(data, this.aes);
                iv = this.aes.IV;
            }

            return WriteFrame(this.Header, sec.SecurityOption, ConetEnums.SecurityResults.Success, sec.AuthDigest, iv, data);
        }

        /// <summary>
        /// Decrypts the reply's data area and parses it; on failure the result stays unparsed.
        /// </summary>
        public void DecryptDataBytes(AESParameters aesParameters)
        {
            try
            {
                this.TryParseData(AesEncryptHelper.Decrypt(this.dataBytes, aesParameters));
            }
            catch (Exception)
            {
                // The result status keeps its not-analyzed value.
            }
        }

        /// <summary>
        /// Data area of the request.
        /// </summary>
        protected abstract byte[] GetDataBytes();

        /// <summary>
        /// Fills the reply parameters from the data area.
        /// </summary>
        protected abstract void ParseData(ConetDataReader reader);

        private static ConetCommandBase CreateReply(ConetEnums.ConetCommandCode requestCode)
        {
            switch (requestCode)
            {
                case ConetEnums.ConetCommandCode.DeviceSearch: return new ConetSearchCommand();
                case ConetEnums.ConetCommandCode.DeviceSimpleSearch: return new ConetSimpleSearchCommand();
                case ConetEnums.ConetCommandCode.RegRead: return new ConetRegisterReadCommand();
                case ConetEnums.ConetCommandCode.RegWrite: return new ConetRegisterWriteCommand();
                case ConetEnums.ConetCommandCode.FileUpload: return new ConetFileUploadCommand();
                case ConetEnums.ConetCommandCode.FileGetList: return new ConetFileGetListCommand();
                case ConetEnums.ConetCommandCode.FileDownload: return new ConetFileDownloadCommand();
                case ConetEnums.ConetCommandCode.FileDelete: return new ConetFileDeleteCommand();
                default: return null;
            }
        }

        private bool TryParseData(byte[] data)
        {
            try
            {
                this.ParseData(new ConetDataReader(data));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
