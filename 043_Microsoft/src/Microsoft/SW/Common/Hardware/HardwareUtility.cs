using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Microsoft.SW.Common.Hardware
{
    /// <summary>
    /// Reads this machine's hardware identifiers: through WMI on Windows; where WMI is not there
    /// (Mono), from /proc and /sys. An identifier that cannot be read is "".
    /// </summary>
    public static class HardwareUtility
    {
        /// <summary>
        /// MAC addresses (AA:BB:CC:DD:EE:FF) of the network cards that are not loopback.
        /// </summary>
        public static List<string> GetNetCardMACAddress()
        {
            // Drops adapters with no address, an all-zero one or one not 6 bytes long; Distinct
            // removes a MAC reported by two adapters.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .Where(b => b.Length == 6 && b.Any(x => x != 0))
                .Select(b => string.Join(":", b.Select(x => x.ToString("X2"))))
                .Distinct().ToList();
        }

        /// <summary>
        /// Total physical memory in bytes.
        /// </summary>
        public static string GetMemModel()
        {
            return Wmi("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", "TotalPhysicalMemory",
                () =>
                {
                    string line = ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:"));
                    // /proc/meminfo gives kB, e.g. "MemTotal: 16384 kB" gives 16777216 bytes.
                    return line == null ? "" : (long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024).ToString();
                });
        }

        /// <summary>
        /// Serial number of the first disk.
        /// </summary>
        public static string GetHardDiskSerialNumber()
        {
            return Wmi("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber",
                () =>
                {
                    if (!Directory.Exists("/sys/block")) return "";
                    // Disks are tried in name order and the first non-empty serial wins, so the
                    // result is the same between calls.
                    foreach (string disk in Directory.GetDirectories("/sys/block").OrderBy(d => d))
                    {
                        foreach (string file in new[] { "device/serial", "serial", "device/wwid" })
                        {
                            string serial = ReadText(Path.Combine(disk, file));
                            if (serial.Length > 0) return serial;
                        }
                    }
                    return "";
                });
        }

        /// <summary>
        /// Processor id (on Linux: the CPU's vendor, family, model and stepping).
        /// </summary>
        public static string GetCPUSerial()
        {
            return Wmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId",
                () =>
                {
                    var fields = new[] { "vendor_id", "cpu family", "model", "stepping", "Serial" };
                    // Only the first processor's block is read, as it ends at the first blank
                    // line; fields keep the file's order.
                    var values = ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim().Length > 0)
                        .Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && fields.Contains(p[0].Trim()))
                        .Select(p => p[1].Trim());
                    return string.Join("-", values);
                });
        }

        public static string GetOSVersion()
        {
            return Environment.OSVersion.ToString();
        }

        private static string Wmi(string query, string property, Func<string> fallback)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        object value = mo[property];
                        // The first instance with a non-blank value wins; if all are blank the
                        // fallback runs.
                        if (value != null && value.ToString().Trim().Length > 0) return value.ToString().Trim();
                    }
                }
            }
            catch (Exception)
            {
                // No WMI here (Mono): read the platform's files instead.
            }
            // Fallback errors, e.g. an unexpected meminfo line, end as "" instead of propagating.
            try
            {
                return fallback();
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static IEnumerable<string> ReadLines(string path)
        {
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static string ReadText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }
    }
}
