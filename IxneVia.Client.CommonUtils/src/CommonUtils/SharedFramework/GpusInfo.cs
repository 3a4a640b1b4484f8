using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// The machine's graphics cards, read once from WMI (Win32_VideoController); empty where WMI
    /// cannot be read.
    /// </summary>
    public static class GpusInfo
    {
        private static readonly Lazy<List<GpuInfo>> s_Gpus = new Lazy<List<GpuInfo>>(readGpus);

        public static List<GpuInfo> Gpus => s_Gpus.Value;

        public static bool HasAmdGpu => Gpus.Any(isAmd);

        private static bool isAmd(GpuInfo i_Gpu)
        {
            foreach (var text in new[] { i_Gpu.Manufacturer, i_Gpu.Name })
            {
                if (text != null && (text.IndexOf("AMD", StringComparison.OrdinalIgnoreCase) >= 0
                    || text.IndexOf("Advanced Micro Devices", StringComparison.OrdinalIgnoreCase) >= 0
                    || text.IndexOf("Radeon", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return true;
                }
            }
            return false;
        }

        private static List<GpuInfo> readGpus()
        {
            var result = new List<GpuInfo>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, AdapterCompatibility, VideoProcessor, DriverVersion FROM Win32_VideoController"))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        result.Add(new GpuInfo
                        {
                            Name = item["Name"] as string,
                            Manufacturer = item["AdapterCompatibility"] as string,
                            ChipType = item["VideoProcessor"] as string,
                            DriverVersion = item["DriverVersion"] as string
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
