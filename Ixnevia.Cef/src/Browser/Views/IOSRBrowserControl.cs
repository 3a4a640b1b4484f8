/*
 * Declares two paint entry points, one taking a pixel buffer with its size and one taking a shared
 * handle, both with dirty rectangles and a popup flag, plus two settable flags and a render event.
 */
using System;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Views
{
    public interface IOSRBrowserControl
    {
        void HandleViewPaint(CefRectangle[] i_DirtyRects, IntPtr i_Buffer, int i_Width, int i_Height, bool isPopup);
        void HandleAcceleratedPaint(CefRectangle[] i_DirtyRects, IntPtr sharedHandle, bool isPopup);

        bool EnableDirectRendering { get; set; }
        bool EnableOptimizedAccelection { get; set; }

        event EventHandler<OSRRenderEventArgs> OSRRender;
    }
}
