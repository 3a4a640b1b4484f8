using System;
using System.Diagnostics;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// Writes the DirectX diagnostics report (dxdiag /t) that the injection-failure report
    /// collects beside the process list.
    /// </summary>
    internal static class DXDiagHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>How long the report may take before it is given up.</summary>
        private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Writes the report into i_FileName unless the file is there already; returns whether the
        /// file exists afterwards. A machine without dxdiag gives false.
        /// </summary>
        public static bool EnsureDxDiagTxt(string i_FileName)
        {
            if (File.Exists(i_FileName))
            {
                return true;
            }

            try
            {
                var startInfo = new ProcessStartInfo("dxdiag", "/t \"" + i_FileName + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (process != null && !process.WaitForExit((int)s_Timeout.TotalMilliseconds))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "dxdiag failed", false);
            }

            return File.Exists(i_FileName);
        }
    }
}
