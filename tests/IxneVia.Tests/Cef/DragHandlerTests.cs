using System.Drawing;
using Ixnevia.Cef.Browser.Handlers;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // The page's draggable areas become one region, applied in order, so a later
    // non-draggable area cuts out of an earlier draggable one; each update replaces the last.
    [Collection("CefRuntime")]
    public class DragHandlerTests
    {
        private class DragProbe : IxneviaCefDragHandler
        {
            public void Regions(CefBrowser browser, params CefDraggableRegion[] regions) => OnDraggableRegionsChanged(browser, browser.GetMainFrame(), regions);
        }

        [Fact]
        public void ANonDraggableAreaCutsOutOfTheDraggableOneAndAnUpdateReplacesIt()
        {
            var browser = TestView.Create("ixnevia-extension://drag/index.html").Host.GetBrowser();
            var handler = new DragProbe();
            Region raised = null;
            handler.DraggableRegionsChanged += (s, r) => raised = r;

            handler.Regions(browser,
                new CefDraggableRegion(new CefRectangle(0, 0, 200, 30), true),
                new CefDraggableRegion(new CefRectangle(150, 0, 50, 30), false));

            Assert.Same(handler.DraggableRegion, raised);
            Assert.True(raised.IsVisible(10, 10));
            Assert.False(raised.IsVisible(160, 10));
            Assert.False(raised.IsVisible(10, 40));

            handler.Regions(browser, new CefDraggableRegion(new CefRectangle(0, 100, 50, 50), true));
            Assert.False(raised.IsVisible(10, 10));
            Assert.True(raised.IsVisible(10, 120));
        }
    }
}
