/*
 * Defines event argument types for game connection, hot keys, renderer detection, FPS changes, URL
 * launches, resolution changes, control mode, widget drags and hook failures. Each one is plain
 * data, and GameRendererDetectedEventArgs is the only one here that fixes a value at construction.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.Services;
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class GameConnectedEventArgs : EventArgs
    {
        public int ProcessId { get; set; }
    }

    public class HotKeyEventArgs : EventArgs
    {
        public string HotKeyName { get; set; }
        public bool IsDown { get; set; }
    }

    public class GameRendererDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// GameInfo is fixed here and has a private setter, while DetectedRenderer stays settable
        /// after construction.
        /// </summary>
        public GameRendererDetectedEventArgs(GameInfo gameInfo)
        {
            GameInfo = gameInfo;
        }
        public eGameRenderer DetectedRenderer { get; set; }
        public GameInfo GameInfo { get; private set; }
    }

    public class FPSMajorChangedEventArgs : EventArgs
    {
        public int AverageFPS { get; set; }
        public int FPS { get; set; }
        /// <summary>
        /// The current FPS, both averages, the process id and the state all travel in one event.
        /// </summary>
        public int PID { get; set; }
        public int ShortAverageFPS { get; set; }
        public eFPSStateEvent Status { get; set; }
    }

    public class LaunchUrlEventArgs : EventArgs
    {
        public string UrlToLuanch { get; set; }
        public GameInfo Game { get; set; }
    }

    public class ResolutionChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Window size, logical game size and the two handles arrive together; sizes are unsigned.
        /// </summary>
        public bool IsFullscreen { get; set; }
        public uint Height { get; set; }
        public uint Width { get; set; }
        public uint GameLogicalHeight { get; set; }
        public uint GameLogicalWidth { get; set; }
        public IntPtr GameWindowHandle { get; set; }
        public IntPtr MonitorHandle { get; set; }
    }

    public class OverlayControlEventArgs : EventArgs
    {
        public eControlMode ControlMode { get; set; }
    }

    public class WidgetDragEndEventArgs : EventArgs
    {
        /// <summary>
        /// A public field rather than a property, unlike most members in this file.
        /// </summary>
        public IntPtr Handle;
    }

    public class HookFailureEventArgs : EventArgs
    {
        public bool RestartRequired { get; set; }
        public string Error { get; set; }
        public eOverlayHookError ErrorType { get; set; }
    }

}
