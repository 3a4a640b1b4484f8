using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Threading;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>What the updater is doing, as it reports to the client.</summary>
    public enum eUpdatorState
    {
        Waiting,
        UpToDate,
        UpdateAvilable,
        DownloadUpdateProgress,
        DownloadUpdateFail,
        UpdateFinishDownload,
        UpdateDone,
        WaitingForRestart,
        UpdateCheckDisabled,
        Failed
    }

    /// <summary>One report of the updater (service manager) to the client.</summary>
    public class dtoSMUpdatesInfo
    {
        public eUpdatorState State { get; set; }

        public string UpdateVersionString { get; set; }

        public Version UpdateVersion => Version.TryParse(UpdateVersionString ?? string.Empty, out Version version) ? version : null;

        public long DownloadedCurrentSize { get; set; }

        public long DownloadTotalSize { get; set; }
    }

    /// <summary>A Windows service's state; NotFound when no such service is installed.</summary>
    public enum ServiceState
    {
        NotFound,
        Stopped,
        StartPending,
        StopPending,
        Running,
        ContinuePending,
        PausePending,
        Paused
    }

    public static class ServiceTools
    {
        public static ServiceState GetServiceStatus(string i_ServiceName)
        {
            try
            {
                using (var service = new ServiceController(i_ServiceName))
                {
                    return (ServiceState)(int)service.Status;
                }
            }
            catch (InvalidOperationException)
            {
                return ServiceState.NotFound;
            }
        }

        /// <summary>False also when the service is missing or cannot be queried.</summary>
        public static bool IsServiceDisabled(string i_ServiceName)
        {
            try
            {
                using (var service = new ServiceController(i_ServiceName))
                {
                    return service.StartType == ServiceStartMode.Disabled;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Receives the updater's reports while listening: the updater connects to the pipe
    /// kPipeName and writes one JSON dtoSMUpdatesInfo a line.
    /// </summary>
    public class SMUpdatesInfoListener
    {
        public const string kPipeName = "IxneviaUpdaterInfo";

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private readonly object m_Sync = new object();
        private NamedPipeServerStream m_Pipe;
        private bool m_Listening;

        public event Action<dtoSMUpdatesInfo> Update;

        public void ListenToUpdates(bool i_ShouldListen)
        {
            lock (m_Sync)
            {
                if (i_ShouldListen == m_Listening)
                {
                    return;
                }
                m_Listening = i_ShouldListen;
                if (i_ShouldListen)
                {
                    new Thread(listen) { IsBackground = true, Name = "SMUpdatesInfoListener" }.Start();
                }
                else
                {
                    m_Pipe?.Dispose();
                }
            }
        }

        private void listen()
        {
            while (true)
            {
                NamedPipeServerStream pipe;
                lock (m_Sync)
                {
                    if (!m_Listening)
                    {
                        return;
                    }
                    pipe = m_Pipe = new NamedPipeServerStream(kPipeName, PipeDirection.In, 1);
                }
                try
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Trim().Length > 0)
                            {
                                Update?.Invoke(JsonConvert.DeserializeObject<dtoSMUpdatesInfo>(line));
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx("updater report not read", ex);
                }
                finally
                {
                    pipe.Dispose();
                }
            }
        }
    }
}
