using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>What happened to a process the overlay engine watches.</summary>
    public enum eProcessStateValue
    {
        Entered,
        Quit,
        ThirdParty,
    }

    /// <summary>What the client does with a detected process.</summary>
    public enum eProcessUsageValue
    {
        None,
        NoUsage,
        Track,
        Manual,
        InjectionWillNotWorkProcessFilterd,
    }

    /// <summary>Where a capture stream goes.</summary>
    public enum eStreamType
    {
        recordToDisk,
        streamPictures,
        ST_REPLAY,
    }

    /// <summary>How a recording's frame size is worked out from its base size (VideoFrameSizeAjuster.AjusmentMethod).</summary>
    public enum eVideoFrameSizeCalcMethod
    {
        IxneviaOriginMethod = 0,
        ExactOrKeepRatio = 1,
        ExactOrClosestResolution = 2,
    }

    /// <summary>Where a recording's base frame size comes from: the game, or the video settings.</summary>
    public enum eVideoBaseFrameSizeSource
    {
        VBFSS_AUTO = 0,
        VBFSS_SETTING = 1,
    }

    /// <summary>Who gets the input while a game runs: the game, the overlay, or the desktop.</summary>
    public enum eControlMode
    {
        GameOnly,
        On,
        DesktopView,
    }

    /// <summary>The rendering engine detected in the injected game.</summary>
    public enum eFrameRendererType
    {
        Unknown,
    }

    /// <summary>The OverlayModel property a StateChanged event is about.</summary>
    public enum eOverlayStateChangedProperty
    {
        State,
        InForeground,
        HadFirstFrame,
        HadGoodFrameRateWhileInForeground,
        LastFrameRate,
        RenderingEngine,
        WindowMode,
        CurrentInjectedProcess,
        CoexistenceApps,
    }

    /// <summary>An action on a third-party application's window.</summary>
    public enum eTPAppAction
    {
        Minimize,
        Restore,
        Close,
        Done,
    }

    /// <summary>A touch gesture the overlay plays.</summary>
    public enum eOverlayGestureType
    {
        None,
    }

    /// <summary>A request about a watched process.</summary>
    public enum eProcessRequestValue
    {
        None,
    }

    /// <summary>The injected game's window mode.</summary>
    public enum eOverlayWindowMode
    {
        None,
        Borderless,
    }

    /// <summary>The injected game's frame rate band.</summary>
    public enum eFrameRenderEvent
    {
        None,
        NormalRate,
        HighRate,
    }

    /// <summary>The image a stream shows.</summary>
    public enum eStreamImageSourceType
    {
        None,
    }

    /// <summary>The kind of hook that failed in the game.</summary>
    public enum eOverlayHookError
    {
        None,
    }

    /// <summary>The change a major FPS event reports.</summary>
    public enum eFPSStateEvent
    {
        None,
    }

    /// <summary>What changed in a launcher's window.</summary>
    [Flags]
    public enum eWindowUpdateType
    {
        None = 0,
    }

    /// <summary>How a process was detected.</summary>
    public enum eDetectionSource
    {
        None,
    }

    /// <summary>The renderers a process loads.</summary>
    [Flags]
    public enum eProcessRenderer
    {
        Unknown = 0,
    }

    /// <summary>The directions a widget may be dragged in.</summary>
    public enum eDragDirection
    {
        All,
    }

    /// <summary>How an overlay widget shows and takes input.</summary>
    [Flags]
    public enum eWidgetStyle
    {
        Windowed = 0,
        WS_TOP_MOST = 1 << 0,
        WS_BOTTOM_MOST = 1 << 1,
        WS_ANIMATE_ON_SHOW = 1 << 2,
        WS_ONLY_GAME_EVNTS = 1 << 3,
        WS_DESKTOP_ONLY = 1 << 4,
        WS_GRAB_KEYBOARD_ON_SHOW = 1 << 5,
        WS_DO_NOT_TAKE_KEYBOARD_EVENTS = 1 << 6,
        WS_FORCE_APPEAR = 1 << 7,
        WS_FORCE_FOREGROUNED = 1 << 8,
        WS_FORCE_FULL_DEVICE = 1 << 9,
        WS_IS_TOUCHED = 1 << 10,
        WS_RESTRICT_MOVE_IN_CAMERA_VIEW_PORT = 1 << 11,
        no_activate = 1 << 12,
    }
}
