/*
 * Connects browser-hosted apps to hardware, process and FPS statistics through the ODKv2 API, with
 * one instance per app keyed by extension name and start URL. Static dictionaries, shared by all
 * instances, record which apps want which feed and at what interval. Hardware and process data
 * come over one shared named-pipe client that talks to a separate benchmarking process, which is
 * launched through the updater Windows service or, failing that, directly. FPS is read locally
 * from the overlay service on a shared timer. The request methods leave the UI thread, call
 * RegisterToEvents, add the app to a dictionary and start the query; stopRequesting removes the
 * app and, once no app wants hardware or process data, tells the process to die and disposes the
 * pipe client.
 */
using Newtonsoft.Json.Linq;
using IxneVia.BL.Communication;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Ixnevia.Benchmarking;
using BenchmarkingManager = Ixnevia.Benchmarking.BenchmarkingManager;

namespace IxneVia.Client.Core.ODKv2
{
    internal class IxneviaBenchmarking : ODKv2APILocalHelper, ODKv2API.IIxneviaBenchmarking
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger("IxneviaBenchmarking");
        /// <summary>
        /// Guards the static pipe client, service controller, timer and dictionaries. C# lock is
        /// re-entrant on one thread, so request methods can hold it while calling RegisterToEvents
        /// and AttemptToStartUpdaterService, which lock it again.
        /// </summary>
        private static readonly object s_SyncLock = new object();
        /// <summary>
        /// Controller for the "IxneviaUpdater" service, created on first registration and used by
        /// AttemptToStartUpdaterService to launch benchmarking with command-line arguments.
        /// </summary>
        private static ServiceController s_IxneviaServiceController;
        /// <summary>
        /// One client shared by every instance; stopRequesting sets it to null during teardown, and
        /// the next RegisterToEvents creates a new one.
        /// </summary>
        private static BenchmarkingPipeClient s_PipeClient;
        /// <summary>
        /// Each interest map goes from app id to requested interval. A key lets that app's handlers
        /// forward data, and HandleDisconnection re-issues queries with the smallest value. The
        /// maps stay null until the first registration.
        /// </summary>
        private static Dictionary<string, int> s_AppsInterestedInHardwareInfo;
        private static Dictionary<string, int> s_AppsInterestedInProcessInfo;
        private static Dictionary<string, int> s_AppsInterestedInFpsInfo;
        /// <summary>
        /// Shared FPS polling timer, created with a 60 second interval and no re-entrancy;
        /// StopQueryingFps disposes it and sets it to null, and RegisterToEvents creates it again.
        /// </summary>
        private static ExtendedTimer s_FpsTimer;
        /// <summary>
        /// Alternates between the hardware and GPU handlers on AMD machines: an arrival that finds
        /// it false sets it and tries a merged send, and the next arrival from either source clears
        /// it and returns without sending.
        /// </summary>
        private static bool s_IsWaitingForGpuInfoOrHardwareInfo;
        /// <summary>
        /// Latest raw JSON texts from BenchmarkingManager and from the pipe, spliced together by
        /// SendMergedHardwareInfo.
        /// </summary>
        private static string s_LastGpuInfo;
        private static string s_LastHardwareInfo;
        /// <summary>
        /// Process-wide flag so BenchmarkingManager.Init runs only on the first hardware request
        /// that sees an AMD GPU.
        /// </summary>
        private static bool GpuTimerInitialized;

        /// <summary>
        /// Set when this instance started the shared FPS timer; together with m_QueriedFpsTimer it
        /// tells whether the current timer was already started by this instance.
        /// </summary>
        private bool IsCurrentlyQueryingFps { get; set; }

        /// <summary>
        /// Set when a launch through the updater fails while not elevated, in game and without
        /// granted permissions. requestPermissions can only succeed after this is set, and a direct
        /// launch attempt clears it.
        /// </summary>
        private bool m_RequiresAdmin;
        /// <summary>
        /// Set by requestPermissions; lets AttemptToStartUpdaterService get past its permissions
        /// checks on the next request.
        /// </summary>
        private bool m_AppRequestedPermissions;
        /// <summary>
        /// The registration flag is valid only together with m_RegisteredClient: once s_PipeClient
        /// is replaced, this instance subscribes again on the new client.
        /// </summary>
        private bool m_RegisteredToEvents;
        private bool m_IsDisposed;
        private BenchmarkingPipeClient m_RegisteredClient;
        /// <summary>
        /// Timer this instance last started, compared with s_FpsTimer so a recreated timer gets
        /// started again.
        /// </summary>
        private ExtendedTimer m_QueriedFpsTimer;

