/*
 * Base class for WPF browser views that tracks the page address and sends messages to the renderer
 * process. The constructor wires the web view's address and loading events. Address changes flow
 * through NotifyUrlChanged, which may first send a tab-initialization message when the host
 * changes, then updates the CurrentUrl dependency property on the dispatcher. Dispose unhooks
 * those events, and ExecuteJavascript sends script to the renderer as a process message.
 */
using System;
using System.Windows;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.BL.Interfaces.CEF;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public abstract class ControlBrowserViewBase : WpfBrowserView
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static readonly DependencyProperty CurrentUrlProperty =
            DependencyProperty.Register("CurrentUrl", typeof(string), typeof(ControlBrowserViewBase), new PropertyMetadata(onCurrentUrlChanged));

        /// <summary>
        /// The last URL written to CurrentUrl. It drives the host comparison in NotifyUrlChanged
        /// and identifies the view in dispose error logs.
        /// </summary>
        private string m_PreviousUrl;
        public bool IsExtensionMainView { get; set; }

        public ControlBrowserViewBase()
        {
            _webView.LoadingStateChanged += LoadingStateChanged;
            _webView.AddressChanging += AddressChanging;
        }

        protected override void Dispose(bool i_Disposing)
        {
            // Exceptions from unhooking or from base disposal are logged and swallowed, so Dispose
            // never throws.
            try
            {
                if (_webView != null)
                {
                    _webView.LoadingStateChanged -= LoadingStateChanged;
                    _webView.AddressChanging -= AddressChanging;
                }

                base.Dispose(i_Disposing);
            }
            catch (Exception e)
            {
                s_Logger.LogWarningEx($"dispose view {m_PreviousUrl} error", e);
            }
        }

        public override string CurrentUrl
        {
            get { return (string)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }

        public virtual bool BlockTopWindowNavigation { get; set; }
        public virtual bool BlockPopups { get; set; }

        /// <summary>
        /// An empty change callback: setting CurrentUrl triggers no extra work here.
        /// </summary>
        private static void onCurrentUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }

        public void NotifyUrlChanged(string i_Url)
        {
            try
            {
                if (_webView.IsIxneviaWebBrowser)
                {
                    // A message is sent for the first URL, or when the host differs ignoring case.
                    // For example, a.com/x to A.COM/y sends nothing, but a.com to b.com does. Once
                    // a previous URL exists, an empty new URL never sends. A string that Uri
                    // cannot parse throws here; the exception is logged below and the CurrentUrl
                    // update is skipped.
                    if (string.IsNullOrEmpty(m_PreviousUrl) || (!string.IsNullOrEmpty(i_Url) &&
                        new Uri(m_PreviousUrl).Host.ToLower() != new Uri(i_Url).Host.ToLower()))
                    {
                        SendNewBrowserTabInitializationMessage();
                    }
                }

                // Dependency properties must be set on the dispatcher's thread. Invoke waits for
                // the delegate to finish, so m_PreviousUrl is already updated when this method
                // returns.
                Dispatcher.Invoke((Action<string>)((url) =>
                {
                    CurrentUrl = url;
                    m_PreviousUrl = CurrentUrl;
                }), i_Url);
            }
            catch (Exception e)
            {
                s_Logger.LogError("NotifyUrlChanged error: " + i_Url, e);
            }
        }

        protected void SendNewBrowserTabInitializationMessage()
        {
            using (CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.InitializeNewBrowserTab))
            {
                using (var argumentList = msg.Arguments)
                {
                    // The view's hash code is the tab identifier the renderer receives.
                    argumentList.SetInt((int)Argument.TabID, GetHashCode());
                    _webView.SendProcessMessage(CefProcessId.Renderer, msg);
                }
            }
        }

        private void LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            FirePropertyChanged("IsLoading");
        }

        private void AddressChanging(object sender, AddressChangedEventArgs e)
        {
            NotifyUrlChanged(e.Address);
        }

        protected override CefClient CreateCefClient(IWebBrowser origin = null)
        {
            return new IxneviaBasicCefClient(_webView);
        }

        public void ExecuteJavascript(string i_JavaScript, string i_FrameName)
        {
            using (CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.ExecuteJavascript))
            {
                using (var argumentList = msg.Arguments)
                {
                    // Failures while filling or sending the message are only logged, so callers
                    // get no signal that the script was not sent.
                    try
                    {
                        argumentList.SetString((int)Argument.JavascriptCode, i_JavaScript);
                        argumentList.SetString((int)Argument.JavascriptFrame, i_FrameName);
                        _webView.SendProcessMessage(CefProcessId.Renderer, msg);
                    }
                    catch (Exception e)
                    {
                        s_Logger.LogErrorEx($"ExecuteJavascript '{i_JavaScript}' on browser '{StartUrl}' error", e);
                    }
                }
            }
        }
    }
}
