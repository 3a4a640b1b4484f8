using IxneVia.Kernel32;
using System;

namespace IxneVia.Client.Core.Notifications
{
    /// <summary>
    /// Brings another program's top-level window to the front, found by its window class name.
    /// </summary>
    public static class ExternalProcessWindowActivator
    {
        /// <summary>False when no window of that class exists or it could not be activated.</summary>
        public static bool ActivateWindow(string i_WindowClassName)
        {
            IntPtr hWnd = Kernel32Wrapper.FindWindow(i_WindowClassName, null);
            return hWnd != IntPtr.Zero && Kernel32Wrapper.SetForegroundWindow(hWnd);
        }
    }
}
