using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.BL.Managers
{
    public partial class MediaManager
    {
        private MemoryScreenshotCapturer m_MemoryScreenshotCapturer;
        private BindObservCollection<SCapture> m_Screenshots;

        /// <summary>The user's screenshots, by file path; made on first use.</summary>
        public BindObservCollection<SCapture> Screenshots
        {
            get { return m_Screenshots ?? (m_Screenshots = new BOCDictionary<string, SCapture>()); }
        }

        /// <summary>The screenshots the overlay takes into memory; made on first use, with the session's overlay.</summary>
        public MemoryScreenshotCapturer MemoryScreenshotCapturerObj
        {
            get { return m_MemoryScreenshotCapturer ?? (m_MemoryScreenshotCapturer = new MemoryScreenshotCapturer(LoginSession.Instance.OverlayService)); }
        }
    }
}
