using System.Windows;
using System.Windows.Interop;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// Window operations that go through the in-game overlay.
    /// </summary>
    public partial class CommonWindowsManager
    {
        /// <summary>
        /// Tells the overlay whether the window is included in streams and recordings.
        /// </summary>
        public static void SetWindowStreamingMode(Window i_Window, eStreamingMode i_StreamingMode)
        {
            LoginSession.Instance.OverlayService.SetWindowStreamingMode(new WindowInteropHelper(i_Window).Handle, i_StreamingMode);
        }
    }
}
