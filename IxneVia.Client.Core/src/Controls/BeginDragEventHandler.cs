/*
 * Declares the begin-drag event delegate, and a draggable bar that exposes its drag hotzone and
 * its WPF Thumb.
 */
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.Controls
{
    public delegate void BeginDragEventHandler(object sender, BeginDragEventArgs e);

    public interface IDraggableBar
    {
        OverlayDragHotzoneData GetOverlayDragHotzone();
        System.Windows.Controls.Primitives.Thumb GetDragThumb();
    }
}
