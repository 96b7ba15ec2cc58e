/*
 * Part of the device stand-in: the UDP receive loop that the Conet, WD and EtherNet/IP players
 * share. Each request gets the replies its player gives; a request it cannot read gets none.
 */
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Answers UDP requests on one port until disposed.
    /// </summary>
    public abstract class UdpResponder : IDisposable
    {
        private UdpClient socket;

        private Thread thread;

        /// <summary>
        /// Stops answering and closes the socket.
        /// </summary>
        public virtual void Dispose()
        {
            this.socket?.Close();
            this.thread?.Join(1000);
        }

        /// <summary>
        /// Binds the port on every address and starts answering.
        /// </summary>
        protected void Listen(int port)
        {
            this.socket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            this.thread = new Thread(this.Run) { IsBackground = true };
            this.thread.Start();
        }

        /// <summary>
        /// Gives the replies to one request, each sent back to its sender.
        /// </summary>
        protected abstract IEnumerable<byte[]> Answer(byte[] request);

        private void Run()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] request;
                try
                {
                    request = this.socket.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    foreach (byte[] reply in this.Answer(request))
                    {
                        this.socket.Send(reply, reply.Length, from);
                    }
                }
                catch (Exception)
                {
                    // A malformed request, or a sender gone away, gets no answer.
                }
            }
        }
    }
}
