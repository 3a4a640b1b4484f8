using IxneVia.Client.BL.Managers;
using System;
using System.Linq;
using System.Windows;
using Ixnevia.ODK.Common;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Flags can be combined; for example 0x5 means both the game and a change of foreground caused
    /// the change.
    /// </summary>
    [Flags]
    public enum eResolutionChangeEventReason
    {
        Game = 0x1,
        DesktopFromWindows = 0x2, // Result of user changing display settings from Windows
        DesktopDueToForegroundChange = 0x4,
        GameFullscreenModeChange = 0x8,
    }

    public enum eShowHideWindowsAction
    {
        Auto,
        Show,
        Hide,
        None
    }

    public enum eWidgetVisibility
    {
        /// <summary>
        /// Visibility of widgets on screen.
        /// </summary>
        None,       // Not visible now
        Some,       // Partially visible
        OnlyRecorder
    }
}
