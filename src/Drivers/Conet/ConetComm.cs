namespace Conet.Drivers.Conet
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using ConetCommon.Logs;
    using global::Conet.Types;

    /// <summary>
    /// One UdpClient bound to one local IPv4 address. Every command goes out as a broadcast to
    /// the Conet or WD port; a receive thread parses each reply and files it under its key.
    /// Conet replies are filed under their own code (request + 1), except search replies, which
    /// ConetManager polls under the search request codes. WD replies are filed under their code.
    /// </summary>
    public class ConetComm
    {
        /// <summary>
        /// UDP port the Conet devices listen on.
        /// </summary>
        public const int ConetPort = 9090;

        /// <summary>
        /// UDP port the WD devices listen on.
        /// </summary>
        public const int WdPort = 9092;

        /// <summary>
        /// Replies kept per key; older ones nobody takes are dropped.
        /// </summary>
        private const int MaxQueueLength = 64;

        private readonly ConcurrentDictionary<Enum, ConcurrentQueue<object>> recvQueues = new ConcurrentDictionary<Enum, ConcurrentQueue<object>>();

        private readonly object sendLock = new object();

        private UdpClient udpClient;

        private Thread recvThread;

        /// <summary>
        /// Binds the address with an ephemeral port and starts receiving; false when it cannot.
        /// </summary>
        public bool Start(string localIp)
        {
            try
            {
                this.udpClient = new UdpClient(new IPEndPoint(IPAddress.Parse(localIp), 0));
                this.udpClient.EnableBroadcast = true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Others, $"UdpClient for {localIp} failed: {ex.Message}");
                return false;
            }

            this.recvThread = new Thread(this.ReceiveLoop) { IsBackground = true };
            this.recvThread.Start();
            return true;
        }

        /// <summary>
        /// Closes the socket and ends the receive thread.
        /// </summary>
        public void Stop()
        {
            this.udpClient?.Close();
            this.recvThread?.Join(1000);
        }

        /// <summary>
        /// Broadcasts a Conet command.
        /// </summary>
        public void EnqueueSendCommand(ConetCommandBase command)
        {
            this.Send(command.ToBytes(), ConetPort);
        }

        /// <summary>
        /// Broadcasts a WD command.
        /// </summary>
        public void EnqueueSendCommand(WdCommandBase command)
        {
            this.Send(command.ToBytes(), WdPort);
        }

        /// <summary>
        /// Drops the replies under a key.
        /// </summary>
        public void ClearRecvQueue(Enum key)
        {
            this.recvQueues[key] = new ConcurrentQueue<object>();
        }

        /// <summary>
        /// Number of replies under a key.
        /// </summary>
        public int GetRecvQueueCount(Enum key)
        {
            return this.recvQueues.TryGetValue(key, out var queue) ? queue.Count : 0;
        }

        /// <summary>
        /// Takes the oldest reply under a key; null when there is none.
        /// </summary>
        public object DequeueRecvQueue(Enum key)
        {
            object result = null;
            if (this.recvQueues.TryGetValue(key, out var queue))
            {
                queue.TryDequeue(out result);
            }

            return result;
        }

        private void Send(byte[] frame, int port)
        {
            try
            {
                lock (this.sendLock)
                {
                    this.udpClient.Send(frame, frame.Length, new IPEndPoint(IPAddress.Broadcast, port));
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.Others, "Send failed: " + ex.Message);
            }
        }

        private void ReceiveLoop()
        {
            while (true)
            {
                byte[] frame;
                IPEndPoint remote = null;
                try
                {
                    frame = this.udpClient.Receive(ref remote);
                }
                catch (Exception)
                {
                    // The socket was closed by Stop.
                    return;
                }

                if (remote.Port == WdPort)
                {
                    var wd = WdCommandBase.Parse(frame);
                    if (wd != null)
                    {
                        this.Add(wd.GetCommandCode(), wd);
                    }

                    continue;
                }

                var command = ConetCommandBase.Parse(frame);
                if (command == null)
                {
                    continue;
                }

                var code = command.GetCommandCode();
                var requestCode = (ConetEnums.ConetCommandCode)(byte)((byte)code - 1);
                if ((requestCode == ConetEnums.ConetCommandCode.DeviceSearch) || (requestCode == ConetEnums.ConetCommandCode.DeviceSimpleSearch))
                {
                    code = requestCode;
                }

                this.Add(code, command);
            }
        }

        private void Add(Enum key, object reply)
        {
            var queue = this.recvQueues.GetOrAdd(key, x => new ConcurrentQueue<object>());
            queue.Enqueue(reply);
            while (queue.Count > MaxQueueLength)
            {
                queue.TryDequeue(out _);
            }
        }
    }
}
