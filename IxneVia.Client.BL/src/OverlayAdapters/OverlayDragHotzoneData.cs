namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// The strip of a window's title bar the overlay may treat as draggable, in whole pixels:
    /// the top Height pixels, less LeftMargin and RightMargin at its sides.
    /// </summary>
    public class OverlayDragHotzoneData
    {
        public int LeftMargin { get; set; }

        public int RightMargin { get; set; }

        public int Height { get; set; }
    }
}
