namespace Conet.Example
{
    using System;
    using System.Net;
    using System.Threading;
    using Conet.Models;

    /// <summary>
    /// Searches the Conet devices, prints each one and reads its unit name.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ConetManager manager = ConetManager.Instance;

            // Devices that ask for a password get the one in CONET_PASSWORD; without it they cancel.
            string password = Environment.GetEnvironmentVariable("CONET_PASSWORD");
            manager.ConetPasswordInputFunction = id => password == null ? null : new NetworkCredential(string.Empty, password).SecurePassword;
            manager.OpenConetComm();

            // Replies to the first broadcast are read by the second call.
            manager.UpdateDevices(ConetManager.UpdateTypes.ConetSearch);
            Thread.Sleep(1000);
            foreach (Device dev in manager.UpdateDevices(ConetManager.UpdateTypes.ConetSearch).Values)
            {
                Console.WriteLine($"{dev.DeviceId.Key} {dev.Name} {dev.DeviceId.Type} {dev.ConnectionInfo.IPv4[0].IpAddress}");
                ConetManager.ComProcResult result = manager.GetUnitName(dev.DeviceId);
                Console.WriteLine($"  unit name: {(result == ConetManager.ComProcResult.Success ? manager.GetDevice(dev.DeviceId).Name : result.ToString())}");
            }

            manager.StopConetComm();
        }
    }
}
