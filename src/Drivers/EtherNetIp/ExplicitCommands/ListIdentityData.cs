namespace Conet.Drivers.EtherNetIp.ExplicitCommands
{
    using System.Collections.Generic;

    /// <summary>
    /// The items of a ListIdentity reply.
    /// </summary>
    public class ListIdentityData
    {
        /// <summary>
        /// Number of identity items.
        /// </summary>
        public int ItemCount { get; set; }

        /// <summary>
        /// The identity items.
        /// </summary>
        public List<TargetItem> TargetItems { get; } = new List<TargetItem>();
    }
}
