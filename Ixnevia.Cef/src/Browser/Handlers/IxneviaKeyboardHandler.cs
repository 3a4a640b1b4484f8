/*
 * Gives the browser's view the first chance at each key event before CEF's default handling; an
 * event the view claims is reported to CEF as a handled keyboard shortcut.
 */
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaKeyboardHandler : CefKeyboardHandler
    {
        private readonly IBrowserViewProvider m_Client;

        public IxneviaKeyboardHandler(IBrowserViewProvider i_Client)
        {
            m_Client = i_Client;
        }

        protected override bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, System.IntPtr osEvent)
        {
            browser.Dispose();
            return base.OnKeyEvent(browser, keyEvent, osEvent);
        }


        protected override bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, System.IntPtr os_event, out bool isKeyboardShortcut)
        {
            try
            {
                // Assigned first so that every return path, including the one for a missing view,
                // sets the out value.
                isKeyboardShortcut = false;
                var view = m_Client.GetBrowserView(browser);
                if (view == null)
                {
                    return false;
                }

                // A view that is not a WebBrowser makes this cast throw; the finally still
                // disposes the browser wrapper.
                if (((WebBrowser)view).OnPreKeyEvent(keyEvent))
                {
                    isKeyboardShortcut = true;
                    return true;
                }
                else
                {
                    return base.OnPreKeyEvent(browser, keyEvent, os_event, out isKeyboardShortcut);
                }
            }
            finally
            {
                browser.Dispose();
            }
        }
    }
}
