// Stand-in for OWServerCLIWrapper, the managed bridge to the native in-game overlay and capture
// engine (it injects into games, draws the overlay, records and streams). The engine is a host
// program that is not rebuilt here: the bridge starts no engine, reports it as not running, and
// answers every request as failed. Of the engine's events it raises only those of its process
// watch, computed from this machine's processes: from Start on, each second it lists them
// (System.Diagnostics.Process) and reports each one that started or quit since as a "Processes"
// event, on the thread that called Start (the client's). Only the members the client calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace OWServerCLIWrapper
{
    public enum eGameConfigurations_ControlModes
    {
    }

    public enum eDesktopCaptureMethod
    {
        DESKTOP_CAPTURE_AUTO = 0,
        DESKTOP_CAPTURE_FORCE = 1,
    }

    public enum ErrorNotificationId : uint
    {
        Information = 0,
        DPI = 2,
    }

    /// <summary>Why the engine reported a process state change.</summary>
    public enum eProcessStateChangeInfo
    {
        e_None = 0,
        e_LaunchOOPProcessFailed = 1,
        e_OopoProcessException = 2,
    }

    /// <summary>An error the engine reports for one of its subsystems.</summary>
    public class ErrorNotificationsEventArgs : EventArgs
    {
        public uint EId { get; set; }
        public string SubSystem { get; set; }
        public string Message { get; set; }
    }

    /// <summary>A process as the engine's process watcher sees it.</summary>
    public class ProcessInfo
    {
        public string ProcessName { get; set; }
        public string ProcessCommandLine { get; set; }
        public uint ProcessID { get; set; }
        public bool IsAdmin { get; set; }
        public bool Is64Bit { get; set; }
        public bool IsOwInjected { get; set; }
        public uint[] ParentProcessTree { get; set; }
        public string Modules { get; set; }
        public int Renderer { get; set; }
        public int DetectionSource { get; set; }
        public bool DisableFullScreenOptimization { get; set; }
        public long CreationTime { get; set; }
        public uint ExitCode { get; set; }
        public bool IsOOPO { get; set; }
        public int OOPOCrashCount { get; set; }
        public bool IsApp { get; set; }
        public long WindowHandle { get; set; }
    }

    /// <summary>
    /// The bridge object. Commands and settings go to the engine; without an engine every call
    /// reports failure.
    /// </summary>
    public class OWServerCLIWrapper : IDisposable
    {
        private const int k_ProcessWatchIntervalMs = 1000;

        // The processes seen running, by id; null for those already running at Start (not reported).
        private readonly Dictionary<int, ProcessInfo> m_Processes = new Dictionary<int, ProcessInfo>();
        private Timer m_ProcessWatch;
        private SynchronizationContext m_StartContext;

        public bool IsRunning { get; private set; }

        /// <summary>Raised with each JSON event line the engine sends.</summary>
        public event EventHandler<string> ServerEvent;
        public event EventHandler<ErrorNotificationsEventArgs> ErrorNotification;

        /// <summary>Starts the engine; false here, as there is none. Its process watch starts.</summary>
        public bool Start(string engineFolder)
        {
            IsRunning = false;
            m_StartContext = SynchronizationContext.Current ?? new SynchronizationContext();
            lock (m_Processes)
            {
                m_Processes.Clear();
                foreach (var process in Process.GetProcesses())
                {
                    m_Processes[process.Id] = null;
                }
            }
            m_ProcessWatch?.Dispose();
            m_ProcessWatch = new Timer(_ => watchProcesses(), null, k_ProcessWatchIntervalMs, k_ProcessWatchIntervalMs);
            return false;
        }

        public void Stop()
        {
            IsRunning = false;
            m_ProcessWatch?.Dispose();
            m_ProcessWatch = null;
        }

        private void watchProcesses()
        {
            lock (m_Processes)
            {
                var running = Process.GetProcesses().ToDictionary(p => p.Id);
                foreach (var quit in m_Processes.Where(p => !running.ContainsKey(p.Key)).ToList())
                {
                    m_Processes.Remove(quit.Key);
                    if (quit.Value != null)
                    {
                        raiseProcessEvent("Quit", quit.Value);
                    }
                }
                foreach (var process in running.Values.Where(p => !m_Processes.ContainsKey(p.Id)))
                {
                    string path;
                    try
                    {
                        path = process.MainModule.FileName;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            path = process.ProcessName;
                        }
                        catch (InvalidOperationException)
                        {
                            // Gone before it was read: skipped.
                            continue;
                        }
                    }
                    m_Processes[process.Id] = new ProcessInfo { ProcessName = path, ProcessID = (uint)process.Id };
                    raiseProcessEvent("Entered", m_Processes[process.Id]);
                }
            }
        }

        private void raiseProcessEvent(string state, ProcessInfo process)
        {
            var line = new JObject
            {
                ["class"] = "Processes",
                ["event"] = "state_changed",
                ["arguments"] = new JObject { ["state"] = state, ["process"] = JObject.FromObject(process) },
            };
            // Raised on the thread that started the engine (the client's), in the order seen.
            m_StartContext.Post(_ => ServerEvent?.Invoke(this, line.ToString(Newtonsoft.Json.Formatting.None)), null);
        }

        public bool SendCommand(string jsonCommand) { return IsRunning; }

        public bool SetVideoRecorderSettings_ShowOW(bool showOW) { return IsRunning; }

        public int StartStreaming(Streaming.StreamingRTMPParams rtmp, Streaming.StreamingVideoOptions video,
            Streaming.StreamingAudioOptions audio, Enum streamType, ref int streamId, string fileName = null, string thumbnailFolder = null)
        {
            streamId = -1;
            return 0;
        }

        public int UpdateStreamingSetting(int streamId, Streaming.StreamingVideoOptions video, Streaming.StreamingAudioOptions audio) { return 0; }

        public bool StopStreaming(int streamId) { return false; }

        public bool SplitVideo(int streamId, ref string error)
        {
            error = "overlay engine is not running";
            return false;
        }

        /// <summary>
        /// Saves a replay stream's buffer (its last pastMs) and its next futureMs into fileName;
        /// onDone tells the outcome and the file's length in ms. False here, as no engine runs.
        /// </summary>
        public bool StartReplayCapture(int streamId, uint pastMs, uint futureMs, string fileName, string thumbnailFolder,
            Action<bool, ulong, string> onDone, ref string error)
        {
            error = "overlay engine is not running";
            return false;
        }

        /// <summary>Ends the replay being saved into fileName now, instead of after its future part.</summary>
        public bool StopReplayCapture(int streamId, string fileName, ref string error)
        {
            error = "overlay engine is not running";
            return false;
        }

        public bool UpdateOWOBSLocation(string path) { return false; }

        /// <summary>Measured by the engine's native helper; not available here.</summary>
        public static bool GetProcessPrivateWorkingSet(IntPtr processHandle, ref uint privateBytes)
        {
            privateBytes = 0;
            return false;
        }

        public void Dispose() { Stop(); }
    }
}

