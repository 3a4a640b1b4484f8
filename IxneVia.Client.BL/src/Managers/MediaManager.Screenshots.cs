using System;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.BL.Managers
{
    public partial class MediaManager
    {
        /// <summary>The picture files the gallery lists, as the media handler serves them.</summary>
        private static readonly string[] s_ScreenshotExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

        private MemoryScreenshotCapturer m_MemoryScreenshotCapturer;
        private BOCDictionary<string, SCapture> m_Screenshots;

        /// <summary>
        /// The user's screenshots, by file path: made on first use with the pictures in the folder
        /// ScreenshotCapturer saves to, then each screenshot the overlay reports saved there.
        /// </summary>
        public BindObservCollection<SCapture> Screenshots
        {
            get
            {
                if (m_Screenshots == null)
                {
                    string folder = ScreenshotCapturer.CapturesFolder;
                    m_Screenshots = new BOCDictionary<string, SCapture>(!Directory.Exists(folder) ? new SCapture[0] : Directory.GetFiles(folder)
                        .Where(file => s_ScreenshotExtensions.Contains(Path.GetExtension(file).ToLower())).Select(file => new SCapture(file)).ToList());
                    LoginSession.Instance.OverlayService.CaptureImageReadyEvent += onCaptureImageReady;
                }
                return m_Screenshots;
            }
        }

        private void onCaptureImageReady(object sender, CaptureScreenShotEventArgs e)
        {
            if (e.IsSucceded && string.Equals(Path.GetDirectoryName(e.FileName), ScreenshotCapturer.CapturesFolder, StringComparison.OrdinalIgnoreCase)
                && !m_Screenshots.ContainsKey(e.FileName))
            {
                m_Screenshots.Add(new SCapture(e.FileName));
            }
        }

        /// <summary>The screenshots the overlay takes into memory; made on first use, with the session's overlay.</summary>
        public MemoryScreenshotCapturer MemoryScreenshotCapturerObj
        {
            get { return m_MemoryScreenshotCapturer ?? (m_MemoryScreenshotCapturer = new MemoryScreenshotCapturer(LoginSession.Instance.OverlayService)); }
        }
    }
}
