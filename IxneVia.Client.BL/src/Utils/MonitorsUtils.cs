using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// The machine's monitors, in the order Windows lists the screens, with their native
    /// monitor handles (what desktop capture and the app APIs name a monitor by).
    /// </summary>
    public static class MonitorsUtils
    {
        private const uint k_MonitorDefaultToNearest = 2;

        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        public class Display
        {
            public string name;
            public bool is_primary;
            public IntPtr handle;

            /// <summary>The native monitor handle of the screen (the monitor nearest its top-left pixel).</summary>
            public static IntPtr GetScreenHandle(Screen i_Screen)
            {
                return MonitorFromPoint(new Point(i_Screen.Bounds.Left + 1, i_Screen.Bounds.Top + 1), k_MonitorDefaultToNearest);
            }
        }

        public static List<Display> GetMonitorsList()
        {
            var monitors = new List<Display>();
            foreach (Screen screen in Screen.AllScreens)
            {
                monitors.Add(new Display
                {
                    name = ScreenInterrogatory.DeviceFriendlyName(screen),
                    is_primary = screen.Primary,
                    handle = Display.GetScreenHandle(screen)
                });
            }
            return monitors;
        }
    }
}
