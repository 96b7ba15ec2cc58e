namespace Conet.Drivers.Conet
{
    using System;
    using System.Text;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Download of one fragment. The request body is the path (2-byte length + bytes), fragment
    /// offset (4) and fragment size (2); the reply body is the result (1), whole file size (4),
    /// attribute (1), last write time and the data (2-byte length + bytes).
    /// </summary>
    public class ConetFileDownloadCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetFileDownloadCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.FileDownload, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetFileDownloadCommand()
        {
        }

        public TRecvParameters RecvParameters { get; private set; } = new TRecvParameters();

        protected override byte[] GetDataBytes()
        {
            var writer = new ConetDataWriter();
            this.sendParameters.Write(writer);
            return writer.ToArray();
        }

        protected override void ParseData(ConetDataReader reader)
        {
            this.RecvParameters = TRecvParameters.Read(reader);
        }

        /// <summary>
        /// The fragment to download.
        /// </summary>
        public class TSendParameters
        {
            public uint FragmentOffset { get; set; }

            public ushort FragmentSize { get; set; }

            public byte[] FilePathBytes { get; private set; }

            /// <summary>
            /// Reads a request body.
            /// </summary>
            public static TSendParameters Read(ConetDataReader reader)
            {
                return new TSendParameters { FilePathBytes = reader.ReadBytes(), FragmentOffset = reader.ReadUInt32(), FragmentSize = reader.ReadUInt16() };
            }

            /// <summary>
            /// Stores the path in the device's encoding.
            /// </summary>
            public void SetFilePath(string path, Encoding encoding)
            {
                this.FilePathBytes = encoding.GetBytes(path);
            }

            /// <summary>
            /// Writes the request body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteBytes(this.FilePathBytes);
                writer.WriteUInt32(this.FragmentOffset);
                writer.WriteUInt16(this.FragmentSize);
            }
        }

        /// <summary>
        /// One fragment as the device answered it.
        /// </summary>
        public class TRecvParameters
        {
            public ConetEnums.ConetFileErrorCode ResultStatus { get; set; } = (ConetEnums.ConetFileErrorCode)NotAnalyzedResult;

            /// <summary>
            /// Size of the whole file.
            /// </summary>
            public uint FileSize { get; set; }

            public ConetEnums.ConetFileAttribute FileAttribute { get; set; }

            public DateTime LastWriteTime { get; set; }

            public byte[] Data { get; set; }

            /// <summary>
            /// Reads a reply body.
            /// </summary>
            public static TRecvParameters Read(ConetDataReader reader)
            {
                return new TRecvParameters
                {
                    ResultStatus = (ConetEnums.ConetFileErrorCode)reader.ReadByte(),
                    FileSize = reader.ReadUInt32(),
                    FileAttribute = (ConetEnums.ConetFileAttribute)reader.ReadByte(),
                    LastWriteTime = reader.ReadDateTime(),
                    Data = reader.ReadBytes(),
                };
            }

            /// <summary>
            /// Writes the reply body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteByte((byte)this.ResultStatus);
                writer.WriteUInt32(this.FileSize);
                writer.WriteByte((byte)this.FileAttribute);
                writer.WriteDateTime(this.LastWriteTime);
                writer.WriteBytes(this.Data);
            }
        }
    }
}
