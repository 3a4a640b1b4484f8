using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Point = System.Windows.Point;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Converts between WPF's device-independent units (1/96 inch) and the screen's pixels, by the
    /// main screen's DPI.
    /// </summary>
    public static class DPIHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool getCursorPos(out POINT o_Point);

        /// <summary>
        /// Pixels per device-independent unit on the main screen (1 at 96 DPI).
        /// </summary>
        public static double DpiScale
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return graphics.DpiX / 96.0;
                }
            }
        }

        /// <summary>
        /// Turns a point in device-independent units into pixels.
        /// </summary>
        public static void FromDIToDPI(ref int io_X, ref int io_Y)
        {
            double scale = DpiScale;
            io_X = (int)Math.Round(io_X * scale);
            io_Y = (int)Math.Round(io_Y * scale);
        }

        /// <summary>
        /// The cursor's screen position, in pixels or, with i_InDeviceIndependentUnits, in WPF's
        /// units. False when Windows cannot tell it.
        /// </summary>
        public static bool GetCursorPos(out Point o_Position, bool i_InDeviceIndependentUnits)
        {
            POINT point;
            bool found = getCursorPos(out point);
            double scale = i_InDeviceIndependentUnits ? DpiScale : 1;
            o_Position = new Point(point.X / scale, point.Y / scale);
            return found;
        }
    }
}
