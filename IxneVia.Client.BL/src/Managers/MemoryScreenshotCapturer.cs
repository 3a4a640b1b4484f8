using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// Keeps the screenshots that the overlay takes into memory (CaptureMemoryImageReadyEvent),
    /// each under the request id that the capture returned; its name is "{id}.bmp", the image
    /// being a bitmap.
    /// </summary>
    public class MemoryScreenshotCapturer
    {
        private readonly Dictionary<int, MemoryScreenshot> m_Screenshots = new Dictionary<int, MemoryScreenshot>();

        public MemoryScreenshotCapturer(IOverlayService i_OverlayService)
        {
            if (i_OverlayService != null)
            {
                i_OverlayService.CaptureMemoryImageReadyEvent += onCaptureMemoryImageReady;
            }
        }

        private void onCaptureMemoryImageReady(object i_Sender, MemoryScreenShotEventArgs i_Args)
        {
            if (i_Args == null || !i_Args.IsSucceded || i_Args.Data == null)
                return;

            lock (m_Screenshots)
            {
                m_Screenshots[i_Args.RequestId] = new MemoryScreenshot(i_Args.RequestId, i_Args.RequestId + ".bmp", i_Args.Data);
            }
        }

        /// <summary>
        /// The screenshot kept under the id, or null; with i_Remove it is no longer kept.
        /// </summary>
        public MemoryScreenshot GetScreenshotByInternalId(int i_Id, bool i_Remove)
        {
            lock (m_Screenshots)
            {
                if (!m_Screenshots.TryGetValue(i_Id, out var screenshot))
                    return null;

                if (i_Remove)
                    m_Screenshots.Remove(i_Id);

                return screenshot;
            }
        }
    }

    /// <summary>A screenshot held in memory.</summary>
    public class MemoryScreenshot
    {
        public MemoryScreenshot(int i_InternalId, string i_Name, byte[] i_Data)
        {
            InternalId = i_InternalId;
            Name = i_Name;
            Data = i_Data;
        }

        public int InternalId { get; }

        public string Name { get; }

        public byte[] Data { get; }
    }
}
