using System;
using System.Windows.Forms;

namespace Ixnevia.Cef.Browser.Views.Controls.Forms
{
    /// <summary>
    /// The Windows Forms control that holds a browser inside a browser form: it passes the form's
    /// moves and minimize/restore on to the browser.
    /// </summary>
    public class BrowserViewControl : UserControl
    {
        public IWebBrowser WebBrowser { get; set; }

        /// <summary>The form moved; after a restore from minimized the view is painted anew.</summary>
        public virtual void OnWindowMoved(bool refresh = false)
        {
            var host = WebBrowser?.Host;
            if (host == null)
                return;

            host.NotifyMoveOrResizeStarted();
            if (refresh)
            {
                host.WasResized();
                host.Invalidate(Xilium.CefGlue.CefPaintElementType.View);
            }
        }

        /// <summary>The form's monitor scale changed: the browser reads its screen again.</summary>
        public virtual void OnDPIChanged(double scaleFactor)
        {
            var host = WebBrowser?.Host;
            host?.NotifyScreenInfoChanged();
            host?.WasResized();
        }

        public virtual void WasHidden(bool hidden)
        {
            WebBrowser?.WasHidden(hidden);
        }
    }
}
