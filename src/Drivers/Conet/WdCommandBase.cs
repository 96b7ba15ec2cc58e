namespace Conet.Drivers.Conet
{
    using System;
    using global::Conet.Types;

    /// <summary>
    /// A WD command. A WD frame is the command code (1 byte) followed by its body, big-endian as
    /// in Conet frames; a reply carries its request's code.
    /// </summary>
    public abstract class WdCommandBase
    {
        /// <summary>
        /// The command code.
        /// </summary>
        public abstract ConetEnums.WdCommandCode GetCommandCode();

        /// <summary>
        /// Parses a reply; null when the frame does not parse.
        /// </summary>
        public static WdCommandBase Parse(byte[] frame)
        {
            try
            {
                var reader = new ConetDataReader(frame);
                WdCommandBase command;
                switch ((ConetEnums.WdCommandCode)reader.ReadByte())
                {
                    case ConetEnums.WdCommandCode.DeviceSearchCode: command = new WdSearchCommand(); break;
                    case ConetEnums.WdCommandCode.IPSettingCode: command = new WdIpSettingCommand(); break;
                    default: return null;
                }

                command.ParseReply(reader);
                return command;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Frame bytes of the request.
        /// </summary>
        public byte[] ToBytes()
        {
            var writer = new ConetDataWriter();
            writer.WriteByte((byte)this.GetCommandCode());
            this.WriteRequest(writer);
            return writer.ToArray();
        }

        protected abstract void WriteRequest(ConetDataWriter writer);

        protected abstract void ParseReply(ConetDataReader reader);
    }
}
