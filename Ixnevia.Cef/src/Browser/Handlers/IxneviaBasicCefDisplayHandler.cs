/*
 * Forwards CEF display events for one or more browsers to their views. Each callback asks the
 * IBrowserViewProvider for the view that matches the CefBrowser, casts it to WebBrowser and calls
 * the matching On method. It skips the event when no view is found. The provider is the only
 * shared state, so the view is looked up again on every event. Every callback releases the CEF
 * browser wrapper in a finally block, and OnAddressChange also releases the frame. This happens
 * whether the event was forwarded, skipped or failed.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Linq;
using Xilium.CefGlue;


namespace Ixnevia.Cef.Browser.Handlers
{

    /// <summary>
    /// Keeps no view reference of its own. A view that is closed between two events is simply not
    /// found on the next lookup.
    /// </summary>
    public class IxneviaBasicCefDisplayHandler : CefDisplayHandler
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Resolves a CefBrowser to its view. A null result is treated as a missing view, and the
        /// callback returns without acting.
        /// </summary>
        protected readonly IBrowserViewProvider m_Client;

        public IxneviaBasicCefDisplayHandler(IBrowserViewProvider i_Client)
            : base()
        {
            m_Client = i_Client;

        }

        /// <summary>
        /// The browserView argument is not stored or used. This overload only passes the provider
        /// on to the other constructor.
        /// </summary>
        public IxneviaBasicCefDisplayHandler(IWebBrowser browserView, IBrowserViewProvider client) : this(client)
        {

        }

        /// <summary>
        /// Returning true stops CEF from printing the message to its own console log.
        /// </summary>
        protected override bool OnConsoleMessage(CefBrowser browser, CefLogSeverity level, string msg, string source, int line)
        {
            try
            {
                // The provider is called before the cast. A view of another type therefore gets
                // past the null check and fails only at the cast.
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return true;

                // Direct casts assume every view is a WebBrowser; a different view type throws
                // InvalidCastException.
                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnConsoleMessage(CefSeverityToOWSeverity(level), msg, source, line);
            }
            finally
            {
                // CEF wrappers passed in are disposed in finally on every path, including early
                // returns.
                browser?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Default and Info both become Information. Warning and Error keep their names, so a
        /// Warning message is reported as Warning.
        /// </summary>
        private static LoggerSeverity CefSeverityToOWSeverity(CefLogSeverity level)
        {
            switch (level)
            {
                case CefLogSeverity.Verbose:
                    return LoggerSeverity.Verbose;
                case CefLogSeverity.Default:
                case CefLogSeverity.Info:
                    return LoggerSeverity.Information;
                case CefLogSeverity.Warning:
                    return LoggerSeverity.Warning;
                case CefLogSeverity.Error:
                    return LoggerSeverity.Error;
                // Fatal maps to None, while Disable and unknown levels map to Verbose.
                case CefLogSeverity.Fatal:
                    return LoggerSeverity.None;
                case CefLogSeverity.Disable:
                    return LoggerSeverity.Verbose;
                default:
                    return LoggerSeverity.Verbose;
            }
        }


        protected override void OnAddressChange(CefBrowser browser, CefFrame frame, string url)
        {
            try
            {
                // The lookup runs before the main-frame test, so a child-frame change still costs
                // one provider call.
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return;

                // Only main-frame address changes reach the view; child-frame navigations are
                // ignored.
                if (!frame.IsMain)
                    return;

                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnAddressChanged(url);
            }
            finally
            {
                // The frame wrapper is released along with the browser, even when the change was
                // ignored because it came from a child frame.
                browser.Dispose();
                frame.Dispose();
            }
        }

        protected override bool OnAutoResize(CefBrowser browser, ref CefSize newSize)
        {
            try
            {
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return false;

                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnContentSizeChanged(newSize.Width, newSize.Height);
                // True tells CEF the resize was handled; a missing view or an error returns false.
                return true;
            }
            catch { }
            finally
            {
                browser.Dispose();
            }
            // Reached only when the cast or the view call throws, because the empty catch swallows
            // the exception and control falls through to here.
            return false;
        }

        protected override void OnTitleChange(CefBrowser browser, string title)
        {
            try
            {
                var browserView = m_Client.GetBrowserView(browser);
                // Unlike the other callbacks, title changes also skip a view whose Control is
                // still null.
                if (browserView == null || browserView.Control == null)
                    return;

                var webBrowser = (WebBrowser) browserView;
                webBrowser.OnTitleChange(title);
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override void OnFaviconUrlChange(CefBrowser i_Browser, string[] i_IconUrls)
        {
            try
            {
                // A null or empty icon list ends the callback before any view lookup. Only the
                // finally block runs.
                if (i_IconUrls == null || i_IconUrls.Any() == false)
                {
                    return;
                }

                // Icons from this local address are ignored and not passed on to the view.
                if(i_IconUrls.Any(x => x == string.Format("http://localhost:54284/favicon.ico")))
                {
                    return;
                }

                // The lookup happens only after both filters pass, so filtered icon lists never
                // touch the provider.
                var browserView = m_Client.GetBrowserView(i_Browser);
                if (browserView == null)
                    return;

                ((WebBrowser)browserView).OnFaviconUrlChange(i_IconUrls);
            }
            finally
            {
                i_Browser.Dispose();
            }
        }

        protected override void OnStatusMessage(CefBrowser browser, string value)
        {
            try
            {
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return;

                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnStatusMessage(value);
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override void OnFullscreenModeChange(CefBrowser browser, bool fullscreen)
        {
            try
            {
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return;

                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnFullscreenModeChange(fullscreen);
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override bool OnTooltip(CefBrowser browser, string text)
        {
            try
            {
                var browserView = m_Client.GetBrowserView(browser);
                if (browserView == null)
                    return false;

                var webBrowser = (WebBrowser)browserView;
                webBrowser.OnTooltip(text);
            }
            finally
            {
                browser.Dispose();
            }
            // Always false, so CEF still shows its own tooltip after the view is told.
            return false;
        }

        protected override void OnLoadingProgressChange(CefBrowser browser, double progress)
        {
            // The progress value is not passed to the view. The handler only releases the browser
            // wrapper.
            try
            {
            }
            finally
            {
                browser.Dispose();
            }
        }

        protected override bool OnCursorChange(CefBrowser browser, IntPtr cursorHandle, CefCursorType type, CefCursorInfo customCursorInfo)
        {
            try
            {
                // This goes through the soft-cast helper, so a view of another type returns false
                // instead of throwing. Any exception from the view is logged and also reported as
                // false.
                var browserView = CefBrowserToWebBrowser(browser);
                if (browserView == null)
                    return false;

                // The view's own result decides whether CEF treats the cursor change as handled or
                // applies the cursor itself.
                return browserView.OnCursorChange(cursorHandle, type, customCursorInfo);
            }
            catch (Exception cursorChangeEx)
            {
                _logger.LogErrorEx("change cursor error", cursorChangeEx);
                return false;
            }
            finally
            {
                browser?.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // m_Client is not disposed here. The provider is only borrowed by this handler.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses a soft cast, so a view of another type gives null instead of throwing.
        /// </summary>
        protected WebBrowser CefBrowserToWebBrowser(CefBrowser browser)
        {
            // Callers must test the result for null. A missing view and a view that is not a
            // WebBrowser both give null.
            var view = m_Client.GetBrowserView(browser);
            return view as WebBrowser;
        }
    }
}
