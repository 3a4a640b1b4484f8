/*
 * Turns a detected game's GameInfo into the IGameInfo snapshot that the ODKv2 API sends, adding
 * overlay and resolution data when they are supplied. Create fills every property. It takes
 * window, monitor and size from the ResolutionManager first, and falls back to GameInfo values or
 * zero when rm is absent. Focus and renderer come from the OverlayModel when one is given.
 * Overlay-specific details are built from the same inputs by OverlayGameInfo.Create and nested in
 * overlayInfo.
 */
using IxneVia.Client.BL;
using System;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.IxneviaAdapter;
using Util = IxneVia.Client.BL.Utils;
using Core = IxneVia.Client.Core;
using IxneVia.Client.BL.Utils;
using ODKv2API;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaGameInfo : IGameInfo
    {
        /// <summary>
        /// Private setter; Create assigns it from OverlayGameInfo.Create with the same gameInfo,
        /// model and rm.
        /// </summary>
        public IOverlayGameInfo overlayInfo { get; private set; } 

        /// <summary>
        /// Copied from model.InForeground, while gameIsInFocus comes from model.GameInFocus; both
        /// are false when Create gets no OverlayModel.
        /// </summary>
        public bool isInFocus { get; set; }
        public bool gameIsInFocus { get; set; }

        public bool isRunning { get; set; }

        public bool allowsVideoCapture { get; set; }

        public string title { get; set; }
        public string displayName { get; set; }
        public string shortTitle { get; set; }

        public int id { get; set; }

        public int classId { get; set; }

        /// <summary>
        /// Taken from ResolutionManager.GameWidth/GameHeight and truncated to int; width, height
        /// and the logical pair are all 0 when Create gets no ResolutionManager.
        /// </summary>
        public int width { get; set; }

        public int height { get; set; }

        public int logicalWidth { get; set; }
        
        public int logicalHeight { get; set; }

        public string[] renderers { get; set; }

        public string detectedRenderer { get; set; }

        public string executionPath { get; set; }

        public string sessionId { get; set; }

        public string commandLine { get; set; }

        public eProcessType type { get; set; }

        public string typeAsString { get; set; }

        public bool overlayInputHookError { get; set; }

        public IntPtr windowHandle { get; set; }


        public IntPtr monitorHandle { get; set; }

        /// <summary>
        /// True only when the game process is elevated and the current process is not, as reported
        /// by AdminUtil.IsElevated.
        /// </summary>
        public bool elevated { get; set; }

        public int processId { get; set; }

        public bool oopOverlay { get; set; }

        public bool isOverlayEnabled { get; set; }

        public bool isOverlaySupported { get; set; }

        /// <summary>
        /// Create never assigns this, so it stays null in the objects Create builds.
        /// </summary>
        public long? terminationUnixEpochTime { get; set; }

        /// <summary>
        /// Returns null for a null gameInfo; otherwise always sets isRunning to true. It reads the
        /// session id and the input-hook error through LoginSession.Instance with no null checks.
        /// </summary>
        public static IxneviaGameInfo Create(GameInfo gameInfo, OverlayModel model = null, ResolutionManager rm = null)
        {
            if(gameInfo == null)
            {
                return null;
            }

            // The ResolutionManager's window handle is used only when the overlay is supported and
            // rm is given; in every other case GameInfo.WindowHandle is used.
            IntPtr windowHandle = gameInfo.OverlaySupported ? rm != null ? rm.GameWindowHandle : gameInfo.WindowHandle : gameInfo.WindowHandle;

            // Falls back to GameInfo.WindowHandle when the chosen handle is zero, and also for
            // out-of-process overlay games that have their own non-zero handle. Example: overlay
            // supported, rm.GameWindowHandle is zero and the gameInfo handle is non-zero, so the
            // gameInfo handle is kept.
            if ((windowHandle == IntPtr.Zero ) || (gameInfo.RunAsOOPO && gameInfo.WindowHandle != IntPtr.Zero))
            {
                windowHandle = gameInfo.WindowHandle;
            }

            // The monitor comes from rm first; if rm is missing or reports zero, it is derived
            // from the final window handle, which can also give zero.
            IntPtr monitorHandle = rm?.GameWindowMontiorHandle ?? IntPtr.Zero;

            if (monitorHandle == IntPtr.Zero)
            {
                monitorHandle = GetMonitorFromWindowHandle(windowHandle);
            }

            // The model's rendering engine wins unless it is Unknown; otherwise the string form of
            // ActualDetectedRenderers is used. The renderers array is not filled here.
            var rendererString = model != null && model.RenderingEngine != eFrameRendererType.Unknown ? model.RenderingEngine.ToString() : gameInfo.ActualDetectedRenderers.ToString();

            var gameInfoObj = new IxneviaGameInfo
            {
                id = gameInfo.ID,
                classId = gameInfo.NativeID,
                title = gameInfo.GameTitle,
                displayName = string.IsNullOrEmpty(gameInfo.DisplayName) ? string.Empty : gameInfo.DisplayName,
                shortTitle = string.IsNullOrEmpty(gameInfo.ShortTitle) ? string.Empty : gameInfo.ShortTitle,
                width = rm != null ? (int)rm.GameWidth : 0,
                height = rm != null ? (int)rm.GameHeight : 0,
                logicalWidth = rm != null ? (int)rm.GameLogicalWidth : 0,
                logicalHeight = rm != null ? (int)rm.GameLogicalHeight : 0,
                isInFocus = model?.InForeground ?? false,
                gameIsInFocus = model?.GameInFocus ?? false,
                isRunning = true,
                processId = (int)gameInfo.ProcessID,
                allowsVideoCapture = gameInfo.IsGameAllowsVideoCapture(),
                executionPath = gameInfo.LastKnownExecutionPath,
                detectedRenderer = rendererString,
                sessionId = LoginSession.Instance.IxneviaTracking.CurrentGameSessionId,
                commandLine = gameInfo.ProcessCommandLine,
                windowHandle = windowHandle,
                monitorHandle = monitorHandle,
                overlayInputHookError = !string.IsNullOrEmpty(LoginSession.Instance.OverlayService.OverlayInputHookError),
                oopOverlay = gameInfo.RunAsOOPO,
                isOverlaySupported = gameInfo.OverlaySupported,
                overlayInfo = OverlayGameInfo.Create(gameInfo, model, rm),
                elevated = gameInfo.IsElevated && !AdminUtil.IsElevated(),
            };

            // type and typeAsString are set outside the initializer so that an exception reading
            // gameInfo.Type does not stop the rest of the object being returned.
            try
            {
                gameInfoObj.type = gameInfo.Type;
                gameInfoObj.typeAsString = gameInfoObj.type.ToString();

            }
            catch (Exception)
            {
                //ignored
            }

            return gameInfoObj;
        }

        /// <summary>
        /// Maps a window to a monitor handle through Screen.FromHandle and MonitorsUtils; a zero
        /// handle or any exception yields IntPtr.Zero.
        /// </summary>
        private static System.IntPtr GetMonitorFromWindowHandle(System.IntPtr windowHandle)
        {
            try
            {
                if (windowHandle == System.IntPtr.Zero)
                {
                    return System.IntPtr.Zero;
                }
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(windowHandle);

                return Util.MonitorsUtils.Display.GetScreenHandle(screen);
            }
            catch (Exception )
            {
                //Can fail due to compatibility issues
                return System.IntPtr.Zero;
            }

        }
    }
}
