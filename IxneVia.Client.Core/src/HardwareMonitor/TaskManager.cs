using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.HardwareMonitor
{
    /// <summary>
    /// The client's record of the processes it runs beside itself: the hardware monitor reports
    /// the benchmark process it started.
    /// </summary>
    public class TaskManager
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static TaskManager Instance { get; } = new TaskManager();

        public void OnBenchmarkProccessCreated(int i_ProcessId)
        {
            s_Logger.LogInfo("Benchmark process started: " + i_ProcessId);
        }
    }
}
