/*
 * Turns CEF load callbacks into notifications on the matching WebBrowser view, run on the given
 * Dispatcher's thread. Each callback resolves the view through the client and either posts the
 * work with BeginInvoke or runs it inline when it is already on that thread. The MT methods notify
 * the view and then call an empty Sync hook that subclasses can override. Load start and load
 * error copy the frame values they need before posting. Load end posts the browser and frame
 * themselves and disposes them after use.
 */
using System;
using System.Windows.Threading;
using Xilium.CefGlue;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser.Handlers
{
    public class IxneviaCefLoadHandlerBase : CefLoadHandler
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly IxneviaBasicCefClient m_Client;
        /// <summary>
        /// Thread on which every view notification and Sync hook runs.
        /// </summary>
        private readonly Dispatcher m_Dispatcher;

        public IxneviaCefLoadHandlerBase(IxneviaBasicCefClient i_Client, Dispatcher i_Dispatcher)
        {
            m_Client = i_Client;
            m_Dispatcher = i_Dispatcher;
        }

        protected override void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
            try
            {
                var view = m_Client.GetBrowserView(browser);
                // BeginInvoke only queues the call, and the view has already been resolved, so the
                // browser wrapper disposed below is not needed by the queued work.
                if (!m_Dispatcher.CheckAccess())
                {
                    m_Dispatcher.BeginInvoke(new Action<IWebBrowser, bool, bool, bool>(OnLoadingStateChangeMT), view, isLoading, canGoBack, canGoForward);
                }
                else
                {
                    OnLoadingStateChangeMT(view, isLoading, canGoBack, canGoForward);
                }
            }
            finally
            {
                browser.Dispose();
            }
        }

        /// <summary>
        /// A view that is not a WebBrowser makes this cast throw. A null view skips the
        /// notification, but the Sync hook still runs with null.
        /// </summary>
        protected virtual void OnLoadingStateChangeMT(IWebBrowser browserView, bool isLoading, bool canGoBack, bool canGoForward)
        {
            if (browserView != null)
            {
                ((WebBrowser)browserView).NotifyLoadingStateChanged(isLoading, canGoBack, canGoForward);
            }
            OnLoadingStateChangeSync(browserView, isLoading, canGoBack, canGoForward);
        }

        protected virtual void OnLoadingStateChangeSync(IWebBrowser browserView, bool isLoading, bool canGoBack, bool canGoForward) { }

        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            try
            {
                var view = m_Client.GetBrowserView(browser);
                if (!m_Dispatcher.CheckAccess())
                {
                    // The frame's id, main flag and name are read now, before the finally disposes
                    // the frame. The error code is passed negated, and failedUrl fills both the
                    // frameUrl and failedUrl slots.
                    m_Dispatcher.BeginInvoke(new OnLoadErrorDelegate(OnLoadErrorMT), view, frame.Identifier, frame.IsMain, frame.Name, failedUrl, -(int)errorCode, errorText, failedUrl);
                }
                else
                {
                    OnLoadErrorMT(view, frame.Identifier, frame.IsMain, frame.Name, failedUrl, -(int)errorCode, errorText, failedUrl);
                }
            }
            finally
            {
                frame.Dispose();
                browser.Dispose();
            }
        }

        private delegate void OnLoadErrorDelegate(IWebBrowser view, string frameId, bool frameIsMain, string frameName, string frameUrl, int errorCode, string errorDescription, string failedUrl);

        /// <summary>
        /// errorCode arrives negated and is negated again, so the view gets CEF's value back: a
        /// code of -105 becomes 105 here and -105 in NotifyLoadFailed. The log line shows the
        /// negated value.
        /// </summary>
        protected virtual void OnLoadErrorMT(IWebBrowser view, string frameId, bool frameIsMain, string frameName, string frameUrl, int errorCode, string errorDescription, string failedUrl)
        {
            try
            {
                if (view != null)
                {
                    ((WebBrowser)view).NotifyLoadFailed(frameId, frameIsMain, frameName, failedUrl, -errorCode, errorDescription);
                }

                // The Sync hook receives the value negated back and cast to CefErrorCode, i.e. the
                // original code.
                OnLoadErrorSync(view, (CefErrorCode)(-errorCode), errorDescription, failedUrl);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("OnLoadErrorMT error: " + frameUrl + ", " + errorCode, ex);
            }
        }

        protected virtual void OnLoadErrorSync(IWebBrowser browserView, CefErrorCode errorCode, string errorText, string failedUrl) { }

        protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
        {
            try
            {
                var view = m_Client.GetBrowserView(browser);

                if (!m_Dispatcher.CheckAccess())
                {
                    m_Dispatcher.BeginInvoke(new Action<IWebBrowser, string, bool, string, string>(OnLoadStartMT), view, frame.Identifier, frame.IsMain, frame.Name, frame.Url);
                }
                else
                {
                    OnLoadStartMT(view, frame.Identifier, frame.IsMain, frame.Name, frame.Url);
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("OnLoadStart error: " + frame.Url, ex);
            }
            finally
            {
                browser.Dispose();
                frame.Dispose();
            }
        }

        /// <summary>
        /// This method is not virtual, unlike the other MT methods, so subclasses extend load start
        /// only through OnLoadStartSync.
        /// </summary>
        protected void OnLoadStartMT(IWebBrowser browserView, string frameId, bool frameIsMain, string frameName, string frameUrl)
        {
            if (browserView != null)
            {
                ((WebBrowser)browserView).NotifyLoadStart(frameId, frameIsMain, frameName, frameUrl);
            }

            OnLoadStartSync(browserView, frameId, frameIsMain, frameName, frameUrl);
        }

        protected virtual void OnLoadStartSync(IWebBrowser browserView, string frameId, bool frameIsMain, string frameName, string frameUrl)
        {

        }

        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            // Unlike the other callbacks, this posts the browser and frame wrappers themselves, so
            // they stay alive until OnLoadEndBase disposes them on the dispatcher thread.
            if (!m_Dispatcher.CheckAccess())
            {
                m_Dispatcher.BeginInvoke(new Action<CefBrowser, CefFrame, int>(OnLoadEndBase), browser, frame, httpStatusCode);
            }
            else
            {
                OnLoadEndBase(browser, frame, httpStatusCode);
            }
        }

        /// <summary>
        /// Flushes cookies on every load end before looking up the view. Any exception is
        /// swallowed, and the wrappers are disposed whether or not a view is found.
        /// </summary>
        protected virtual void OnLoadEndBase(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            try
            {
                FlushCookie();
                var view = m_Client.GetBrowserView(browser);
                if (view != null)
                {
                    ((WebBrowser)view).NotifyLoadEnd(frame.Identifier, frame.IsMain, frame.Name, frame.Url, httpStatusCode);
                }

            }
            catch { }
            finally
            {
                browser.Dispose();
                frame.Dispose();
            }
        }

        /// <summary>
        /// Gets the global cookie manager without a completion callback, asks it to flush its
        /// cookie store with no callback, and then disposes the manager wrapper; errors are
        /// ignored.
        /// </summary>
        protected void FlushCookie()
        {
            try
            {
                using (var cookieManager = CefCookieManager.GetGlobal(null as CefCompletionCallback))
                {
                    cookieManager?.FlushStore(null);
                }
            }
            catch
            {
            }
        }
    }
}
