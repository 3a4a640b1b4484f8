/*
 * Builds an app's window from one of three inputs: options the app sends at run time, window
 * settings stored for the extension, or ready CreateWindowData. The first two Create overloads
 * turn their input into CreateWindowData through CreateWindowDataFromOptions or
 * CreateWindowDataFromSetting. Both builders call SetWindowSizes, which derives the default
 * rectangle and the size limits from the resolution manager and the screen size held by
 * LoginSession. All three overloads then end in CreateWindowFromData, which asks ODKWindowFactory
 * for the window and attaches the extension. The class is static and keeps no state between calls.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Windows;
using System.Windows;

namespace IxneVia.Client.Core.ODKv2.Windowing
{
    /// <summary>
    /// Turns app-sent options, stored window settings or ready creation data into a created window
    /// owned by the given extension.
    /// </summary>
    public static class WindowCreator
    {
        /// <summary>
        /// Title always comes from the extension's display name, never from the options.
        /// </summary>
        public static IODKWindow Create(string windowId, ExtensionWebApp extension, WindowOptions options, bool isMainWindow = false, string callerName = null)
        {
            // callerName is passed on because a launch whose caller equals the Store origin sets
            // grabKeyboardFocus; note that this builder takes windowId last, while the settings
            // builder takes it first.
            CreateWindowData createWindowData = CreateWindowDataFromOptions(options, callerName, extension.ExtensionData.DisplayName, windowId);
            return CreateWindowFromData(extension, createWindowData, isMainWindow);
        }

        /// <summary>
        /// Overload for stored settings; unlike the options path, it also copies windowId into
        /// internalWindowId.
        /// </summary>
        public static IODKWindow Create(string windowId, ExtensionWebApp extension, ExtensionWindowData windowData, bool isMainWindow = false, string callerName = null)
        {
            CreateWindowData createWindowData = CreateWindowDataFromSetting(windowId, windowData, extension.ExtensionData.DisplayName, callerName);
            return CreateWindowFromData(extension, createWindowData, isMainWindow);
        }

        /// <summary>
        /// The data is passed through unchanged, so the windowId, sizes and flags already inside
        /// windowData are the ones used.
        /// </summary>
        public static IODKWindow Create(string windowId, ExtensionWebApp extension, CreateWindowData windowData, bool isMainWindow = false)
        {
            return CreateWindowFromData(extension, windowData, isMainWindow);
        }
        private static IODKWindow CreateWindow(ExtensionWebApp extension, CreateWindowData creationData, bool isMain)
        {
            // The factory may return null; CreateWindowFromData checks for that before touching
            // the window.
            return ODKWindowFactory.CreateWindow(extension, creationData, isMain);
        }


        /// <summary>
        /// Returns null when the factory fails; otherwise the extension is attached to the window
        /// before it is returned.
        /// </summary>
        private static IODKWindow CreateWindowFromData(ExtensionWebApp extension, CreateWindowData data, bool isMainWindow)
        {
            IODKWindow newWindow = CreateWindow(extension, data, isMainWindow);
            // A failed creation is passed on as null rather than thrown, so every caller of Create
            // must check the result.
            if (newWindow == null)
                return null;
            newWindow.Extension = extension;
            return newWindow;
        }

        /// <summary>
        /// Only the size fields are copied into a temporary WindowOptions, so stored windows never
        /// set X or Y and always start centred.
        /// </summary>
        internal static CreateWindowData CreateWindowDataFromSetting(string windowId, ExtensionWindowData windowData, string title, string callerName)
        {
            // The minimum and maximum fields are copied as well, because SetWindowSizes uses them
            // as fallbacks: Width null with MinWidth 300 gives a default width of 300.
            SetWindowSizes(new WindowOptions
            {
                Width = windowData.Width,
                Height = windowData.Height,
                MinWidth = windowData.MinWidth,
                MinHeight = windowData.MinHeight,
                MaxWidth = windowData.MaxWidth,
                MaxHeight = windowData.MaxHeight,
            }, out Rect defaultRect, out Size minSize, out Size maxSize);
            // Two flags are derived rather than copied. grabKeyboardFocus is true when the setting
            // asks for it or the caller is the Store origin. grabsFocusOnDesktop is cleared for
            // in-game-only windows, so GrabFocusOnDesktop true with InGameOnly true gives false.
            return new CreateWindowData
            {
                url = windowData.File,
                title = title,
                showInTaskBar = windowData.ShowInTaskBar,
                isTransparent = windowData.IsTransparent,
                isResizable = windowData.CanResize,
                forceCapture = windowData.ForceCapture,
                showOnlyOnStream = windowData.ShowOnlyOnStream,
                showMinimize = windowData.ShowMinimize,
                showMaximize = windowData.ShowMaximize,
                isClickThrough = windowData.IsClickthrough,
                disableRightClick = windowData.DisableRightClick,
                ignoreKeyboardEvents = windowData.IgnoreKeyboardEvents,
                blockTopWindowNavigation = windowData.BlockTopWindowNavigation,
                blockPopups = windowData.PopupBlocker,
                inGameOnly = windowData.InGameOnly,
                IsDpiUnaware = windowData.IsDPIUnaware,
                DesktopOnly = windowData.DesktopOnly,
                DisableAnimations = windowData.DisableAnimations,
                grabKeyboardFocus = windowData.GrabKeyboardFocus || callerName != null && callerName == Ixnevia.Extensions.LaunchAppParameters.OriginCaller.Store,
                grabsFocusOnDesktop = windowData.GrabFocusOnDesktop && !windowData.InGameOnly,
                defaultRect = defaultRect,
                minSize = minSize,
                maxSize = maxSize,
                windowId = windowId,
                internalWindowId = windowId,
                isTopmost = windowData.IsTopmost,
                isBottomMost = windowData.IsBottomMost,
                KeepWindowLocation = windowData.KeepWindowLocation,
                IsMuted = windowData.IsMuted,
                MuteExcludedHosts = windowData.MuteExcludedHosts,
                TakeOverAction = (eFocusGameTakeOverType)windowData.FocusGameTakeOver,
                TakeOverReleaseHotkey = windowData.FocusGameTakeOverReleaseHotkey,
                Style = windowData.Style,
                BackgroundOptimization = windowData.BackgroundOptimization,
                DisableBlur = windowData.DisableBlur,
                DesktopAsNativeWindow = windowData.DesktopAsNativeWindow,
                DisableAutoDPISizing = windowData.DisableAutoDPISizing,
                IsBackgroundPage = windowData.IsBackgroundPage,
                DisableDirectRendering = windowData.DisableDirectRendering,
                DisableGPUComposition = windowData.DisableGPUComposition,
                AllowLocalFileAccess = windowData.AllowLocalFileAccess,
                IsAltF4Blocked = windowData.IsAltF4Blocked,
                OverrideDebugUrl = windowData.OverrideDebugUrl,
                OptimizeAcceleration = windowData.OptimizeAcceleration,
                DevToolsAsWindow = windowData.DevToolsAsWindow,
                RestrictToGameBounds = windowData.RestrictToGameBounds,
                OpenDevTools = windowData.OpenDevTools,
                ShowBackgroundLayer = windowData.ShowBackgroundLayer,
            };
        }

        /// <summary>
        /// Unset nullable flags resolve to false via "== true"; the few exceptions below note their
        /// own rule.
        /// </summary>
        private static CreateWindowData CreateWindowDataFromOptions(WindowOptions options, string callerName, string title, string windowId)
        {
            // options must be non-null, since this call and several fields below read it without a
            // null check.
            SetWindowSizes(options, out Rect defaultRect, out Size minSize, out Size maxSize);
            // Rules that differ from "== true": DesktopOnly is set by either DesktopWindow or
            // DesktopOnly; BackgroundOptimization stays on unless DisableBackgroundOptimization is
            // explicitly true; DisableAutoDPISizing needs AutoDpi explicitly false; a null
            // TakeOverAction becomes the enum's default value; and the two Override flags record
            // whether the app sent any size or any position.
            return new CreateWindowData
            {
                url = options.URL,
                title = title,
                showInTaskBar = options.ShowInTaskbar,
                isTransparent = options.Transparent,
                isResizable = options.Resizable,
                forceCapture = false,
                showOnlyOnStream = false,
                showMinimize = options.ShowMinimize == true,
                showMaximize = options.ShowMaximize == true,
                isClickThrough = options?.IsClickThrough == true,
                disableRightClick = options?.DisableRightClick == true,
                ignoreKeyboardEvents = options?.IgnoreKeyboardEvents == true,
                blockTopWindowNavigation = options.BlockTopWindowNavigation,
                blockPopups = options.PopupBlocker,
                inGameOnly = options.InGameOnly,
                IsDpiUnaware = options.ISDPIUnAware,
                DesktopOnly = options.DesktopWindow == true || options.DesktopOnly,
                DisableAnimations = options.DisableAnimation == true,
                grabKeyboardFocus = callerName == Ixnevia.Extensions.LaunchAppParameters.OriginCaller.Store,
                grabsFocusOnDesktop = options.GrabFocusOnDesktop == true,
                defaultRect = defaultRect,
                minSize = minSize,
                maxSize = maxSize,
                windowId = windowId,
                isTopmost = options.TopMost == true,
                isBottomMost = options.Bottommost == true,
                KeepWindowLocation = options.KeepWindowLocation == true,
                IsMuted = options?.IsMuted == true,
                MuteExcludedHosts = options.MuteExcludedHosts,
                TakeOverAction = (eFocusGameTakeOverType)(options.TakeOverAction ?? default),
                TakeOverReleaseHotkey = options.TakeOverReleaseHotkey,
                Style = null,
                BackgroundOptimization = options.DisableBackgroundOptimization != true,
                DisableBlur = options.DisableBlur == true,
                DesktopAsNativeWindow = options.DesktopWindow == true,
                DisableAutoDPISizing = options.AutoDpi == false,
                AutoDPIZooming = options.AutoZoom == true,
                IsBackgroundPage = options.IsBackgroundPage == true,
                DisableDirectRendering = false,
                DisableGPUComposition = options?.DisableHardwareAcceleration == true,
                AllowLocalFileAccess = options.AllowLocalFileAccess == true,
                IsAltF4Blocked = options.IsAltF4Blocked == true,
                OverrideDebugUrl = null,
                OptimizeAcceleration = false,
                DevToolsAsWindow = false,
                RestrictToGameBounds = options?.RestrictToGameBounds == true,
                OpenDevTools = options.OpenDevTools,
                OverrideWindowSize = options.Width != null || options.Height != null,
                OverrideWindowPosition = options.X != null || options.Y != null
            };
        }

        /// <summary>
        /// Size falls back to the minimum, then to 100. Position is centred on the effective
        /// resolution per axis when not sent: 1920 wide and 400 wide gives X 760. A window larger
        /// than the area gets a negative offset.
        /// </summary>
        private static void SetWindowSizes(WindowOptions options, out Rect defaultRect, out Size minSize, out Size maxSize)
        {
            // Each axis falls back on its own: Width null and MinWidth 250 gives 250, and with
            // both null the width is 100.
            var width = options.Width ?? options.MinWidth ?? 100;
            var height = options.Height ?? options.MinHeight ?? 100;
            // Centring uses the resolution manager's effective size, while the maximum size below
            // falls back to LoginSession's screen size.
            var resolutionManager = LoginSession.Instance.WindowsManagerBL.ResolutionManager;
            // Dividing by 2d keeps the half pixel: an effective width of 1921 and a width of 400
            // gives 760.5.
            double autoCenteredX = (resolutionManager.EffectiveWidth - width) / 2d;
            double autoCenteredY = (resolutionManager.EffectiveHeight - height) / 2d;
            // X and Y are resolved separately, so an app that sends only X keeps a vertically
            // centred window.
            double x = options.X ?? autoCenteredX;
            double y = options.Y ?? autoCenteredY;
            defaultRect = new Rect(x, y, width, height);
            // Minimum size defaults to 100 by 100; maximum defaults to the screen size.
            var defaultWindowMinSize = 100;
            // The minimum does not follow the chosen size: Width 50 without MinWidth still gives a
            // minimum width of 100, and nothing here clamps one against the other.
            minSize = new Size(options.MinWidth ?? defaultWindowMinSize, options.MinHeight ?? defaultWindowMinSize);
            // A missing maximum falls back per axis, so MaxWidth 800 without MaxHeight gives 800
            // by the screen height.
            maxSize = new Size(options.MaxWidth ?? LoginSession.ScreenWidth, options.MaxHeight ?? LoginSession.ScreenHeight);
        }
    }
}
