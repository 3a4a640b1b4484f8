using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core
{
    /// <summary>
    /// The client's helper process (IxneviaHelper.exe beside the client, IxneviaHelper64.exe on a
    /// 64-bit system), which the hardware monitor reads from when the benchmark service is not
    /// there: finds it, starts it when asked, and notes when it ends with an error.
    /// </summary>
    public class IxneviaHelpersProcesesManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static IxneviaHelpersProcesesManager Instance { get; } = new IxneviaHelpersProcesesManager();

        private readonly object m_Sync = new object();
        private Process m_Helper;

        /// <summary>When the helper last ended with an error; DateTime.MinValue while it never did.</summary>
        public DateTime LastCrashTime { get; private set; } = DateTime.MinValue;

        private static string HelperName => Environment.Is64BitOperatingSystem ? "IxneviaHelper64" : "IxneviaHelper";

        /// <summary>
        /// The running helper's process id, starting the helper first when none runs and
        /// i_StartIfNotRunning is set; 0 when there is none.
        /// </summary>
        public int GetIxneviaHelperProcessId(bool i_StartIfNotRunning)
        {
            lock (m_Sync)
            {
                if (m_Helper == null || m_Helper.HasExited)
                {
                    m_Helper = Process.GetProcessesByName(HelperName).FirstOrDefault() ?? (i_StartIfNotRunning ? StartHelper() : null);
                }

                return m_Helper?.Id ?? 0;
            }
        }

        private Process StartHelper()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelperName + ".exe");
            if (!File.Exists(path))
            {
                s_Logger.LogWarning("Helper process not found: " + path);
                return null;
            }

            var helper = new Process { StartInfo = new ProcessStartInfo(path) { UseShellExecute = false }, EnableRaisingEvents = true };
            helper.Exited += (sender, e) =>
            {
                if (helper.ExitCode != 0)
                {
                    LastCrashTime = DateTime.Now;
                    s_Logger.LogWarning("Helper process ended with " + helper.ExitCode);
                }
            };
            helper.Start();
            return helper;
        }
    }
}
