using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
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

        public enum eOSVersion
        {
            Unknown,
            WindowsXPUp,
            Windows7Up,
            Windows8Up,
            Windows8IUp,
            Windows10OrNewer
        }

        public enum eProcessBitMode
        {
            UNKNOWN,
            BIT_32,
            BIT_64
        }

        private static readonly Lazy<Version> s_OSVersion = new Lazy<Version>(readOSVersion);

        /// <summary>
        /// The real version of Windows: that of kernel32.dll (Environment.OSVersion stops at 6.2
        /// for programs without a compatibility manifest), else Environment.OSVersion.
        /// </summary>
        public static Version OSVersion => s_OSVersion.Value;

        public static eOSVersion MachineOSVersion => ToOSVersion(OSVersion);

        /// <summary>
        /// 6.0 and older count as XP and up, 6.1 as 7, 6.2 as 8, 6.3 as 8.1, 10 and newer as 10.
        /// </summary>
        public static eOSVersion ToOSVersion(Version i_Version)
        {
            if (i_Version == null)
            {
                return eOSVersion.Unknown;
            }
            if (i_Version.Major >= 10)
            {
                return eOSVersion.Windows10OrNewer;
            }
            if (i_Version.Major < 6 || (i_Version.Major == 6 && i_Version.Minor == 0))
            {
                return eOSVersion.WindowsXPUp;
            }
            switch (i_Version.Minor)
            {
                case 1:
                    return eOSVersion.Windows7Up;
                case 2:
                    return eOSVersion.Windows8Up;
                default:
                    return eOSVersion.Windows8IUp;
            }
        }

        public static bool IsWindows7()
        {
            return MachineOSVersion == eOSVersion.Windows7Up;
        }

        public static bool IsWindows8Point1OrGreater()
        {
            return MachineOSVersion >= eOSVersion.Windows8IUp;
        }

        public static bool IsWindows10OrGreater()
        {
            return MachineOSVersion == eOSVersion.Windows10OrNewer;
        }

        public static bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        /// <summary>
        /// kernel32.dll's file version, e.g. "10.0.19041.3636"; empty when it cannot be read.
        /// </summary>
        public static string GetOsVerByKernelDllStr()
        {
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "kernel32.dll"));
                return string.Format("{0}.{1}.{2}.{3}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetOsVersionWithBits()
        {
            return OSVersion + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit");
        }

        /// <summary>
        /// True when the OS version matches one entry of a list such as "6.1;10.0.19041": an
        /// entry matches the version it names and every version under it.
        /// </summary>
        public static bool IsMatchingOSSchemeList(string i_SchemeList)
        {
            return IsMatchingOSSchemeList(i_SchemeList, OSVersion);
        }

        public static bool IsMatchingOSSchemeList(string i_SchemeList, Version i_OSVersion)
        {
            if (string.IsNullOrWhiteSpace(i_SchemeList) || i_OSVersion == null)
            {
                return false;
            }
            string[] os = i_OSVersion.ToString().Split('.');
            foreach (string entry in i_SchemeList.Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split('.');
                bool matches = parts.Length <= os.Length;
                for (int i = 0; matches && i < parts.Length; i++)
                {
                    matches = string.Equals(parts[i].Trim(), os[i], StringComparison.Ordinal);
                }
                if (matches)
                {
                    return true;
                }
            }
            return false;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// The screen's DPI; 96 by 96 when it cannot be read.
        /// </summary>
        public static void GetSystemDPI(out int o_DpiX, out int o_DpiY)
        {
            o_DpiX = 96;
            o_DpiY = 96;
            try
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                try
                {
                    o_DpiX = GetDeviceCaps(dc, LOGPIXELSX);
                    o_DpiY = GetDeviceCaps(dc, LOGPIXELSY);
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, dc);
                }
            }
            catch (Exception)
            {
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// The process that started the one with this handle; null when it has exited or cannot
        /// be read.
        /// </summary>
        public static Process GetParentProcess(IntPtr i_ProcessHandle)
        {
            var info = new PROCESS_BASIC_INFORMATION();
            int returned;
            if (NtQueryInformationProcess(i_ProcessHandle, 0, ref info, Marshal.SizeOf(info), out returned) != 0)
            {
                return null;
            }
            try
            {
                return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static Version readOSVersion()
        {
            Version kernel;
            if (Version.TryParse(GetOsVerByKernelDllStr(), out kernel) && kernel.Major > 0 && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return kernel;
            }
            return Environment.OSVersion.Version;
        }
    }
}
