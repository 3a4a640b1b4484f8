using System;
using System.Collections.Generic;
using System.Windows;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.Core.ODKv2;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The program's WPF browser control. Its views use IxneviaCefClient, so the program's
    /// request, permission and resource rules apply to them; a popup opens in a window of its
    /// own holding another browser control, unless the PopupHandler deals with its link. In an
    /// app window it holds the app's APIs, made when first asked for.
    /// </summary>
    public partial class ControlBrowserView : CEFBrowserView.BrowserView, IIxneviaApiContainer
    {
        private IxneviaApiContainer m_Api;
        private IxneviaApiContainer Api => m_Api ?? (m_Api = new IxneviaApiContainer(this, null));

        public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi => ((IIxneviaApiContainer)Api).IxneviaApi;
        public bool HasInternalApi => Api.HasInternalApi;
        public IxneviaInternalApi IxneviaInternal => Api.IxneviaInternal;
        public bool HasStoreApi => Api.HasStoreApi;
        public ODKv2.Store.IxneviaStoreApi IxneviaStoreAPI => Api.IxneviaStoreAPI;
        public void InitODK(Extension extension, string url, CreateWindowData windowData) => Api.InitODK(extension, url, windowData);
        public override Dictionary<string, object> GetWebBrowserExtraInfo() => m_Api?.GetWebBrowserExtraInfo();

        private const double kPopupWidth = 1024;
        private const double kPopupHeight = 768;

        /// <summary>
        /// Asked with the address before a page opens a link in a new window; when it returns
        /// true the link has been dealt with and no window opens.
        /// </summary>
        internal Func<string, bool> PopupHandler { get; set; }

        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures)
        {
            if (PopupHandler?.Invoke(url) == true)
            {
                return null;
            }

            var popup = new ControlBrowserView { StartUrl = url };
            var window = new Window
            {
                Title = url,
                Content = popup,
                Width = kPopupWidth,
                Height = kPopupHeight,
                Owner = Window.GetWindow(this)
            };
            window.Show();
            return popup.WebBrowser;
        }
    }
}
