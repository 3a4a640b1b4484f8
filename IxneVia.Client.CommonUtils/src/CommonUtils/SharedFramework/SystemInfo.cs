using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// One monitor as the diagnostics report it.
    /// </summary>
    public class MonitorInfo
    {
        public string Name { get; set; }
        public bool IsMain { get; set; }
        public Size Resolution { get; set; }
        public Point Location { get; set; }
        public int Dpix { get; set; }
        public int Dpiy { get; set; }
    }

    /// <summary>
    /// The machine's OS, CPU, memory and graphics, read once per process. Monitors and
    /// NumberOfScreens are left for the caller to fill.
    /// </summary>
    public class SystemInfo
    {
        private static readonly Lazy<SystemInfo> s_Current = new Lazy<SystemInfo>(read);

        public string OS { get; set; }
        public string OSBuild { get; set; }
        public string OSReleaseId { get; set; }
        public string NetFramework { get; set; }
        public string CPU { get; set; }

        /// <summary>Total physical memory in bytes, as text.</summary>
        public string MemorySize { get; set; }
        public bool IsLaptop { get; set; }
        public int NumberOfScreens { get; set; }
        public List<MonitorInfo> Monitors { get; set; }
        public List<GpuInfo> GPUs { get; set; }

        /// <summary>
        /// The process's one instance, so what a caller fills in stays for the next.
        /// </summary>
        public static SystemInfo Create()
        {
            return s_Current.Value;
        }

        private static SystemInfo read()
        {
            var info = new SystemInfo
            {
                OS = OSInfoHelper.GetOSInfo(),
                NetFramework = OSInfoHelper.AvailableDotNetVersionsInstalled(),
                GPUs = GpusInfo.Gpus
            };
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                {
                    info.OSBuild = key?.GetValue("CurrentBuild") as string;
                    info.OSReleaseId = key?.GetValue("ReleaseId") as string;
                }
                using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
                {
                    info.CPU = (key?.GetValue("ProcessorNameString") as string)?.Trim();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        info.MemorySize = Convert.ToString(item["TotalPhysicalMemory"]);
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // A machine with a system battery counts as a laptop.
                info.IsLaptop = SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery;
            }
            catch (Exception)
            {
            }
            return info;
        }
    }
}
