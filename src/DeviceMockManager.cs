namespace Conet
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using Conet.Models;
    using Conet.Types;

    /// <summary>
    /// Mock devices kept as one JSON file per device, named by its DeviceCodeString.
    /// </summary>
    public static class DeviceMockManager
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        private static List<Device> mockDevices = new List<Device>();

        /// <summary>
        /// Reads every mock file in the folder; a missing or empty path gives no mocks.
        /// </summary>
        public static void LoadMocks(string path)
        {
            var list = new List<Device>();
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*.json").OrderBy(f => f))
                {
                    list.Add(ToDevice(JsonSerializer.Deserialize<MockDeviceRecord>(File.ReadAllText(file))));
                }
            }

            mockDevices = list;
        }

        /// <summary>
        /// The devices of the last load.
        /// </summary>
        public static IEnumerable<Device> GetMockDevices()
        {
            return mockDevices;
        }

        /// <summary>
        /// The status of the loaded mock with that product id, or a new one when none matches.
        /// </summary>
        public static DeviceStatus UpdateMockDeviceStatus(int productId)
        {
            Device dev = mockDevices.FirstOrDefault(d => d.DeviceId.ProductId == productId);
            return dev != null ? dev.Status : new DeviceStatus();
        }

        /// <summary>
        /// Writes the device's file in the folder.
        /// </summary>
        public static void SaveMock(Device device, string path)
        {
            var record = new MockDeviceRecord
            {
                Id = device.DeviceId.Key,
                Name = device.Name,
                ConnectionType = device.ConnectionInfo.Type,
                ResponseFilter = device.ResponseFilter,
                Operation = device.Status.Operation,
                ClockTime = device.Status.ClockTime,
                Sntp = device.Sntp,
                IPv4 = device.ConnectionInfo.IPv4.FirstOrDefault(),
                IPv6 = device.ConnectionInfo.IPv6.FirstOrDefault(),
                SerialOptions = device.ConnectionInfo.SerialOptions,
                HardwareInfo = device.HardwareInfo,
            };
            File.WriteAllText(Path.Combine(path, device.DeviceId.DeviceCodeString + ".json"), JsonSerializer.Serialize(record, JsonOptions));
        }

        private static Device ToDevice(MockDeviceRecord record)
        {
            var id = new DeviceId(Convert.FromHexString(record.Id));
            id.Type |= ConetEnums.DeviceTypes.Mock;
            var co = new ConnectionInfo { Type = record.ConnectionType, SerialOptions = record.SerialOptions };
            co.IPv4[0] = record.IPv4 ?? co.IPv4[0];
            co.IPv6[0] = record.IPv6 ?? co.IPv6[0];
            var status = new DeviceStatus { Operation = record.Operation, ClockTime = record.ClockTime };
            return new Device(id, record.Name, co, record.HardwareInfo ?? new HardwareInfo(), status)
            {
                ResponseFilter = record.ResponseFilter,
                Sntp = record.Sntp,
            };
        }
    }
}
