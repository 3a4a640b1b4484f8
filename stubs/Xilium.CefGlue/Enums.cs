// Stand-in for the Chromium renderer binding (Xilium.CefGlue): enums that the callers use.
// Written from the callers; no renderer behind it.
using System;

namespace Xilium.CefGlue
{
    public enum CefProcessId { Browser = 0, Renderer = 1 }

    public enum CefThreadId { UI = 0, FileBackground, FileUserVisible, FileUserBlocking, ProcessLauncher, IO, Renderer }

    public enum CefLogSeverity { Default = 0, Verbose = 1, Debug = 1, Info = 2, Warning = 3, Error = 4, Fatal = 5, Disable = 99 }

    public enum CefReturnValue { Cancel = 0, Continue = 1, ContinueAsync = 2 }

    public enum CefValueType { Invalid = 0, Null, Bool, Int, Double, String, Binary, Dictionary, List }

    public enum CefPaintElementType { View = 0, Popup = 1 }

    public enum CefCursorType { Pointer = 0, Cross, Hand, IBeam, Wait, Help, Custom = 46 }

    public enum CefTerminationStatus { AbnormalTermination = 0, ProcessWasKilled, ProcessCrashed, OutOfMemory }

    public enum CefTransitionType { Link = 0, Explicit = 1, AutoSubframe = 3, ManualSubframe = 4, FormSubmit = 7, Reload = 8 }

    public enum CefWindowOpenDisposition { Unknown = 0, CurrentTab, SingletonTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow, SaveToDisk, OffTheRecord, IgnoreAction }

    public enum CefFocusSource { Navigation = 0, System = 1 }

    public enum CefJSDialogType { Alert = 0, Confirm, Prompt }

    public enum CefKeyEventType { RawKeyDown = 0, KeyDown, KeyUp, Char }

    public enum CefMouseButtonType { Left = 0, Middle, Right }

    public enum CefBrowserProcessType { Browser = 0, Renderer, Gpu, Utility, Other }

    public enum CefPreferencesType { Global = 0, RequestContext }

    public enum CefRuntimeStyle { Default = 0, Chrome, Alloy }

    public enum CefPermissionRequestResult { Accept = 0, Deny, Dismiss, Ignore }

    [Flags]
    public enum CefEventFlags : uint
    {
        None = 0,
        CapsLockOn = 1 << 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6,
        NumLockOn = 1 << 8,
        IsKeyPad = 1 << 9,
        IsLeft = 1 << 10,
        IsRight = 1 << 11,
        AltGrDown = 1 << 12,
        BackButton = 1 << 16,
        ForwardButton = 1 << 17,
    }

    [Flags]
    public enum CefDragOperationsMask : uint
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Move = 16,
        Every = uint.MaxValue,
    }

    [Flags]
    public enum CefSchemeOptions
    {
        Standard = 1 << 0,
        Local = 1 << 1,
        Secure = 1 << 3,
        CorsEnabled = 1 << 4,
        CspBypassing = 1 << 5,
        FetchEnabled = 1 << 6,
    }

    [Flags]
    public enum CefMediaAccessPermissionTypes
    {
        DeviceAudioCapture = 1 << 0,
        DeviceVideoCapture = 1 << 1,
    }

    [Flags]
    public enum CefPermissionRequestTypes
    {
    }

    public enum CefResourceType
    {
        MainFrame = 0, SubFrame, Stylesheet, Script, Image, FontResource, SubResource, Object, Media,
        Worker, SharedWorker, Prefetch, Favicon, Xhr, Ping, ServiceWorker, CspReport, PluginResource,
    }

    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        InvalidArgument = -4,
        FileNotFound = -6,
        TimedOut = -7,
        AccessDenied = -10,
        InternetDisconnected = -106,
        SslProtocolError = -107,
        SslClientAuthCertNeeded = -110,
        TooManyRedirects = -310,
        EmptyResponse = -324,
        SslRenegotiationRequested = -114,
        SslVersionOrCipherMismatch = -113,
        NoSslVersionsEnabled = -112,
    }
}
