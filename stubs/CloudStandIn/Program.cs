// Stand-in for the cloud Web API service: console host of CloudStandIn.
namespace CloudWebApiStandIn
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Console entry point of the stand-in cloud.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the stand-in until Ctrl+C or until stdin closes.
        /// </summary>
        /// <param name="args">args[0] = port (default 18080), args[1] = settings JSON path.</param>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            string path = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "cloud-devices.json");
            var cloud = new CloudStandIn(path);
            cloud.Start(port);
            Console.WriteLine("Cloud stand-in listening on http://127.0.0.1:" + port + "/");

            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            var stdin = new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }

                done.Set();
            });
            stdin.IsBackground = true;
            stdin.Start();

            done.WaitOne();
            cloud.Stop();
        }
    }
}