        /// <summary>
        /// Built from the extension name and the browser start URL, for example "Stats" and
        /// "index.html" give "Stats_index.html"; null parts interpolate as empty text.
        /// </summary>
        private readonly string m_AppId;

        /// <summary>
        /// Each event starts with a no-op delegate, so the event field is never null.
        /// </summary>
        public event EventHandler onHardwareInfoReady = delegate { };
        public event EventHandler onProcessInfoReady = delegate { };
        public event EventHandler onFpsInfoReady = delegate { };

        /// <summary>
        /// Per-instance times of the last forwarded message, one per feed, used to throttle each
        /// feed to one event per 500 ms; MinValue lets the first message through.
        /// </summary>
        private DateTime _lastProcessRaisedTimestamp = DateTime.MinValue;
        private DateTime _lastHardwareRaisedTimestamp = DateTime.MinValue;
        private DateTime _lastFpsRaisedTimestamp = DateTime.MinValue;

        public IxneviaBenchmarking(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
        {
            m_AppId = $"{extension?.Data?.Name}_{browserView?.StartUrl}";

            // Interest entries left for the same app id by an earlier instance are dropped, so
            // this app's next request is not refused as a duplicate. The null checks cover the
            // time before any instance has registered.
            if (s_AppsInterestedInFpsInfo?.ContainsKey(m_AppId) == true)
            {
                s_AppsInterestedInFpsInfo.Remove(m_AppId);
            }

            if (s_AppsInterestedInProcessInfo?.ContainsKey(m_AppId) == true)
            {
                s_AppsInterestedInProcessInfo.Remove(m_AppId);
            }

            if (s_AppsInterestedInHardwareInfo?.ContainsKey(m_AppId) == true)
            {
                s_AppsInterestedInHardwareInfo.Remove(m_AppId);
            }
        }

        /// <summary>
        /// Once this instance is registered, it only makes sure a timer exists and that OnFpsTimer
        /// is attached exactly once. The remove-then-add pair avoids duplicate handlers. The pipe
        /// event subscriptions below run once per instance and pipe client, until stopRequesting
        /// clears m_RegisteredToEvents or the shared client is replaced.
        /// </summary>
        private void RegisterToEvents()
        {
            // Fast path without the lock, taken when this instance already subscribed on the
            // current pipe client; it only recreates the FPS timer if StopQueryingFps disposed it
            // and reattaches the handler.
            if (m_RegisteredToEvents && m_RegisteredClient == s_PipeClient)
            {
                if (s_FpsTimer == null)
                {
                    s_FpsTimer = new ExtendedTimer() { AllowReentrant = false, IntervalMilli = 60 * 1000 };
                }

                if (s_FpsTimer != null)
                {
                    s_FpsTimer.OnTimer -= OnFpsTimer;
                    s_FpsTimer.OnTimer += OnFpsTimer;
                }

                return;
            }

            // Full registration: the shared service controller, pipe client, timer and
            // dictionaries are created only if missing, so the first instance creates them and
            // later instances reuse them.
            lock (s_SyncLock)
            {
                if (s_IxneviaServiceController == null)
                {
                    s_IxneviaServiceController = new ServiceController("IxneviaUpdater");
                }

                if (s_PipeClient == null)
                {
                    s_PipeClient = new BenchmarkingPipeClient();
                }

                // Detaching before attaching keeps this instance's timer handler attached once,
                // even if it was attached earlier.
                if (s_FpsTimer != null)
                {
                    s_FpsTimer.OnTimer -= OnFpsTimer;
                }
                else
                {
                    s_FpsTimer = new ExtendedTimer() { AllowReentrant = false, IntervalMilli = 60 * 1000 };
                }

                s_FpsTimer.OnTimer += OnFpsTimer;

                if (s_AppsInterestedInHardwareInfo == null)
                {
                    s_AppsInterestedInHardwareInfo = new Dictionary<string, int>();
                }

                if (s_AppsInterestedInProcessInfo == null)
                {
                    s_AppsInterestedInProcessInfo = new Dictionary<string, int>();
                }

                if (s_AppsInterestedInFpsInfo == null)
                {
                    s_AppsInterestedInFpsInfo = new Dictionary<string, int>();
                }

                // Each instance subscribes its own handlers, so every instance receives every pipe
                // message and filters by m_AppId in the handler.
                s_PipeClient.BenchmarkingToDockApi.SystemHardwareInfoReady += OnSystemHardwareInfoReady;
                s_PipeClient.BenchmarkingToDockApi.ProcessUsageInfoReady += OnProcessUsageInfoReady;
                s_PipeClient.BenchmarkingToDockApi.PingReceived += OnPingReceived;
                s_PipeClient.Disconnected += OnDisconnected;
                s_PipeClient.Error += OnError;

                // Remembering the client lets the fast path spot a client created after
                // stopRequesting disposed the old one.
                m_RegisteredClient = s_PipeClient;
                m_RegisteredToEvents = true;
            }
        }

        private void OnPingReceived()
        {
            Logger.LogInfo("Received ping from server.");
        }

        protected override string Name => "benchmarking";

        /// <summary>
        /// A pipe error is handled the same way as a disconnect.
        /// </summary>
        private void OnError(Exception i_Exception)
        {
            s_Logger.LogInfo("BenchmarkPipeClient error: " + i_Exception);

            HandleDisconnection();
        }

        private void OnDisconnected(NamedPipeConnection i_Connection)
        {
            s_Logger.LogInfo("BenchmarkPipeClient disconnected");

            HandleDisconnection();
        }

        /// <summary>
        /// Every instance subscribed to the client runs this handler. If any app still wants
        /// hardware or process data, it relaunches or reconnects and then re-sends each query with
        /// the smallest interval requested, for example intervals 1000 and 250 give 250. Otherwise
        /// it stops the client.
        /// </summary>
        private void HandleDisconnection()
        {
            lock (s_SyncLock)
            {
                try
                {
                    if (s_AppsInterestedInHardwareInfo.Any() || s_AppsInterestedInProcessInfo.Any())
                    {
                        s_Logger.LogInfo("Attempting to restart it.");
                        // A null callback means a permissions failure here is not reported to any
                        // app.
                        AttemptToStartUpdaterService(null, alsoTryToReconnect: true);
                        if (s_AppsInterestedInHardwareInfo.Any())
                        {
                            s_PipeClient.DockToBenchmarkApi.StartQueryingHardware(s_AppsInterestedInHardwareInfo.Values.Min());
                        }

                        if (s_AppsInterestedInProcessInfo.Any())
                        {
                            s_PipeClient.DockToBenchmarkApi.StartQueryingProcesses(s_AppsInterestedInProcessInfo.Values.Min());
                        }
                    }
                    else
                    {
                        s_PipeClient?.Stop();
                    }
                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Forwards a process-stats message if this app asked for process info. Locking the
        /// dictionary instead of s_SyncLock means the check does not wait behind a launch that
        /// holds the sync lock.
        /// </summary>
        private void OnProcessUsageInfoReady(string i_Stats)
        {
            lock (s_AppsInterestedInProcessInfo)
            {
                if (!s_AppsInterestedInProcessInfo.ContainsKey(m_AppId))
                {
                    return;
                }
            }

            // Throttle: a message 300 ms after the last forwarded one is dropped, while one at 600
            // ms is forwarded and resets the timestamp.
            if ((DateTime.Now - _lastProcessRaisedTimestamp).TotalMilliseconds < 500)
            {
                return;
            }

            _lastProcessRaisedTimestamp = DateTime.Now;

            // JObject.Parse throws on malformed text, and that exception leaves this handler.
            InvokeEvent("onProcessInfoReady", JObject.Parse(i_Stats));
        }

        /// <summary>
        /// Same filter and throttle as the process feed, done here inside the dictionary lock.
        /// </summary>
        private void OnSystemHardwareInfoReady(string i_Stats)
        {
            lock (s_AppsInterestedInHardwareInfo)
            {
                if (!s_AppsInterestedInHardwareInfo.ContainsKey(m_AppId))
                {
                    return;
                }

                if ((DateTime.Now - _lastHardwareRaisedTimestamp).TotalMilliseconds < 500)
                {
                    return;
                }

                _lastHardwareRaisedTimestamp = DateTime.Now;
            }

            // Without an AMD GPU the pipe's hardware stats go out unchanged.
            if (!GpusInfo.HasAmdGpu)
            {
                InvokeEvent("onHardwareInfoReady", JObject.Parse(i_Stats));
                return;
            }

            // With an AMD GPU the text is stored, and a merged event goes out only when the
            // alternation flag lets it through.
            s_LastHardwareInfo = i_Stats;
            if (s_IsWaitingForGpuInfoOrHardwareInfo)
            {
                s_IsWaitingForGpuInfoOrHardwareInfo = false;
                return;
            }

            s_IsWaitingForGpuInfoOrHardwareInfo = true;
            SendMergedHardwareInfo();
        }

        /// <summary>
        /// Handler for BenchmarkingManager GPU data, attached only on AMD machines; it stores the
        /// text and uses the same alternation as the hardware handler, without a 500 ms throttle.
        /// </summary>
        private void OnGpuInfoReady(string i_GpuInfo)
        {
            lock (s_AppsInterestedInHardwareInfo)
            {
                if (!s_AppsInterestedInHardwareInfo.ContainsKey(m_AppId))
                {
                    return;
                }
            }
            
            s_LastGpuInfo = i_GpuInfo;
            if (s_IsWaitingForGpuInfoOrHardwareInfo)
            {
                s_IsWaitingForGpuInfoOrHardwareInfo = false;
                return;
            }

            s_IsWaitingForGpuInfoOrHardwareInfo = true;
            SendMergedHardwareInfo();
        }

        /// <summary>
        /// Replaces the Gpus value of the hardware JSON with the one from the GPU JSON by text
        /// splicing. The hardware value is cut at its first closing brace, and the GPU text runs
        /// from the quote before Gpus up to, but not including, its last character. Example:
        /// {"Cpu":1,"Gpus":{"N":0},"Ram":2} and {"Gpus":{"N":1}} give
        /// {"Cpu":1,"Gpus":{"N":1},"Ram":2}.
        /// </summary>
        private void SendMergedHardwareInfo()
        {
            try
            {
                // Nothing is sent until both sources have delivered at least once.
                if (string.IsNullOrEmpty(s_LastGpuInfo) || string.IsNullOrEmpty(s_LastHardwareInfo))
                {
                    return;
                }

                var indexOfGpus = s_LastHardwareInfo.IndexOf("Gpus");
                var indexOfCloseBraces = s_LastHardwareInfo.IndexOf("}", indexOfGpus);
                var indexOfAtiGpus = s_LastGpuInfo.IndexOf("Gpus");
                var joinedInfo =
                    //everything before ,Gpus"= s_LastHardwareInfo
                    s_LastHardwareInfo.Substring(0, indexOfGpus - 1) +
                    //,Gpus":[ambd stuff]
                    s_LastGpuInfo.Substring(indexOfAtiGpus - 1, s_LastGpuInfo.Length - indexOfAtiGpus) +
                    //everything else
                    s_LastHardwareInfo.Substring(indexOfCloseBraces + 1, s_LastHardwareInfo.Length - indexOfCloseBraces - 1);

                InvokeEvent("onHardwareInfoReady", JObject.Parse(joinedInfo));
            }
            catch (Exception ex)
            {
                // Any failure, such as a text without "Gpus" making IndexOf return -1 and
                // Substring throw, is logged and the unmerged hardware stats are forwarded
                // instead.
                s_Logger.LogError("Failed to send ATI hardware info: ", ex);
                s_Logger.LogError("Last hardware info was: " + s_LastHardwareInfo);
                s_Logger.LogError("Last gpu info was: " + s_LastGpuInfo);
                InvokeEvent("onHardwareInfoReady", JObject.Parse(s_LastHardwareInfo));
            }
        }

        /// <summary>
        /// Called on each FPS timer tick. It uses the same per-app filter and 500 ms throttle, then
        /// sends the overlay's game FPS, or the text "Not in a game" when the overlay is not in the
        /// foreground.
        /// </summary>
        private void OnSystemFpsInfoReady()
        {
            lock (s_AppsInterestedInFpsInfo)
            {
                if (!s_AppsInterestedInFpsInfo.ContainsKey(m_AppId))
                {
                    return;
                }

                if ((DateTime.Now - _lastFpsRaisedTimestamp).TotalMilliseconds < 500)
                {
                    return;
                }

                _lastFpsRaisedTimestamp = DateTime.Now;
            }

            var fpsJObject = new JObject();
            if (LoginSession.Instance.OverlayService.Model.InForeground)
            {
                fpsJObject["Fps"] = LoginSession.Instance.OverlayService.GetGameFps();
            }
            else
            {
                fpsJObject["Fps"] = "Not in a game";
            }

            InvokeEvent("onFpsInfoReady", fpsJObject);
        }

        private void OnFpsTimer(object i_Sender, EventArgs i_EventArgs)
        {
            OnSystemFpsInfoReady();
        }

        /// <summary>
        /// A call made on the UI dispatcher thread is re-queued to the thread pool, so the locks
        /// and waits in this class do not run on the UI thread; the other public methods do the
        /// same.
        /// </summary>
        public void requestPermissions(ODKv2API.JSFunctionDescriptor callback)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    requestPermissions(callback);
                });
                return;
            }

            // Permission is granted only after a failed launch has set m_RequiresAdmin. Granting
            // starts nothing here; the app must call a request method again, which then passes the
            // permissions checks in AttemptToStartUpdaterService.
            if (m_AppRequestedPermissions)
            {
                callback?.Invoke(new { success = true, status = "success" });
                return;
            }

            if (m_RequiresAdmin)
            {
                m_AppRequestedPermissions = true;
                callback?.Invoke(new { success = true, status = "success" });
                return;
            }

            callback?.Invoke(new { success = false, status = "error", error = "You need to request hardware/process info first." });
        }

