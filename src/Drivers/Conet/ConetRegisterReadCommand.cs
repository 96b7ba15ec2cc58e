namespace Conet.Drivers.Conet
{
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Register read. The request body is the register id (2 bytes), then for the error, warning
    /// and file security lists the start index (2) and count (1), for the push and event logs the
    /// start id (2) and count (1), and for the AES session key the public key (2-byte length +
    /// bytes). The reply body is the result (1), the register id (2) and, on success, the
    /// register data.
    /// </summary>
    public class ConetRegisterReadCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetRegisterReadCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.RegRead, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetRegisterReadCommand()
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
        /// What to read.
        /// </summary>
        public class TSendParameters
        {
            public ConetEnums.RegisterId RegisterId { get; set; }

            /// <summary>
            /// 0-based index of the first list entry.
            /// </summary>
            public ushort Index { get; set; }

            /// <summary>
            /// Log event id to continue after; 0xffff reads from the start.
            /// </summary>
            public ushort Id { get; set; }

            public byte CountToRead { get; set; }

            /// <summary>
            /// RSA public key in PKCS#1 DER, for the AES session key.
            /// </summary>
            public byte[] PublicKey { get; set; }

            /// <summary>
            /// Reads a request body.
            /// </summary>
            public static TSendParameters Read(ConetDataReader reader)
            {
                var p = new TSendParameters { RegisterId = (ConetEnums.RegisterId)reader.ReadUInt16() };
                switch (p.RegisterId)
                {
                    case ConetEnums.RegisterId.ErrorInfo:
                    case ConetEnums.RegisterId.WarningInfo:
                    case ConetEnums.RegisterId.FileSecurityDefinitions:
                        p.Index = reader.ReadUInt16();
                        p.CountToRead = reader.ReadByte();
                        break;
                    case ConetEnums.RegisterId.PushInfo:
                    case ConetEnums.RegisterId.EventLog:
                        p.Id = reader.ReadUInt16();
                        p.CountToRead = reader.ReadByte();
                        break;
                    case ConetEnums.RegisterId.AesSessionKey:
                        p.PublicKey = reader.ReadBytes();
                        break;
                }

                return p;
            }

            /// <summary>
            /// Writes the request body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteUInt16((ushort)this.RegisterId);
                switch (this.RegisterId)
                {
                    case ConetEnums.RegisterId.ErrorInfo:
                    case ConetEnums.RegisterId.WarningInfo:
                    case ConetEnums.RegisterId.FileSecurityDefinitions:
                        writer.WriteUInt16(this.Index);
                        writer.WriteByte(this.CountToRead);
                        break;
                    case ConetEnums.RegisterId.PushInfo:
                    case ConetEnums.RegisterId.EventLog:
                        writer.WriteUInt16(this.Id);
                        writer.WriteByte(this.CountToRead);
                        break;
                    case ConetEnums.RegisterId.AesSessionKey:
                        writer.WriteBytes(this.PublicKey);
                        break;
                }
            }
        }

        /// <summary>
        /// What the device answered.
        /// </summary>
        public class TRecvParameters
        {
            public ConetEnums.RegisterResult ResultStatus { get; set; } = (ConetEnums.RegisterResult)NotAnalyzedResult;

            public ConetEnums.RegisterId RegisterId { get; set; }

            /// <summary>
            /// Register contents; set on success.
            /// </summary>
            public ConetRegisterDataObject RegisterData { get; set; }

            /// <summary>
            /// Reads a reply body.
            /// </summary>
            public static TRecvParameters Read(ConetDataReader reader)
            {
                var p = new TRecvParameters
                {
                    ResultStatus = (ConetEnums.RegisterResult)reader.ReadByte(),
                    RegisterId = (ConetEnums.RegisterId)reader.ReadUInt16(),
                };
                if (p.ResultStatus == ConetEnums.RegisterResult.Success)
                {
                    p.RegisterData = ConetRegisterDataObject.Read(p.RegisterId, reader);
                }

                return p;
            }

            /// <summary>
            /// Writes the reply body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteByte((byte)this.ResultStatus);
                writer.WriteUInt16((ushort)this.RegisterId);
                if (this.ResultStatus == ConetEnums.RegisterResult.Success)
                {
                    this.RegisterData.Write(this.RegisterId, writer);
                }
            }
        }
    }
}
