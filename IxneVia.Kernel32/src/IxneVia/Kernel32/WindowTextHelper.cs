using System;
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
    /// <summary>
    /// Helper class for safely getting window text with timeout protection
    /// </summary>
    public static class WindowTextHelper
    {
        // DLL import for getting window text without hanging
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint Msg,
            IntPtr wParam,
            IntPtr lParam,
            SendMessageTimeoutFlags flags,
            uint timeout,
            out IntPtr lpdwResult);

        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        private const uint WM_GETTEXT = 0x000D;
        private const uint WM_GETTEXTLENGTH = 0x000E;
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// Safely get window text with timeout protection
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="timeoutMs">Timeout in milliseconds (default: 1000ms = 1 second)</param>
        /// <returns>Window text or empty string if timeout/error</returns>
        public static string GetWindowTextWithTimeout(IntPtr hWnd, uint timeoutMs = 1000)
        {
            // A null handle returns empty text without sending any message.
            if (hWnd == IntPtr.Zero)
                return string.Empty;

            // First get the required buffer size
            IntPtr lengthResult;
            // With SMTO_ABORTIFHUNG the call returns at once if the target window is hung, instead
            // of waiting out the full timeout; a zero return means timeout or failure.
            IntPtr lengthResponse = SendMessageTimeout(
                hWnd,
                WM_GETTEXTLENGTH,
                IntPtr.Zero,
                IntPtr.Zero,
                SendMessageTimeoutFlags.SMTO_ABORTIFHUNG,
                timeoutMs,
                out lengthResult);

            // If timeout or failed, return empty
            if (lengthResponse == IntPtr.Zero)
                return string.Empty;

            // The result is the character count without the terminator, and it sizes the buffer
            // below; for example, a length of 5 gives 12 bytes.
            int textLength = lengthResult.ToInt32();
            if (textLength == 0)
                return string.Empty;

            // Allocate unmanaged memory for the string
            IntPtr buffer = Marshal.AllocHGlobal((textLength + 1) * 2); // +1 for null terminator, *2 for Unicode

            // The finally block frees the buffer on every return path, including the early return
            // after a timeout.
            try
            {
                // Zero out the buffer
                for (int i = 0; i < (textLength + 1) * 2; i++)
                {
                    // A zero-filled buffer keeps the string null-terminated even if the window
                    // copies fewer characters than it reported.
                    Marshal.WriteByte(buffer, i, 0);
                }

                // Get the actual text with timeout protection
                IntPtr textResult;
                // wParam is the buffer size in characters, including the terminator, so for a
                // length of 5 the window may copy at most 5 characters plus a null.
                IntPtr textResponse = SendMessageTimeout(
                    hWnd,
                    WM_GETTEXT,
                    new IntPtr(textLength + 1),
                    buffer,
                    SendMessageTimeoutFlags.SMTO_ABORTIFHUNG,
                    timeoutMs,
                    out textResult);

                // If timeout or failed, return empty
                if (textResponse == IntPtr.Zero)
                    return string.Empty;

                // Convert unmanaged memory back to string
                return Marshal.PtrToStringAuto(buffer) ?? string.Empty;
            }
            finally
            {
                // Always free the allocated memory
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
