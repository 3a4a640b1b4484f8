using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.ClassExtensions;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// The client's side of the in-game overlay: it keeps the overlay's state (hotkeys, control
    /// mode, window properties, flags), sends the engine its requests as JSON commands through the
    /// native bridge, and turns the engine's JSON events into the events of IOverlayService. The
    /// engine's replies come back as events; a request returns whether the engine took it.
    /// </summary>
    public partial class OverlayService : IOverlayService, IDisposable
    {
        private const string kClassOverlay = "Overlay";
        private const string kClassHotkeys = "Hotkeys";
        private const string kClassCapture = "Capture";
        private const string kClassWindows = "Windows";
        private const string kClassProcesses = "Processes";
        private const string kClassTouchControl = "TouchControl";

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly OWServerCLIWrapper.OWServerCLIWrapper m_Bridge;
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, JObject> m_HotKeys = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<IntPtr, WidgetProperties> m_WindowProperties = new Dictionary<IntPtr, WidgetProperties>();
        private readonly List<OverlayServiceEventHandler> m_EventHandlers = new List<OverlayServiceEventHandler>();
        private readonly OverlayErrorNotificationsHandler m_ErrorNotificationsHandler;
        private WidgetProperties m_StoreWindowProperties;
        private EventHandler<UnknwonProcessEventArgs> m_UnknownProcessCallback;
        private EventHandler<ProcessStateChangedEventArguments> m_ProcessStateChangedCallback;
        private int m_NextCaptureRequestId;
        private int? m_LastFps;
        private List<VideoCaptureDevice> m_VideoDevices = new List<VideoCaptureDevice>();
        private bool m_HotKeysEnabled = true;

        /// <summary>Raised when an in-game drag of a widget ends.</summary>
        public static event EventHandler<WidgetDragEndEventArgs> WidgetDragEnd;

        public OverlayService()
            : this(new OWServerCLIWrapper.OWServerCLIWrapper())
        {
        }

        public OverlayService(OWServerCLIWrapper.OWServerCLIWrapper bridge)
        {
            m_Bridge = bridge;
            Model = new OverlayModel(this);
            Streaming = new OverlayServiceStreaming(bridge);
            m_ErrorNotificationsHandler = new OverlayErrorNotificationsHandler(this);
            FirstForegroundChange = true;
            RegisterEventHandler(Streaming);
            RegisterEventHandler(new OOPOverlayTrackingHelper());
            m_Bridge.ServerEvent += onServerEvent;
            m_Bridge.ErrorNotification += (sender, args) => m_ErrorNotificationsHandler.HandleErrorNotification(args);
        }

        #region State

        public OverlayModel Model { get; private set; }

        public OverlayServiceStreaming Streaming { get; private set; }

        public bool OverlayFailed { get; set; }

        public bool OverlayShouldNotConnect { get; set; }

        public bool OverlayStarted { get; set; }

        public bool IxneviaInControlMode { get; set; }

        public bool FirstForegroundChange { get; set; }

        /// <summary>Whether the engine can capture games through the shared texture; false until it says so.</summary>
        public bool IsShtSupported { get; private set; }

        /// <summary>The last input-hook error the engine reported, or null.</summary>
        public string OverlayInputHookError { get; private set; }

        /// <summary>The last render-hook error the engine reported, or null.</summary>
        public string OverlayRenderHookError { get; private set; }

        public OWServerCLIWrapper.eGameConfigurations_ControlModes? LatestGameControlMode { get; private set; }

        #endregion

        #region Events

        public event EventHandler<CaptureScreenShotEventArgs> CaptureImageReadyEvent;
        public event EventHandler<MemoryScreenShotEventArgs> CaptureMemoryImageReadyEvent;
        public event EventHandler<ControlModeEventArgs> ControlModeEvent;
        public event EventHandler<EncoderStatusChangedEventArgs> EncoderStatusChanged;
        public event EventHandler<HotKeyEventArgs> HotKeyEvent;
        public event EventHandler<InGameBlockedFeatureEventArgs> InGameBlockedFeatureEvent;
        public event EventHandler<LaunchUrlEventArgs> LaunchUrlEvent;
        public event EventHandler<FPSMajorChangedEventArgs> MajorFrameRateChangeEvent;
        public event EventHandler<OverlayControlEventArgs> OverlayControlModeChanged;
        public event EventHandler<EventArgs> OverlayRendererHookFailer;
        public event EventHandler<RecorderStatusChangedEventArgs> RecorderStatusChanged;
        public event EventHandler<ResolutionChangeEventArgs> ResolutionChanged;
        public event EventHandler<StreamingErrorEventArgs> StreamingErrorEvent;
        public event EventHandler<StreamingEventArgs> StreamingStartedEvent;
        public event EventHandler<StreamingStateChangedEventArgs> StreamingStateChangedEvent;
        public event EventHandler<StreamingEventArgs> StreamingStoppedEvent;
        public event EventHandler<StreamingSourceImageChangedEventArgs> StreamingSourceImageChangedEvent;
        public event EventHandler<TouchControlEventArgs> TouchControlEvent;
        public event EventHandler<EventArgs> OverlayClientConnected;

        #endregion

        #region Connection

        /// <summary>
        /// Starts the engine unless the overlay must not connect. OverlayStarted and OverlayFailed
        /// tell the outcome; a started overlay raises OverlayClientConnected.
        /// </summary>
        public void Connect()
        {
            if (OverlayShouldNotConnect || OverlayStarted)
            {
                return;
            }

            OverlayStarted = m_Bridge.Start(AppDomain.CurrentDomain.BaseDirectory);
            OverlayFailed = !OverlayStarted;
            if (!OverlayStarted)
            {
                s_Logger.LogWarning("Overlay engine did not start");
                return;
            }

            OverlayClientConnected?.Invoke(this, EventArgs.Empty);
            LoginSession.Instance.NotifyOverlayReady();
        }

        public void Disconnect()
        {
            m_Bridge.Stop();
            OverlayStarted = false;
            Model.CurrentInjectedProcess = null;
        }

        public void Dispose()
        {
            Disconnect();
            m_Bridge.Dispose();
        }

        /// <summary>Sends the engine the whole client state again (hotkeys and window properties).</summary>
        public void CheckSync()
        {
            List<JObject> hotKeys;
            lock (m_Lock)
            {
                hotKeys = m_HotKeys.Values.ToList();
            }
            foreach (var hotKey in hotKeys)
            {
                sendCommand(kClassHotkeys, "Set", hotKey);
            }
            SetHotKeyEnabled(m_HotKeysEnabled);
        }

        private bool sendCommand(string className, string method, JObject arguments = null)
        {
            var command = JsonCommandHelper.CreateCommand(className, method, arguments);
            return m_Bridge.SendCommand(command.ToString(Newtonsoft.Json.Formatting.None));
        }

        #endregion

        #region Engine events

        /// <summary>Hands the engine's events of a class to a handler of that class.</summary>
        public void RegisterEventHandler(OverlayServiceEventHandler handler)
        {
            lock (m_Lock)
            {
                m_EventHandlers.Add(handler);
            }
        }

        private void onServerEvent(object sender, string eventJson)
        {
            HandleServerEvent(eventJson);
        }

        /// <summary>
        /// Dispatches one event line of the engine: the service's own classes first, then the
        /// registered handlers of the event's class. A line that is no JSON object is dropped.
        /// </summary>
        public void HandleServerEvent(string eventJson)
        {
            JObject eventObject;
            try
            {
                eventObject = JObject.Parse(eventJson);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Overlay event is no JSON object: " + ex.Message);
                return;
            }

            var className = (string)eventObject[JsonCommandHelper.kFieldClass];
            var eventName = (string)eventObject[JsonCommandHelper.kFieldEvent];
            var args = eventObject[JsonCommandHelper.kFieldArguments] as JObject ?? new JObject();
            if (string.Equals(className, kClassOverlay, StringComparison.OrdinalIgnoreCase))
            {
                handleOverlayEvent(eventName, args);
            }
            else if (string.Equals(className, kClassProcesses, StringComparison.OrdinalIgnoreCase))
            {
                var process = args["process"].ToObject<OWServerCLIWrapper.ProcessInfo>();
                OnProcessStateChanged(process.ToOWProcessInfo(), args["state"].ToObject<eProcessStateValue>());
            }

            List<OverlayServiceEventHandler> handlers;
            lock (m_Lock)
            {
                handlers = m_EventHandlers.Where(h => string.Equals(h.ClassName, className, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            foreach (var handler in handlers)
            {
                try
                {
                    handler.HandleEvent(eventName, eventObject);
                }
                catch (Exception ex)
                {
                    s_Logger.LogErrorEx("Overlay event handler '" + className + "' failed", ex);
                }
            }
        }

        private void handleOverlayEvent(string eventName, JObject args)
        {
            switch (eventName)
            {
                case "hotkey":
                    var name = (string)args["name"];
                    if (m_HotKeysEnabled && name != null && hasHotKey(name))
                    {
                        HotKeyEvent?.Invoke(this, new HotKeyEventArgs { HotKeyName = name, IsDown = (bool?)args["is_down"] ?? true });
                    }
                    break;
                case "control_mode":
                    var mode = args["mode"]?.ToObject<eControlMode>() ?? eControlMode.GameOnly;
                    IxneviaInControlMode = mode != eControlMode.GameOnly;
                    ControlModeEvent?.Invoke(this, new ControlModeEventArgs { ControlMode = mode });
                    OverlayControlModeChanged?.Invoke(this, new OverlayControlEventArgs { ControlMode = mode });
                    break;
                case "foreground":
                    Model.UpdateOverlayState((bool?)args["in_foreground"] ?? false, (bool?)args["game_in_focus"] ?? false);
                    break;
                case "fps":
                    m_LastFps = (int?)args["fps"];
                    MajorFrameRateChangeEvent?.Invoke(this, new FPSMajorChangedEventArgs
                    {
                        FPS = m_LastFps ?? 0,
                        AverageFPS = (int?)args["average"] ?? m_LastFps ?? 0,
                        PID = (int?)args["pid"] ?? 0,
                    });
                    break;
                case "video_devices":
                    m_VideoDevices = args["devices"]?.ToObject<List<VideoCaptureDevice>>() ?? new List<VideoCaptureDevice>();
                    break;
                case "sht_support":
                    IsShtSupported = (bool?)args["supported"] ?? false;
                    break;
                case "resolution":
                    ResolutionChanged?.Invoke(this, new ResolutionChangeEventArgs
                    {
                        IsFullscreen = (bool?)args["fullscreen"] ?? false,
                        Width = (uint?)args["width"] ?? 0,
                        Height = (uint?)args["height"] ?? 0,
                    });
                    break;
                default:
                    onInjectionEvent(eventName, args);
                    break;
                case "capture_ready":
                    CaptureImageReadyEvent?.Invoke(this, new CaptureScreenShotEventArgs
                    {
                        FileName = (string)args["file"],
                        IsSucceded = (bool?)args["success"] ?? false,
                        ErrorMessage = (string)args["error"],
                    });
                    break;
            }
        }

        /// <summary>The engine's events about the injected game (OverlayService.Injection.cs).</summary>
        partial void onInjectionEvent(string eventName, JObject args);

        internal void NotifyOverlayInputHookFailer(string error)
        {
            OverlayInputHookError = error;
        }

        internal void NotifyOverlayRenderHookFailer(string error)
        {
            OverlayRenderHookError = error;
            OverlayRendererHookFailer?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Hotkeys

        private bool hasHotKey(string name)
        {
            lock (m_Lock)
            {
                return m_HotKeys.ContainsKey(name);
            }
        }

        public void AddOrUpdateHotKey(IxneviaHotKey hotkey)
        {
            AddOrUpdateHotKey(hotkey.Name, (int)hotkey.VirtualKeyCode, (int)hotkey.ModifierKeys, hotkey.IsPassthrough);
        }

        /// <summary>Keeps the hotkey by name, replacing an earlier one of that name, and hands it to the engine.</summary>
        public void AddOrUpdateHotKey(string name, int key, int modifiers, bool i_IsPassthrough)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A hotkey needs a name", nameof(name));
            }

            var hotKey = new JObject { ["name"] = name, ["key"] = key, ["modifiers"] = modifiers, ["passthrough"] = i_IsPassthrough };
            lock (m_Lock)
            {
                m_HotKeys[name] = hotKey;
            }
            sendCommand(kClassHotkeys, "Set", hotKey);
        }

        public void RemoveHotKey(string name)
        {
            bool removed;
            lock (m_Lock)
            {
                removed = m_HotKeys.Remove(name);
            }
            if (removed)
            {
                sendCommand(kClassHotkeys, "Remove", new JObject { ["name"] = name });
            }
        }

        public void RemoveHotkey(IxneviaHotKey hotkey)
        {
            RemoveHotKey(hotkey.Name);
        }

        public bool ClearHotKeys()
        {
            lock (m_Lock)
            {
                m_HotKeys.Clear();
            }
            return sendCommand(kClassHotkeys, "Clear");
        }

        public void SetHotKeyEnabled(bool enbale)
        {
            m_HotKeysEnabled = enbale;
            sendCommand(kClassHotkeys, "SetEnabled", new JObject { ["enabled"] = enbale });
        }

        public bool TryApplyKeystroke(string i_Keystring)
        {
            if (string.IsNullOrEmpty(i_Keystring))
            {
                return false;
            }
            return sendCommand(kClassHotkeys, "ApplyKeystroke", new JObject { ["keys"] = i_Keystring });
        }

        #endregion

        #region Capture

        public void CaptureGameScreen(string i_FileUri, bool i_FlashScreen)
        {
            CaptureGameScreen(i_FileUri, 0, 0, i_FlashScreen);
        }

        /// <summary>The result comes with CaptureImageReadyEvent; a request the engine did not take fails at once.</summary>
        public void CaptureGameScreen(string i_FileUri, int i_Width, int i_Height, bool i_FlashScreen = false)
        {
            var sent = sendCommand(kClassCapture, "Screenshot", new JObject
            {
                ["file"] = i_FileUri, ["width"] = i_Width, ["height"] = i_Height, ["flash"] = i_FlashScreen,
            });
            if (!sent)
            {
                CaptureImageReadyEvent?.Invoke(this, new CaptureScreenShotEventArgs
                {
                    FileName = i_FileUri, IsSucceded = false, ErrorMessage = "overlay is not running",
                });
            }
        }

        /// <summary>Returns the request id that CaptureMemoryImageReadyEvent reports with the image.</summary>
        public int CaptureMemoryGameScreen(Rect? i_Rect, System.Windows.Size? i_Size)
        {
            var requestId = System.Threading.Interlocked.Increment(ref m_NextCaptureRequestId);
            var args = new JObject { ["request_id"] = requestId };
            if (i_Rect.HasValue)
            {
                args["rect"] = new JObject { ["x"] = i_Rect.Value.X, ["y"] = i_Rect.Value.Y, ["width"] = i_Rect.Value.Width, ["height"] = i_Rect.Value.Height };
            }
            if (i_Size.HasValue)
            {
                args["size"] = new JObject { ["width"] = i_Size.Value.Width, ["height"] = i_Size.Value.Height };
            }
            if (!sendCommand(kClassCapture, "MemoryScreenshot", args))
            {
                CaptureMemoryImageReadyEvent?.Invoke(this, new MemoryScreenShotEventArgs { RequestId = requestId, IsSucceded = false });
            }
            return requestId;
        }

        public bool StartRecording(StreamingVideoOptions i_StreamingVideoOptions, StreamingAudioOptions i_StreamingAudioOptions,
                                   string i_FileName, ref int i_streamId)
        {
            return Streaming.StartRecording(i_StreamingVideoOptions, i_StreamingAudioOptions, i_FileName, null, ref i_streamId) == 1;
        }

        public bool StopRecorder(int i_StreamId)
        {
            return Streaming.StopStreaming(i_StreamId);
        }

        public bool StartStreaming(StreamingAuthParams i_StreamingAuthParams, StreamingVideoOptions i_StreamingVideoOptions,
                                   StreamingAudioOptions i_StreamingAudioOptions,
                                   StreamingIngestServer i_StreamingIngestServer, eStreamType i_eStreamType, ref int i_streamId)
        {
            var rtmp = new StreamingRTMPParams
            {
                ServerURL = i_StreamingIngestServer?.Url,
                StreamKey = i_StreamingAuthParams?.StreamKey,
            };
            return Streaming.StartStreaming(rtmp, i_StreamingVideoOptions, i_StreamingAudioOptions, i_eStreamType, ref i_streamId) == 1;
        }

        public bool StopStreaming(int i_StreamId)
        {
            return Streaming.StopStreaming(i_StreamId);
        }

        public bool StreamingChangeVolume(int i_StreamId, StreamingAudioOptions i_StreamingAudioOptions)
        {
            return sendCommand(kClassCapture, "SetVolume", new JObject
            {
                ["stream_id"] = i_StreamId,
                ["game_volume"] = i_StreamingAudioOptions.GameVolume,
                ["mic_volume"] = i_StreamingAudioOptions.MicrophoneVolume,
            });
        }

        public bool UpdateDesktopStreamingOptions(int i_StreamId, StreamingDesktopCaptureOptions i_StreamingDesktopOptions, eMouseCaptureMethod i_MouseCapture)
        {
            return sendCommand(kClassCapture, "UpdateDesktop", new JObject
            {
                ["stream_id"] = i_StreamId,
                ["capture_desktop"] = i_StreamingDesktopOptions?.captureDesktop ?? false,
                ["monitor"] = i_StreamingDesktopOptions?.desktopMonitorHandle ?? 0,
                ["mouse"] = i_MouseCapture.ToString(),
            });
        }

        public bool SetBRBImage(int i_StreamId, string i_FilePath, Color i_BackgourndColor)
        {
            return sendCommand(kClassCapture, "SetBRBImage", new JObject
            {
                ["stream_id"] = i_StreamId, ["file"] = i_FilePath, ["color"] = i_BackgourndColor.ToArgb(),
            });
        }

        public void SetVideoRecorderSettings_ShowOW(bool i_ShowOW)
        {
            m_Bridge.SetVideoRecorderSettings_ShowOW(i_ShowOW);
        }

        public EncoderConfig.eEncoderName[] StreamingGetSupportedEncoders()
        {
            var encoders = Streaming.GetSupportedVideoEncoders() ?? new EncoderData[0];
            var names = new List<EncoderConfig.eEncoderName>();
            foreach (var encoder in encoders.Where(e => e.enabled && e.valid))
            {
                if (Enum.TryParse(encoder.name, out EncoderConfig.eEncoderName name))
                {
                    names.Add(name);
                }
            }
            return names.ToArray();
        }

        /// <summary>The injected game's frame rate, as last reported by the engine; null until it reports one.</summary>
        public int? GetGameFps()
        {
            return m_LastFps;
        }

        /// <summary>The video capture devices the engine last reported.</summary>
        public IEnumerable<VideoCaptureDevice> GetVideoDevices()
        {
            return m_VideoDevices;
        }

        public EncoderData[] GetStreamEncoders()
        {
            return Streaming.GetSupportedVideoEncoders() ?? new EncoderData[0];
        }

        #endregion

        #region Windows and control mode

        public void SetOverlayControlMode(eControlMode i_ControlMode)
        {
            sendCommand(kClassOverlay, "SetControlMode", new JObject { ["mode"] = i_ControlMode.ToString() });
        }

        public void SetLockSetForegroundWindowIsEnabled(bool i_IsEnabled)
        {
            sendCommand(kClassWindows, "LockSetForegroundWindow", new JObject { ["enabled"] = i_IsEnabled });
        }

        public void Control3rdPartyApp(string i_AppProcessName, eTPAppAction i_3rdPartyAppAction)
        {
            sendCommand(kClassWindows, "ControlApp", new JObject { ["process"] = i_AppProcessName, ["action"] = i_3rdPartyAppAction.ToString() });
        }

        /// <summary>The properties last set for the window, or null when none were.</summary>
        public WidgetProperties GetWindowProperties(IntPtr i_HWnd)
        {
            lock (m_Lock)
            {
                m_WindowProperties.TryGetValue(i_HWnd, out var properties);
                return properties;
            }
        }

        public void SetWindowProperties(IntPtr i_HWnd, ref WidgetProperties r_Properties)
        {
            lock (m_Lock)
            {
                m_WindowProperties[i_HWnd] = r_Properties;
            }
            sendCommand(kClassWindows, "SetProperties", new JObject
            {
                ["hwnd"] = i_HWnd.ToInt64(), ["style"] = (int)(r_Properties?.style ?? eWidgetStyle.Windowed),
                ["streaming_mode"] = (r_Properties?.streamingMode ?? default(IxneVia.BL.Interfaces.ODKv2.eStreamingMode)).GetDeclaredName(),
            });
        }

        public WidgetProperties GetStoreWindowProperties()
        {
            return m_StoreWindowProperties;
        }

        public void SetStoreWindowProperties(WidgetProperties i_Properties)
        {
            m_StoreWindowProperties = i_Properties;
        }

        public void SetWindowStreamingMode(IntPtr i_Hwnd, IxneVia.BL.Interfaces.ODKv2.eStreamingMode i_StreamingMode)
        {
            sendCommand(kClassWindows, "SetStreamingMode", new JObject { ["hwnd"] = i_Hwnd.ToInt64(), ["mode"] = i_StreamingMode.GetDeclaredName() });
        }

        public static void SetWidgetPropertiesDesktopOnly(bool i_DesktopOnly, ref WidgetProperties r_Properties)
        {
            if (i_DesktopOnly)
            {
                r_Properties.style |= eWidgetStyle.WS_DESKTOP_ONLY;
            }
            else
            {
                r_Properties.style &= ~eWidgetStyle.WS_DESKTOP_ONLY;
            }
        }

        public static void SetWidgetPropertiesStreamingMode(IxneVia.BL.Interfaces.ODKv2.eStreamingMode i_StreamingMode, ref WidgetProperties r_Properties)
        {
            r_Properties.streamingMode = i_StreamingMode;
        }

        /// <summary>The private working set of a process, as the engine measures it; false when it can't.</summary>
        public static bool GetProcessPrivateWorkingSet(IntPtr i_ProcessHandle, ref uint r_PrivateBytes)
        {
            return OWServerCLIWrapper.OWServerCLIWrapper.GetProcessPrivateWorkingSet(i_ProcessHandle, ref r_PrivateBytes);
        }

        public bool StartResizeWindow(IntPtr i_HWnd, eWindowDragEdge i_Edge, Rectangle i_ContentRect)
        {
            return sendCommand(kClassWindows, "StartResize", new JObject
            {
                ["hwnd"] = i_HWnd.ToInt64(), ["edge"] = i_Edge.ToString(),
                ["content"] = new JObject { ["x"] = i_ContentRect.X, ["y"] = i_ContentRect.Y, ["width"] = i_ContentRect.Width, ["height"] = i_ContentRect.Height },
            });
        }

        public bool StartDragWindow(IntPtr i_HWnd, eDragDirection i_Direction)
        {
            return sendCommand(kClassWindows, "StartDrag", new JObject { ["hwnd"] = i_HWnd.ToInt64(), ["direction"] = i_Direction.ToString() });
        }

        public bool RequestOverlayFocus(IntPtr i_HWnd)
        {
            return sendCommand(kClassWindows, "RequestFocus", new JObject { ["hwnd"] = i_HWnd.ToInt64() });
        }

        public void DisableInGameWidgetRendering(IntPtr i_HWnd)
        {
            sendCommand(kClassWindows, "DisableRendering", new JObject { ["hwnd"] = i_HWnd.ToInt64() });
        }

        #endregion

        #region Skins, touch controls and settings

        public void SetOverlaySkin(string i_FpsSkinPngFilePath, int i_FpsSkinScale, string i_SkinCursorFolder)
        {
            sendCommand(kClassOverlay, "SetSkin", new JObject
            {
                ["fps_skin"] = i_FpsSkinPngFilePath, ["fps_scale"] = i_FpsSkinScale, ["cursor_folder"] = i_SkinCursorFolder,
            });
        }

        public void UpdateOverlayFpsScale(int i_FpsSkinScale)
        {
            sendCommand(kClassOverlay, "SetFpsScale", new JObject { ["fps_scale"] = i_FpsSkinScale });
        }

        public void SetFPSMonitorStateViaSettings()
        {
            sendCommand(kClassOverlay, "SetFpsMonitor");
        }

        public void SetBrowserLinksSettings()
        {
            sendCommand(kClassOverlay, "SetBrowserLinks");
        }

        public void Gesture(eOverlayGestureType i_Type)
        {
            Gesture(i_Type, 0);
        }

        public void Gesture(eOverlayGestureType i_Type, int i_DurationInMilli)
        {
            sendCommand(kClassTouchControl, "Gesture", new JObject { ["type"] = i_Type.ToString(), ["duration"] = i_DurationInMilli });
        }

        /// <summary>ChangeSkin calls it with the path alone: that load follows a skin change.</summary>
        public void LoadTouchControlConfiguration(string i_Path, bool i_bAfterSkinChange = true)
        {
            sendCommand(kClassTouchControl, "Load", new JObject { ["path"] = i_Path, ["after_skin_change"] = i_bAfterSkinChange });
        }

        public void SetTouchControl_Visible(bool i_Visible)
        {
            SetTouchControl_Visible(i_Visible, false);
        }

        public void SetTouchControl_Visible(bool i_Visible, bool i_ChangeTCMode)
        {
            sendCommand(kClassTouchControl, "SetVisible", new JObject { ["visible"] = i_Visible, ["change_mode"] = i_ChangeTCMode });
        }

        public void SetTouchControlEnabled(bool i_Enabled)
        {
            SetTouchControlEnabled(i_Enabled, false);
        }

        public void SetTouchControlEnabled(bool i_Enabled, bool i_ChangeTCMode)
        {
            sendCommand(kClassTouchControl, "SetEnabled", new JObject { ["enabled"] = i_Enabled, ["change_mode"] = i_ChangeTCMode });
        }

        public void SetTouchControlSound(bool i_Enabled)
        {
            sendCommand(kClassTouchControl, "SetSound", new JObject { ["enabled"] = i_Enabled });
        }

        #endregion

        #region Games and processes

        public void SetGameConfiguration(GameInfo i_GameInfo)
        {
            if (i_GameInfo == null)
            {
                return;
            }
            Model.LastKnownInjectingRequestGameInfo = i_GameInfo;
            sendCommand(kClassProcesses, "SetGameConfiguration", new JObject { ["game_id"] = i_GameInfo.ID });
        }

        public void SetProcessUsage(string i_ProcessName, eProcessUsageValue i_ProcessUsage)
        {
            sendCommand(kClassProcesses, "SetUsage", new JObject { ["process"] = i_ProcessName, ["usage"] = i_ProcessUsage.ToString() });
        }

        public void ProcessRequest(UInt32 i_ProcessId, eProcessRequestValue i_ProcessRequest)
        {
            sendCommand(kClassProcesses, "Request", new JObject { ["pid"] = i_ProcessId, ["request"] = i_ProcessRequest.ToString() });
        }

        public void SetCallbacksForProcessManagement(EventHandler<UnknwonProcessEventArgs> i_UnknwonProcessCallback,
                                                     EventHandler<ProcessStateChangedEventArguments> i_ProcessStateChangedCallBack)
        {
            m_UnknownProcessCallback = i_UnknwonProcessCallback;
            m_ProcessStateChangedCallback = i_ProcessStateChangedCallBack;
        }

        /// <summary>Hands a process the engine reported to the callbacks the games manager set.</summary>
        internal void OnProcessStateChanged(OWProcessInfo process, eProcessStateValue state)
        {
            if (state == eProcessStateValue.Entered)
            {
                m_UnknownProcessCallback?.Invoke(this, new UnknwonProcessEventArgs { Process = process });
            }
            m_ProcessStateChangedCallback?.Invoke(this, new ProcessStateChangedEventArguments(process, state));
        }

        #endregion
    }
}
