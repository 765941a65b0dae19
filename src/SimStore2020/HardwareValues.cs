using System;
using System.IO;
using System.Management;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Identifies this machine; stored login records carry it so that a copy from another
    /// machine is not used.
    /// </summary>
    public static class HardwareValues
    {
        /// <summary>
        /// The machine's UUID: from WMI on Windows, from the system's machine id elsewhere.
        /// Throws when neither can be read; callers catch that.
        /// </summary>
        public static string getUuid()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return File.ReadAllText("/etc/machine-id").Trim();
            }
            using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject product in searcher.Get())
                {
                    return product["UUID"].ToString();
                }
            }
            throw new InvalidOperationException("No machine UUID found");
        }
    }
}
