/*
 * Handles CEF browser lifetime events for views. It binds each newly created CEF browser to its
 * view, routes popups and new windows to views that supply their own CEF client, forwards render
 * frame host creation, and passes closing on to the view and to the IBrowserViewProvider. Every
 * callback resolves its view through the provider given to the constructor. Most callbacks log or
 * swallow their exceptions so that none reach CEF.
 */
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using System;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaBasicCefLifeSpanHandler : CefLifeSpanHandler
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Source of every view lookup and of the created and closed notifications.
        /// </summary>
        private readonly IBrowserViewProvider m_Client;

        public IxneviaBasicCefLifeSpanHandler(IBrowserViewProvider i_Client)
        {
            m_Client = i_Client;
        }

        protected override void OnAfterCreated(CefBrowser i_Browser)
        {
            try
            {
                if (m_Client == null)
                {
                    s_Logger.LogCritical("CRITICAL OnAfterCreated: m_Client is null!");
                    return;
                }

                var mainBrowserView = m_Client.MainBrowserView;
                if (mainBrowserView != null)
                {
                    WebBrowser castedBrowserView=null;
                    // When the main view's Identifier is -1, the main view itself takes the new
                    // browser; otherwise the view is looked up by browser. With no main view at
                    // all, nothing is bound.
                    if (mainBrowserView.Identifier == -1)
                    {
                        //special case     
                        castedBrowserView = mainBrowserView as WebBrowser;
                    }
                    else
                    {
                        castedBrowserView = m_Client.GetBrowserView(i_Browser) as WebBrowser;
                    }
                    if (castedBrowserView == null)
                    {
                        s_Logger.LogCritical("CRITICAL OnAfterCreated: casted is null!");
                        return;
                    }

                    // The view handles creation before the provider is told, so provider code sees
                    // a view that has already been bound to its browser.
                    castedBrowserView.HandleAfterCreated(i_Browser);
                    m_Client.OnCefBrowserCreated(castedBrowserView);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogCritical("CRITICAL OnAfterCreated: ", ex);
            }
        }

        protected override void OnBeforeClose(CefBrowser i_Browser)
        {
            try
            {
                // Releases this callback's wrapper of the browser; any failure is ignored.
                i_Browser?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returning false lets CEF go on creating the popup; the view chosen here supplies the
        /// client the new browser will use.
        /// </summary>
        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, int popupId, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            var masterView = m_Client.GetBrowserView(browser);
            if (masterView == null)
            {
                masterView = m_Client.MainBrowserView;
            }

            // Every popup gets the software compositor and a windowless frame rate of 60 before
            // any branch runs.
            windowInfo.ForceSoftwareCompositor = true;
            settings.WindowlessFrameRate = 60;

            var targetClient = client;
            WebBrowser popupView = null;
            // Popups, background tabs and new windows are opened by the opener's view, or by the
            // main view when the opener has none; with neither, the popup proceeds with the client
            // CEF passed in.
            if (
            targetDisposition == CefWindowOpenDisposition.NewPopup ||
            targetDisposition == CefWindowOpenDisposition.NewBackgroundTab ||
            targetDisposition == CefWindowOpenDisposition.NewWindow
            )
            {
                if (masterView == null)
                {
                    s_Logger.LogCritical("CRITICAL OnBeforePopup: no browser view for popup opener!");
                    return false;
                }

                popupView = ((WebBrowser)masterView).OpenPopup(targetUrl, windowInfo, popupFeatures) as WebBrowser;
            }
            else
            {
                // Any other disposition goes to OpenURL, which returns null here unless a subclass
                // overrides it; windowless rendering is enabled only when a view comes back.
                var isBackground = targetDisposition == CefWindowOpenDisposition.NewBackgroundTab;
                popupView = OpenURL(targetUrl, isBackground) as WebBrowser;
                if (popupView!=null)
                {
                   windowInfo.WindowlessRenderingEnabled = true;
                }
                
                
            }

            if (popupView != null)
            {
                // The new view is given the opener's view through InvalidateCefClient and then
                // supplies its own client, so the new browser's callbacks reach that view.
                popupView.Control.InvalidateCefClient(masterView);
               

                targetClient = popupView.Client;
            }

            client = targetClient;

            return false;
        }

        protected void NotifyOnBeforeClose(IWebBrowser view)
        {
            (view as WebBrowser)?.NotifyOnBeforeClose();
        }

        /// <summary>
        /// Hook for subclasses; the base returns null, so OnBeforePopup's non-popup branch produces
        /// no view.
        /// </summary>
        protected virtual IWebBrowser OpenURL(string url, bool isBeckgournd, bool createdByCef = true)
        {
            return null;
        }

        protected override bool OnOpenUrlFromProxyFrame(CefBrowser browser, string targetUrl)
        {
            // Only logs the target URL and returns false.
            s_Logger.LogInfo($"block oopifs navigation request: {targetUrl}");
            return false;
        }

        protected override void OnRenderFrameHostCreated(CefBrowser browser, string siteUrl, string frameUrl, int pid, bool isMain, bool isCrossProcess)
        {
            // Declared outside the try so that the catch can add the view's StartUrl to the log.
            WebBrowser webBrowser = null;
            try
            {
                webBrowser = m_Client.GetBrowserView(browser) as WebBrowser;
                webBrowser?.OnRenderFrameHostCreated(siteUrl, frameUrl, pid, isMain, isCrossProcess);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("host created event error (url:'" + frameUrl + "' site:'" + siteUrl + "' startURl:'" + webBrowser?.StartUrl + "' ", ex);
            }
        }

        protected override bool DoClose(CefBrowser i_Browser)
        {
            try
            {
                // The view is told first, and then the provider is notified even when no view was
                // found, in which case it receives null. Returning false lets CEF's normal close
                // proceed.
                var browserView = m_Client.GetBrowserView(i_Browser) as WebBrowser;
                if (browserView != null)
                {
                    browserView.OnCefDoClose();
                }

                m_Client.OnCefBrowserClosed(browserView);
            }
            catch
            {
            }

            return false;
        }
    }
}
