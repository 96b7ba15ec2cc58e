namespace Conet.Drivers.Conet
{
    using System;
    using System.Text;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// File upload of one fragment, or a directory. The request body is the upload type (1),
    /// fragment offset (4), attribute (1), file size (4), last write time, path (2-byte length +
    /// bytes), data size (2), checksum (2) and the data; the reply body is the result (1).
    /// </summary>
    public class ConetFileUploadCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetFileUploadCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.FileUpload, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetFileUploadCommand()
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
        /// One fragment to upload.
        /// </summary>
        public class TSendParameters
        {
            public ConetEnums.FileUploadTypes UploadType { get; set; }

            public uint FragmentOffset { get; set; }

            public ConetEnums.ConetFileAttribute FileAttribute { get; set; }

            public uint FileSize { get; set; }

            public DateTime LastWriteTime { get; set; }

            public ushort DataSize { get; set; }

            /// <summary>
            /// 16-bit two's complement of the byte sum of Data.
            /// </summary>
            public short DataSum { get; set; }

            public byte[] Data { get; set; }

            /// <summary>
            /// The encoded path.
            /// </summary>
            public byte[] FilePathBytes { get; private set; }

            /// <summary>
            /// Reads a request body.
            /// </summary>
            public static TSendParameters Read(ConetDataReader reader)
            {
                var p = new TSendParameters
                {
                    UploadType = (ConetEnums.FileUploadTypes)reader.ReadByte(),
                    FragmentOffset = reader.ReadUInt32(),
                    FileAttribute = (ConetEnums.ConetFileAttribute)reader.ReadByte(),
                    FileSize = reader.ReadUInt32(),
                    LastWriteTime = reader.ReadDateTime(),
                    FilePathBytes = reader.ReadBytes(),
                    DataSize = reader.ReadUInt16(),
                    DataSum = (short)reader.ReadUInt16(),
                };
                p.Data = reader.ReadRaw(p.DataSize);
                return p;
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
                writer.WriteByte((byte)this.UploadType);
                writer.WriteUInt32(this.FragmentOffset);
                writer.WriteByte((byte)this.FileAttribute);
                writer.WriteUInt32(this.FileSize);
                writer.WriteDateTime(this.LastWriteTime);
                writer.WriteBytes(this.FilePathBytes);
                writer.WriteUInt16(this.DataSize);
                writer.WriteUInt16((ushort)this.DataSum);
                writer.WriteRaw(this.Data ?? new byte[0]);
            }
        }

        /// <summary>
        /// What the device answered.
        /// </summary>
        public class TRecvParameters
        {
            public ConetEnums.ConetFileErrorCode ResultStatus { get; set; } = (ConetEnums.ConetFileErrorCode)NotAnalyzedResult;

            /// <summary>
            /// Reads a reply body.
            /// </summary>
            public static TRecvParameters Read(ConetDataReader reader)
            {
                return new TRecvParameters { ResultStatus = (ConetEnums.ConetFileErrorCode)reader.ReadByte() };
            }

            /// <summary>
            /// Writes the reply body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteByte((byte)this.ResultStatus);
            }
        }
    }
}
