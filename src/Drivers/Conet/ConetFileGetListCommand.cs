namespace Conet.Drivers.Conet
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// One page of a directory listing. The request body is the path (2-byte length + bytes),
    /// list index (2) and count (1); the reply body is the result (1) and a 2-byte count of
    /// entries: attribute (1), size (4), last write time, name (2-byte length + bytes).
    /// </summary>
    public class ConetFileGetListCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetFileGetListCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.FileGetList, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetFileGetListCommand()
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
        /// The page to list.
        /// </summary>
        public class TSendParameters
        {
            public ushort ListIndex { get; set; }

            public byte CountToRead { get; set; }

            public byte[] FilePathBytes { get; private set; }

            /// <summary>
            /// Reads a request body.
            /// </summary>
            public static TSendParameters Read(ConetDataReader reader)
            {
                return new TSendParameters { FilePathBytes = reader.ReadBytes(), ListIndex = reader.ReadUInt16(), CountToRead = reader.ReadByte() };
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
                writer.WriteUInt16(this.ListIndex);
                writer.WriteByte(this.CountToRead);
            }
        }

        /// <summary>
        /// One page as the device answered it.
        /// </summary>
        public class TRecvParameters
        {
            public ConetEnums.ConetFileErrorCode ResultStatus { get; set; } = (ConetEnums.ConetFileErrorCode)NotAnalyzedResult;

            public ushort Count { get; set; }

            public List<TFileInfomation> FileInfomations { get; set; } = new List<TFileInfomation>();

            /// <summary>
            /// Reads a reply body.
            /// </summary>
            public static TRecvParameters Read(ConetDataReader reader)
            {
                var p = new TRecvParameters { ResultStatus = (ConetEnums.ConetFileErrorCode)reader.ReadByte(), Count = reader.ReadUInt16() };
                for (int i = 0; i < p.Count; i++)
                {
                    p.FileInfomations.Add(new TFileInfomation
                    {
                        FileAttribute = (ConetEnums.ConetFileAttribute)reader.ReadByte(),
                        FileSize = reader.ReadUInt32(),
                        LastWriteTime = reader.ReadDateTime(),
                        FileNameBytes = reader.ReadBytes(),
                    });
                }

                return p;
            }

            /// <summary>
            /// Writes the reply body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteByte((byte)this.ResultStatus);
                writer.WriteUInt16((ushort)this.FileInfomations.Count);
                foreach (var x in this.FileInfomations)
                {
                    writer.WriteByte((byte)x.FileAttribute);
                    writer.WriteUInt32(x.FileSize);
                    writer.WriteDateTime(x.LastWriteTime);
                    writer.WriteBytes(x.FileNameBytes);
                }
            }
        }

        /// <summary>
        /// One listed entry.
        /// </summary>
        public class TFileInfomation
        {
            public ConetEnums.ConetFileAttribute FileAttribute { get; set; }

            public uint FileSize { get; set; }

            public DateTime LastWriteTime { get; set; }

            /// <summary>
            /// Name relative to the listed path, in the device's encoding.
            /// </summary>
            public byte[] FileNameBytes { get; set; }
        }
    }
}
