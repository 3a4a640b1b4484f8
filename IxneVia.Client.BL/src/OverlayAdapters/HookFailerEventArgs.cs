/*
 * Event data carrying a single flag that says whether a restart is required.
 */
using System;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class HookFailerEventArgs : EventArgs
    {
        public bool RestartRequired { get; set; }
    }
}
