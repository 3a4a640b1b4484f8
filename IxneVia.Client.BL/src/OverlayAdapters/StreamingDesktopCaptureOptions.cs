/*
 * Mutable settings for desktop capture: whether to capture, which monitor handle and which capture
 * method.
 */
using OWServerCLIWrapper;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class StreamingDesktopCaptureOptions
    {
        public bool captureDesktop;
        public uint desktopMonitorHandle;
        public eDesktopCaptureMethod state;
    }
}
