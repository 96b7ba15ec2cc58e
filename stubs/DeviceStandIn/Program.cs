namespace DeviceStandIn
{
    using System;

    /// <summary>
    /// Console entry: plays the devices of the settings file given as argument until Enter.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (DeviceStandInHost.Start(args.Length > 0 ? args[0] : "devices.json"))
            {
                Console.WriteLine("Device stand-in running; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
