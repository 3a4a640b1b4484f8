/*
 * Event data naming, as an enum value, which in-game feature was blocked.
 */
using System;
using IxneVia.Kernel32.Overlay.Enum;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class InGameBlockedFeatureEventArgs : EventArgs
    {
        public eInGameBlockedFeature InGameBlockedFeature { get; set; }
    }
}
