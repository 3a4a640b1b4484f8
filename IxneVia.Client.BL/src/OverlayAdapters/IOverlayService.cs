/*
 * Defines the contract through which the business layer drives an in-game overlay: hotkeys, screen
 * capture, touch controls, recording and streaming, window properties and process handling.
 * Commands are plain methods, while results and state changes come back through the declared
 * events, so a caller should subscribe before issuing a call whose outcome it needs. Starting a
 * recording or stream returns a bool and writes a stream id through a ref int. Later calls such as
 * stopping or changing volume take an int stream id. The file also declares the mouse-capture
 * choices passed to desktop streaming options.
 */
using System;
using System.Drawing;
using System.Windows;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public interface IOverlayService
    {
        void AddOrUpdateHotKey(IxneviaHotKey hotkey);
        /// <summary>
        /// Overload taking the raw key code and modifier flags instead of a IxneviaHotKey; the name
        /// identifies the hotkey for update and for RemoveHotKey.
        /// </summary>
        void AddOrUpdateHotKey(string name, int key, int modifiers, bool i_IsPassthrough);
        /// <summary>
        /// Two overloads; this one has no size, the next adds i_Width and i_Height, and both take
        /// the target file URI and a flash flag.
        /// </summary>
        void CaptureGameScreen(string i_FileUri, bool i_FlashScreen);
        void CaptureGameScreen(string i_FileUri, int i_Width, int i_Height, bool i_FlashScreen);
        void SetLockSetForegroundWindowIsEnabled(bool i_IsEnabled);
        event EventHandler<CaptureScreenShotEventArgs> CaptureImageReadyEvent;
        void CheckSync();
        /// <summary>
        /// Unlike RemoveHotKey, which returns void, bulk clearing reports a bool result.
        /// </summary>
        bool ClearHotKeys();
        void Connect();
        void Control3rdPartyApp( string i_AppProcessName, eTPAppAction i_3rdPartyAppAction );
        event EventHandler<ControlModeEventArgs> ControlModeEvent;
        void Disconnect();
        event EventHandler<EncoderStatusChangedEventArgs> EncoderStatusChanged;
        void SetOverlaySkin(string i_FpsSkinPngFilePath, int i_FpsSkinScale, string i_SkinCursorFolder);
        void UpdateOverlayFpsScale( int i_FpsSkinScale );
        /// <summary>
        /// This form takes only the gesture type; the next overload adds a duration in
        /// milliseconds.
        /// </summary>
        void Gesture(eOverlayGestureType i_Type);
        void Gesture( eOverlayGestureType i_Type, int i_DurationInMilli );
        WidgetProperties GetStoreWindowProperties();
        WidgetProperties GetWindowProperties(IntPtr i_HWnd);
        event EventHandler<HotKeyEventArgs> HotKeyEvent;
        event EventHandler<InGameBlockedFeatureEventArgs> InGameBlockedFeatureEvent;
        event EventHandler<LaunchUrlEventArgs> LaunchUrlEvent;
        void LoadTouchControlConfiguration(string i_Path, bool i_bAfterSkinChange);
        event EventHandler<FPSMajorChangedEventArgs> MajorFrameRateChangeEvent;
        OverlayModel Model { get; }
        event EventHandler<OverlayControlEventArgs> OverlayControlModeChanged;
        /// <summary>
        /// Properties with setters (OverlayFailed, OverlayShouldNotConnect, OverlayStarted,
        /// IxneviaInControlMode, FirstForegroundChange) can be written by any holder of the
        /// interface, so they act as shared state rather than read-only reports.
        /// </summary>
        bool OverlayFailed { get; set; }
        event EventHandler<EventArgs> OverlayRendererHookFailer;
        bool OverlayShouldNotConnect { get; set; }
        bool OverlayStarted { get; set; }
        bool IxneviaInControlMode { get; set; }
        /// <summary>
        /// The process id is a UInt32, so a caller holding an int id must convert it.
        /// </summary>
        void ProcessRequest(UInt32 i_ProcessId, eProcessRequestValue i_ProcessRequest);
        event EventHandler<RecorderStatusChangedEventArgs> RecorderStatusChanged;
        void RemoveHotKey(string name);
        event EventHandler<ResolutionChangeEventArgs> ResolutionChanged;
        bool SetBRBImage(int i_StreamId, string i_FilePath, Color i_BackgourndColor);
        void SetBrowserLinksSettings();
        /// <summary>
        /// The two handlers are passed in as arguments rather than exposed as events, so a caller
        /// supplies both together in one call.
        /// </summary>
        void SetCallbacksForProcessManagement(EventHandler<UnknwonProcessEventArgs> i_UnknwonProcessCallback,
                                              EventHandler<ProcessStateChangedEventArguments>
                                                  i_ProcessStateChangedCallBack);
        void SetFPSMonitorStateViaSettings();
        /// <summary>
        /// Nullable, so callers must handle null, when there is no control mode to read.
        /// </summary>
        OWServerCLIWrapper.eGameConfigurations_ControlModes? LatestGameControlMode { get; }
        void SetGameConfiguration( GameInfo i_GameInfo );
        void SetHotKeyEnabled(bool enbale);
        void SetOverlayControlMode(eControlMode i_ControlMode);
        void SetProcessUsage( string i_ProcessName, eProcessUsageValue i_ProcessUsage );
        void SetStoreWindowProperties(WidgetProperties i_Properties);
        void SetTouchControl_Visible(bool i_Visible);
        /// <summary>
        /// The second overload adds i_ChangeTCMode; SetTouchControlEnabled follows the same
        /// pairing.
        /// </summary>
        void SetTouchControl_Visible(bool i_Visible, bool i_ChangeTCMode);
        void SetTouchControlEnabled(bool i_Enabled);
        void SetTouchControlEnabled(bool i_Enabled, bool i_ChangeTCMode);
        void SetTouchControlSound(bool i_Enabled);
        void SetVideoRecorderSettings_ShowOW(bool i_ShowOW);
        /// <summary>
        /// The properties are passed by ref, so the implementation can replace the caller's
        /// variable and callers should read it again after the call.
        /// </summary>
        void SetWindowProperties(IntPtr i_HWnd, ref WidgetProperties r_Properties);
        /// <summary>
        /// eStreamingMode is written fully qualified because the ODKv2 namespace is not among this
        /// file's usings.
        /// </summary>
        void SetWindowStreamingMode(IntPtr i_Hwnd, IxneVia.BL.Interfaces.ODKv2.eStreamingMode i_StreamingMode);
        /// <summary>
        /// Returns success as a bool and can hand back a stream id through the ref int;
        /// StopRecorder and SetBRBImage also take an int stream id.
        /// </summary>
        bool StartRecording(StreamingVideoOptions i_StreamingVideoOptions, StreamingAudioOptions i_StreamingAudioOptions,
                            string i_FileName, ref int i_streamId);
        bool StopRecorder(int i_StreamId);

        /// <summary>
        /// Follows the same pattern as StartRecording: a bool result and a ref int stream id, while
        /// StopStreaming, StreamingChangeVolume and UpdateDesktopStreamingOptions take an int
        /// stream id.
        /// </summary>
        bool StartStreaming(StreamingAuthParams i_StreamingAuthParams, StreamingVideoOptions i_StreamingVideoOptions,
                            StreamingAudioOptions i_StreamingAudioOptions,
                            StreamingIngestServer i_StreamingIngestServer, eStreamType i_eStreamType, ref int i_streamId);

        bool StopStreaming(int i_StreamId);
        bool StreamingChangeVolume( int i_StreamId, StreamingAudioOptions i_StreamingAudioOptions );
        bool UpdateDesktopStreamingOptions(int i_StreamId, StreamingDesktopCaptureOptions i_StreamingDesktopOptions, eMouseCaptureMethod i_MouseCapture);
        event EventHandler<StreamingErrorEventArgs> StreamingErrorEvent;
        event EventHandler<StreamingEventArgs> StreamingStartedEvent;
        event EventHandler<StreamingStateChangedEventArgs> StreamingStateChangedEvent;
        event EventHandler<StreamingEventArgs> StreamingStoppedEvent;
        event EventHandler<StreamingSourceImageChangedEventArgs> StreamingSourceImageChangedEvent;
        event EventHandler<TouchControlEventArgs> TouchControlEvent;
        event EventHandler<EventArgs> OverlayClientConnected;
        bool TryApplyKeystroke( string i_Keystring );
        bool FirstForegroundChange { get; set; }
        EncoderConfig.eEncoderName[] StreamingGetSupportedEncoders();
        EncoderData[] GetStreamEncoders();
        event EventHandler<MemoryScreenShotEventArgs> CaptureMemoryImageReadyEvent;
        /// <summary>
        /// Both arguments are nullable value types, so a caller may pass null for the Rect, the
        /// Size or both.
        /// </summary>
        int CaptureMemoryGameScreen(Rect? i_Rect, System.Windows.Size? i_Size);
    }
    /// <summary>
    /// MOUSE_CAPTURE_BOTH is an alias of All, and both are 0 (GameOnly 1, DesktopOnly 2, None 3).
    /// Because they share a value, a switch or ToString cannot tell them apart, and reordering the
    /// members changes their numbers.
    /// </summary>
    public enum eMouseCaptureMethod { All, GameOnly, DesktopOnly, None, MOUSE_CAPTURE_BOTH = All }
}
