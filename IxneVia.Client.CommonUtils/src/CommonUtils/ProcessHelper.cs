using System.Diagnostics;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils
{
    public static class ProcessHelper
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Starts the process (null when an existing one was reused); a failure to start throws
        /// to the caller. With i_LogStart the launch is written to the log.
        /// </summary>
        public static Process Start(ProcessStartInfo i_StartInfo, bool i_LogStart = true)
        {
            if (i_LogStart)
            {
                s_Logger.LogInfo("Starting process {0}", i_StartInfo.FileName);
            }
            return Process.Start(i_StartInfo);
        }
    }
}
