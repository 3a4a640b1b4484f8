/*
 * Holds an on/off flag, an overlay effect and an optional integer color for an overlay.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class TobiiOptions
    {
        public bool enabled { get; set; }
        public eTobiiOverlayEffect effect { get; set; }
        public int? color { get; set; }
    }
}
