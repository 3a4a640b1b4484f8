using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Values are passed straight to GetDpiForMonitor and must keep these numbers.
    /// </summary>
    public enum DpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2,
    }

    /// <summary>
    /// The monitor's name and DPI for a screen, from the Windows display APIs.
    /// </summary>
    public static class ScreenInterrogatory
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// The name of the monitor on the screen's display device, e.g. "DELL U2415"; the
        /// device name (e.g. "\\.\DISPLAY1") when Windows gives none.
        /// </summary>
        public static string DeviceFriendlyName(Screen i_Screen)
        {
            try
            {
                var device = new DISPLAY_DEVICE();
                device.cb = Marshal.SizeOf(device);
                if (EnumDisplayDevices(i_Screen.DeviceName, 0, ref device, 0) && !string.IsNullOrEmpty(device.DeviceString))
                {
                    return device.DeviceString;
                }
            }
            catch (Exception)
            {
            }
            return i_Screen.DeviceName;
        }

        /// <summary>
        /// The screen's DPI: per monitor from Windows 8.1, the system DPI before that.
        /// </summary>
        public static void GetDpi(Screen i_Screen, DpiType i_DpiType, out uint o_DpiX, out uint o_DpiY)
        {
            if (OSInfoHelper.IsWindows8Point1OrGreater())
            {
                // Flag 2 picks the nearest monitor if the point lies on none.
                GetDpiForMonitor(MonitorFromPoint(new Point(i_Screen.Bounds.Left + 1, i_Screen.Bounds.Top + 1), 2), i_DpiType, out o_DpiX, out o_DpiY);
                return;
            }
            int x, y;
            OSInfoHelper.GetSystemDPI(out x, out y);
            o_DpiX = (uint)x;
            o_DpiY = (uint)y;
        }
    }
}
