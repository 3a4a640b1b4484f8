using System.Windows;

namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// CreateWindow event argument
	/// </summary>
    public class CreateWindowData
    {
		/// <summary>
		/// URL of the HTML file to display in the new window. The path provided is relative to the manifest.json path of the app.
		/// </summary>
        public string url;
		
		/// <summary>
		/// Appears on the window title bar. Max length: 1024
		/// </summary>
        public string title;

		/// <summary>
		/// The required window streaming mode
		/// </summary>
        public eStreamingMode? streamingMode;

		/// <summary>
		/// Sets if the window will be visible in taskbar (default: true)
		/// </summary>
        public bool showInTaskBar;

		/// <summary>
		/// Sets whether the window is transparent (no border/background) (default: false)
		/// </summary>
        public bool isTransparent;

		/// <summary>
		/// Sets if the window can be resized (default: true)
		/// </summary>
        public bool? isResizable;

        /// <summary>
        /// Sets if the minimize button will be visible on the window title bar (default: true)
        /// </summary>
        public bool showMinimize;

		/// <summary>
		/// Makes the window ignore mouse and keyboard events (default: false)
		/// </summary>
        public bool isClickThrough;

		/// <summary>
		/// Makes the window ignore keyboard events (default: false)
		/// </summary>
        public bool ignoreKeyboardEvents;

		/// <summary>
		/// Sets the window to show only while in game (default: false)
		/// </summary>
        public bool inGameOnly;

		/// <summary>
		/// Sets the window to grab the keyboard focus (default: false)
		/// </summary>
        public bool grabKeyboardFocus;

		/// <summary>
		/// Default settings that can be changed by the user
		/// </summary>
        public Rect defaultRect;

		/// <summary>
		/// Minimum size values for resizable windows (default widht and height = 1)
		/// </summary>
        public Size minSize;

		/// <summary>
		/// Maximum size values for resizable windows (0 = unlimited, setting this to a positive value will limit the window to one monitor only)
		/// </summary>
        public Size maxSize;

        /// <summary>
        /// Every member here is a public field, not a property. Plain bool fields read false until
        /// assigned, and isResizable and streamingMode stay null when unset. defaultRect, minSize
        /// and maxSize start as zero-size structs, and a maxSize of 0 by 0 means unlimited.
        /// </summary>
        public string windowId;

        // The window options of the app's manifest (or of the window a page opens) as the window
        // factory reads them.
        public string internalWindowId;
        public bool forceCapture;
        public bool showOnlyOnStream;
        public bool showMaximize;
        public bool disableRightClick;
        public bool blockTopWindowNavigation;
        public bool blockPopups;
        public bool grabsFocusOnDesktop;
        public bool isTopmost;
        public bool isBottomMost;
        public bool IsDpiUnaware;
        public bool DesktopOnly;
        public bool DisableAnimations;
        public bool KeepWindowLocation;
        public bool IsMuted;
        public string[] MuteExcludedHosts;
        public Enums.eFocusGameTakeOverType TakeOverAction;
        public string TakeOverReleaseHotkey;
        public Enums.WindowStyle? Style;
        public bool BackgroundOptimization;
        public bool DisableBlur;
        public bool DesktopAsNativeWindow;
        public bool DisableAutoDPISizing;
        public bool AutoDPIZooming;
        public bool IsBackgroundPage;
        public bool DisableDirectRendering;
        public bool? DisableGPUComposition;
        public bool AllowLocalFileAccess;
        public bool IsAltF4Blocked;
        public string OverrideDebugUrl;
        public bool OptimizeAcceleration;
        public bool DevToolsAsWindow;
        public bool RestrictToGameBounds;
        public bool OpenDevTools;
        public bool ShowBackgroundLayer;
        public bool OverrideWindowSize;
        public bool OverrideWindowPosition;
        public bool UseDefaultSizeAndLocation;
    }
}
