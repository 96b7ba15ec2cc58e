namespace Conet
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A remote session held by its bridge process.
    /// </summary>
    public class RemoteSession
    {
        private volatile SessionStatus status;

        /// <summary>
        /// Start-up state of the session.
        /// </summary>
        public enum SessionStatus
        {
            Connecting,
            Start,
            Error,
        }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The bridge process.
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// Written by the process's reader threads.
        /// </summary>
        public SessionStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Ends the bridge process if it started and still runs; safe to call again.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if ((this.Process != null) && !this.Process.HasExited)
                {
                    this.Process.Kill(true);
                    this.Process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // The process never started.
            }
        }
    }
}
