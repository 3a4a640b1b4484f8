/*
 * Focus handler that keeps non-popup browsers from taking focus and disposes each browser handle
 * CEF passes in.
 */
using Ixnevia.Cef.API;
using Ixnevia.Cef.Browser.MessgeHandlers;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using ODKv2API;
using Xilium.CefGlue;
using Newtonsoft.Json;
using Ixnevia.Cef.Common;

namespace Ixnevia.Cef.Browser
{
    public class NoFocusHandler : CefFocusHandler
    {
        protected override void OnGotFocus(CefBrowser browser)
        {
            browser?.Dispose();
        }

        protected override bool OnSetFocus(CefBrowser browser, CefFocusSource source)
        {
            // The handle is disposed after the check. Returning true cancels focus for normal
            // browsers, and popups are allowed to take focus.
            using (browser)
            {
                if (browser.IsPopup)
                {
                    return false;
                }

                return true;
            }
        }

        protected override void OnTakeFocus(CefBrowser browser, bool next)
        {
            browser?.Dispose();
        }
    }
}
