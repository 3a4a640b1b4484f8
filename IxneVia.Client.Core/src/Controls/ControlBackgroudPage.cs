using System.Collections.Generic;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The hidden browser view of an app's background page. Its browser is an app window's
    /// (IxneviaExtensionWindowCefClient, with the app as its extension), and, having no parent
    /// window, it reports the background page window that holds it as its container. It holds
    /// the app's APIs like any app window's browser.
    /// </summary>
    public class ControlBackgroudPage : BackgroundView, IWebBrowserControl, IIxneviaApiContainer
    {
        private readonly IxneviaApiContainer m_Api;
        private readonly Extension m_Extension;
        private readonly IBrowserViewContainer m_Container;

        public ControlBackgroudPage(Extension i_Extension, IBrowserViewContainer i_Container)
        {
            m_Extension = i_Extension;
            m_Container = i_Container;
            m_Api = new IxneviaApiContainer(this, i_Extension);
        }

        public global::Ixnevia.ODK.Common.ODKv2API.IIxneviaAPI IxneviaApi => ((IIxneviaApiContainer)m_Api).IxneviaApi;
        public bool HasInternalApi => m_Api.HasInternalApi;
        public IxneviaInternalApi IxneviaInternal => m_Api.IxneviaInternal;
        public bool HasStoreApi => m_Api.HasStoreApi;
        public ODKv2.Store.IxneviaStoreApi IxneviaStoreAPI => m_Api.IxneviaStoreAPI;
        public void InitODK(Extension extension, string url, CreateWindowData windowData) => m_Api.InitODK(extension, url, windowData);
        public override Dictionary<string, object> GetWebBrowserExtraInfo() => m_Api.GetWebBrowserExtraInfo();

        IBrowserViewContainer IWebBrowserControl.Container => m_Container;

        protected override CefClient CreateCefClient(IWebBrowser origin = null)
        {
            return new IxneviaExtensionWindowCefClient(WebBrowser, new CefExtensionWindowDelegate(this, m_Extension, null));
        }
    }
}
