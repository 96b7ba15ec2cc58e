namespace Conet.Drivers.Conet
{
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Register write. The request body is the register id (2 bytes) and the register data; the
    /// reply body is the result (1) and the register id (2).
    /// </summary>
    public class ConetRegisterWriteCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetRegisterWriteCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.RegWrite, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetRegisterWriteCommand()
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
        /// What to write.
        /// </summary>
        public class TSendParameters
        {
            public ConetEnums.RegisterId RegisterId { get; set; }

            public ConetRegisterDataObject RegisterData { get; set; }

            /// <summary>
            /// Reads a request body.
            /// </summary>
            public static TSendParameters Read(ConetDataReader reader)
            {
                var id = (ConetEnums.RegisterId)reader.ReadUInt16();
                return new TSendParameters { RegisterId = id, RegisterData = ConetRegisterDataObject.Read(id, reader) };
            }

            /// <summary>
            /// Writes the request body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteUInt16((ushort)this.RegisterId);
                this.RegisterData.Write(this.RegisterId, writer);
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
            /// Reads a reply body.
            /// </summary>
            public static TRecvParameters Read(ConetDataReader reader)
            {
                return new TRecvParameters
                {
                    ResultStatus = (ConetEnums.RegisterResult)reader.ReadByte(),
                    RegisterId = (ConetEnums.RegisterId)reader.ReadUInt16(),
                };
            }

            /// <summary>
            /// Writes the reply body.
            /// </summary>
            public void Write(ConetDataWriter writer)
            {
                writer.WriteByte((byte)this.ResultStatus);
                writer.WriteUInt16((ushort)this.RegisterId);
            }
        }
    }
}