namespace OWServerCLIWrapper.Streaming
{
    using System;
    public class StreamingRTMPParams
    {
        public string ServerURL;
        public string StreamKey;
    }

    public struct StreamingAudioOptions
    {
        public int GameVolume;
        public int MicrophoneVolume;
        public string InputDeviceId;
        public string OutputDeviceId;
        public string audioEncoder;
        public bool InputDeviceMono;
        public bool OutputDeviceMono;
        public string ExtraOptionsJson;
    }

    public struct DesktopCaptureOptions
    {
        public bool captureDesktop;
        public uint desktopMonitorHandle;
        public eDesktopCaptureMethod method;
    }

    public struct OOPOVideoCapture
    {
        public bool enableOOPOGameCapture;
        public bool disableWgc;
        public bool recordIxneviaWindowWGC;
    }

    public struct auxSource
    {
        public enum eTransformSource { noTransform = 0, stretchTransform = 1 }

        public bool enabled;
        public eTransformSource transformSource;
        public string secondaryFile;
        public string name;
        public string sourceId;
        public string parameters;
        public float posX, posY, scaleX, scaleY;
    }

    public struct StreamingVideoOptions
    {
        public bool autoCalcKbps;
        public Enum mouseCaptureMethod;
        public string extraOptionsJson;
        public DesktopCaptureOptions desktopOptions;
        public uint fps;
        public uint maxKbps;
        public uint width;
        public uint height;
        public uint replayTailMS;
        public float notifyDroppedFrameRatioLimit;
        public uint testDropFramesInterval;
        public ulong maxFileSizeBytes;
        public uint maxFileTimeSec;
        public bool enableOnDemandSplit;
        public bool includeFullSizeVideo;
        public bool compatibilityMode;
        public OOPOVideoCapture oopoOptions;
        public bool keepCaptureGameOnLostFocus;
        public string encoderConfigJson;
        public auxSource[] auxSources;
    }
}

namespace OWServerCLI.CallbackCLIAdapter
{
    /// <summary>The engine's callback for a process it watches.</summary>
    public delegate void ProcessCallback(OWServerCLIWrapper.ProcessInfo process);
}
