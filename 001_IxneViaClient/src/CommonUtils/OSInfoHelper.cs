using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Facts about the operating system the client runs on.
    /// </summary>
    public static class OSInfoHelper
    {
        /// <summary>
        /// Product name, version and bitness, e.g. "Windows 7 Service Pack 1 (6.1.7601) 64-bit".
        /// The product name comes from the registry; elsewhere Environment.OSVersion is used.
        /// </summary>
        public static string GetOSInfo()
        {
            string name = null;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                {
                    name = key?.GetValue("ProductName") as string;
                }
            }
            catch (Exception)
            {
            }

            OperatingSystem os = Environment.OSVersion;
            if (string.IsNullOrEmpty(name))
            {
                name = os.Platform == PlatformID.Win32NT ? "Windows" : os.Platform.ToString();
            }
            if (!string.IsNullOrEmpty(os.ServicePack))
            {
                name += " " + os.ServicePack;
            }
            return string.Format("{0} ({1}) {2}", name, os.Version, Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
        }

        /// <summary>
        /// The .NET Framework versions listed under the NDP registry key, comma separated, or the
        /// running runtime's version when the key is absent.
        /// </summary>
        public static string AvailableDotNetVersionsInstalled()
        {
            var versions = new List<string>();
            try
            {
                using (var ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false))
                {
                    if (ndp != null)
                    {
                        foreach (string name in ndp.GetSubKeyNames())
                        {
                            if (name.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                            {
                                versions.Add(name);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            if (versions.Count == 0)
            {
                versions.Add("v" + Environment.Version);
            }
            return string.Join(", ", versions);
        }
    }
}
