using System;
using IxneVia.Kernel32;

namespace IxneVia.Client.Core.Helpers
{
    /// <summary>
    /// Lets the dock's message window receive the messages other instances of the client send it
    /// (WM_COPYDATA), also when this instance runs with higher rights than the sender.
    /// </summary>
    public static class AllowDockMessagesFiltersHelper
    {
        private const uint WM_COPYDATA = 74;

        public static void Apply(IntPtr i_WindowHandle)
        {
            User32.AllowMessageForWindow(i_WindowHandle, WM_COPYDATA);
        }
    }
}
