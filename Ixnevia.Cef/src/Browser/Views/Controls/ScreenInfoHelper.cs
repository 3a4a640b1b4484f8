/*
 * Tracks which monitor a window is on and reports the DPI of a screen. Update resolves the Screen
 * of a control or window handle. It returns true when that screen, its working area, or its cached
 * size or bit depth differs from the recorded one, which makes it a change detector. The static
 * DPI methods ask Shcore for the monitor DPI on Windows 8.1 or later and use system DPI otherwise,
 * with 96 on any exception.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils;

namespace Ixnevia.Cef.Browser.Views.Controls
{
    public class ScreenInfoHelper
    {
        private Screen _screen;
        
        private Size _size;
        private int _bitsPerPixel;
        
        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX,
            out uint dpiY);

        public ScreenInfoHelper()
        {
            Monitor = Screen.PrimaryScreen;
        }

        /// <summary>
        /// Returns false for a null control or when the screen lookup throws.
        /// </summary>
        public bool Update(Control control){
            if (control == null){ return false; }
                
            try
            {
                return UpdateScreen(Screen.FromControl(control));
            }
            catch{
                return false;
            }
        }

        public bool Update(IntPtr windowHandle){
            if(windowHandle == IntPtr.Zero){ return false; }

            try
            {
                return UpdateScreen(Screen.FromHandle(windowHandle));
            }
            catch{
                return false;
            }
        }
        
        private bool UpdateScreen(Screen newScreen)
        {
            try{
                // Any exception while comparing is swallowed and reported as no change.
                if (!newScreen.Equals(Monitor) || !Monitor.WorkingArea.Equals(newScreen.WorkingArea) || _size != newScreen.WorkingArea.Size || _bitsPerPixel != newScreen.BitsPerPixel){
                    Monitor = newScreen;
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The setter snapshots working-area size and bit depth, so UpdateScreen compares against
        /// the values from when the screen was recorded.
        /// </summary>
        public Screen Monitor { get { return _screen; } private set { _size = value.WorkingArea.Size; _bitsPerPixel = value.BitsPerPixel; _screen = value; } }

        public static double GetEffectiveDpi(Screen screen)
        {
            uint x;
            uint y;
            GetDpi(screen, DpiType.Effective, out x, out  y);
            // Uses only the horizontal DPI against the 96 DPI baseline, so 144 DPI gives a scale
            // of 1.5.
            return x / 96.0;
        }
        
        public static void GetDpi(Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            try{
                
                if(OSInfoHelper.IsWindows8Point1OrGreater())
                {
                    // Probes a point one pixel inside the screen's top-left corner, and flag 2
                    // (MONITOR_DEFAULTTONEAREST) makes MonitorFromPoint return the nearest
                    // monitor.
                    GetDpiForMonitor(MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2), dpiType, out dpiX, out dpiY);
                }
                else
                {
                    int x, y;
                    OSInfoHelper.GetSystemDPI(out x, out y);
                    dpiX = (uint)x;
                    dpiY = (uint)y;
                }
            }
            catch{
                dpiY = dpiX = 96;
            }
        }

        /// <summary>
        /// These values are passed unchanged as the DPI type argument of GetDpiForMonitor.
        /// </summary>
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }
    }
}
