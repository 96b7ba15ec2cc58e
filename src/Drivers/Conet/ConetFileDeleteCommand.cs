namespace Conet.Drivers.Conet
{
    using System.Text;
    using ConetCommon.Utilities.Helpers;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Deletes a file or directory. The request body is the path (2-byte length + bytes); the
    /// reply body is the result (1).
    /// </summary>
    public class ConetFileDeleteCommand : ConetCommandBase
    {
        private readonly TSendParameters sendParameters;

        public ConetFileDeleteCommand(DeviceId destination, DeviceId source, TSendParameters sendParameters, ConetSecurityArea.TSendParameters sec, AESParameters aes)
            : base(destination, source, ConetEnums.ConetCommandCode.FileDelete, sec, aes)
        {
            this.sendParameters = sendParameters;
        }

        internal ConetFileDeleteCommand()
        {
        }

        public ConetFileUploadCommand.TRecvParameters RecvParameters { get; private set; } = new ConetFileUploadCommand.TRecvParameters();

        protected override byte[] GetDataBytes()
        {
            var writer = new ConetDataWriter();
            writer.WriteBytes(this.sendParameters.FilePathBytes);
            return writer.ToArray();
        }

        protected override void ParseData(ConetDataReader reader)
        {
            this.RecvParameters = ConetFileUploadCommand.TRecvParameters.Read(reader);
        }

        /// <summary>
        /// The path to delete.
        /// </summary>
        public class TSendParameters
        {
            /// <summary>
            /// Stores the path in the device's encoding.
            /// </summary>
            public TSendParameters(string path, Encoding encoding)
            {
                this.FilePathBytes = encoding.GetBytes(path);
            }

            public byte[] FilePathBytes { get; }
        }
    }
}
