namespace Conet.Example
{
    using System;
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
