namespace Conet.Drivers.Conet
{
    using global::Conet.Types;

    /// <summary>
    /// Security area of a Conet frame (layout in ConetHeader).
    /// </summary>
    public class ConetSecurityArea
    {
        public ConetSecurityArea(TSendParameters sendParameters)
        {
            this.SendParameters = sendParameters;
        }

        public ConetSecurityArea(TRecvParameters recvParameters)
        {
            this.RecvParameters = recvParameters;
        }

        /// <summary>
        /// What a request carries.
        /// </summary>
        public TSendParameters SendParameters { get; }

        /// <summary>
        /// What a reply carried.
        /// </summary>
        public TRecvParameters RecvParameters { get; }

        /// <summary>
        /// Writes a security area.
        /// </summary>
        public static void Write(ConetDataWriter writer, ConetEnums.SecurityOptions option, ConetEnums.SecurityResults result, byte[] authBytes, byte[] iv)
        {
            writer.WriteByte((byte)option);
            writer.WriteByte((byte)result);
            writer.WriteShortBytes(authBytes);
            writer.WriteShortBytes(iv);
        }

        /// <summary>
        /// Reads a security area; the auth bytes go to AuthChallengeCode.
        /// </summary>
        public static TRecvParameters Read(ConetDataReader reader)
        {
            return new TRecvParameters
            {
                SecurityOption = (ConetEnums.SecurityOptions)reader.ReadByte(),
                SecurityResult = (ConetEnums.SecurityResults)reader.ReadByte(),
                AuthChallengeCode = reader.ReadShortBytes(),
                InitialVector = reader.ReadShortBytes(),
            };
        }

        /// <summary>
        /// Security fields of a request; the IV comes from the command's AES parameters.
        /// </summary>
        public struct TSendParameters
        {
            public ConetEnums.SecurityOptions SecurityOption { get; set; }

            /// <summary>
            /// SHA-256 of the password and the challenge.
            /// </summary>
            public byte[] AuthDigest { get; set; }
        }

        /// <summary>
        /// Security fields of a reply.
        /// </summary>
        public class TRecvParameters
        {
            public ConetEnums.SecurityResults SecurityResult { get; set; }

            public ConetEnums.SecurityOptions SecurityOption { get; set; }

            /// <summary>
            /// Challenge for the next digest.
            /// </summary>
            public byte[] AuthChallengeCode { get; set; }

            public byte[] InitialVector { get; set; }
        }
    }
}
