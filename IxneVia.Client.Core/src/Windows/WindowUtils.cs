using System;
using System.Runtime.InteropServices;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Helpers for the apps' windows: their ids ("Window_Extension_UID[_name]") and how much of a
    /// window the user can see.
    /// </summary>
    public static class WindowUtils
    {
        private const string k_ExtensionWindowPrefix = "Window_Extension_";

        public enum WindowVisibiltyType
        {
            Hidden,
            Partial,
            Full,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        private const uint GW_HWNDPREV = 3;

        /// <summary>
        /// The app's UID in an app window's id; null for the id of any other window.
        /// </summary>
        public static string GetUIDFromWindowID(string i_WindowID)
        {
            string[] parts = splitExtensionWindowID(i_WindowID);
            return parts == null ? null : parts[0];
        }

        /// <summary>
        /// The window's name in an app window's id (the parts after the UID, joined by "_"); empty
        /// for the app's main window ("Window_Extension_UID") and for other ids.
        /// </summary>
        public static string ConvertWindowIdToWindowName(string i_WindowID)
        {
            string[] parts = splitExtensionWindowID(i_WindowID);
            return parts == null || parts.Length < 2 ? string.Empty : parts[1];
        }

        private static string[] splitExtensionWindowID(string i_WindowID)
        {
            if (string.IsNullOrEmpty(i_WindowID) || !i_WindowID.StartsWith(k_ExtensionWindowPrefix, StringComparison.Ordinal))
            {
                return null;
            }

            string[] parts = i_WindowID.Substring(k_ExtensionWindowPrefix.Length).Split(new[] { '_' }, 2);
            return parts[0].Length == 0 ? null : parts;
        }

        /// <summary>
        /// How much of the window the user sees: none when it is hidden or minimized, part when a
        /// window above it overlaps it, else all of it. A desktop-only window is checked against
        /// the other windows the same way.
        /// </summary>
        public static WindowVisibiltyType IsWindowVisibleToUser(IntPtr i_Handle, bool i_IsDesktopOnly)
        {
            if (i_Handle == IntPtr.Zero || !IsWindowVisible(i_Handle) || IsIconic(i_Handle) || !GetWindowRect(i_Handle, out RECT rect))
            {
                return WindowVisibiltyType.Hidden;
            }

            for (IntPtr above = GetWindow(i_Handle, GW_HWNDPREV); above != IntPtr.Zero; above = GetWindow(above, GW_HWNDPREV))
            {
                if (!IsWindowVisible(above) || IsIconic(above) || !GetWindowRect(above, out RECT other))
                {
                    continue;
                }

                bool overlaps = other.Left < rect.Right && other.Right > rect.Left && other.Top < rect.Bottom && other.Bottom > rect.Top;
                if (overlaps)
                {
                    bool covers = other.Left <= rect.Left && other.Top <= rect.Top && other.Right >= rect.Right && other.Bottom >= rect.Bottom;
                    return covers ? WindowVisibiltyType.Hidden : WindowVisibiltyType.Partial;
                }
            }

            return WindowVisibiltyType.Full;
        }
    }
}
