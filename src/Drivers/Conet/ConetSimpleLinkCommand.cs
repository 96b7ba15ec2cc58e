namespace Conet.Drivers.Conet
{
    using System.Collections.Generic;
    using global::Conet.Models;
    using global::Conet.Types;

    /// <summary>
    /// Simple link broadcast: the link request body under its own code. Devices answer with a
    /// simple search reply.
    /// </summary>
    public class ConetSimpleLinkCommand : ConetLinkCommand
    {
        public ConetSimpleLinkCommand(DeviceId source, byte[] responseFilter, int linkTimeout, List<DeviceId> selected, ConetSecurityArea.TSendParameters sec)
            : base(ConetEnums.ConetCommandCode.SimpleLink, source, responseFilter, linkTimeout, selected, sec)
        {
        }
    }
}
