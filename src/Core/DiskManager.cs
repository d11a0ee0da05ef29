using System;
using System.Collections.Generic;
using System.Management;

namespace SafeCP.Core
{
    internal static class DiskManager
    {
        public static List<PhysicalDisk> GetPhysicalDisks()
        {
            var disks = new List<PhysicalDisk>();
            using (var searcher = new ManagementObjectSearcher("SELECT DeviceID, Model, SerialNumber, Size FROM Win32_DiskDrive"))
            {
                foreach (var drive in searcher.Get())
                {
                    disks.Add(new PhysicalDisk
                    {
                        ModelNumber = ((string)drive["Model"])?.Trim(),
                        SerialNumber = ((string)drive["SerialNumber"])?.Trim(),
                        // Size is empty for a drive without media.
                        Length = Convert.ToInt64(drive["Size"]),
                        Path = (string)drive["DeviceID"]
                    });
                }
            }
            return disks;
        }
    }
}
