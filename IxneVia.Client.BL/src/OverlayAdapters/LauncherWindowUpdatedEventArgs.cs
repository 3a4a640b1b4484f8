/*
 * Plain data for a launcher window update: handle, focus, rectangle, update flags and owning
 * process id.
 */
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class LauncherWindowUpdatedEventArgs : EventArgs
    {
        public IntPtr WindowHandle;
        public bool Focus;
        public oRect WindowRect;
        public eWindowUpdateType UpdateFlags;
        public int ProcessId;
    }
}
