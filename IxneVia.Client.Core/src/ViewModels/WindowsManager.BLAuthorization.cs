using System;
using System.Runtime.CompilerServices;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        /// <summary>
        /// The request each sign-in window shows now; a window asked for again takes the new one.
        /// </summary>
        private readonly ConditionalWeakTable<WindowSocialNetworkAuth, OpenBrowserWindowEventArgs> m_AuthorizationRequests =
            new ConditionalWeakTable<WindowSocialNetworkAuth, OpenBrowserWindowEventArgs>();

        /// <summary>
        /// A sign-in page the business layer asks for opens in the social network sign-in window of
        /// its id (hidden when asked so), at the asked size; the business layer closes it by the
        /// same id.
        /// </summary>
        partial void listenToAuthorizationWindowRequests()
        {
            LoginSession.Instance.WindowsManagerBL.OpenAuthorizationWindow += (sender, e) => RunOnGUI.RunGUIAsync(() =>
            {
                WindowSocialNetworkAuth window = (WindowSocialNetworkAuth)GetWindowInstance(typeof(WindowSocialNetworkAuth), false, e.WindowID);
                handOnAuthorizationRequest(window, e);
                if (e.WindowWidth > 0 && e.WindowHeight > 0)
                {
                    window.Width = e.WindowWidth;
                    window.Height = e.WindowHeight;
                }

                window.Open(e.Url);
                if (!e.WindowIsHidden)
                {
                    ShowAndActivateWindow(window);
                }
            });
            LoginSession.Instance.WindowsManagerBL.CloseAuthorizationWindow += windowID =>
                RunOnGUI.RunGUIAsync(() => GetExistingWindowInstance(typeof(WindowSocialNetworkAuth), System.Windows.Application.Current.Windows, windowID)?.Close());
        }

        /// <summary>
        /// The requester follows its sign-in page: each address the page moves to reaches its URL
        /// callback (the sign-in reads its result from it), and its content script runs in each
        /// page that finished loading.
        /// </summary>
        private void handOnAuthorizationRequest(WindowSocialNetworkAuth i_Window, OpenBrowserWindowEventArgs i_Request)
        {
            OpenBrowserWindowEventArgs previous;
            bool isFollowed = m_AuthorizationRequests.TryGetValue(i_Window, out previous);
            m_AuthorizationRequests.Remove(i_Window);
            m_AuthorizationRequests.Add(i_Window, i_Request);
            if (isFollowed)
            {
                return;
            }

            IWebBrowser browser = i_Window.Browser.Browser.WebBrowser;
            browser.AddressChanged += (sender, e) =>
            {
                OpenBrowserWindowEventArgs request;
                Uri url;
                if (m_AuthorizationRequests.TryGetValue(i_Window, out request) && request.BrowserWindowUrlChangedCallback != null &&
                    Uri.TryCreate(e.Address, UriKind.Absolute, out url))
                {
                    request.BrowserWindowUrlChangedCallback(url);
                }
            };
            browser.FinishLoading += (sender, e) =>
            {
                OpenBrowserWindowEventArgs request;
                if (e.IsMainFrame && m_AuthorizationRequests.TryGetValue(i_Window, out request) && !string.IsNullOrEmpty(request.ContentScript))
                {
                    browser.ExecuteJavaScript(request.ContentScript, e.Url, 0);
                }
            };
        }
    }
}
