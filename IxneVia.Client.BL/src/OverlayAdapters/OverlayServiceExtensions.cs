/*
 * Converts a native ProcessInfo into the OWProcessInfo shape used by the overlay layer. The
 * process name is reduced to a lower-case file name. A missing command line is fetched from WMI by
 * process id, and a name starting with a backslash is converted with FromDevicePathSafe. A failure
 * in any of these steps falls back to the raw value instead of throwing.
 */
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Kernel32;
using OWServerCLI.CallbackCLIAdapter;
using OWServerCLIWrapper;
using System;
using System.IO;
using System.Management;
using IxneVia.Client.CommonUtils.Utils;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public static class OverlayServiceExtensions
    {
        public static OWProcessInfo ToOWProcessInfo(this ProcessInfo process)
        {
            string processName = (string)process.ProcessName;
            try
            {
                // For example, "C:\Games\Foo.EXE" becomes "foo.exe". If Path.GetFileName throws,
                // the raw name is kept.
                processName = !string.IsNullOrEmpty(processName)
                        ? Path.GetFileName(processName).ToLower() : processName;
            }
            catch
            {
            }

            var processCommandLine = process.ProcessCommandLine?.Trim();
            try
            {
                // A non-empty native command line is used as given. Otherwise WMI is queried,
                // which returns empty for pid 0 or on any error.
                processCommandLine = !string.IsNullOrEmpty(process.ProcessCommandLine) ? process.ProcessCommandLine : getProcessCommandLine(process.ProcessID);
            }
            catch
            {
            }

            var path = ConvertProcessName(process);

            var owProcess = new OWProcessInfo
            {
                Name = path ?? processName ?? string.Empty,
                FileName = processName ?? path,
                ID = process.ProcessID,
                CommandLine = processCommandLine,
                IsAdmin = process.IsAdmin,
                Is64Bit = process.Is64Bit,
                IsSecondInjection = process.IsOwInjected,
                ParentPID = process.ParentProcessTree,
                Modules = process.Modules,
                Renderers = (eProcessRenderer)process.Renderer,
                DetectionSource = (eDetectionSource)process.DetectionSource,
                DisableFullScreenOptimization = process.DisableFullScreenOptimization,
                ProcessCreationTime = process.CreationTime,
                ExitCode = process.ExitCode,
                IsOOPO = process.IsOOPO,
                IsApp = process.IsApp,
                Window = new IntPtr(process.WindowHandle),
            };

            return owProcess;
        }

        private static string ConvertProcessName(ProcessInfo processInfo)
        {
            try
            {
                // A null ProcessName makes StartsWith throw. The catch then returns that null,
                // which Name and FileName handle.
                return ((string)processInfo.ProcessName).StartsWith(@"\") ?
                    processInfo.ProcessName.FromDevicePathSafe() : processInfo.ProcessName;
            }
            catch
            {
                return processInfo.ProcessName;
            }
        }

        public static string getProcessCommandLine(uint pid)
        {
            var ret = string.Empty;

            try
            {
                // Pid 0 returns empty without querying WMI.
                if (pid == 0) return ret;

                // Only an unsigned integer is appended to the WQL text, so the query is always
                // well formed.
                using (var querySearcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + pid))
                {

                    foreach (ManagementObject item in querySearcher.Get())
                    {
                        if (item != null)
                        {
                            // Each row adds its value plus a space, and the final Trim removes the
                            // extra spaces. A row with no CommandLine contributes nothing.
                            ret += item["CommandLine"]?.ToString() + " ";
                            item?.Dispose();
                        }
                    }

                }
                ret = ret.Trim();
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
