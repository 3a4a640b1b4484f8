using System;
using System.IO;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Utils.Video;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Takes screenshots of the game through the overlay engine, to a file.
    /// </summary>
    public class ScreenshotCapturer
    {
        private const string kClientCapturesName = "Ixnevia";

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>The client's folder under the screen captures folder, where its screenshots go.</summary>
        internal static string CapturesFolder
        {
            get { return ExtensionUtils.GetExtensionPicturesFolder(kClientCapturesName); }
        }

        /// <summary>
        /// Takes a screenshot to the given file, else to a new file in the client's folder under
        /// the screen captures folder; a width and height (both) scale it. The callback gets
        /// whether it was taken and the file (or the reason it was not).
        /// </summary>
        public void CaptureScreenShot(eScreenshotCaptureOrigin i_Origin, string i_FilePath, int? i_Width, int? i_Height, Action<bool, object> i_Callback)
        {
            string filePath = i_FilePath;
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    string title = LoginSession.Instance.GamesManager?.GetCurrentlyPlayedGameName();
                    string folder = CapturesFolder;
                    Directory.CreateDirectory(folder);
                    filePath = Path.Combine(folder, CaptureHelper.GenerateVideoFileName(string.IsNullOrEmpty(title) ? "Desktop" : title) + ".png");
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to create the screenshots folder", ex);
                i_Callback?.Invoke(false, "Failed to create output directory");
                return;
            }

            s_Logger.LogInfo("Screenshot requested by {0}: {1}", i_Origin, filePath);
            OverlayService overlay = LoginSession.Instance.OverlayService;
            EventHandler<CaptureScreenShotEventArgs> ready = null;
            ready = (sender, e) =>
            {
                if (e.FileName != filePath)
                {
                    return;
                }
                overlay.CaptureImageReadyEvent -= ready;
                i_Callback?.Invoke(e.IsSucceded, e.IsSucceded ? filePath : "Failed to capture screenshot");
            };
            overlay.CaptureImageReadyEvent += ready;

            if (i_Width.HasValue && i_Height.HasValue)
            {
                overlay.CaptureGameScreen(filePath, i_Width.Value, i_Height.Value);
            }
            else
            {
                overlay.CaptureGameScreen(filePath, false);
            }
        }
    }
}
