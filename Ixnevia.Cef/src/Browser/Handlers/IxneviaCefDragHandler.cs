/*
 * Tracks the page's draggable area as one Region, rebuilt on each change CEF reports and published
 * through DraggableRegionsChanged. Entering a drag only disposes the browser wrapper. Dispose
 * releases the region.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaCefDragHandler : CefDragHandler
    {
        public Region DraggableRegion { get; private set; }

        public event EventHandler<Region> DraggableRegionsChanged;

        protected override bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
        {
            browser.Dispose();

            //Cancel drag in OSR mode
            return false;
        }

        protected override void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame, CefDraggableRegion[] regions)
        {
            try
            {
                // The same Region instance is reused and cleared each time. Subscribers therefore
                // receive an object that the next change empties and refills and that Dispose
                // releases, so they must copy it to keep it.
                DraggableRegion = DraggableRegion ?? new Region(new Rectangle(0, 0, 0, 0)); ;
                DraggableRegion.MakeEmpty();

                if (regions != null)
                {
                    // Entries are applied in order, so a later entry wins where rectangles
                    // overlap: a draggable 0,0,100,20 followed by a non-draggable 80,0,20,20
                    // leaves x from 0 to 80 draggable.
                    foreach (var region in regions)
                    {
                        var rect = new Rectangle(region.Bounds.X, region.Bounds.Y, region.Bounds.Width, region.Bounds.Height);
                        if (region.Draggable)
                            DraggableRegion.Union(rect);
                        else
                            DraggableRegion.Exclude(rect);
                    }
                }

                DraggableRegionsChanged?.Invoke(this, DraggableRegion);
            }
            catch { }
            finally
            {
                browser.Dispose();
                frame.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                DraggableRegion?.Dispose();
            }
            catch { }
            DraggableRegion = null;
            base.Dispose(disposing);
        }
    }
}
