using System;
using System.Windows;
using System.Windows.Controls;
using Screen = System.Windows.Forms.Screen;
using System.Windows.Media;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.Core.Controls;

namespace IxneVia.Client.Core.UserControls
{
    /// <summary>
    /// Hosts one browser control (BrowserChromium) for a window; a preloader covers it while its
    /// page loads, or while an app asks for it (ForceShowPreloader). A transparent host shows no
    /// preloader and no background. The page's status messages show below it when
    /// ShowStatusMessage is set.
    /// </summary>
    public class UserControlBrowserWithPreloader : UserControl, IWebBrowserControlContainer
    {
        private readonly Border m_Preloader;
        private readonly TextBlock m_Status;
        private bool m_IsTransparent;
        private bool m_ForceShowPreloader;
        private bool m_IsLoading;

        public UserControlBrowserWithPreloader()
        {
            BrowserChromium = new ControlBrowserView();
            m_Preloader = new Border
            {
                Background = Brushes.White,
                Child = new ProgressBar { IsIndeterminate = true, Width = 120, Height = 6 }
            };
            m_Status = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = Brushes.WhiteSmoke,
                Visibility = Visibility.Collapsed
            };

            var root = new Grid();
            root.Children.Add(BrowserChromium);
            root.Children.Add(m_Preloader);
            root.Children.Add(m_Status);
            Content = root;

            BrowserChromium.WebBrowser.LoadingStateChanged += (s, e) => onUI(() =>
            {
                m_IsLoading = e.Loading;
                updatePreloader();
            });
            BrowserChromium.WebBrowser.StatusMessage += (s, e) => onUI(() =>
            {
                m_Status.Text = e.Value;
                m_Status.Visibility = ShowStatusMessage && !string.IsNullOrEmpty(e.Value) ? Visibility.Visible : Visibility.Collapsed;
            });
            BrowserChromium.PopupHandler = openExternalLink;
            updatePreloader();
        }

        /// <summary>
        /// Asked, with the address, before a page of this browser opens a link in a new window. A
        /// listener that returns true has kept the link in this browser; otherwise the link opens
        /// in the system's browser. Without listeners the link opens in a window of its own.
        /// </summary>
        public event Func<string, bool> OpenExternalLink;

        public ControlBrowserView BrowserChromium { get; }

        public ControlBrowserView BrowserChromiumAlias => BrowserChromium;

        public IWebBrowserControl Browser => BrowserChromium;

        /// <summary>
        /// Loads the browser afresh at i_Url, which becomes its start page.
        /// </summary>
        public void RestartBrowser(string i_Url)
        {
            BrowserChromium.StartUrl = i_Url;
            BrowserChromium.NavigateTo(i_Url);
        }

        public bool IsTransparent
        {
            get { return m_IsTransparent; }
            set
            {
                m_IsTransparent = value;
                Background = value ? Brushes.Transparent : Brushes.White;
                updatePreloader();
            }
        }

        public bool ForceShowPreloader
        {
            get { return m_ForceShowPreloader; }
            set
            {
                m_ForceShowPreloader = value;
                updatePreloader();
            }
        }

        public bool ShowStatusMessage { get; set; } = true;

        public bool EnableDirectRendering
        {
            get { return BrowserChromium.EnableDirectRendering; }
            set { BrowserChromium.EnableDirectRendering = value; }
        }

        public bool EnableOptimizedAccelection
        {
            get { return BrowserChromium.EnableOptimizedAccelection; }
            set { BrowserChromium.EnableOptimizedAccelection = value; }
        }

        public Screen GetScreen()
        {
            return BrowserChromium.GetScreen();
        }

        /// <summary>
        /// Closes the page; the window disposes of BrowserChromium after this.
        /// </summary>
        public void Close()
        {
            BrowserChromium.Close();
        }

        private bool openExternalLink(string i_Url)
        {
            Func<string, bool> listeners = OpenExternalLink;
            if (listeners == null)
            {
                return false;
            }

            foreach (Func<string, bool> listener in listeners.GetInvocationList())
            {
                if (listener(i_Url))
                {
                    return true;
                }
            }

            WebUtils.OpenUrlInDefaultBrowser(i_Url);
            return true;
        }

        private void updatePreloader()
        {
            m_Preloader.Visibility = !m_IsTransparent && (m_IsLoading || m_ForceShowPreloader) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void onUI(Action i_Action)
        {
            if (Dispatcher.CheckAccess())
            {
                i_Action();
            }
            else
            {
                Dispatcher.BeginInvoke(i_Action);
            }
        }
    }
}
