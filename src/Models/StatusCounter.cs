namespace Conet.Models
{
    /// <summary>
    /// A counter a device reports in its search replies.
    /// </summary>
    public class StatusCounter
    {
        /// <summary>
        /// Last reported value.
        /// </summary>
        public ushort Value { get; private set; }

        /// <summary>
        /// Takes a reported value.
        /// </summary>
        public void SetValue(ushort value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Sets the counter back to 0.
        /// </summary>
        public void Reset()
        {
            this.Value = 0;
        }
    }
}
