namespace Conet.Drivers.EtherNetIp
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using global::Conet.Drivers.EtherNetIp.ExplicitCommands;
    using ConetCommon.Logs;

    /// <summary>
    /// Broadcasts the EtherNet/IP ListIdentity request and collects the replies.
    /// </summary>
    public class EtherNetIpSearch
    {
        /// <summary>
        /// UDP port of the EtherNet/IP encapsulation.
        /// </summary>
        public const int EtherNetIpPort = 44818;

        private readonly List<ListIdentityCommand> responses = new List<ListIdentityCommand>();

        private readonly List<UdpClient> clients = new List<UdpClient>();

        /// <summary>
        /// A copy of the replies received since the last SendListIdentity.
        /// </summary>
        public List<ListIdentityCommand> Responses
        {
            get
            {
                lock (this.responses)
                {
                    return new List<ListIdentityCommand>(this.responses);
                }
            }
        }

        /// <summary>
        /// Drops the replies of the round before and sends ListIdentity from each local address.
        /// </summary>
        public void SendListIdentity(List<string> localIps)
        {
            lock (this.responses)
            {
                this.responses.Clear();
            }

            lock (this.clients)
            {
                // Each round binds afresh, so replies to an older round cannot arrive late.
                this.clients.ForEach(c => c.Close());
                this.clients.Clear();
                foreach (string ip in localIps)
                {
                    if (ip == null)
                    {
                        continue;
                    }

                    try
                    {
                        var client = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 0)) { EnableBroadcast = true };
                        this.clients.Add(client);
                        new Thread(() => this.ReceiveLoop(client)) { IsBackground = true }.Start();
                        client.Send(ListIdentityCommand.CreateRequest(), new IPEndPoint(IPAddress.Broadcast, EtherNetIpPort));
                    }
                    catch (Exception ex) when (ex is SocketException || ex is FormatException)
                    {
                        ConetLog.Print(LogLevels.Error, LogTypes.Others, $"ListIdentity from {ip} failed: {ex.Message}");
                    }
                }
            }
        }

        private void ReceiveLoop(UdpClient client)
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    byte[] data = client.Receive(ref remote);
                    lock (this.responses)
                    {
                        this.responses.Add(new ListIdentityCommand(data));
                    }
                }
                catch (SocketException)
                {
                    // A socket error only ends the loop once the client was closed.
                    if (client.Client == null)
                    {
                        return;
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }
    }
}