        public void requestHardwareInfo(int interval, ODKv2API.JSFunctionDescriptor callback)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    requestHardwareInfo(interval, callback);
                });
                return;
            }

            // The interval is stored first, then the benchmarking process is ensured and the query
            // sent. A second request from the same app id is refused until stopRequesting removes
            // it.
            lock (s_SyncLock)
            {
                RegisterToEvents();
                if (s_AppsInterestedInHardwareInfo.ContainsKey(m_AppId))
                {
                    ODKv2API.JSFunctionDescriptor jSFunctionDescriptor = callback;
                    if (jSFunctionDescriptor == null)
                    {
                        return;
                    }
                    jSFunctionDescriptor.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Already requesting hardware info."));
                    return;
                }

                s_AppsInterestedInHardwareInfo.Add(m_AppId, interval);

                // With alsoTryToReconnect true, a process that is already running still gets the
                // pipe restarted and reconnected.
                if (!AttemptToStartUpdaterService(callback, true))
                {
                    callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Failed to start benchmarking process."));
                    // On launch failure every app's hardware entry is cleared, not only this
                    // app's.
                    s_AppsInterestedInHardwareInfo.Clear();
                    return;
                }

                s_PipeClient.DockToBenchmarkApi.StartQueryingHardware(interval);
                // On AMD machines GPU data also comes from BenchmarkingManager and is merged in
                // SendMergedHardwareInfo.
                if (GpusInfo.HasAmdGpu)
                {
                    // BenchmarkingManager is initialised only once per process. Each requesting
                    // instance attaches its own GPU handler, exactly once.
                    if (!GpuTimerInitialized)
                    {
                        Ixnevia.Benchmarking.BenchmarkingManager.Init(true);
                        GpuTimerInitialized = true;
                    }

                    // Detaching before attaching keeps this instance's GPU handler attached once
                    // across repeated requests.
                    Ixnevia.Benchmarking.BenchmarkingManager.GpuInfoReady -= OnGpuInfoReady;
                    Ixnevia.Benchmarking.BenchmarkingManager.GpuInfoReady += OnGpuInfoReady;

                    BenchmarkingManager.StartQueryingHardware(interval);
                }

                ODKv2API.JSFunctionDescriptor jSFunctionDescriptor2 = callback;
                if (jSFunctionDescriptor2 == null)
                {
                    return;
                }
                jSFunctionDescriptor2.Invoke(new { success = true, status = "success" });
            }
        }

        /// <summary>
        /// Same flow as requestHardwareInfo, without the GPU part; a failed launch clears every
        /// app's process entry.
        /// </summary>
        public void requestProcessInfo(int interval, ODKv2API.JSFunctionDescriptor callback)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    requestProcessInfo(interval, callback);
                });
                return;
            }

            lock (s_SyncLock)
            {
                RegisterToEvents();
                if (s_AppsInterestedInProcessInfo.ContainsKey(m_AppId))
                {
                    ODKv2API.JSFunctionDescriptor jSFunctionDescriptor = callback;
                    if (jSFunctionDescriptor == null)
                    {
                        return;
                    }
                    jSFunctionDescriptor.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Already requesting process info."));
                    return;
                }

                s_AppsInterestedInProcessInfo.Add(m_AppId, interval);

                if (!AttemptToStartUpdaterService(callback, true))
                {
                    callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Failed to start benchmarking process."));
                    s_AppsInterestedInProcessInfo.Clear();
                    return;
                }

                s_PipeClient.DockToBenchmarkApi.StartQueryingProcesses(interval);
                callback?.Invoke(new { success = true, status = "success" });
            }
        }

        /// <summary>
        /// FPS is read in-process from the overlay, so this request needs no pipe or benchmarking
        /// process, only the shared timer.
        /// </summary>
        public void requestFpsInfo(int interval, ODKv2API.JSFunctionDescriptor callback)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    requestFpsInfo(interval, callback);
                });
                return;
            }

            lock (s_SyncLock)
            {
                RegisterToEvents();
                if (s_AppsInterestedInFpsInfo.ContainsKey(m_AppId))
                {
                    ODKv2API.JSFunctionDescriptor jSFunctionDescriptor = callback;
                    if (jSFunctionDescriptor == null)
                    {
                        return;
                    }
                    jSFunctionDescriptor.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Already requesting fps info."));
                }
                else
                {
                    s_AppsInterestedInFpsInfo.Add(m_AppId, interval);
                    StartQueryingFps(interval);

                    ODKv2API.JSFunctionDescriptor jSFunctionDescriptor2 = callback;
                    if (jSFunctionDescriptor2 == null)
                    {
                        return;
                    }
                    jSFunctionDescriptor2.Invoke(new { success = true, status = "success" });
                }
            }
        }

        /// <summary>
        /// Starts the shared timer unless this instance is disposed, already started the current
        /// timer, or the timer is null. The interval only shrinks and never goes below 500 ms: from
        /// 60000, a request of 1000 gives 1000, then 200 gives 500, and a later 5000 leaves 500.
        /// </summary>
        private void StartQueryingFps(int i_Interval)
        {
            try
            {
                if (m_IsDisposed)
                {
                    return;
                }

                if ((IsCurrentlyQueryingFps && m_QueriedFpsTimer == s_FpsTimer) || s_FpsTimer == null)
                {
                    return;
                }

                s_Logger.LogInfo("Starting to query fps.");
                IsCurrentlyQueryingFps = true;
                m_QueriedFpsTimer = s_FpsTimer;

                if (s_FpsTimer.IntervalMilli > i_Interval)
                {
                    s_FpsTimer.IntervalMilli = Math.Max(500, i_Interval);
                }

                s_FpsTimer.StartNow();
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Failed to query FPS: ", ex);
            }
        }

        /// <summary>
        /// Works only if this instance started the timer. It disposes the shared timer and sets it
        /// to null, so the next RegisterToEvents creates a new one with the 60 second default.
        /// </summary>
        public void StopQueryingFps()
        {
            if (!IsCurrentlyQueryingFps)
            {
                return;
            }

            s_Logger.LogInfo("Stopped querying fps.");
            IsCurrentlyQueryingFps = false;
            if (s_FpsTimer != null)
            {
                s_FpsTimer.OnTimer -= OnFpsTimer;
                s_FpsTimer.Stop();
                s_FpsTimer.Dispose();
                s_FpsTimer = null;
            }
        }

        public void stopRequesting()
        {
            try
            {
                // During application shutdown nothing is released here.
                if (IxneVia.Client.API.IxneviaAPI.IsIxneviaShuttingDown)
                {
                    return;
                }

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        stopRequesting();
                    });
                    return;
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Error on stopRequesting", e);
                return;
            }

            // Each feed is released in its own try block, so a failure in one does not prevent the
            // others. A feed's query stops only when no app is left in its dictionary.
            lock (s_SyncLock)
            {
                try
                {
                    if (s_AppsInterestedInFpsInfo != null)
                    {
                        s_AppsInterestedInFpsInfo.Remove(m_AppId);
                        if (!s_AppsInterestedInFpsInfo.Any())
                        {
                            StopQueryingFps();
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Failed to stop querying FPS: ", ex);
                }

                try
                {
                    if (s_AppsInterestedInProcessInfo != null)
                    {
                        s_AppsInterestedInProcessInfo.Remove(m_AppId);
                        if (!s_AppsInterestedInProcessInfo.Any() && s_PipeClient != null)
                        {
                            s_PipeClient.DockToBenchmarkApi.StopQueryingProcesses();
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Failed to stop querying processes: ", ex);
                }

                try
                {
                    if (s_AppsInterestedInHardwareInfo != null)
                    {
                        // When no app wants hardware data, both the pipe query and the
                        // BenchmarkingManager GPU query are stopped.
                        s_AppsInterestedInHardwareInfo.Remove(m_AppId);
                        if (!s_AppsInterestedInHardwareInfo.Any())
                        {
                            if (s_PipeClient != null)
                            {
                                s_PipeClient.DockToBenchmarkApi.StopQueryingHardware();
                            }

                            BenchmarkingManager.StopQueryingHardware();
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Failed to stop querying hardware: ", ex);
                }

                try
                {
                    // Full teardown runs only when both hardware and process dictionaries are null
                    // or both are empty; FPS interest does not count because FPS does not use the
                    // process.
                    if ((s_AppsInterestedInHardwareInfo == null && s_AppsInterestedInProcessInfo == null) ||
                        (s_AppsInterestedInHardwareInfo != null && s_AppsInterestedInProcessInfo != null &&
                         !s_AppsInterestedInHardwareInfo.Any() && !s_AppsInterestedInProcessInfo.Any()))
                    {
                        // Only this instance's GPU handler is removed; other instances' handlers
                        // stay attached.
                        if (Ixnevia.Benchmarking.BenchmarkingManager.GpuInfoReady != null)
                        {
                            Ixnevia.Benchmarking.BenchmarkingManager.GpuInfoReady -= OnGpuInfoReady;
                        }

                        // Only this instance's pipe handlers are removed before the client is
                        // disposed.
                        if (s_PipeClient != null)
                        {
                            s_PipeClient.Disconnected -= OnDisconnected;
                            s_PipeClient.Error -= OnError;
                            if (s_PipeClient.BenchmarkingToDockApi != null)
                            {
                                s_PipeClient.BenchmarkingToDockApi.SystemHardwareInfoReady -= OnSystemHardwareInfoReady;
                                s_PipeClient.BenchmarkingToDockApi.ProcessUsageInfoReady -= OnProcessUsageInfoReady;
                                s_PipeClient.BenchmarkingToDockApi.PingReceived -= OnPingReceived;
                            }

                            //wait for benchmarking process to die
                            for (int i = 0; i < 10; i++)
                            {
                                // Sends Die up to 10 times with 200 ms pauses, so about 2 seconds
                                // at most, and stops early once no process name contains
                                // "ixneviabenchmarking".
                                s_PipeClient.DockToBenchmarkApi.Die();
                                Thread.Sleep(200);
                                if (!Process.GetProcesses().Where(x => x.ProcessName.ToLower().Contains("ixneviabenchmarking")).Any())
                                {
                                    break;
                                }
                            }
                            // Other instances still hold the old client in m_RegisteredClient, so
                            // their next RegisterToEvents subscribes again on the new client.
                            s_PipeClient.Dispose();
                            s_PipeClient = null;
                            // Cleared so this instance also subscribes again on its next request.
                            m_RegisteredToEvents = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Failed to stop benchmarking process: ", ex);
                }
            }
        }

        /// <summary>
        /// Order of attempts: refuse when disposed; if the process runs, optionally restart the
        /// pipe and wait up to 1 s plus 500 ms; otherwise check permissions, try the updater
        /// service up to 5 times, check the process list, ask for permissions when in game and not
        /// elevated, and finally launch the executable directly.
        /// </summary>
        private bool AttemptToStartUpdaterService(ODKv2API.JSFunctionDescriptor callback = null, bool alsoTryToReconnect = false)
        {
            lock (s_SyncLock)
            {
                if (m_IsDisposed)
                {
                    return false;
                }

                // This check may also restart the pipe client when it had been closed explicitly.
                if (IsBenchmakringProcessIsUp())
                {
                    if (alsoTryToReconnect)
                    {
                        s_PipeClient.Start();
                        s_PipeClient.WaitForConnection(1000);
                        Thread.Sleep(500);
                    }
                    return true;
                }

                s_PipeClient.Stop();
                if (m_RequiresAdmin)
                {
                    // An earlier failure set m_RequiresAdmin, so a launch without granted
                    // permissions is refused at once.
                    if (!m_AppRequestedPermissions)
                    {
                        callback?.Invoke(new { success = false, status = "error", error = "Permissions Required" });
                        return false;
                    }
                }

                // The first try where both the service start and the 5 second connection wait
                // finish without an exception returns true; the result of WaitForConnection is not
                // checked.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        s_Logger.LogInfo("Trying to launch Ixnevia Benchmarking using the updater: " + (i + 1));
                        s_PipeClient.Start();
                        // Arguments ask the updater for benchmarking and pass this process id and
                        // the log folder.
                        s_IxneviaServiceController.Start(new[]
                        {
                            "/Benchmark",
                            " --pid=" + Process.GetCurrentProcess().Id,
                            " --logfolder=" + HelperCommonConfiguration.LogsFolder
                        });

                        s_PipeClient.WaitForConnection(5000);
                        Thread.Sleep(500);
                        return true;
                    }
                    catch
                    {
                    }
                }

                if (IsBenchmakringProcessIsUp())
                {
                    s_Logger.LogInfo("Ixnevia Benchmarking started.");
                    return true;
                }

                s_Logger.LogError("Failed to start benchmarking process using updater. Trying to launch process with UAC.");

                // When elevation would be needed while a game is in the foreground, the request
                // fails with "Permissions Required" and m_RequiresAdmin is set, so
                // requestPermissions can then grant it.
                if (!AdminUtil.IsElevated() && LoginSession.Instance.OverlayService.Model.InForeground && !m_AppRequestedPermissions)
                {
                    s_Logger.LogInfo("We not elevated and are in-game. Tell the user that we need permissions.");
                    m_RequiresAdmin = true;
                    if (callback != null)
                    {
                        callback.Invoke(new { success = false, status = "error", error = "Permissions Required" });
                    }
                    return false;
                }

                // A successful direct start counts as success even if the process is not found
                // afterwards; that case is only logged.
                if (StartBenchmarkingProcessUac())
                {
                    if (!IsBenchmakringProcessIsUp())
                    {
                        s_Logger.LogError("We started the process but cannot find it in the process list - is this a permissions issue?");
                    }

                    return true;
                }

                // The pipe client is stopped again when every launch path failed.
                s_PipeClient.Stop();
                return false;
            }
        }

        /// <summary>
        /// Checks for a running "IxneviaBenchmarking" process and restarts a client that had been
        /// closed explicitly. Any exception, such as a null s_PipeClient, gives false.
        /// </summary>
        private static bool IsBenchmakringProcessIsUp()
        {
            lock (s_SyncLock)
            {
                try
                {
                    if (Process.GetProcessesByName("IxneviaBenchmarking").Any())
                    {
                        if (s_PipeClient.WasClosedExplicitly)
                        {
                            s_PipeClient.Start();
                        }

                        return true;
                    }
                }
                catch
                {
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Launches the executable from a folder named after the entry assembly version, under the
        /// current executable's directory, as &lt;dir&gt;\&lt;version&gt;\IxneviaBenchmarking.exe,
        /// hidden. The pipe client is started first, and the 5 second wait runs only if a process
        /// was returned.
        /// </summary>
        private bool StartBenchmarkingProcessUac()
        {
            lock (s_SyncLock)
            {
                var isSuccess = false;
                var path =
                    Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) +
                    "\\" +
                    Assembly.GetEntryAssembly().GetName().Version +
                    "\\IxneviaBenchmarking.exe";
                s_Logger.LogInfo("Starting process from " + path);

                var startInfo = new ProcessStartInfo
                {
                    FileName = path,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                s_PipeClient.Start();
                try
                {
                    isSuccess = ProcessHelper.Start(startInfo, false) != null;
                    if (isSuccess)
                    {
                        s_PipeClient.WaitForConnection(5000);
                    }
                }
                catch
                {
                }

                // m_RequiresAdmin is cleared whether or not the launch worked, so
                // requestPermissions refuses again until another launch fails in game.
                m_RequiresAdmin = false;

                return isSuccess;
            }
        }

        /// <summary>
        /// Sets m_IsDisposed before stopRequesting, so any launch or FPS start that runs later
        /// returns without acting. Holding s_SyncLock means work queued by stopRequesting waits
        /// until Dispose finishes.
        /// </summary>
        public override void Dispose()
        {
            lock (s_SyncLock)
            {
                if (m_IsDisposed)
                {
                    return;
                }

                m_IsDisposed = true;

                try
                {
                    stopRequesting();
                }
                catch (Exception e)
                {
                    s_Logger.LogError("Failed to stop requesting: ", e);
                }

                base.Dispose();
            }
        }
    }
}
