/*
 * Answers the engine's off-screen rendering queries for screen info, view rectangle, root
 * rectangle and screen points, and passes on paint, popup and content-size events. Each call first
 * finds the WebBrowser view for the engine browser through the provider, using
 * CefBrowserToWebBrowser. Most callbacks then release the engine browser handle; the query methods
 * do this in finally blocks, so it happens even when the view throws. When no view matches, a
 * query falls back to a default or returns false, and an event does nothing but release the
 * handle.
 */
using Ixnevia.Cef.Browser.Views;
using System;
using System.Drawing;
using System.Windows.Forms;
using Xilium.CefGlue;
using WebBrowser = Ixnevia.Cef.Browser.Views.WebBrowser;

namespace Ixnevia.Cef.Browser.Handlers
{
    /// <summary>
    /// Supplies off-screen rendering geometry and paint data from the matching browser view.
    /// </summary>
    public class IxneviaCefRenderHandler : CefRenderHandler
    {
        /// <summary>
        /// Only GetViewRect checks this for null; every other lookup uses it directly through
        /// CefBrowserToWebBrowser.
        /// </summary>
        private readonly IBrowserViewProvider m_Client;

        public IxneviaCefRenderHandler(IBrowserViewProvider i_Client)
        {
            m_Client = i_Client;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override CefAccessibilityHandler GetAccessibilityHandler()
        {
            // Returning null gives the engine no accessibility handler, so no accessibility events
            // reach this class.
            return null;
        }

        protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo)
        {
            // Falls back to the primary screen when no view matches or it reports no screen.
            var screen = Screen.PrimaryScreen;
            var wbv = CefBrowserToWebBrowser(browser);
            screen = wbv?.GetScreen() ?? screen;

            // Bounds covers the whole screen, while WorkingArea below leaves out taskbars and
            // docked bars; the engine gets the first as the full rectangle and the second as the
            // available one.
            var rect = screen.Bounds;

            screenInfo.Rectangle = new CefRectangle(rect.X, rect.Y, rect.Width, rect.Height);

            var wa = screen.WorkingArea;
            screenInfo.AvailableRectangle = new CefRectangle(wa.X, wa.Y, wa.Width, wa.Height);

            screenInfo.Depth = screen.BitsPerPixel;

            // Starting from the engine's current DeviceScaleFactor means that with no view or
            // control the value stays the same. Example: the engine holds 1.0 and the control
            // reports 1.5, so 1.5 is written and true is returned; if the control reports 1.0,
            // false is returned.
            float scaleFactor = screenInfo.DeviceScaleFactor;
            if (wbv != null && wbv.Control != null)
            {
                //Use scale factor from real client
                scaleFactor = (float)wbv.Control.ScaleFactor;
            }

            // Returning false when the scale is unchanged leaves the engine's screen info as is.
            if (scaleFactor == screenInfo.DeviceScaleFactor)
                return false;

            screenInfo.DeviceScaleFactor = scaleFactor;
            return true;
        }

        protected override void GetViewRect(CefBrowser browser, out CefRectangle rect)
        {
            try
            {
                if (m_Client == null || browser == null)
                {
                    // A 1x1 rectangle stands in when no view is found, since an empty view rect
                    // can't be reported.
                    rect = new CefRectangle(0, 0, 1, 1);
                    return;
                }

                var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
                if (cefBrowserToWebBrowser == null)
                {
                    rect = new CefRectangle(0, 0, 1, 1);
                    return;
                }

                // The view fills the out rectangle itself, so its size comes wholly from the
                // view's own layout.
                cefBrowserToWebBrowser.GetViewRect(out rect);
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override bool GetRootScreenRect(CefBrowser browser, ref CefRectangle rect)
        {
            try
            {
                var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
                // False tells the engine that no root rectangle was given.
                if (cefBrowserToWebBrowser == null)
                    return false;
                return cefBrowserToWebBrowser.GetRootScreenRect(ref rect);
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY)
        {
            try
            {
                var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
                if (cefBrowserToWebBrowser == null)
                    return false;

                // Outputs are zeroed first so a view that doesn't set them reports the origin.
                screenX = screenY = 0;

                cefBrowserToWebBrowser.GetScreenPoint(viewX, viewY, ref screenX, ref screenY);
                // True is returned even if the view leaves the outputs alone, in which case the
                // engine gets the zeroed origin.
                return true;
            }
            finally
            {
                browser.Dispose();
            }
        }

        /// <summary>
        /// IME range changes are ignored here; the handle is only released.
        /// </summary>
        protected override void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds)
        {
            browser.Dispose();
        }

        protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
        {
            var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
            if (cefBrowserToWebBrowser != null)
            {
                cefBrowserToWebBrowser.HandleViewPaint(type, dirtyRects, buffer, width, height);
            }
            // Released only after the view has copied the paint buffer.
            browser.Dispose();
        }

        protected override void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, CefAcceleratedPaintInfo info)
        {
            var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
            if (cefBrowserToWebBrowser != null)
            {
                // Only the shared texture handle is passed to the view; no other field of the
                // paint info is used.
                cefBrowserToWebBrowser.HandleAcceleratedPaint(type, dirtyRects, info.SharedTextureHandle);
            }
            browser.Dispose();
        }

        protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
        {
            var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
            if (cefBrowserToWebBrowser != null)
            {
                cefBrowserToWebBrowser.SetPopupSize(rect);
            }
            browser.Dispose();
        }

        protected override void OnPopupShow(CefBrowser browser, bool show)
        {
            var cefBrowserToWebBrowser = CefBrowserToWebBrowser(browser);
            if (cefBrowserToWebBrowser != null)
            {
                cefBrowserToWebBrowser.SetPopupVisibility(show);
            }
            browser.Dispose();
        }

        /// <summary>
        /// Scroll offset changes are not forwarded to any view.
        /// </summary>
        protected override void OnScrollOffsetChanged(CefBrowser browser, double x, double y)
        {
            browser.Dispose();
        }

        /// <summary>
        /// Drag starts are refused in off-screen mode after releasing both handles.
        /// </summary>
        protected override bool StartDragging(CefBrowser browser, CefDragData dragData, CefDragOperationsMask allowedOps, int x, int y)
        {
            browser.Dispose();
            dragData.Dispose();
            //Cancel drag in OSR mode
            return false;
        }

        /// <summary>
        /// Drag cursor updates are ignored, which fits with StartDragging refusing every drag.
        /// </summary>
        protected override void UpdateDragCursor(CefBrowser browser, CefDragOperationsMask operation)
        {
            browser.Dispose();
        }

        /// <summary>
        /// Unlike the other callbacks, this one does not dispose the browser.
        /// </summary>
        protected override void OnContentSizeChanged(CefBrowser browser, int width, int height)
        {
            var ctrl = CefBrowserToWebBrowser(browser);
            if (ctrl == null)
                return;

            // The new content size goes straight to the view, and nothing is returned to the
            // engine.
            ctrl.OnContentSizeChanged(width, height);
        }

        /// <summary>
        /// Returns null both when the provider has no view and when its view is not a WebBrowser,
        /// and every caller treats both cases as no view.
        /// </summary>
        protected WebBrowser CefBrowserToWebBrowser(CefBrowser browser)
        {
            return m_Client.GetBrowserView(browser) as WebBrowser;
        }
    }
}
//END namespace Ixnevia.Cef.Browser.Handlers
